using System.ComponentModel;

namespace ZenlaRia
{
    /// <summary>
    /// Base of the small bound data classes: raises PropertyChanged by name.
    /// </summary>
    public class NotifyPropertyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One row of the CAM panel's TCP grid: an axis name with its position and velocity text.
    /// </summary>
    public class DataGridModel_TcpInfo : NotifyPropertyBase
    {
        private string m_name = "";
        private string m_pos = "";
        private string m_vel = "";

        public string Name
        {
            get => m_name;
            set { m_name = value; OnPropertyChanged("Name"); }
        }
        public string Pos
        {
            get => m_pos;
            set { m_pos = value; OnPropertyChanged("Pos"); }
        }
        public string Vel
        {
            get => m_vel;
            set { m_vel = value; OnPropertyChanged("Vel"); }
        }
    }
}
