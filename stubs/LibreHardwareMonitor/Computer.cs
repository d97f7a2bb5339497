// Stand-in for LibreHardwareMonitor.Hardware.Computer. The real one reads sensors through a
// kernel driver; this plain stand-in finds no hardware, so its Hardware list stays empty.
using System.Collections.Generic;

namespace LibreHardwareMonitor.Hardware
{
    public class Computer : IComputer
    {
        private readonly List<IHardware> m_hardware = new List<IHardware>();

        public bool IsCpuEnabled { get; set; }
        public bool IsGpuEnabled { get; set; }
        public bool IsMotherboardEnabled { get; set; }
        public bool IsNetworkEnabled { get; set; }
        public bool IsMemoryEnabled { get; set; }

        public IList<IHardware> Hardware => m_hardware.AsReadOnly();

        public void Open()
        {
            // No driver here: no device is found.
            m_hardware.Clear();
        }

        public void Close()
        {
            m_hardware.Clear();
        }

        // Visits each hardware of the list (none here).
        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware hardware in m_hardware)
                hardware.Accept(visitor);
        }
    }
}
