/*
 * A bindable WPF data object for one axis value that raises PropertyChanged so bindings refresh
 * when the label or warning state changes. It also derives warning thresholds by moving the max
 * and min limits inward by a fixed tolerance. Routing, hash and mode values are plain public
 * fields that raise no notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;
using System.ComponentModel;
using System.Net.Sockets;
using System.Windows.Controls.Primitives;
using static System.Net.Mime.MediaTypeNames;
using Application = System.Windows.Application;


namespace ZenlaRia
{
    public class ValueData : INotifyPropertyChanged
    {
        public double MaxWidth { get; set; } = 70;
        public double MaxSlideWidth { get; set; } = 100;
        #region PropertyChanged属性变化通知
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            // With no subscribers the event is null and the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
        public String root_ID = "";
        public UInt64 link_hash = 0;
        public int move_mode = 0;
        public int axis_type = 0;
        public ValueData()
        {
            MaxWidth = 70;
        }
        /// <summary>
        /// The tolerance has no setter, so both thresholds always sit 10 inside their limits.
        /// </summary>
        private double error_tol_ = 10;
        private bool m_is_warning = false;
        public bool IsWarning {
            get
            {
                return m_is_warning;
            }
            set {
                 m_is_warning = value;
                 // The value's foreground is bound to WarrnningColor.
                 NotifyPropertyChanged("WarrnningColor");
            }
        }
        public System.Windows.Media.SolidColorBrush WarrnningColor
        {
            get
            {
                // Each read converts a hex string into a new brush; the orange tone marks a
                // warning and the grey tone marks normal.
                if (m_is_warning)
                {
                    return (System.Windows.Media.SolidColorBrush)new BrushConverter().ConvertFrom("#FFC36507");
                }
                else
                {
                    return (System.Windows.Media.SolidColorBrush)new BrushConverter().ConvertFrom("#FF737373");
                }
            }
        }
        private double max_ = 100;
        private double min_ = -100;
        /// <summary>
        /// The getter is private, so outside code can only write the limit and reads it through
        /// max_error or min_error. Setting it raises no notification, so bound thresholds refresh
        /// only when something else notifies.
        /// </summary>
        public double max
        {
            private get
            {
                return max_;
            }
            set
            {
                max_ = value;
            }
        }
        public double min
        {
            private get
            {
                return min_;
            }
            set
            {
                min_ = value;
            }
        }

        /// <summary>
        /// The tolerance is taken off on read: with max set to 100, as before any set, max_error is
        /// 90.
        /// </summary>
        public double max_error
        {
            get
            {
                return max - error_tol_;
            }
            private set { }
        }
        /// <summary>
        /// The tolerance is added to the lower limit: with min at -100, as before any set,
        /// min_error is -90.
        /// </summary>
        public double min_error
        {
            get
            {
                return min + error_tol_;
            }
            // The empty setter discards any assigned value, so the threshold is always computed.
            private set { }
        }
        private string m_label_name;
        /// <summary>
        /// The axis label, set after the DataContext is assigned, so it announces its change.
        /// </summary>
        public string labelName
        {
            get
            {
                return m_label_name;
            }
            set
            {
                m_label_name = value;
                NotifyPropertyChanged("labelName");
            }
        }
    }
}
