/*
 * Polls a shared progress record from a timer thread and shows it on the UI thread.
 * ProgressThreadExcute has the signature of a System.Timers.Timer Elapsed handler. It reads
 * "ProgressData" from Proxyer and uses the context captured at construction to run OnProgressData
 * on the UI thread. OnProgressData pulls the "progress" fields and passes them to Update, which
 * writes into the view model bound through DataContext. The constructor must therefore run on the
 * UI thread, and the stop_refresh flag lets other code freeze the display without stopping the
 * timer.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Newtonsoft.Json.Linq;

using ZuesControls.Controls;


using Prism.Mvvm;


namespace ZenlaRia
{
    /// <summary>
    /// View model for the pie progress display; Prism's SetProperty raises PropertyChanged only
    /// when the new value differs, so repeated identical polls cause no binding updates.
    /// </summary>
    public class PieProgressViewModel : BindableBase
    {
        private string _progressbartext = "";
        public string ProgressbarText
        {
            get { return _progressbartext; }
            set { SetProperty(ref _progressbartext, value); }
        }

        private double _progressValue = 0;
        public double ProgressValue
        {
            get { return _progressValue; }
            set { SetProperty(ref _progressValue, value); }
        }
    }

    public partial class PieProgressView : UserControl
    {

        /// <summary>
        /// Checked on the UI thread as each delivered update starts; while it is true, polled data
        /// is still fetched but discarded.
        /// </summary>
        public bool stop_refresh = false;

        private SynchronizationContext m_mainThreadSynMes;

        PieProgressViewModel ProgressViewModel;

        public PieProgressView()
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(ZSCommands.CloseProgressBarCommand, OnCloseProgressBarCommandExcute));
            m_mainThreadSynMes = SynchronizationContext.Current;//获得ui线程同步上下文
            // DataContext is read once, right after InitializeComponent, so it must already be a
            // PieProgressViewModel by then; a DataContext assigned later is not picked up by
            // Update.
            ProgressViewModel = this.DataContext as PieProgressViewModel;
        }

        private void OnCloseProgressBarCommandExcute(object sender, ExecutedRoutedEventArgs e)
        {
        }
        public void ProgressThreadExcute(object source, System.Timers.ElapsedEventArgs e)
        {
            JObject progress_jobject = Proxyer.Instance.GetAppData("ProgressData");

            // No published progress record means nothing is marshalled, so the UI thread is not
            // blocked on that tick.
            if (progress_jobject == null)
                return;
            try
            {
                // Send is synchronous. An exception thrown by OnProgressData, such as a missing
                // "progress" key, comes back to this thread and is caught below.
                m_mainThreadSynMes.Send(OnProgressData, progress_jobject);
            }
            catch (Exception)
            {
                Console.WriteLine("error by file name");
            }
        }


        #region
        private void OnProgressData(object a_obj)
        {
            if (stop_refresh)
                return;
            JObject progress_jobject = a_obj as JObject;

            string barttile = progress_jobject["progress"]["barTitle"].ToString();
            double progress = (double)progress_jobject["progress"]["progressValue"];
            string progress_string = progress_jobject["progress"]["progressString"].ToString();
            Update(barttile, progress, progress_string);


        }

        public void Update(string aBartitle, double aProgressValue, string aProgressString)
        {
            // Only the upper bound is clamped: 150 becomes 100, while -5 passes through unchanged.
            aProgressValue = aProgressValue > 100 ? 100 : aProgressValue;
            ProgressViewModel.ProgressValue = aProgressValue;
            ProgressViewModel.ProgressbarText = aProgressString;

        }


        public void Show_btnStop(bool show)
        {
            return;
        }

        public void ChangeLanguage(string lang)
        {
        }

        // 点击模拟进度条按钮
        private void SimulateProgressButton_Click(object sender, RoutedEventArgs e)
        {
            Proxyer.Instance.SetCmdParam("Stop", "");
        }
        #endregion

    }
}
