// Stand-in for LibreHardwareMonitorLib's hardware interfaces and enums
// (namespace LibreHardwareMonitor.Hardware), only the members the status bar uses.
namespace LibreHardwareMonitor.Hardware
{
    /// <summary>
    /// The library's enum lists more hardware kinds, so these numeric values need not match it.
    /// </summary>
    public enum HardwareType
    {
        Cpu,
        Memory,
    }

    public enum SensorType
    {
        Load,
        Temperature,
    }

    public interface IVisitor
    {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }

    public interface IComputer
    {
        void Traverse(IVisitor visitor);
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }
        ISensor[] Sensors { get; }
        IHardware[] SubHardware { get; }
        void Update();
        void Accept(IVisitor visitor);
    }

    public interface ISensor
    {
        string Name { get; }
        SensorType SensorType { get; }
        float? Value { get; }
    }

    public interface IParameter
    {
    }
}
