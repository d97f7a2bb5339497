/*
 * Status bar control that shows a position text and periodic CPU temperature, CPU load and memory
 * load readings from LibreHardwareMonitor. Construction stores the newest instance in Instance and
 * opens a Computer with only CPU and memory monitoring enabled; the finalizer closes it.
 * UpdateComputerData does work only on every 40th call. It updates each hardware item before
 * reading its sensors and colours each reading orange above its own threshold.
 */
using LibreHardwareMonitor.Hardware;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenlaRia
{
    /// <summary>
    /// MainWindowStatusBar.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindowStatusBar : UserControl
    {

        /// <summary>
        /// Holds the most recently constructed status bar, so other code can reach it without a
        /// reference.
        /// </summary>
        public static MainWindowStatusBar Instance { get; private set; }
        private LibreHardwareMonitor.Hardware.Computer computer = null;

        protected SolidColorBrush normal_color = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#F5F5F5")));
        protected SolidColorBrush worrning_color = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FF8C00")));
        public MainWindowStatusBar()
        {
            InitializeComponent();
            Instance = this; 
            Initial();
        }

        private void Initial()
        {
            // Only CPU and memory hardware is enabled, matching the two hardware types
            // UpdateComputerData reads.
            computer = new Computer
            {
                IsCpuEnabled = true,
                IsGpuEnabled = false,
                IsMotherboardEnabled = false,
                IsNetworkEnabled = false ,
                IsMemoryEnabled= true
            };
            computer.Open();
        }
        /// <summary>
        /// Releases the monitor's hardware access when the object is finalized.
        /// </summary>
        ~MainWindowStatusBar()
        {
            computer.Close();
        }



        /// <summary>
        /// Requires numeric x, y and z entries and shows them comma-separated in wcs_pnt.
        /// </summary>
        public void SetXYZPostion(JObject json)
        {
            double x = (double)json["x"];
            double y = (double)json["y"];
            double z = (double)json["z"];
            this.wcs_pnt.Text =(($"{x}, {y}, {z}"));
        }

        public void SetContent(string str)
        {
            this.wcs_pnt.Text = str;
         }
        private int refresh_count = 0;
        public void UpdateComputerData()
        {
            // Calls 1 to 39 only count; the 40th resets the counter and refreshes, so readings
            // change once per 40 calls.
            refresh_count++;
            if( refresh_count <40)
            {
                return; 
            }
            refresh_count = 0;
            if (computer == null)
            {
                return;
            }
   
            foreach (var hardware in computer.Hardware)
            {
                // Sensor values are refreshed only by this Update call.
                hardware.Update();

                if (hardware.HardwareType == HardwareType.Cpu)
                {
                    int call_back_cnt = 0;

                    foreach (ISensor sensor in hardware.Sensors)
                    {
                        // A null Value compares false against 70, so a missing reading gets the
                        // normal colour.
                        if (sensor.SensorType == SensorType.Temperature && sensor.Name == "CPU Package")
                        {
                            
                            TEMP.Foreground = sensor.Value > 70 ? worrning_color: normal_color;
                            TEMP.Text = ($"CPU温度: {sensor.Value}℃");
                            call_back_cnt++;
                        }
                        // PS CPU 的显示部分
                        // As for memory, a load sensor with no value keeps the previous text.
                        if (sensor.SensorType == SensorType.Load && sensor.Name == "CPU Total" && sensor.Value != null)
                        {
                            CPU.Foreground = sensor.Value > 20 ? worrning_color : normal_color;
                            CPU.Text = "CPU: " + ((double)sensor.Value.Value).ToString("F") + "%";
                            call_back_cnt++;
                        }
                        // Once both the package temperature and the total load are found, the
                        // remaining sensors are skipped.
                        if(call_back_cnt == 2)
                        {// 温度 和 CPU 处理 完毕
                            break;
                        }
                    }
                }
                else if (hardware.HardwareType == HardwareType.Memory)
                {
                    foreach (ISensor sensor in hardware.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Load && sensor.Name == "Memory")
                        {
                            if(sensor.Value != null)
                            {
                                // Above 60% load the text turns orange; "F" formats with the
                                // culture's default number of decimals.
                                RAM.Foreground = sensor.Value > 60 ? worrning_color : normal_color;

                                RAM.Text = "内存: " + ((double)sensor.Value.Value).ToString("F") + "%";
                            }
                           
                            break;
                        }
                    }
                }

            }
        }

        

        /// <summary>
        /// Visitor that recursively updates each hardware item and its sub-hardware when a computer
        /// accepts it; sensor and parameter visits do nothing.
        /// </summary>
        public class UpdateVisitor : IVisitor
        {
            public void VisitComputer(IComputer computer)
            {
                computer.Traverse(this);
            }
            public void VisitHardware(IHardware hardware)
            {
                hardware.Update();
                foreach (IHardware subHardware in hardware.SubHardware) subHardware.Accept(this);
            }
            public void VisitSensor(ISensor sensor) { }
            public void VisitParameter(IParameter parameter) { }
        }
    }
}
