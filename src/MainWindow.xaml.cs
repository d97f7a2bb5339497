using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using tainicom.TreeViewEx;

namespace ZenlaRia
{
    /// <summary>
    /// The main window: ribbon, docking area with the 3-D view, log list and status bar. It
    /// starts the links to the back-end service, the 3-D client, the EtherCAT master and the CTM
    /// command server, and runs the timer the panels poll the engine with.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow Instance { get; private set; }
        /// <summary>
        /// Whether the software is activated; only ActivateSoft sets it, from the engine's answer.
        /// </summary>
        public static bool IsConnected { get; private set; } = false;
        public static int s_main_thread_hash = 0;
        public static bool s_shut_downed = false;

        const string s_title = "ZenlaRia";

        TcpServer m_tcp_server = null;
        HzTcpClient m_unity_client = null;
        TcpClientForEthercat m_ethercat_client = null;
        SocketServer m_ctm_server = null;
        DiologWindow m_progress = null;
        RedoAndUndoCmd m_redo = new RedoAndUndoCmd();
        DispatcherTimer m_timer = null;
        bool m_has_system = false;

        public MainWindow()
        {
            Instance = this;
            s_main_thread_hash = Thread.CurrentThread.GetHashCode();
            InitializeComponent();
            // The ribbon's buttons that carry the New command stay enabled; their Click does the work.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, null, (s, e) => e.CanExecute = true));
            m_progress = new DiologWindow();

            m_tcp_server = new TcpServer();
            m_tcp_server.RegisterMessageHandler(new MessageHandler("#Systemhzcryp"));
            m_unity_client = new HzTcpClient();
            m_unity_client.RegisterMessageHandler(new MessageHandler("#HzUnity"));
            m_ethercat_client = new TcpClientForEthercat();
            m_ethercat_client.RegisterMessageHandler(new MessageHandlerForEthercat());
            m_ctm_server = new SocketServer();
            m_ctm_server.startServer();

            m_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            m_timer.Tick += TimerTick;
            m_timer.Start();
            SetLayoutName("空");
        }

        public static MainWindow GetInstance()
        {
            return Instance;
        }

        public MainWindowRibbon Ribbon => ribbon;

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The back-end link logs its first connect through the UI thread, so its outcome is
            // awaited off that thread before the activation state is asked, once; the service's
            // reply reaches the about form.
            m_has_system = await Task.Run(() => m_tcp_server.GetState());
            ribbon.GetAboutForm().SetActiveState();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            ribbon.TimmerUpdate();
            status_bar.UpdateComputerData();
            // The point under the cursor in the 3-D view, {x, y, z}, when the engine has one.
            JObject cursor = Proxyer.Instance.GetAppData("CursorPoint");
            if (cursor != null) status_bar.SetXYZPostion(cursor);
            CAMFormView.Instance.UpdateCamData();
            docking.TimmerUpdate();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            MainWindowDocking.Viewer.OnKeyDown(e.Key);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            MainWindowDocking.Viewer.OnKeyUp();
            m_redo.KeyUp(sender, e);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            s_shut_downed = true;
            m_timer.Stop();
            ribbon.ShutDown();
            m_progress.Shutdown();
        }

        public void SetLayoutName(string name)
        {
            Title = s_title + " - " + name;
        }

        public void AddLogToBackServer(LoggerLevel level, string message, string source = "")
        {
            log_list.AddLogToBackServer(level, message, source);
        }

        public AssembleTree GetAssembleTree()
        {
            return docking.GetAssembleTree();
        }

        public Node_Assemble AddAssembleModelNode(JObject data)
        {
            return GetAssembleTree().AddAssembleModelNode(data);
        }

        public void ShowStateBar(int state)
        {
            ribbon.ShowStateBar(state);
        }

        public TcpServer GetTcpServer()
        {
            return m_tcp_server;
        }

        /// <summary>
        /// Whether the link to the back-end service came up, as settled on Loaded; false until then.
        /// </summary>
        public bool HasSystem()
        {
            return m_has_system;
        }

        /// <summary>
        /// Tells the engine the activation wanted and takes the activated state from its answer.
        /// </summary>
        public JObject ActivateSoft(bool active)
        {
            Proxyer.Instance.BeginCmd(CommandType.kSoftActivedCmd);
            JObject param = new JObject();
            param["Active"] = active;
            JObject result = Proxyer.Instance.SetAndGetCmdParam("ActivateSoft", param.ToString());
            IsConnected = result != null && result["Active"] != null && (bool)result["Active"];
            return result;
        }

        /// <summary>
        /// Asks the engine for the scene's models and rebuilds the layout tree and the planning
        /// menus from them; false when the engine gives no scene.
        /// </summary>
        public bool SynchronContext()
        {
            Proxyer.Instance.BeginCmd(CommandType.kContextCmd);
            JObject context = Proxyer.Instance.GetCmdData("GetContextModels");
            if (context == null || context["Models"] == null)
            {
                return false;
            }
            var models = context["Models"].Children<JObject>().ToList();
            ContextEntityManager.Instance.UpdateListView(models);
            ribbon.UpdatePlanSystem(models);
            return true;
        }

        /// <summary>
        /// Loads a dropped file: a layout or work path package replaces what it holds (true, the
        /// drop stops there); a mechanism package or a model is added to the scene and the caller
        /// goes on with the next file and synchronises afterwards (false).
        /// </summary>
        public async Task<bool> LoadFile(string path)
        {
            switch (Path.GetExtension(path).ToLower())
            {
                case ".hzpkg":
                    return await ribbon.Import_Layout(path);
                case ".hzwpkg":
                    return await ribbon.ImportPath(path);
                case ".hzmpkg":
                    await Utility.OnLoadEntity(path);
                    return false;
            }
            await Utility.LoadModelFromLocal(path);
            return false;
        }

        /// <summary>
        /// Locks (or unlocks) the ribbon, except its state bar, and the assembly tree, leaving the
        /// 3-D view usable.
        /// </summary>
        public void DisableExceptView(bool disable)
        {
            ribbon.DisableMenuItem(disable);
            GetAssembleTree().SetUiDisable(disable);
        }

        public bool IsBussy()
        {
            return ribbon.IsBussy() || docking.IsBussy();
        }

        public void EscKeyEvent()
        {
            docking.CancelCommandPanel();
        }

        /// <summary>
        /// A mouse release in the 3-D view goes to the assembly tree (picks, selection) and then to
        /// the open command panel; with none open, to the assembly tree's menu and to the layout
        /// tree's menu.
        /// </summary>
        public void MouseReleaseEvent(ButtonData data)
        {
            GetAssembleTree().MouseRelease(data);
            if (docking.IsBussy())
            {
                GetAssembleTree().UpdateSelectNode(data);
                docking.OtherCmdUIMouseReleaseEvent(data);
                return;
            }
            if (ribbon.IsBussy()) return;
            GetAssembleTree().UpdateSelectNode(data);
            ContextEntityManager.Instance.ShowRightMenu(data);
        }

        public void ShowProgressBar(bool show, bool show_stop = false)
        {
            if (show)
            {
                m_progress.Show_BtnStop(show_stop);
                m_progress.StartProgress();
            }
            else
            {
                m_progress.EndProgress();
                m_progress.Completed();
            }
        }

        public void UpdateProgress(string title, int value, string text)
        {
            m_progress.UpdateInfo(title, value, text);
        }

        /// <summary>
        /// Runs the work off the UI thread with the progress dialog shown.
        /// </summary>
        public async Task ThreadAction(Action action, bool show_stop = true)
        {
            ShowProgressBar(true, show_stop);
            try
            {
                await Task.Run(action);
            }
            catch (Exception e)
            {
                LogListViewer.LogTryExceptionMessage(e);
            }
            finally
            {
                ShowProgressBar(false);
            }
        }

        /// <summary>
        /// Runs the work off the UI thread, then completed on it. With wait the call returns only
        /// when both are done, the UI still being served meanwhile.
        /// </summary>
        public void ThreadActionNoProgress(Action work, Action completed = null, bool wait = true)
        {
            Task done = Task.Run(work).ContinueWith(t =>
            {
                if (t.IsFaulted) LogListViewer.LogTryExceptionMessage(t.Exception.InnerException);
                completed?.Invoke();
            }, TaskScheduler.FromCurrentSynchronizationContext());
            if (wait)
            {
                DispatcherFrame frame = new DispatcherFrame();
                done.ContinueWith(t => frame.Continue = false);
                Dispatcher.PushFrame(frame);
            }
        }

        /// <summary>
        /// As ThreadActionNoProgress, with the window locked until the work is done.
        /// </summary>
        public void ThreadActionNoProgressAndUiLimited(Action work, Action completed = null, bool wait = true)
        {
            IsEnabled = false;
            ThreadActionNoProgress(work, () =>
            {
                IsEnabled = true;
                completed?.Invoke();
            }, wait);
        }
    }
}
