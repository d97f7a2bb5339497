/*
 * Hosts one SystemCmdEditor tab for each entry in the current system's SystemList, built when the
 * window loads and keyed by the entry's SystemID. The constructor registers the window as the
 * static Instance and turns CAM UI updates on, and a successful close undoes both. While the
 * static ui_state is false, closing is refused. Otherwise every editor writes its parameters back
 * and PathCmd.CmdCommit runs once for all of them.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenlaRia
{
    /// <summary>
    /// InterruptForm.xaml 的交互逻辑
    /// </summary>
    public partial class InterruptForm : Window
    {
        public static InterruptForm Instance
        {
            get;
            private set;
        }
        /// <summary>
        /// Holds one editor per SystemID; Dictionary.Add throws if SystemList repeats an ID.
        /// </summary>
        Dictionary<ulong, SystemCmdEditor> m_editor_list = new Dictionary<ulong, SystemCmdEditor>();

        public InterruptForm()
        {
            InitializeComponent();
            Width = 800;
            Height = 500;
            ShowInTaskbar = false;
            Topmost = true;//设计窗口在最上层
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Loaded += new RoutedEventHandler(InterruptForm_Loaded);
            // Read once here; UpdateCmds needs it to hold a SystemList array whose items each
            // carry a ulong SystemID.
            m_JObject = ContextEntityManager.Instance.GetCurrentSystem();
            Instance = this;

            CAMFormView.Instance.SetNeedUpdateCamUi(true);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Owner = MainWindow.Instance;
            this.Name = "InterruptForm";
        }

        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {

        }

        private void InterruptForm_Loaded(object sender, RoutedEventArgs e)
        {
            // The tip is cleared after the tabs are built, so messages the editors raise while
            // loading do not stay on screen.
            UpdateCmds();
            m_tip.Content = "";
        }

        public static List<string> s_cmd_presuffix = new List<string> { "MoveJ", "Delay", "MoveJR", "MoveL", "MoveLR" };
        JObject m_JObject;

        private void CreateSysItem(ulong hash,string name)
        {
            TabItem item = new TabItem();
            item.IsSelected = true;
            item.Header = name;
            var systemeditor = new SystemCmdEditor(hash);
            // This is set before EditorLoaded and UpdateCmds, so errors they report already reach
            // m_tip.
            systemeditor.m_error_tip_action = UpdateErrorMes;
            systemeditor.EditorLoaded();
            systemeditor.UpdateCmds();

            item.Content = systemeditor;
            m_editor_list.Add(hash, systemeditor);
            panel.Items.Add(item);
        }

        private void UpdateCmds()
        {
            JObject data = new JObject();
            Proxyer.Instance.BeginCmd(CommandType.kCAMCmd);
            for (int i = 0; i < m_JObject["SystemList"].Count(); i++)
            {
                JObject system_item = m_JObject["SystemList"][i] as JObject;
                ulong hash = (ulong)system_item["SystemID"];
                // Tab titles are numbered from 1 by list position; for example, the entry at i = 2
                // is titled 系统3.
                System.String sys_name = $"系统{i + 1}";
                CreateSysItem(hash, sys_name);
            }


            // Every new tab sets IsSelected, which leaves the last one selected, so selection is
            // moved back to the first tab.
            panel.SelectedIndex = 0;
        }
        
        void UpdateErrorMes(string s)
        {
            m_tip.Content = s;
        }

        protected override void OnClosing(CancelEventArgs e)
        {

            // ui_state is static, so SetEnbled(false) on any instance blocks closing until
            // SetEnbled(true) is called.
            if (!ui_state)
            {
                e.Cancel = true;
                LogListViewer.Instance.AddLogToBackServerAndInfoMessageBox("完成编译仿真才能正常退出","");
            }
            else
            {
                foreach (var item in m_editor_list)
                {
                    item.Value.ApplyParaToBack();
                }
                PathCmd.CmdCommit();
                // Cleared only on a successful close, so Instance stays set while a close is
                // refused.
                Instance = null;
                //关闭编辑窗口的时候 树就要显示所有的cmd产生的节点
                CAMFormView.Instance.SetNeedUpdateCamUi(false);

                
            }
        }

        public static bool ui_state = true;
        public void SetEnbled(bool flag)
        {
            ui_state = flag;
            if (ui_state)
                tab_enble.Visibility = Visibility.Collapsed;
            else tab_enble.Visibility = Visibility.Visible;

        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through OnClosing, so this button is subject to the same ui_state
            // check.
            this.Close();
        }
    }
}
