/*
 * Shows progress read from shared application data in a bar, moving it from a timer thread to the
 * UI thread. ProgressThreadExcute fits a System.Timers.Timer Elapsed event. When Proxyer has
 * "ProgressData", it calls Send on the context captured in the constructor, so OnProgressData runs
 * on the UI thread. There it reads the nested "progress" object and hands the values to Update,
 * which sets the bound view model. The constructor has to be called on the UI thread, and
 * stop_refresh suppresses updates while the timer keeps polling.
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
    public class ProgressViewModel:BindableBase
    {
        private string _progressbartext = "";
        public string ProgressbarText
        {
            get { return _progressbartext; }
            set { SetProperty(ref _progressbartext, value); }
        }                

        private double _progressValue = 0 ;
        public double ProgressValue
        {
            get { return _progressValue; }
            set { SetProperty(ref _progressValue, value); }
        }
    }

    public partial class ProgressView : UserControl
    {

        public bool stop_refresh = false;

        private SynchronizationContext m_mainThreadSynMes;
        
		ProgressViewModel _progressViewModel;

        public ProgressView()
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(ZSCommands.CloseProgressBarCommand, OnCloseProgressBarCommandExcute));
            m_mainThreadSynMes = SynchronizationContext.Current;//获得ui线程同步上下文
			// Taken from DataContext immediately after InitializeComponent, so the view model must
			// already be set at that point; assigning DataContext afterwards leaves this field as
			// it was.
			_progressViewModel = this.DataContext as ProgressViewModel;
        }

        private void OnCloseProgressBarCommandExcute(object sender, ExecutedRoutedEventArgs e)
        {
        }
        public void ProgressThreadExcute(object source, System.Timers.ElapsedEventArgs e)
        {
            JObject progress_jobject = Proxyer.Instance.GetAppData("ProgressData");
            
            if (progress_jobject == null)
                return;
            try
            {
                m_mainThreadSynMes.Send(OnProgressData, progress_jobject);
            }
            catch (Exception)
            {
                // The exception is discarded and the next timer tick polls again, so one malformed
                // record does not end the updates.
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
            // The explicit cast converts the JSON number, so an integer 42 becomes 42.0; a missing
            // key makes the conversion fail, and the exception is caught in ProgressThreadExcute.
            double progress = (double)progress_jobject["progress"]["progressValue"];
            string progress_string = progress_jobject["progress"]["progressString"].ToString();
            Update(barttile, progress, progress_string);

           
        }

        public void Update(string aBartitle, double aProgressValue, string aProgressString)
        {
            // A value above 100, such as 130, is shown as 100; values below 0 are not adjusted.
            aProgressValue = aProgressValue > 100 ? 100 : aProgressValue;
            _progressViewModel.ProgressValue = aProgressValue;
            _progressViewModel.ProgressbarText = aProgressString;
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
