/*
 * Shows a borderless, topmost progress window centred on screen and owned by the main window.
 * StartProgress resets and shows it, then starts a 100 ms timer that drives progress_bar.
 * EndProgress stops the timer and refreshing. Completed shows 100 percent briefly, then hides and
 * resets the bar unless a new run has started.
 */
using System.Threading.Tasks;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

namespace ZenlaRia
{
    /// <summary>
    /// DiologWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DiologWindow : Window
    {
        private System.Timers.Timer m_timer=null;
        public DiologWindow()
        {
            InitializeComponent();

            this.ShowInTaskbar = false;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            //无边框
            this.WindowStyle = WindowStyle.None;

            //禁止改变窗口大小
            this.ResizeMode = ResizeMode.NoResize;

            this.AllowsTransparency = true;

            this.Topmost = true;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, every
            // 100 ms while started.
            m_timer = new System.Timers.Timer(100);
            m_timer.Elapsed += progress_bar.ProgressThreadExcute;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnLoaded;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Owner = MainWindow.Instance;
            this.Name = "DiologWindow";
        }
        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
        }
       public void Shutdown()
       {
            // The timer is stopped before closing so no further ticks are scheduled against
            // progress_bar.
            this.m_timer.Stop();
            this.Close();
       }
        public void StartProgress()
        {
            // Clears the bar before showing so the text and value from a previous run are not
            // seen.
            UpdateInfo("", 0, "");
            this.Show();
            m_timer.Start();
            progress_bar.stop_refresh = false;
        }
        public void EndProgress()
        {
            m_timer.Stop();
            progress_bar.stop_refresh = true;
        }
        public async void Completed( )
        {
            UpdateInfo("", 100, "");
            // Waits 300 ms off the UI thread so the full bar stays visible. When called from the
            // UI thread, the continuation resumes there, where Hide is allowed.
            await System.Threading.Tasks.Task.Run(() => System.Threading.Thread.Sleep(300));
            // A progress started during the wait keeps its window and bar.
            if (m_timer.Enabled) return;
            this.Hide();
            UpdateInfo("", 0, "");
        }
        public void Show_BtnStop(bool show)
        {
             progress_bar.Show_btnStop(show);
        }
        public void UpdateInfo(string aBartitle,double aProgressValue,string aProgressString)
        {
                progress_bar.Update(aBartitle, aProgressValue, aProgressString);
        }
    }
}
