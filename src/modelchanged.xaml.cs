/*
 * Edits the placement of the selected assembly node, or of its root model, by sending JSON
 * commands to the backend through Proxyer. six_form raises location edits, base changes and delta
 * moves, and each is turned into a command that carries ID and Part from GetCurrentNodeJson. The
 * Combox_move_type index picks the drag mode. Mode 0 uses the delta fields, any other mode starts
 * a 0.2 s timer that copies the backend transform into six_form, and mode 2 also shows the
 * coincide controls. m_click_count follows a coincide pick: -1 is idle, 0 comes after a coincide
 * button, and 1 comes once the backend reports the first selection.
 */
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using tainicom.TreeViewEx;
using System;
using System.Windows.Threading;

namespace ZenlaRia
{
    /// <summary>
    /// ModelChanged.xaml 的交互逻辑
    /// </summary>
    public partial class ModelChanged : UserControl, IBaseForm
    {
        DispatcherTimer m_timer;

        /// <summary>
        /// Set to 0 by CoincideWIthOtherFace and to 1 by MouseRelease; only InitialAllState puts it
        /// back to -1.
        /// </summary>
        int m_click_count = -1;
        public ModelChanged()
        {
            InitializeComponent();
            six_form.OnChangeLocation += ChangeLocation;
            six_form.OnMoveModeChanged += MoveModeChanged;
            six_form.OnClickApply += DeltaMove;
            GBox_model_changed.Children.Add(six_form.GetDeltaUi());
            m_timer = new DispatcherTimer();
            // 2,000,000 ticks of 100 ns is 0.2 s, so while the timer runs the transform is polled
            // five times a second.
            m_timer.Interval = new TimeSpan(2000000);//100纳秒为单位
            m_timer.Tick += new EventHandler(TimerTimer);
        }

        ~ModelChanged()
        {
            m_timer.Stop();
        }

        private void TimerTimer(object sender, EventArgs e)
        {
            UpdateSixTrsf();
        }

        private void UpdateSixTrsf()
        {
            var six_res = Proxyer.Instance.GetCmdParam("GetSixTrsf", "");
            // A null SixTrsf means the backend has no picked model; the fields stay as they are.
            if (six_res != null && six_res["SixTrsf"] is JArray six_trsf)
            {
                six_form.SetLocationByJson(six_trsf);
            }
        }

        void DeltaMove(JObject data)
        {
            if (data == null)
                return;

            // Without a current node nothing is sent, and the delta from six_form is dropped.
            var nodeobj = GetCurrentNodeJson();
            if (nodeobj == null)
                return;

            // Merges the node identity with the delta, so the DeltaMove request names the part to
            // move.
            Utility.MergeJObjects(data, nodeobj);

            var res = Proxyer.Instance.SetAndGetCmdParam("DeltaMove", data.ToString());
            if (res != null)
            {
                // Covers both a missing key and an explicit JSON null; either means no model is
                // picked, so the user is asked to click one.
                if (res["SixTrsf"] is null || res["SixTrsf"].Type == JTokenType.Null)
                { 
                    LogListViewer.Instance.AddLogToBackServerAndInfoMessageBox("请鼠标点选模型后操作", "");
                }
                else
                {
                    // The fields are refreshed from the reply rather than from the values entered
                    // locally.
                    six_form.SetLocationByJson((JArray)res["SixTrsf"]);
                }
            }
        }

        void MoveModeChanged(int select)
        {
            var nodeobj = GetCurrentNodeJson();
            if (nodeobj == null)
                return;
            nodeobj["Base"] = select;
            Proxyer.Instance.SetCmdParam("ChangeMoveBase", nodeobj.ToString());
        }

        JObject GetCurrentNodeJson()
        {
            JObject nodeobj = new JObject();
            Node_Assemble node = AssembleTree.CurrentNode;
            // Index 0 targets the whole model, so the picked node is replaced by its root model;
            // any other index keeps the picked node.
            if (node == null) return null;
            if (Combox_modelType.SelectedIndex == 0)
            {
                node = node.rootModelNode;
            }

            // ID always comes from rootModelNode of the chosen node, while Part is the chosen
            // node's own m_hash_index.
            nodeobj["ID"] = node.rootModelNode.ID;
            nodeobj["Part"] = node.m_hash_index;

            return nodeobj;

        }
        void ChangeLocation()
        {
            if (AssembleTree.CurrentNode == null)
                return;
            var nodeobj = GetCurrentNodeJson();
            if (nodeobj == null)
                return;
            nodeobj["Six"] = six_form.GetLocationJson();
            Proxyer.Instance.SetCmdParam("ChangeLocation", nodeobj.ToString());
            Proxyer.GetProxy().UpdateCurrentViewer();//请求渲染
        }
        void ModelChanged_IsVisibleChanged()
        {
            if (GBox_model_changed.Visibility != Visibility.Visible) return;
            JObject data = new JObject();
            data["HashID"] = AssembleTree.CurrentNode?.rootModelNode.m_root_hash_index;
            // The data change command is opened before any parameter is sent. The same data
            // object, still holding HashID, is then extended with SelectType and DragMode and sent
            // as ChangeSelectModelType.
            Proxyer.Instance.BeginCmd(CommandType.kDataChangeCommand, data);
            CoincideVisibileChanged();
            data["SelectType"] = Combox_modelType.SelectedIndex;
            data["DragMode"] = Combox_move_type.SelectedIndex;
            Proxyer.Instance.SetCmdParam("ChangeSelectModelType", data.ToString());
        }

        public void InitializeParam(JObject data)
        {
            // Order matters: state is reset, the command is opened, and SetNodeName runs last so
            // it re-enables the control only when a root or element node is current.
            InitialAllState();
            ModelChanged_IsVisibleChanged();
            MainWindowDocking.Instance.CheckBtnOKEnable(true);
            IsEnabled = false;
            SetNodeName();
        }

        public bool UpdateParam(string aname)
        {
            // Commit and Cancel both stop polling, but only Commit resets the panel and sends
            // Commit. Any other name is ignored, and true is returned in every case.
            if (aname == "Commit")
            {
                m_timer.Stop();
                Button_Click_OkEvent();
            }
            else if (aname == "Cancel")
            {
                m_timer.Stop();
            }
            return true;
        }

        public void MouseRelease(ButtonData data)
        {
            if (GBox_model_changed.Visibility != Visibility.Visible) return;
            if (data.button_ == MouseButton.Left)
            {
                // Only a left release at (-1, -1) is forwarded to the proxy here; releases at
                // other coordinates are not.
                if (data.X == data.Y && data.X == -1)
                {
                    Proxyer.GetProxy().MouseRelease((int)data.button_, data.X, data.Y);//dll内容执行
                }
            }
            
            // With no coincide pick pending, a release counts as a new selection, so the name and
            // transform are refreshed.
            if(m_click_count == -1)
            {
                SetNodeName();
            }
            else if(data.button_ == MouseButton.Left)
            {
                
                var selectres = Proxyer.Instance.GetCmdParam("GetSelectState", "");
                if (selectres != null)
                {
                    // Only the first pick is checked: state 0 moves to 1 when the backend reports
                    // Result 1. In state 1, later left releases still query the backend but change
                    // nothing.
                    if (m_click_count == 0)
                    {
                        if ((int)selectres["Result"] == 1)
                        {
                            // With coincide target type 1 a second target face is needed, so the
                            // user is prompted for it.
                            if (Combox_coincide_type.SelectedIndex == 1)
                            {
                                LogListViewer.Instance.AddLogToBackServerAndTraceMessageBox("请再选择一个目标贴合面", "");
                            }
                            m_click_count = 1;
                        }
                    }
                    
                }
            }
            
        }

        public void InitialAllState()
        {
            // Returns at once when the panel is hidden, and in that case the timer is not stopped
            // either.
            if (GBox_model_changed.Visibility != Visibility.Visible) return;
            btn_pos.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("white"));
            btn_normal.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("white"));
            btn_coincide.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("white"));
            m_click_count = -1;
            six_form.SetName("");
            six_form.SetZeroLocation();
            six_form.SetMoveModel(true);
            six_form.SetDeltaMoveMode(true);
            CoincideVisibileChanged();
            // CoincideVisibileChanged may have started the timer; this final Stop leaves it off
            // after every reset.
            m_timer.Stop();
        }

        void SetNodeName()
        {
            // Disabled first, so the control stays disabled when no node is current or its type is
            // neither root nor element.
            IsEnabled = false;
            if (AssembleTree.CurrentNode == null)
                return;
            if (AssembleTree.CurrentNode.NodeType == "root" || AssembleTree.CurrentNode.NodeType == "element")
            {
                Node_Assemble node = AssembleTree.CurrentNode;
                if (Combox_modelType.SelectedIndex == 0)
                {
                    // 选择所属模型
                    node = AssembleTree.CurrentNode.rootModelNode;
                }
                six_form.SetName(AssembleTree.GetFormNameSufix(node));

                // Fills the fields from the backend's transform for the node just named.
                UpdateSixTrsf();
                IsEnabled = true;
            }
        }
        private void Combox_modelType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Combox_move_type is null until InitializeComponent has created it, so selection
            // events raised before that are ignored.
            if (Combox_move_type == null) return;
            JObject data = new JObject();
            data["SelectType"] = Combox_modelType.SelectedIndex;
            data["DragMode"] = Combox_move_type.SelectedIndex;
            Proxyer.Instance.SetCmdParam("ChangeSelectModelType", data.ToString());
            SetNodeName();
        }

        // 当选择移动类型改变的时候，重置界面
        private void Combox_moveType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (coincide_grid == null) return;
            var com = sender as ComboBox;
            if (com != null)
            {
                JObject data = new JObject();
                data["SelectType"] = Combox_modelType.SelectedIndex;
                InitialAllState();
                SetNodeName();
                data["DragMode"] = com.SelectedIndex;
                CoincideVisibileChanged();
                Proxyer.Instance.SetCmdParam("ChangeSelectModelType", data.ToString());
            }
            
        }

        void CoincideVisibileChanged()
        {
            m_timer.Stop();
            // Any non-zero mode starts polling, so six_form follows the backend transform.
            bool select = Combox_move_type.SelectedIndex != 0;
            six_form.SetDeltaMoveMode(!select);
            if (select)
                m_timer.Start();

            // Delta mode is forced off here and turned back on only for mode 0, so the final state
            // equals the earlier !select. For example, mode 2 starts the timer, turns delta mode
            // off, and shows coincide_grid while sep stays visible.
            six_form.SetDeltaMoveMode(false);
            coincide_grid.Visibility = Visibility.Collapsed;
            sep.Visibility = Visibility.Visible;
            if (Combox_move_type.SelectedIndex == 2)
            {
                coincide_grid.Visibility = Visibility.Visible;
            }
            else if (Combox_move_type.SelectedIndex == 1)
            {
                sep.Visibility = Visibility.Collapsed;
                //dll内容执行
                MainWindowDocking.Viewer.SetMoveCmdState(true);
            }
            else if (Combox_move_type.SelectedIndex == 0)
            {
                six_form.SetDeltaMoveMode(true);
            }
        }

        private void Combox_coincide_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Button_Click_pos(object sender, RoutedEventArgs e)
        {
            JObject data = new JObject();
            data["SelectType"] = Combox_modelType.SelectedIndex;//元素 系统 产品级别
            data["TargetType"] = Combox_coincide_type.SelectedIndex;//模式1在其他零件上选择面或者边进行贴合 模式2贴合系统下已知切割路径
            data["CoincideMethod"] = 0;//0表示平移贴合   1表示旋转贴合 2表示智能贴合
            Proxyer.Instance.SetCmdParam("MoveTransPart", data.ToString());
            CoincideWIthOtherFace(sender as Button);
        }

        private void Button_Click_normal(object sender, RoutedEventArgs e)
        {
            JObject data = new JObject();
            data["SelectType"] = Combox_modelType.SelectedIndex;//元素 系统 产品级别
            data["TargetType"] = Combox_coincide_type.SelectedIndex;//模式1在其他零件上选择面或者边进行贴合 模式2贴合系统下已知切割路径
            data["CoincideMethod"] = 1;//0表示平移贴合   1表示旋转贴合 2表示智能贴合
            Proxyer.Instance.SetCmdParam("MoveRotatePart", data.ToString());

            CoincideWIthOtherFace(sender as Button);
        }
        
        void button_Click_coincide(object sender, RoutedEventArgs e)
        {
            JObject data = new JObject();
            data["SelectType"] = Combox_modelType.SelectedIndex;//元素 系统 产品级别
            data["TargetType"] = Combox_coincide_type.SelectedIndex;//模式1在其他零件上选择面或者边进行贴合 模式2贴合系统下已知切割路径
            data["CoincideMethod"] = 2;//0表示平移贴合   1表示旋转贴合 2表示智能贴合
            Proxyer.Instance.SetCmdParam("Coincide", data.ToString());
            CoincideWIthOtherFace(sender as Button);
        }

        private void CoincideWIthOtherFace(Button btn)
        {
            // 如果是边边贴合
            if (Combox_move_type.SelectedIndex == 2)
            {
                MainWindow.GetInstance().ShowStateBar(DealState.kError);
                LogListViewer.Instance.AddLogToBackServerAndTraceMessageBox("请选择一个贴合面", "");
            }

            // Highlights the pressed button; InitialAllState sets it back to white.
            btn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#007ACC"));
            // Arms MouseRelease to check the backend selection on the next left release.
            m_click_count = 0;
        }

        public void Button_Click_OkEvent()
        {
            // Resets the panel before sending Commit, then refreshes the path list through
            // ContextEntityManager.
            InitialAllState();
            Proxyer.Instance.SetCmdParam("Commit", "");
            ContextEntityManager.Instance.UpdatePathList();
        }



    }
}
