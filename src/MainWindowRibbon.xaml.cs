/*
 * Ribbon control that drives the application's top-level commands. It imports and exports
 * mechanism, layout and work-path packages through Proxyer commands. It switches the right-hand
 * panel between configuration and CAM modes, and runs a modal "state bar" used while measuring,
 * simulating or checking collisions. A static Instance is set in the constructor. Four child
 * windows are created once and closed in ShutDown. The enabled state of the update_context and
 * plan_group groups comes from _stateMode and the backend's "HasRobotSystem" app data. Long
 * package loads run on Task.Run, then the scene is synchronized and "Commit" is sent.
 */
using Fluent;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using tainicom.TreeViewEx;
using MenuItem = Fluent.MenuItem;
using ToggleButton = Fluent.ToggleButton;

namespace ZenlaRia
{
    /// <summary>
    /// MenuRibbon.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindowRibbon : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed ribbon. It is assigned in the constructor, so it
        /// stays null until one has been created.
        /// </summary>
        public static MainWindowRibbon Instance { get; private set; }

        /// <summary>
        /// Which right-hand panel is active. OpenForm maps kConfig to the "Config" panel and kCam
        /// to "CAM", and sends the matching Mode (0 or 1) with "SetConfigMode".
        /// </summary>
        public enum FormState
        {
            kConfig = 0,
            kCam = 1,
        }

        /// <summary>
        /// Changed only by OpenForm, and only when the panel switch succeeds, so it starts as kCam
        /// even before any panel has been opened.
        /// </summary>
        public FormState m_form_state = FormState.kCam;

        /// <summary>
        /// The four child windows below are built once in the constructor, reused on every open,
        /// and closed together in ShutDown.
        /// </summary>
        ParameterForm m_para = null;

        AboutForm m_about = null;

        toolkit.MultiLinePlot m_plot = null;
        FrmGenerateNozzle m_frm = null;

        /// <summary>
        /// When false, UpdateMenuItemState disables update_context and plan_group. DisableMenuItem
        /// stores the inverse of its argument here, and EnableRibbon stores its argument directly.
        /// </summary>
        bool _stateMode = true;

        public MainWindowRibbon()
        {
            InitializeComponent();
            Instance = this;
            m_para = new ParameterForm();
            m_about = new AboutForm();
            m_frm = new FrmGenerateNozzle();
            m_plot = new toolkit.MultiLinePlot();
            // Both groups start disabled until the first UpdateMenuItemState call works out their
            // real state.
            update_context.IsEnabled = false;
            plan_group.IsEnabled = false;
        }
        /// <summary>
        /// Refreshes the enabled state of the two groups without switching panels.
        /// </summary>
        public void TimmerUpdate()
        {
            UpdateMenuItemState();
        }
        /// <summary>
        /// A request for true while disconnected is ignored entirely. Otherwise the groups are
        /// refreshed and the panel is switched: true opens CAM and shows the "layout" left form,
        /// false opens Config. For example, reset-all passes false and always lands on Config.
        /// </summary>
        public void UpdateMenuItemState(bool state)
        {
            if ((state == true && !MainWindow.IsConnected))
            {
                //do nothing..
            }
            else
            {
                UpdateMenuItemState();
                if (state)
                {
                    OpenForm(FormState.kCam);
                    MainWindowDocking.Instance.updateLeftForm("layout");

                }
                else
                {
                    OpenForm(FormState.kConfig);
                }
            }
        }
        /// <summary>
        /// With _stateMode true, update_context is always enabled, while plan_group is enabled only
        /// when the backend reports a robot system.
        /// </summary>
        public void UpdateMenuItemState()
        {
            if (_stateMode == false)
            {
                update_context.IsEnabled = _stateMode;
                plan_group.IsEnabled = _stateMode;
            }
            else
            {
                bool pathSystemCnt = false;
                // The pattern match covers a null or non-JObject reply, in which case plan_group
                // stays disabled.
                if (Proxyer.Instance.GetAppData("HasRobotSystem") is JObject data)
                {
                    // The explicit cast requires the "HasRobotSystem" key to hold a boolean value.
                    pathSystemCnt = (bool)data["HasRobotSystem"];
                }

                update_context.IsEnabled = true;
                plan_group.IsEnabled = pathSystemCnt;
            }
        }
        public void ShutDown()
        {
            m_para.Close();
            m_about.Close();
            m_frm.Close();
            m_plot.Close();
        }
        public AboutForm GetAboutForm()
        {
            return m_about;
        }

        public toolkit.MultiLinePlot GetMultiLinePlot()
        {
            return m_plot;
        }

        #region ModelData
        private void Button_Click_ImportModel(object sender, RoutedEventArgs e)
        {
            MainWindowDocking.Viewer.ImportModel();
        }

        private void Button_Import_MechanismPkg(object sender, RoutedEventArgs e)
        {
            Utility.OnLoadLayoutContext();
        }

        /// <summary>
        /// Exports the whole assembly containing the selected tree node, not just the node itself.
        /// Without a selection the click does nothing.
        /// </summary>
        private void Button_Export_MechanismPkg(object sender, RoutedEventArgs e)
        {
            var selectedTreeItem = AssembleTree.CurrentNode;
            if (selectedTreeItem == null) return;


            // Walking up to the root means selecting any child part still exports its complete
            // mechanism, identified by the root's ID.
            Node_Assemble selectedTreeAssembleItem = selectedTreeItem.GetRootNode();

            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog()
            {
                Filter = "ZenlaRia Context Package (*.hzmpkg)|*.hzmpkg",
            };
            var ret = dlg.ShowDialog();

            if (ret == System.Windows.Forms.DialogResult.OK)
            {


                string path = dlg.FileName;
                // Guards against an OK result that still carries an empty file name.
                if (path.Length == 0)
                {

                    return;
                }

                JObject aNode = new JObject
                {
                    ["path"] = path,
                    ["ID"] = selectedTreeAssembleItem.ID
                };
                // Success is logged only when Utility.ExportEntityModel reports true; a failed
                // export leaves no log entry here.
                if (Utility.ExportEntityModel(aNode))
                {    
                    string msg = "成功导出装置到：" + path;
                    MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.info, msg);
                }
            }
        }

        private void Button_Click_SaveModel(object sender, RoutedEventArgs e)
        {
            MainWindowDocking.Viewer.ExportModel();
        }


        void Button_Click_OpenWorkPiece(object sender, RoutedEventArgs e)
        {
            MainWindowDocking.Instance.OpenCommandPanel("Workpiece", null);
            // Puts the assemble tree back into its default form, which reset-all checks before it
            // will clear the scene.
            MainWindow.Instance.GetAssembleTree().SetCurForm(AssembleTree.FormType.kDefault);
        }
        void Button_Click_OpenAssemble(object sender, RoutedEventArgs e)
        {
            MainWindowDocking.Instance.updateRightForm("assemble");
        }


        /// <summary>
        /// The scene is cleared only while the tree is in its default form. The switch to Config
        /// mode happens either way, even if the user cancels the deletion.
        /// </summary>
        private void MenuItem_Click_ResetAll(object sender, RoutedEventArgs e)
        {
            if (MainWindowDocking.Instance.GetAssembleTree().IsCurForm(AssembleTree.FormType.kDefault) == true)
            {
                DeleteAll();
            }
            UpdateMenuItemState(false);
        }

        /// <summary>
        /// Returns false when the user cancels the confirmation or the backend reset fails. The
        /// confirmation appears only if layout models exist, so an empty scene is reset without
        /// asking.
        /// </summary>
        public bool DeleteAll()
        {
            

            if (MainWindowDocking.Instance.GetAssembleTree().GetLayoutModels().Count > 0 )
            {
                MessageBoxResult mr = System.Windows.MessageBox.Show("是否清空当前场景并新建", "文件", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (mr != MessageBoxResult.OK)
                {
                    return false;
                }
            }

            // Local views are cleared only after the backend reset succeeds, which keeps the tree,
            // entity manager and CAM view in step with the backend.
            if (Proxyer.GetProxy().ResetAllContext() == true)
            {
                MainWindowDocking.Instance.GetAssembleTree().ClearAllTreeNode();
                ContextEntityManager.Instance.ClearAllNode();
                CAMFormView.Instance.ClearAll();
                MainWindow.GetInstance().SetLayoutName("空");
                return true;
            }
            return false;
        }
        public void DeleteAllPath()
        {
            // The entity manager returns what it removed, and the tree uses that value to drop the
            // matching workpiece models, so these two calls must run in this order.
            var path = ContextEntityManager.Instance.ClearAllWorkpieceNode();
            MainWindowDocking.Instance.GetAssembleTree().ClearAllWorkpieceMdl(path);
        }
        private void Button_Click_Delete(object sender, RoutedEventArgs e)
        {
            MainWindowDocking.Instance.GetAssembleTree().DeleteRootModel();
        }
        private void ButtonAbout_Click(object sender, RoutedEventArgs e)
        {
            m_about.ShowWindows();
        }
        private void Button_Click_Visible(object sender, RoutedEventArgs e)
        {
            m_plot.Show();
        }
        public void SetAboutPara(JObject json)
        {
            m_about.SetPara(json);
        }
        public void UpdateWindowsState(JObject data)
        {
            m_about.UpdateWindowsState(data);
        }
        public void ActivedAbnormal(JObject data)
        {
            m_about.ActivedAbnormal(data);
        }
        #endregion
        #region 场景 & 机构树
        /// <summary>
        /// The success message is logged whatever SynchronContext returns. The result then picks
        /// the panel: true goes to CAM if connected, false goes to Config.
        /// </summary>
        private void Button_Click_SycContext(object sender, RoutedEventArgs e)
        {
            var ret = MainWindow.GetInstance().SynchronContext();
            MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.info, "模型数据同步成功");
            UpdateMenuItemState(ret);
        }
        #endregion
        #region 切换窗口
        private void Button_Click_Layout(object sender, RoutedEventArgs e)
        {
            MainWindowDocking.Instance.updateLeftForm("layout");

        }

        void MenuItem_Click_LayoutLib(object sender, RoutedEventArgs e)
        {
            MainWindowDocking.Instance.updateLeftForm("MechanismLib");
        }

        /// <summary>
        /// Export_Layout is started without awaiting it, so the click handler returns while the
        /// export is still running.
        /// </summary>
        private void Button_Export_Layout(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog Dialog = new System.Windows.Forms.SaveFileDialog();
            Dialog.Filter = "ZenlaRia Layout Package (*.hzpkg)|*.hzpkg";
            System.Windows.Forms.DialogResult result = Dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string path = Dialog.FileName;
                Export_Layout(path);
            }
        }
        private void Button_Import_Layout(object sender, RoutedEventArgs e)
        {
            //打开文件
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "ZenlaRia Context Package (*.hzpkg)|*.hzpkg",
            };
            System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                //获取打开的文件所在路径
                string path = openFileDialog.FileName;

                Import_Layout(path);
            }
        }

        /// <summary>
        /// An empty path skips everything and still returns true. False is returned only when
        /// DeleteAll is cancelled or fails. A failed load or a tree parse error still returns true.
        /// </summary>
        public async Task<bool> Import_Layout(string path)
        {
            if (path != "")
            {
                /*先清空之前的场景*/
                if (DeleteAll() == false)
                {
                    return false;
                }
                // The progress bar stays up across the await and is hidden after the load
                // finishes, whether the load succeeded or not.
                MainWindow.GetInstance().ShowProgressBar(true, false);
                JObject aNode = new JObject
                {
                    ["path"] = path
                };

                Proxyer.Instance.BeginCmd(CommandType.kContextCmd);
                JObject layout = null;
                // The blocking load runs on a worker thread so the WPF UI stays responsive. The
                // continuation resumes on the UI thread, where the tree is then updated.
                await Task.Run(() => layout = Proxyer.Instance.SetAndGetCmdParam("LoadLayout", aNode.ToString()));

                if (layout != null)
                {
                    try
                    {
                        MainWindow.GetInstance().UpdateProgress("", 90, "");
                        // Rebuilds the assemble tree from the JSON the backend returns. A parse
                        // failure is only logged, and the rest of the import continues.
                        if (MainWindow.GetInstance().GetAssembleTree().UpdateItemNOdeFromLayoutJson(layout) == false)
                        {
                            MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.err, "界面数据解析失败");
                        }
                        else
                        {
                            MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.info, "导入成功");
                            MainWindow.GetInstance().SetLayoutName(Path.GetFileName(path)); 
                        }

                        MainWindow.GetInstance().UpdateProgress("", 100, "");
                        // Switches to the CAM panel only after a non-null layout was processed
                        // without throwing.
                        UpdateMenuItemState(true);
                    }
                    catch(Exception ex)
                    {
                        // Exceptions from the tree update are logged and swallowed, so the cleanup
                        // steps below still run.
                        LogListViewer.LogTryExceptionMessage(ex);
                    }
                    
                }


                // These steps run even when the load returned null: reset the view, hide the
                // progress bar, resynchronize the scene and send "Commit".
                Proxyer.GetProxy().SetDefaultView();
                MainWindow.GetInstance().ShowProgressBar(false, false);
                MainWindow.GetInstance().SynchronContext();
                Proxyer.Instance.SetCmdParam("Commit", "");
            }
            return true;
        }

        /// <summary>
        /// An empty path does nothing. The method always returns true, whatever the backend does
        /// with the export.
        /// </summary>
        public async Task<bool> Export_Layout(string path)
        {
            if (path.Length != 0)
            {
                MainWindow.GetInstance().ShowProgressBar(true,false);
                JObject aNode = new JObject();
                aNode["path"] = path;
                // Any existing file at the target path is deleted first, so the backend writes
                // into an empty location.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                Proxyer.Instance.BeginCmd(CommandType.kContextCmd);
                await Task.Run(() => Proxyer.Instance.SetCmdParam("ExportLayout", aNode.ToString()));
                MainWindow.GetInstance().ShowProgressBar(false, false);
            }
            return true;

        }
        private void Button_Click_CAMUI(object sender, RoutedEventArgs e)
        {
            OpenForm(FormState.kCam);
        }

        /// <summary>
        /// Returns whatever updateRightForm returns. The recorded form state, the tree re-enable
        /// and the backend mode change all happen only when that panel switch succeeds.
        /// </summary>
        public bool OpenForm(FormState name)
        {

            string panel_name = "";
            switch (name)
            {
                case FormState.kConfig:
                    panel_name = "Config";
                    break;
                case FormState.kCam:
                    panel_name = "CAM";
                    break;
            }

            bool ret = MainWindowDocking.Instance.updateRightForm(panel_name);
            if (ret == true)
            {
                /*记录当前界面状体*/
                m_form_state = name;
                // Re-enables the assemble tree UI on every successful panel change.
                AssembleTree.Instance.SetUiDisable(false);
                LogListViewer.Instance.AddLogToBackServer(LoggerLevel.trace, "切换场景状态中..");

                // Setting a member on a dynamic JObject adds a JSON property, so Config sends
                // {"Mode":0} and CAM sends {"Mode":1}.
                dynamic aParam = new JObject();
                if (name == FormState.kConfig)
                {
                    aParam.Mode = 0;
                    Proxyer.GetProxy().SetAppData("SetConfigMode", aParam.ToString());
                    LogListViewer.Instance.AddLogToBackServer(LoggerLevel.trace, "已切换为配置模式");
                }
                else if (name == FormState.kCam)
                {
                    aParam.Mode = 1;
                    Proxyer.GetProxy().SetAppData("SetConfigMode", aParam.ToString());
                    LogListViewer.Instance.AddLogToBackServer(LoggerLevel.trace, "已切换为刀路规划模式");
                }
            }
            return ret;

        }
        #endregion

        private void Button_Click_Config(object sender, RoutedEventArgs e)
        {
            OpenForm(FormState.kConfig);
        }

        private void Button_Click_Test(object sender, RoutedEventArgs e)
        {

            Proxyer.GetProxy().TestCmd();
        }

        /// <summary>
        /// Runs the check synchronously on the UI thread. The state bar appears only when the
        /// reply's "result" is true, and ShowStateBar(1) hides Cancel so only Commit can close it.
        /// </summary>
        private void Button_Click_CheckCollision(object sender, RoutedEventArgs e)
        {
            var ret = Proxyer.Instance.SetAndGetCmdParam("CheckCollision", "");
            if (ret != null)
            {
                if ((bool)ret["result"])
                {
                    ShowStateBar(1);
                }

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Ignored while disconnected. Disabling turns off advanceTab and every baseTab group
        /// except stateBar, so Commit and Cancel stay usable. The stored _stateMode also affects
        /// the next UpdateMenuItemState.
        /// </summary>
        public void DisableMenuItem(bool disable)
        {
            if (!MainWindow.IsConnected)
                return;
            _stateMode = !disable;
            advanceTab.IsEnabled = !disable;
            foreach (var i in baseTab.Groups)
            {
                if (i != stateBar)
                {
                    i.IsEnabled = !disable;
                }
            }

        }
        /// <summary>
        /// Changes only ribbon_group and _stateMode. update_context and plan_group follow the new
        /// mode at the next UpdateMenuItemState call.
        /// </summary>
        public void EnableRibbon(bool state)
        {
            ribbon_group.IsEnabled = state;
            _stateMode = state;
        }

        /// <summary>
        /// Ignored while disconnected. A state of -1 leaves the bar hidden, 1 shows it without
        /// Cancel, and any other value shows both buttons. In every accepted case the base tab is
        /// selected and the other views are disabled.
        /// </summary>
        public void ShowStateBar(int state)
        {
          if (!MainWindow.IsConnected)
                return;
            if (state != -1)
            {
                stateBar.Visibility = Visibility.Visible;
                cancel_btn.Visibility = state == 1 ? Visibility.Collapsed : Visibility.Visible;

            }
            baseTab.IsSelected = true;
          
            MainWindow.GetInstance().DisableExceptView(true);
            MainWindowDocking.Instance.DisableLeftStateBar(true);
        }

        /// <summary>
        /// Busy means the state bar is showing, or advanceTab has been disabled by
        /// DisableMenuItem(true).
        /// </summary>
        public bool IsBussy()
        {
            if (stateBar.Visibility == Visibility.Visible)
                return true;
            if (advanceTab.IsEnabled == false)
                return true;
            return false;
        }
        public bool IsStateBarStated()
        {
            return stateBar.Visibility == Visibility.Visible ? true : false;
        }
        /// <summary>
        /// Commit and Cancel both end in RecoverState, which undoes what ShowStateBar set up.
        /// </summary>
        private void ButtonCommit_Click(object sender, RoutedEventArgs e)
        {

            PathCmd.StateCommit();
            RecoverState();

        }
        private void ButtonCancle_Click(object sender, RoutedEventArgs e)
        {
            CancleState();
        }

        public void CancleState()
        {
            PathCmd.StateCancel();
            RecoverState();
        }
        /// <summary>
        /// Reverses ShowStateBar and the state commands: re-enables the other views, closes the
        /// simulator popup, restores viewer clicks and move mode, resets docking state, and hides
        /// the bar.
        /// </summary>
        public void RecoverState()
        {
            MainWindow.GetInstance().DisableExceptView(false);
            MainWindowDocking.Instance.PopupSimulatorPanelClose();
            MainWindowDocking.Viewer.ClickValid = true;
            MainWindowDocking.Viewer.SetMoveCmdState(false);
            MainWindowDocking.Instance.InitialAllState();
            CAMFormView.Instance.SetNeedUpdateCamUi(false);
            stateBar.Visibility = Visibility.Collapsed;
        }

        private void Button_Click_Mesure(object sender, RoutedEventArgs e)
        {
            // The bar is shown only if the backend accepted the measuring state; otherwise the
            // click has no visible effect.
            if (!Proxyer.Instance.BeginContextState(AppStateType.kMesureState))
            {
                return;
            }
            ShowStateBar(1);
        }

        private void Button_SimulatorForm(object sender, RoutedEventArgs e)
        {
            if (!Proxyer.Instance.BeginContextState(AppStateType.kSimulatorState))
            {
                return;
            }

            // The popup opened here is closed again by RecoverState when the state is committed or
            // cancelled.
            MainWindowDocking.Instance.PopupSimulatorPanel();
            ShowStateBar(1);
        }

        private void Button_PlanAll(object sender, RoutedEventArgs e)
        {

            // The parameter send is handed to MainWindow.ThreadAction instead of being run inline
            // on the click.
            Proxyer.Instance.BeginCmd(CommandType.kAutoPlanCmd);
            MainWindow.GetInstance().ThreadAction(() => Proxyer.Instance.SetCmdParam("AutoPlanAllPath", ""));

        }

        #region 渲染模式设置
        /// <summary>
        /// Keeps exactly one selection mode checked. An item that arrives unchecked is re-checked
        /// and nothing else changes. SetSelection checks its item first so it passes this test.
        /// </summary>
        private void UpdateSelectItem(MenuItem btn)
        {
            if (btn == null) return;
            if(btn.IsChecked == false)
            {
                btn.IsChecked = true;
                return;
            }
            foreach (var item in btn_selections.Items)
            {
                (item as MenuItem).IsChecked = false;
            }
            btn.IsChecked = true;
            btn_select.Header = btn.Header;
            // A new Image is built from the same Source because a WPF element can have only one
            // visual parent and cannot be shared with the menu item.
            Image icon = new Image();
            icon.Source = ((Image)btn.Icon).Source;
            RenderOptions.SetBitmapScalingMode(icon, BitmapScalingMode.HighQuality);
            btn_select.Icon = icon;
            // The item's Tag is converted to an int and sent to the backend as the selection mode.
            Proxyer.GetProxy().SetSelection(Convert.ToInt32(btn.Tag));
            LogListViewer.Instance.AddLogToBackServer(LoggerLevel.trace, "切换到"+btn_select.Header+"模式");
        }
        private void Selection_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem button = sender as MenuItem;
            UpdateSelectItem(button);

        }

        /// <summary>
        /// Out-of-range indices are ignored. SetDefaultSelection uses index 0, which selects the
        /// first item.
        /// </summary>
        public void SetSelection(int index)
        {
            if (index < 0 || index >= btn_selections.Items.Count)
                return;

            MenuItem button = btn_selections.Items[index] as MenuItem;
            button.IsChecked = true;

            UpdateSelectItem(button);
        }
        public void SetDefaultSelection()
        {
            SetSelection(0);
        }
        #endregion

        /// <summary>
        /// Always returns true, and does nothing for an empty path. Unlike Import_Layout, it
        /// neither renames the layout nor changes the menu state.
        /// </summary>
        public async Task<bool> ImportPath(string path)
        {
            if (path != "")
            {
                /*先清空之前的场景*/
                MainWindow.GetInstance().ShowProgressBar(true, false);
                // Unlike a layout import, only the workpieces are cleared and no confirmation is
                // asked, so the mechanism scene is kept.
                DeleteAllPath();
                JObject aNode = new JObject
                {
                    ["path"] = path
                };

                Proxyer.Instance.BeginCmd(CommandType.kContextCmd);
                JObject layout = null;
                await Task.Run(() => layout = Proxyer.Instance.SetAndGetCmdParam("LoadWorkPath", aNode.ToString()));

                if (layout != null)
                {
                    try
                    {
                        MainWindow.GetInstance().UpdateProgress("", 90, "");
                        if (MainWindow.GetInstance().GetAssembleTree().UpdateItemNOdeFromLayoutJson(layout) == false)
                        {
                            MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.err, "界面数据解析失败");
                        }
                        else
                        {
                            MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.info, "导入成功");
                        }

                        MainWindow.GetInstance().UpdateProgress("", 100, "");
                    }
                    catch (Exception ex)
                    {
                        LogListViewer.LogTryExceptionMessage(ex);
                    }

                }
                // The scene is synchronized and the view reset even when the load returned null.
                // "Commit" is sent afterwards, as in Import_Layout.
                MainWindow.GetInstance().SynchronContext();
                Proxyer.GetProxy().SetDefaultView();
                MainWindow.GetInstance().ShowProgressBar(false, false);
                Proxyer.Instance.SetCmdParam("Commit", "");
            }
            return true;
        }


        private void Button_Click_ImportPath(object sender, RoutedEventArgs e)
        {
            //打开文件
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "ZenlaRia Workpath Package (*.hzwpkg)|*.hzwpkg",
            };
            System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                //获取打开的文件所在路径
                string path = openFileDialog.FileName;
                ImportPath(path);
            }
        }
        /// <summary>
        /// Unlike Export_Layout, the export runs synchronously on the UI thread and shows no
        /// progress bar.
        /// </summary>
        private void Button_Click_ExportPath(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog Dialog = new System.Windows.Forms.SaveFileDialog();
            Dialog.Filter = "ZenlaRia Workpath Package (*.hzwpkg)|*.hzwpkg";
            System.Windows.Forms.DialogResult result = Dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string path = Dialog.FileName;
                if (path.Length == 0)
                {
                    return;
                }

                JObject aNode = new JObject();
                aNode["path"] = path;
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                Proxyer.Instance.BeginCmd(CommandType.kContextCmd);
                Proxyer.Instance.SetCmdParam("ExportWorkPath", aNode.ToString());
            }
        }

        /// <summary>
        /// Each top-level item in btn_path stands for a command id counting up from
        /// Commands.kfacePath. Non-MenuItem entries still advance the counter so positions stay
        /// aligned: the third item gets kfacePath + 2. Every submenu is rebuilt from the nodes
        /// whose Type is 1.
        /// </summary>
        public void UpdatePlanSystem(List<JObject> node)
        {
            if (node == null) return;
            int i = (int)Commands.kfacePath;
            foreach (var btn in btn_path.Items)
            {
                MenuItem submenu = btn as MenuItem;
                if (submenu == null) { i++; continue; }
                submenu.Items.Clear();
                for (int j = 0; j < node.Count; j++)
                {
                    // Null entries in the list are skipped; a null list returns before any menu is
                    // touched.
                    if (node[j] == null) continue;
                    if ((int)node[j]["Type"] == 1)
                    {
                        MenuItem button = new MenuItem
                        {
                            Header = node[j]["Name"].ToString(),
                            Tag = new JObject(node[j]),
                        };
                        (button.Tag as JObject)["CmdType"] = i;
                        button.Click += OpenFacePlanForm;
                        submenu.Items.Add(button);
                    }
                }
                i++;
            }

        }
        /*刀路规划【喷涂，焊接，抛光，切割】*/
        private void OpenFacePlanForm(object sender, RoutedEventArgs e)
        {
            // The tag is copied again, so adding SystemID, taken from HashID, never alters the
            // stored tag.
            MenuItem button = sender as MenuItem;
            if (button != null)
            {
                JObject node = new JObject(button.Tag as JObject);
                node["SystemID"] = node["HashID"];
                PathCmd.ExcumentPathCmd(node);
            }
        }

        void InitialTools()
        {
        }

        private void cmb_tools_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmb_tools == null)
            {
                return;
            }
        }

        private void cmb_sys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ParameterClick(object sender, RoutedEventArgs e)
        {
            m_para.OpenForm();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {


        }

        private void Button_CAMPath(object sender, RoutedEventArgs e)
        {
            MainWindowDocking.Instance.OpenCommandPanel("CAMFile", null);
        }

        private void Button_Click_CreateWeldGun(object sender, RoutedEventArgs e)
        {
            OpenWeldGunEditForm(false);
        }

        /// <summary>
        /// With edit true, the window opens on the given JObject. Otherwise a blank window opens
        /// and js is ignored.
        /// </summary>
        public void OpenWeldGunEditForm(bool edit = false, JObject js = null)
        {
            if (edit)
            {
                m_frm.ShowEditWindow(js);
            }
            else
            {
                m_frm.ShowWindow();
            }
        }

        void ButtonInteruptClick(object sender, RoutedEventArgs e)
        {
            InterruptForm window = new InterruptForm();
            // Passing true switches to the CAM panel before the interrupt window is shown, unless
            // the app is disconnected.
            UpdateMenuItemState(true);
            window.Show();
        }

        private void Button_Click_CreateNew(object sender, RoutedEventArgs e)
        {
           
            Utility.CreateNewModel();
        }

        /// <summary>
        /// Applies the same one-checked-item rule as UpdateSelectItem, but to the render_list
        /// toggle buttons. The button's DataContext becomes the Mode sent under "RenderMode", for
        /// example {"Mode":2}.
        /// </summary>
        void Button_Click_Render(object sender, RoutedEventArgs e)
        {
            ToggleButton button = (ToggleButton)sender;
            if (button == null) return;
            if (button.IsChecked.Value == false)
            {
                button.IsChecked = true;
                return;
            }
            foreach (var item in render_list.Items)
            {
                (item as ToggleButton).IsChecked = false;
            }
            button.IsChecked = true;

            JObject mode = new JObject();
            mode["Mode"] = Convert.ToInt32(button.DataContext);
            Proxyer.Instance.SetAppData("RenderMode", mode.ToString());

        }

        void Button_Click_CreateCadModel(object sender, RoutedEventArgs e)
        {
            LeftFormManager.Instance.OPenForm("CADBaseModel");
        }
    }
}
