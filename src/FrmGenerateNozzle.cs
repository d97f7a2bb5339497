using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace ZenlaRia
{
    /// <summary>
    /// The weld gun window: it runs the engine's nozzle command, new or on a given gun, until the
    /// user confirms or cancels.
    /// </summary>
    public class FrmGenerateNozzle : Window
    {
        public FrmGenerateNozzle()
        {
            Title = "焊枪";
            Width = 300;
            Height = 120;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;

            Button ok = new Button { Content = "确定", Width = 80, Margin = new Thickness(4) };
            ok.Click += (s, e) => EndCmd("Commit");
            Button cancel = new Button { Content = "取消", Width = 80, Margin = new Thickness(4) };
            cancel.Click += (s, e) => EndCmd("Cancel");
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            Content = buttons;
            Closing += FrmGenerateNozzle_Closing;
        }

        public void ShowWindow()
        {
            ShowEditWindow(null);
        }

        public void ShowEditWindow(JObject data)
        {
            Proxyer.Instance.BeginCmd(CommandType.kGenerateNozzleCmd, data);
            Owner = MainWindow.Instance;
            Show();
        }

        void EndCmd(string name)
        {
            Proxyer.Instance.SetCmdParam(name, "");
            Hide();
        }

        /// <summary>
        /// Closing cancels the command and only hides the window, unless the program is shutting
        /// down, so the same instance can be shown again.
        /// </summary>
        private void FrmGenerateNozzle_Closing(object sender, CancelEventArgs e)
        {
            if (!MainWindow.s_shut_downed)
            {
                e.Cancel = true;
                EndCmd("Cancel");
            }
        }
    }
}
