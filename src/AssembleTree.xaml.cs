/*
 * Shows a tree of assembled models and a side panel whose form switches between position, joint
 * (link) parameters, install positions and layout export. Tree selections, drags and edits become
 * JSON commands sent through Proxyer, and the backend's JSON replies refresh node data and the
 * six-value transform form (m_six_form). The static CurrentNode, curLink and m_cur_form carry the
 * current selection and form between handlers. The updateLinkPara flag stops control change
 * handlers from sending commands while code fills those controls. Loading from JSON builds each
 * root model, then its links recursively, then its install slots, and attaches installed children
 * in a second pass once every model exists.
 */
using tainicom.TreeViewEx;
using TreeViewEx;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System;
using System.Globalization;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using Prism.Ioc;

namespace ZenlaRia
{
    /// <summary>
    /// AssembleTree.xaml 的交互逻辑
    /// </summary>
    public partial class AssembleTree : UserControl, IBaseForm
    {
        /// <summary>
        /// Node the panel works on. Selection, double-click and backend selection replies set it.
        /// InitialState clears it. Being static, it can be read through GetCurrentNodeJson and
        /// GetCurreentNode without an instance.
        /// </summary>
        public static tainicom.TreeViewEx.Node_Assemble CurrentNode = null;

        /// <summary>
        /// Pairs one panel group box with the header text and model name it shows. It also carries
        /// per-form data, such as the installer node while the assemble form is open.
        /// </summary>
        public class FormAndData
        {
            public StackPanel box_form = null;
            public object data = null;
            public string Header = "";
            public string m_model_name = "";
            public FormAndData(StackPanel box)
            {
                box_form = box;
            }
            /// <summary>
            /// A null box (the placeholder built in InitialForm) does nothing here. Collapsing a
            /// form also drops its data, so a reopened form never sees the node from an earlier
            /// session.
            /// </summary>
            public void SetVisible(Visibility visible)
            {
                if (box_form == null) return;
                box_form.Visibility = visible;
                if (visible == Visibility.Collapsed) data = null; 
            }
            /// <summary>
            /// Equality is decided by the wrapped panel, not by the wrapper. GetHashCode returns a
            /// constant, so it stays consistent with any equality result.
            /// </summary>
            public override bool Equals(object o)
            {
                return box_form == o;
            }
            public override int GetHashCode()
            {
                return 0;
            }
            /// <summary>
            /// SetCurForm uses these operators to tell whether the requested form is already shown.
            /// Two wrappers count as the same form when they hold the same StackPanel. Both
            /// operands must be non-null, because each is dereferenced.
            /// </summary>
            public static bool operator ==(FormAndData first, FormAndData second)
            {
                return first.box_form == second.box_form;
            }
            public static bool operator !=(FormAndData first, FormAndData second)
            {
                return first.box_form != second.box_form;
            }
        }
        /// <summary>
        /// Form that is shown at the moment. It starts as a wrapper around a null box, so the first
        /// switch has nothing to hide.
        /// </summary>
        FormAndData m_cur_form = null;
        /// <summary>
        /// The numeric order matters: SetCurForm enables the transform edit boxes for every value
        /// from kLayoutExport upward, which leaves only kDefault read-only.
        /// </summary>
        public enum FormType : int
        {
            kDefault = 0,
            kLayoutExport,
            kMotion,
            kAssemble
        }
        /// <summary>
        /// One entry per FormType, filled once by InitialForm. SetCurForm and IsCurForm return
        /// false for any type missing here.
        /// </summary>
        Dictionary<FormType, FormAndData> m_form_map = new Dictionary<FormType, FormAndData>();

        /// <summary>
        /// Runs at the end of the constructor, after m_six_form exists, because SetCurForm calls
        /// into it. Every mapped box is collapsed first, so only the default position box ends up
        /// visible.
        /// </summary>
        void InitialForm()
        {
            m_layout_export_form = new LayoutExport();
            work_stadio_panel.Children.Add(m_layout_export_form);
            m_form_map.Add(FormType.kDefault, new FormAndData(GBox_Position) { Header = "" });
            m_form_map.Add(FormType.kMotion, new FormAndData(GBox_Motion) { Header = "关节参数" });
            m_form_map.Add(FormType.kAssemble, new FormAndData(GBox_AssemblePts) { Header = "安装位置" });
            m_form_map.Add(FormType.kLayoutExport, new FormAndData(m_layout_export_form.GBox_layout_export) { Header = "场景文件" });
            foreach (var item in m_form_map)
            {
                item.Value.box_form.Visibility = Visibility.Collapsed;
            }
            // The placeholder has a null box. Its SetVisible call inside SetCurForm returns at
            // once, and its box never equals a mapped panel, so the switch to kDefault is always
            // carried out.
            m_cur_form = new FormAndData(null);
            SetCurForm(FormType.kDefault);
        }

        /// <summary>
        /// Returns true only when the form actually changes. An unknown type, or a request for the
        /// form already shown, returns false. OpenMotionMenu relies on this to begin its backend
        /// edit command once per opening, not on every re-selection.
        /// </summary>
        public bool SetCurForm(FormType FormName)
        {
            if (m_form_map.ContainsKey(FormName))
            {
                // Example: kDefault (0) disables editing of the transform boxes. kLayoutExport
                // (1), kMotion (2) and kAssemble (3) enable it. The OK button is hidden only on
                // the default form. Both are set even when the form does not change.
                m_six_form.EditBoxEnble(((int)FormName >= (int)FormType.kLayoutExport));
                okbutton.Visibility = (FormName == FormType.kDefault) ? Visibility.Collapsed : Visibility.Visible;
                // Hide the old form before showing the new one. SetVisible(Collapsed) clears the
                // old form's data. The new form's stored header and model name are then restored
                // into the panel header and the six form.
                if (m_cur_form != m_form_map[FormName])
                {
                    m_cur_form.SetVisible(Visibility.Collapsed);
                    m_cur_form = m_form_map[FormName];
                    m_cur_form.SetVisible(Visibility.Visible);
                    GBox_header.Header = m_cur_form.Header;
                    m_six_form.SetName(m_cur_form.m_model_name);
                    // Tells the docking window whether a non-default form is open. Nothing is sent
                    // when the docking window instance does not exist yet.
                    SetCommandStateRight(FormName != FormType.kDefault);
                    return true;
                }
            }
            return false;
        }

        private void SetCommandStateRight(bool state)
        {
            if (MainWindowDocking.Instance == null) return;
            MainWindowDocking.Instance.SetCommandStateRight( state);
        }


        /// <summary>
        /// Compares the shown form with the mapped one by panel, through the overloaded ==
        /// operator.
        /// </summary>
        public bool IsCurForm(FormType form_name)
        {
            if (!m_form_map.ContainsKey(form_name)) return false;
            return m_cur_form == m_form_map[form_name];
        }

        public tainicom.TreeViewEx.Assm_MainViewModel viewModel = null;

        /// <summary>
        /// Link whose parameters the motion form edits. OpenMotionMenu sets it, and InitialState
        /// clears it. The slider, limit boxes, combo boxes and coupling controls all write into
        /// this object before sending it to the backend.
        /// </summary>
        tainicom.TreeViewEx.Node_Assemble.Link curLink = null;
        /// <summary>
        /// True while code is writing link values into the motion controls. The change handlers
        /// return early while it is set, so filling the UI does not send UpdateLinkChanged,
        /// linkMove or coupling commands back to the backend.
        /// </summary>
        bool updateLinkPara = false;
        public LayoutExport m_layout_export_form = null;

        SixTrsfForm m_six_form = null;

        RightMenuInAssemble m_right_menu = null;
        /// <summary>
        /// Name text box of the tree item last right-clicked, found in UpdateRightMouseEvent.
        /// EntityReName focuses it, and NodeTextEditLost restores it.
        /// </summary>
        System.Windows.Controls.TextBox textBox = null;
        /// <summary>
        /// Set while a rename is in progress. It blocks the Delete key in OnKeyUpEvent, and it
        /// makes NodeTextEditLost send the rename only once.
        /// </summary>
        bool edit_state = false;


        /// <summary>
        /// Number format with a comma as the decimal separator and a point as the group separator.
        /// It is shared statically and created in the constructor.
        /// </summary>
        static public NumberFormatInfo NbProvider { get; set; }
        /// <summary>
        /// Last constructed instance. The static lookups GetRootNodeByID and GetRootNodeByIndex go
        /// through it, so they need the control to have been created first.
        /// </summary>
        static public AssembleTree Instance { get; private set; }

        /// <summary>
        /// Returns null when nothing is current. Otherwise the ID is always that of the owning root
        /// model, and SubIndex is the node's own hash index, which is 0 for a root.
        /// </summary>
        public static JObject GetCurrentNodeJson()
        {
            JObject js = new JObject();
            if (CurrentNode == null) return null;
            js["ID"] = CurrentNode.rootModelNode.ID;
            js["SubIndex"] = CurrentNode.m_hash_index;
            return js;
        }

        public AssembleTree()
        {
            // Instance is assigned before InitializeComponent, so static lookups made during XAML
            // initialisation already see this control.
            Instance = this;
            MouseLeftButtonDown += OnMouseLeftButtonDown;

            InitializeComponent();
            Focusable = true;

            NbProvider = new NumberFormatInfo();
            NbProvider.NumberDecimalSeparator = ",";
            NbProvider.NumberGroupSeparator = ".";

            // The view model wraps the tree control. Its link-element drop callback is routed to
            // LinkElementChanged, which moves dropped parts into a joint.
            viewModel = new tainicom.TreeViewEx.Assm_MainViewModel(this.assemble_treeView);

            viewModel.linkElementChangedAction += LinkElementChanged;
            assemble_treeView.Height = 500;

            //add six trsf form
            m_six_form = new SixTrsfForm();
            // Inserted at index 0 so the transform form sits above the layout export form, which
            // InitialForm appends later. Edits in it raise OnChangeLocation, which ChangeLocation
            // sends to the backend according to the visible form.
            work_stadio_panel.Children.Insert(0,m_six_form);
            m_six_form.OnChangeLocation += ChangeLocation;
            m_six_form.SetMoveModel(false);
            m_six_form.EditBoxEnble(false);

            m_right_menu = new RightMenuInAssemble();

            // Must run last: it needs m_six_form, okbutton and the group boxes created above and
            // by InitializeComponent.
            InitialForm();
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var src = sender as DependencyObject;
            var tb = src as System.Windows.Controls.TextBox;
            if (tb == null && textBox != null && textBox.Focusable)
            {
            }

        }
        public void InitializeParam(JObject data)
        {

        }
        public bool UpdateParam(string aname)
        {
            return true;
        }

        /// <summary>
        /// 鼠标释放事件
        /// </summary>
        public void MouseRelease(ButtonData data)
        {
            // Left release in pick mode asks the backend for the picked data. If the backend
            // reports success, the ribbon's state is cancelled, which ends the pick.
            if (data.button_ == MouseButton.Left)
            {
                if (IsStateMode())
                {
                    var result = Proxyer.Instance.GetCmdParam("GetSelectData", "");
                    if (result != null && (bool)result["Return"]) MainWindowRibbon.Instance.CancleState();
                }
            }
        }
        /// <summary>
        /// Completes a pick started by Button_SelectCenter. Both pick buttons are reset whenever
        /// the backend answers. The picked transform goes to the six form. A "coordinate" pick then
        /// stores it as the current link's centre, and a "coordinate_assamble" pick pushes it to
        /// the installer through ChangeLocation.
        /// </summary>
        public void InitialAllState()
        {
            if (IsStateMode())
            {
                JObject result = Proxyer.Instance.GetCmdParam("GetSelectData", "");
                if (result != null && result["Return"] != null)
                {
                    btn_SelectCenter.Content = "点选";
                    btn_SelectCenter.IsChecked = false;
                    btn_SelectCenter_assemble.Content = "点选";
                    btn_SelectCenter_assemble.IsChecked = false;

                    if ((bool)result["Return"] && result["cmd"] != null)
                    {
                        var six_trsf = result["Six"];
                        SetSixTrsfUI(six_trsf);

                        var cmd = result["cmd"].ToString();

                        if (cmd == "coordinate")
                        {
                            curLink.trsfSix = GetLocationJson();
                        }
                        else if (cmd == "coordinate_assamble")
                        {
                            ChangeLocation();
                        }
                    }
                    MainWindowRibbon.Instance.SetDefaultSelection();
                }
            }
        }
        /// <summary>
        /// Pick mode exists only while a non-default form is open and the ribbon's state bar is
        /// active.
        /// </summary>
        bool IsStateMode()
        {
            return !IsCurForm(FormType.kDefault) && MainWindowRibbon.Instance.IsStateBarStated();
        }

        /// <summary>
        /// Groups the top-level root models by their entity type. Example: two robots and one tool
        /// give a kRobot entry with two nodes and a kTool entry with one node, in tree order. An
        /// empty tree gives an empty dictionary.
        /// </summary>
        public Dictionary<EntityNodeType, List<Node_Assemble>> GetLayoutModels()
        {
            ObservableCollection<BaseExItem> list = viewModel.Children;
            Dictionary<EntityNodeType, List<Node_Assemble>> result = new Dictionary<EntityNodeType, List<Node_Assemble>>();
            for (int i = 0; i < list.Count; ++i)
            {
                List<Node_Assemble> cur_list = new List<Node_Assemble>();
                if (result.ContainsKey((EntityNodeType)((Node_Assemble)list[i]).m_type))
                {
                    cur_list = result[(EntityNodeType)((Node_Assemble)list[i]).m_type];
                }

                cur_list.Add((Node_Assemble)list[i]);
                result[(EntityNodeType)((Node_Assemble)list[i]).m_type] = cur_list;
            }
            return result;
        }
        public IList GetSelectItems()
        {
            return this.assemble_treeView.SelectedItems;
        }

        /// <summary>
        /// Appends a new empty joint under aParent. The root's "shortCut" group is removed first
        /// and added back afterwards, so it stays the last child. The AddNewLinkByJson and
        /// SubLinkChanged index arithmetic depends on that order.
        /// </summary>
        private void AddLink(Node_Assemble aParent)
        {
            Node_Assemble root = aParent.rootModelNode;

            Node_Assemble shortCutNodes = null;
            Node_Assemble shortCut = root.GetShortCutRoot();
            if (shortCut != null && shortCut.NodeType == "shortCut")
            {
                shortCutNodes = shortCut;
                root.Children.Remove(shortCutNodes);
            }


            Node_Assemble assResult = new Node_Assemble(this.viewModel, root, aParent);
            // The new joint gets two fixed children: an "AxesModels" group at index 0, which holds
            // the moving parts, and an "AxesPara" entry at index 1. Any sub-joints follow from
            // index 2.
            assResult.InitialLinkNode();

            //该模型运动零件
            var linkModelNodes = new Node_Assemble(this.viewModel, root, assResult)
            {
                Name = "关节",
                NodeType = "AxesModels",
                AllowDrag = false,
                AllowDrop = true,
                AllowInsert = true
            };
            linkModelNodes = new Node_Assemble(this.viewModel, root, assResult)
            {
                Name = "运动参数",
                NodeType = "AxesPara"
            };

            // A root without a shortcut group gets the joint but no shortcut entry.
            if (shortCutNodes == null) return;


            root.Children.Add(shortCutNodes);

            //如果激活shortCut 节点
            if (aParent.LinkAxes == null || aParent.shortcut_link != null) return;
            var shortCutNode = new Node_Assemble(viewModel, shortCutNodes.rootModelNode, shortCutNodes);
            shortCutNode.Name = "Axis_" + Convert.ToString(shortCutNodes.Children.Count) + "(" + aParent.Name + ")";
            shortCutNode.LinkAxes = aParent.LinkAxes;
            aParent.shortcut_link = shortCutNode;
        }
        /// <summary>
        /// Handles parts dropped onto a joint. The target is first normalised to that joint's
        /// "AxesModels" group: an "Axes" node maps to its child 0, and a child of an "Axes" node
        /// maps to its sibling at index 0. Any other target ignores the drop. Nothing happens while
        /// the assemble form is open.
        /// </summary>
        public void MoveElementToLinkChild(Node_Assemble node, IEnumerable<BaseExItem> nodeList)
        {
            if (node == null) return;
            if (IsCurForm(FormType.kAssemble)) return;

            if (node.NodeType != "AxesModels")
            {
                if (node.NodeType == "Axes")
                    node = (Node_Assemble)node.Children[0];
                else if (node.ParentNode != null && ((Node_Assemble)node.ParentNode).NodeType == "Axes")
                    node = (Node_Assemble)node.ParentNode.Children[0];
                else
                    return;
            }
            foreach (var item in nodeList)
            {
                Node_Assemble drop_item = item as Node_Assemble;
                // Only parts of the same root model can join this joint. Parts from other models
                // are skipped silently.
                if (node.rootModelNode.Equals(drop_item.rootModelNode))
                {
                    Node_Assemble parent = (Node_Assemble)drop_item.ParentNode;
                    MoveNode(drop_item, node);
                    // A part that leaves another joint's part list makes that joint recount. With
                    // update false, the backend is told about the new part set without a full
                    // refresh. A count of 0 may remove that joint's empty child link.
                    if (parent.NodeType == "AxesModels")
                        SubLinkChanged((Node_Assemble)parent.ParentNode, parent.Children.Count(), false);

                }
            }

            // The receiving joint is recounted with the dropped-item count, which is non-zero for
            // a real drop. It therefore gains an empty child joint if it has none yet.
            if (((Node_Assemble)node.ParentNode).NodeType == "Axes")
            {
                SubLinkChanged((Node_Assemble)node.ParentNode, nodeList.Count(), false);
            }
            // On the motion form the edit-link command is restarted, so the backend keeps editing
            // after these changes.
            if(IsCurForm(FormType.kMotion))
                Proxyer.Instance.BeginCmd(CommandType.kEditLinkNodeCmd);

        }
        /// <summary>
        /// The drag payload is read only under the "Nodes" format. Other drops are ignored.
        /// </summary>
        void LinkElementChanged(System.Windows.IDataObject data_object, BaseExItem node, int n)
        {
            if (data_object.GetDataPresent("Nodes"))
            {
                IEnumerable<BaseExItem> list = (data_object.GetData("Nodes") as IEnumerable<BaseExItem>);
                MoveElementToLinkChild((Node_Assemble)node, list);
            }
        }
        public void MoveNode(Node_Assemble aNode, Node_Assemble aParentNode)
        {
            aParentNode.AddSubMdl(aNode);

        }
        /// <summary>
        /// Keeps a joint's structure in step with its part count. With aNum 0 and three children,
        /// the sub-joint at index 2 is removed when it lacks its own sub-joint and its part group
        /// is empty. A non-zero count on a joint with fewer than three children adds an empty
        /// sub-joint.
        /// </summary>
        void SubLinkChanged(Node_Assemble aLink, int aNum, bool update = true)
        {
            if (aNum == 0)
            {
                if (aLink.Children.Count == 3)
                {
                    var linkGroup = (Node_Assemble)aLink.Children[2];
                    if (linkGroup.Children.Count != 3 && linkGroup.Children[0].Children.Count == 0)
                        aLink.RemoveLinkNode(linkGroup);
                }
            }
            else if (aLink.Children.Count < 3)
            {
                AddLink(aLink);
                // For robots the new link gets preset limits by position. Example: GetLinkSize 3
                // gives joint_index 2, so the third entry of s_robot_limit is used. From the
                // seventh joint on, the limits are left as they are, but every robot link is set
                // to rotate.
                if (aLink.rootModelNode.m_type == (int)EntityNodeType.kRobot)
                {
                    int joint_index = aLink.GetLinkSize() - 1;
                    if (joint_index < 6)
                    {
                        aLink.LinkAxes.lower = LimitRange.s_robot_limit[joint_index].min;
                        aLink.LinkAxes.upper = LimitRange.s_robot_limit[joint_index].max;
                    }
                    aLink.LinkAxes.move_method = Node_Assemble.Link.Method.kRotate;
                }
            }
            // motion_parts is rebuilt from scratch from the hash indices of the part group (child
            // 0). The backend therefore always receives the full current set.
            aLink.LinkAxes.motion_parts.Clear();

            foreach (var item in aLink.Children[0].Children)
            {
                aLink.LinkAxes.motion_parts.Add(item.m_hash_index);
            }
            UpdateLinkInfo(aLink.LinkAxes, update);
        }

        public void AddChildLinkNode(Node_Assemble parent)
        {
            if (parent.NodeType == "Axes" || parent.NodeType == "root")
            {
                AddLink(parent);
            }
        }

        /// <summary>
        /// Starts the edit-link command, sends the link as JSON with the update flag, and copies
        /// the backend's reply back into link_info. A failed call is logged, and the link keeps its
        /// local values.
        /// </summary>
        private void UpdateLinkInfo(Node_Assemble.Link link_info, bool update = false)
        {
            if (link_info == null)
                return;
            Proxyer.Instance.BeginCmd(CommandType.kEditLinkNodeCmd);
            JObject json = LinkToJson(link_info);
            json["update"] = update;
            try
            {
                JObject result = Proxyer.Instance.SetAndGetCmdParam("updateLinkNode", json.ToString());
                UpdateLinkInfoByJson(link_info, result);
            }
            catch (Exception e)
            {
                LogListViewer.LogTryExceptionMessage(e);
            }
        }

        /// <summary>
        /// Closes the motion form first, which commits and returns to the default form. It then
        /// resets the layout export values for the current node and asks the backend to zero all
        /// joints of its root model.
        /// </summary>
        public void BackToZeroModel()
        {
            if (CurrentNode == null) return;
            OpenMotionMenu(false);
            m_layout_export_form.BackZeroValue(CurrentNode);
            JObject js = new JObject();
            js["ID"] = CurrentNode.rootModelNode.ID;
            Proxyer.Instance.SetCmdParam("linkZero", js.ToString());
        }
        public ObservableCollection<BaseExItem> GetRootList()
        {
            return viewModel.Children;

        }
        public static Node_Assemble GetRootNodeByID(string id)
        {
            return Instance.viewModel.GetNodeFromID(id);

        }

        public static Node_Assemble GetRootNodeByIndex(ulong index)
        {
            return Instance.viewModel.GetNodeFromIndex(index);

        }
        /// <summary>
        /// The tree's mouse and key handlers are attached on Loaded and removed on Unloaded. A
        /// control that is loaded again therefore does not receive each event twice.
        /// </summary>
        public override void OnApplyTemplate()
        {
            assemble_treeView.OnApplyTemplate();
            assemble_treeView.Loaded += OnLoaded;
            assemble_treeView.Unloaded += OnUnLoaded;
        }

        public void SetSixTrsfUI(JToken obj)
        {
            // The token must be a JSON array of the transform values. Any other token type makes
            // this cast throw.
            m_six_form.SetLocationByJson((JArray)obj);
        }
        private void SetInitialObjTrsf()
        {
            m_six_form.SetZeroLocation();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            assemble_treeView.MouseUp += OnMouseUp;
            this.assemble_treeView.MouseDoubleClick += OnMouseDoubleClick;
            KeyUp += OnKeyUp;
        }
        void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            assemble_treeView.MouseUp -= OnMouseUp;
            this.assemble_treeView.MouseDoubleClick -= OnMouseDoubleClick;
            KeyUp -= OnKeyUp;
        }

        /// <summary>
        /// Needs a backend connection. Disabled input blocks the double-click only on the default
        /// form. Exactly one selected item is needed to open its joint or install form.
        /// </summary>
        void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!MainWindow.IsConnected) return;
            if (m_input_event_disable && IsCurForm(FormType.kDefault)) return;

            if (e.ChangedButton == MouseButton.Left)
            {
                ObservableCollection<Node_Assemble> items = new ObservableCollection<Node_Assemble>();
                for (int i = 0; i < this.assemble_treeView.SelectedItems.Count; ++i)
                {
                    items.Add(this.assemble_treeView.SelectedItems[0] as Node_Assemble);
                }
                if (items.Count != 1)
                    return;

                CurrentNode = items[0];
                OpenMotionMenu(true);
            }

        }

        void OnKeyUp(object sender, KeyEventArgs e)
        {
            OnKeyUpEvent(e);
        }

        /// <summary>
        /// Delete removes the selected entity through the docking window. It is ignored during a
        /// rename, so the key can edit text, and while UI input is disabled.
        /// </summary>
        public void OnKeyUpEvent(KeyEventArgs e)
        {
            if (edit_state) return;
            if (m_input_event_disable) return;
            if (e.Key == Key.Delete)
            {
                MainWindowDocking.Instance.DeleteEntity();
            }
        }

        bool m_input_event_disable = false;
        public void SetUiDisable(bool flag)
        {
            m_input_event_disable = flag;
        }
        /// <summary>
        /// Selection handling and the layout export model type run before the connection check, so
        /// they follow the tree even without a backend. The docking window sees every release. The
        /// context menu also needs input to be enabled.
        /// </summary>
        internal void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            OnSelectItem();
            SetCurrentNodeInfo();
            if (!MainWindow.IsConnected) return;
             
            // Coordinates of -1 mark a release that came from the tree, not from a point in the
            // viewer.
            ButtonData data = new ButtonData()
            {
                button_ = e.ChangedButton,
                X = -1,
                Y = -1
            };
            MainWindowDocking.Instance.OtherCmdUIMouseReleaseEvent(data);

            if (m_input_event_disable) return; 
            UpdateRightMouseEvent(data, e.OriginalSource);

        }

        /// <summary>
        /// Takes the backend's current selection after a left or right release, mirrors it in the
        /// tree, and then gives a right release the chance to open the context menu.
        /// </summary>
        public void UpdateSelectNode(ButtonData data)
        {
            if (data.button_ == MouseButton.Left || data.button_ == MouseButton.Right)
            {
                JObject result = Proxyer.Instance.GetCmdParam("GetSelected", "");
                SetSelectObjs(result);
                if (result != null)
                {
                    UpdateRightMouseEvent(data);
                }
            }
        }


        /// <summary>
        /// The context menu opens only in the ribbon's config state, when the docking window is not
        /// busy, on a right click with a current node, and on the default form.
        /// </summary>
        private void UpdateRightMouseEvent(ButtonData data, object e = null)
        {
            if (MainWindowRibbon.Instance.m_form_state != MainWindowRibbon.FormState.kConfig) return;
            if (MainWindowDocking.Instance.IsBussy())
            {
                return;
            }
            if (data.button_ == MouseButton.Right)
            {
                if (CurrentNode == null) return;
                if (IsCurForm(FormType.kDefault))
                {

                    if (e != null)
                    {
                        // Remembers the text box inside the clicked tree item, so EntityReName can
                        // later put that row into edit mode.
                        TreeViewExItem item = VisualHelper.TryFindParent<TreeViewExItem>(e as DependencyObject);
                        if (item != null)
                        {
                            textBox = VisualHelper.FindChild<System.Windows.Controls.TextBox>(item);
                        }
                    }
                    m_right_menu.ShowRightMenu();
                }
            }
        }

        /// <summary>
        /// Clears selection both in the view model and in the tree control, then drops the current
        /// node and link. SetCurrentNodeInfo then resets the layout export form to kNone.
        /// </summary>
        public void InitialState()
        {
            viewModel.SelectedItems.Clear();
            assemble_treeView.SelectedItems.Clear();
            CurrentNode = null;
            curLink = null;
            SetCurrentNodeInfo();
        }
        public void ClearAllTreeNode()
        {
            this.viewModel.ClearModel();
            InitialState();
        }
        /// <summary>
        /// Each model ID is deleted through DeleteNodes(string), which makes it current first. A
        /// missing "models" key changes nothing.
        /// </summary>
        public void ClearAllWorkpieceMdl(JObject js)
        {
            if (js == null || js["models"] == null) return;
            foreach (var item in js["models"].Children())
            {
                DeleteNodes(item.ToString());
            }
            InitialState();
        }
        /// <summary>
        /// Attaches node under the install slot parent_node, locally only, and returns the JSON
        /// describing the attachment to the caller. PID and Type come from the slot's root model,
        /// and the link and slot index come from the slot itself.
        /// </summary>
        public JObject AddAssembledNodeToParentNoBack(Node_Assemble node, Node_Assemble parent_node)
        {
            Node_Assemble parent = parent_node.rootModelNode;
            JObject js = new JObject();
            js["PID"] = parent.ID;
            js["Type"] = parent.NodeType;
            js["CID"] = node.ID;
            js["link_hash"] = parent_node.m_installer.link_hash;
            js["install_index"] = parent_node.m_hash_index;

            AddNodeTreeNode(js);

            return js;
        }
        /// <summary>
        /// Applies an attachment: the child records its parent assembly, the chosen install slot
        /// records the child ID, and a new "install_entity" node appears under that slot. Missing
        /// keys or IDs throw, and the exception is logged.
        /// </summary>
        void AddNodeTreeNode(JObject jData)
        {
            try
            {
                string PID = jData["PID"].ToString();
                string CID = jData["CID"].ToString();
                Node_Assemble parent = viewModel.GetNodeFromID(PID);

                Node_Assemble child = viewModel.GetNodeFromID(CID);
                child.parent_assemble = parent;

                // An install_index of -1 stands for the first slot. Example: -1 and 0 both select
                // GetInstallNodes()[0].
                int index = (int)jData["install_index"] == -1 ? 0 : (int)jData["install_index"];

                var install_node = parent.GetInstallNodes()[index];
                install_node.m_installer.install_entity_id = CID;
 

                var child_node = new Node_Assemble(viewModel, parent, install_node)
                {
                    Name = child.Name,
                    ID = CID,
                    NodeType = "install_entity",
                    parent_assemble = parent.rootModelNode
                };

                // IsAllValid becomes true as soon as any slot still has no model. When every slot
                // is filled, an empty slot is appended, so a parent always offers one free install
                // position.
                bool IsAllValid = false;
                foreach (Node_Assemble item in parent.GetInstallNodes())
                {
                    if (!item.m_installer.HasModel())
                        IsAllValid = true;
                }
                if (!IsAllValid)
                {
                    parent.AddEmptyInstallNode(parent.GetInstallNodes().Count);
                }
            }
            catch (Exception e)
            {
                LogListViewer.LogTryExceptionMessage(e);
            }
        }

        /// <summary>
        /// Removes a workbench entry from a robot system in three places: the tree, RobotSystem's
        /// bench list for the system root, and the backend. Returns false without a parent node.
        /// </summary>
        public  bool DeleteBenchNodeFromParent(Node_Assemble child_entity)
        {
            if (child_entity == null) return false;
            Node_Assemble parent = child_entity.ParentNode as Node_Assemble;
            if (parent == null || child_entity == null) return false;
            parent.DeleteNodeFromWorkbench(child_entity);

            var rs = RobotSystem.GetSystemData();
            var sub = viewModel.GetNodeFromID(child_entity.ID);

            rs[parent.rootModelNode.ID].m_benches.Remove(sub);

            JObject js = new JObject();
            js["SystemID"] = parent.rootModelNode.ID;
            js["BenchID"] = child_entity.ID;
            Proxyer.Instance.BeginCmd(CommandType.kEditSystemDataCmd);
            Proxyer.Instance.SetCmdParam("DeleteSystemBenches", js.ToString());
            return true;
        }
        /// <summary>
        /// 从父节点删除子元素
        /// </summary>
        /// <param name="child_entity"></param>
        public bool DeleteAssembleNodeFromParent(Node_Assemble child_entity)
        {

            // The install slot is looked up under the child's parent assembly by child ID. The
            // child is then re-resolved by ID, so later steps act on the root model node in the
            // view model even when a tree copy was passed. Either lookup failing returns false
            // before anything changes.
            Node_Assemble node = child_entity.parent_assemble.GetInstallNodeByID(child_entity.ID);
            child_entity = viewModel.GetNodeFromID(child_entity.ID);
            if (node == null || child_entity == null) return false;
            child_entity.parent_assemble = null;
            node.ClearChildInstallByIndex((int)node.m_hash_index);

            JObject js = new JObject();
            js["PID"] = node.rootModelNode.ID;
            js["CID"] = child_entity.ID;
            js["install_index"] = node.m_hash_index;
            Proxyer.Instance.SetCmdParam("DeleteAssembled", js.ToString());

            return true;
        }

        /// <summary>
        /// Does nothing while the main window is busy. Otherwise it replaces the tree selection
        /// with the listed part indices of root's model, expanding their ancestors so they can be
        /// seen. Indices missing from ChildrenData are skipped.
        /// </summary>
        void AddSelectMdls(Node_Assemble root, JToken PartsI)
        {
            if (MainWindow.Instance.IsBussy()) return;

            var sub_map = root.rootModelNode.ChildrenData;
            assemble_treeView.SelectedItems.Clear();
            foreach (var item in PartsI.Values())
            {
                if (!sub_map.ContainsKey((ulong)item)) continue;
                Node_Assemble node = sub_map[(ulong)item];
                viewModel.ExpandAllParent(node, true);
                assemble_treeView.SelectedItems.Add(sub_map[(ulong)item]);
            }
        }
        /// <summary>
        /// Mirrors a backend selection. The tree selection is always cleared first, so a null reply
        /// leaves nothing selected. Missing keys, or an empty part_index, throw, and the exception
        /// is logged.
        /// </summary>
        public void SetSelectObjs(JObject jData)
        {
            try
            {
                assemble_treeView.SelectedItems.Clear();
                if (jData == null)
                {
                    return;
                }
                string ModelID = jData["model_id"].ToString();
                Node_Assemble root = viewModel.GetNodeFromID(ModelID);
                if (root == null) return;
                var parts = jData["part_index"].ToList();
                // A first part index of 0 means the whole model, so the root becomes current. Any
                // other value picks that part from the root's ChildrenData. Example: [12, 15]
                // makes part 12 current and then selects parts 12 and 15.
                if ((ulong)parts[0] == 0)
                {
                    CurrentNode = root;
                }
                else
                {
                    CurrentNode = root.ChildrenData[(ulong)parts[0]];
                }

                AddSelectMdls(CurrentNode, jData["part_index"]);

                SetSixTrsfUI(jData["six_trsf"]);
                SetFormNameSufix(CurrentNode);
                ContextEntityManager.Instance.SetSelectObjs(jData);
            }
            catch (Exception e)
            {
                LogListViewer.LogTryExceptionMessage(e);
            }
        }
        /// <summary>
        /// Builds a root model node from JSON. Children are created in this order: the sub-element
        /// group (index 0), the assembly group (index 1), the first joint (index 2, from AddLink),
        /// and the shortcut group (last). Other methods index these children by position.
        /// </summary>
        public Node_Assemble AddAssembleModelNode(JToken jData)
        {
            string new_name = jData["Name"].ToString();
            string new_ID = jData["ID"].ToString();
            Node_Assemble rootModel = new Node_Assemble(viewModel, null, null) { Name = new_name };

            rootModel.m_root_hash_index = (ulong)jData["HashID"];
            rootModel.ID = new_ID;
            rootModel.m_type = (int)jData["type"];
            rootModel.NodeType = "root";
            rootModel.ModelType = (int)jData["ModelType"];

            Node_Assemble root = rootModel;
            root.InitialNameMap();

            //组件几何元素
            root.primitive_id = jData["Primitive_ID"].ToString();
            root.name_primetive = jData["Primitive_Name"].ToString();
            var subModelParent = new Node_Assemble(viewModel, root, root)
            {
                Name = "子元素",
                NodeType = "SubMdlsParent"
            };
            // The sub-element group carries the root's ID.
            subModelParent.ID = new_ID;
            AddSubMdlsToRootNode(root, jData["SubID"]); 

            //组件安装位置
            var assemblyPtsNodes = new Node_Assemble(viewModel, root, root)
            {
                Name = "装配",
                NodeType = "assemPts",
            };
            // Exactly one install position is created at first, with hash index 0. AddNodeTreeNode
            // and UpdateInstallers append more slots when needed.
            for (ulong i = 0; i < 1; ++i)
            {
                var assemblyPtsElement = new Node_Assemble(viewModel, root, assemblyPtsNodes)
                {
                    Name = "位置_" + i.ToString(),
                    NodeType = "installer"
                };
                assemblyPtsElement.m_hash_index = i;
                assemblyPtsElement.m_installer = new Node_Assemble.Installer();
            }

            //链接结构
            AddLink(root);


            // Created after the first AddLink, so that first joint gets no shortcut entry. Later
            // AddLink calls find this group, keep it last, and add a shortcut for each new joint
            // that has link data.
            var linkParent = new Node_Assemble(viewModel, root, root)
            {
                Name = "运动轴",
                NodeType = "shortCut"
            };

            // Robots also get a workbench node, which lists the benches of their system.
            if (root.m_type == (int)EntityNodeType.kRobot)
            {
                root.AddOrDeleteWorkbenchNode(true);
            }

            return root;
        }

        /// <summary>
        /// Adds one "element" node per array entry under the root's child 0, the sub-element group.
        /// The hash index and ID come from the entry. The numbered default name is replaced by the
        /// entry's Name when one is given. An empty token adds nothing.
        /// </summary>
        public void AddSubMdlsToRootNode(Node_Assemble root, JToken jData)
        {
            if (!jData.HasValues) return;
            var js = (JArray)jData;
            for (int i = 0; i < js.Count; ++i)
            {

                var element = new Node_Assemble(viewModel, root, (Node_Assemble)root.Children[0])
                {
                    Name = "体元素_" + Convert.ToString(i),
                    AllowDrag = true
                };
                element.m_hash_index = (ulong)js[i]["Index"];
                element.ID = js[i]["ID"].ToString();
                element.NodeType = "element";
                if (js[i]["Name"] != null)
                {
                    element.Name = js[i]["Name"].ToString();
                }

            }
        }
        /// <summary>
        /// With flag true, the listed parts present in the root's ChildrenData are put back into
        /// the sub-element group and expanded. With flag false, they are selected and then removed
        /// from the tree.
        /// </summary>
        public void DeleteSubMdls(JObject data)
        {
            if (data == null) return;
            var parent = viewModel.GetNodeFromID(data["ID"].ToString());
            if (parent == null) return;

            var toParent = (Node_Assemble)parent.Children[0];

            if ((bool)data["flag"])
            {
                foreach (var item in data["SubIDs"])
                {
                    if (!parent.ChildrenData.ContainsKey((ulong)item)) continue;
                    var child = parent.ChildrenData[(ulong)item];
                    viewModel.ExpandAllParent(child, true);
                    toParent.Children.Add(child);
                }
            }
            else
            {
                AddSelectMdls(parent, data["SubIDs"]);
                DeleteSeleteItemsFromParent(parent);
            }
        }

        /// <summary>
        /// Removes the selected tree items that belong to root, keeping only the first item for
        /// each hash index. Example: items with hash 5, 5 and 8 remove two nodes and return [5, 8].
        /// The collection step comes first, so removal never changes the selection being iterated.
        /// </summary>
        public JArray DeleteSeleteItemsFromParent(BaseExItem root)
        {
            JArray indice = new JArray();
            var delete_indice = new List<Node_Assemble>();
            Dictionary<ulong, bool> duplication = new Dictionary<ulong, bool>();
            foreach (Node_Assemble item in this.assemble_treeView.SelectedItems)
                if (item.rootModelNode == root && !duplication.ContainsKey(item.m_hash_index))
                {
                    duplication[item.m_hash_index] = true;
                    delete_indice.Add(item);
                }
            for (int i = 0; i < delete_indice.Count; ++i)
            {
                var item = delete_indice[i];
                item.ParentNode.Children.Remove(item);
                indice.Add(item.m_hash_index);
            }
            return indice;
        }


        public void DeleteNodes(string node_id)
        {
            var node = viewModel.GetNodeFromID(node_id);
            if (node == null) return;
            CurrentNode = node;
            DeleteNodes();
        }
        /// <summary>
        /// Works only on the default form. The kind of deletion depends on CurrentNode: a part in a
        /// joint list, a body element, an installed entity, a workbench entry, or, when there is no
        /// parent, the whole root model.
        /// </summary>
        public void DeleteNodes()
        {
            if (CurrentNode == null) return;

            if (!IsCurForm(FormType.kDefault)) return;
            if (CurrentNode.ParentNode != null)
            {
                // A part in a joint list is not deleted. It and every selected sibling in the same
                // list return to the root's sub-element group, and the joint is recounted with the
                // parts left. A count of 0 can remove its empty sub-joint.
                if (CurrentNode.NodeType == "element" && ((Node_Assemble)CurrentNode.ParentNode).NodeType == "AxesModels")
                {
                    var parent = (Node_Assemble)CurrentNode.ParentNode;
                    var rootElement = (Node_Assemble)CurrentNode.rootModelNode.Children[0];


                    var items = new List<Node_Assemble>();
                    foreach (Node_Assemble item in this.assemble_treeView.SelectedItems)
                    {
                        items.Add(item);
                    }
                    for (int i = 0; i < items.Count; ++i)
                    {
                        var item = items[i];
                        if ((Node_Assemble)item.ParentNode == parent)
                        {
                            parent.Children.Remove(item);
                            item.ParentNode = rootElement;
                            rootElement.Children.Add(item);
                        }
                    }

                    SubLinkChanged((Node_Assemble)parent.ParentNode, parent.Children.Count);
                }
                else if (CurrentNode.NodeType == "element" && CurrentNode.ParentNode.Name == "子元素")
                {



                    // Body elements are removed from the tree, the selection is reset, and the
                    // backend gets the root ID and the removed hash indices in one DeleteParts
                    // call.
                    JObject js = new JObject();
                    js["ID"] = CurrentNode.rootModelNode.ID;
                    js["SubIDs"] = DeleteSeleteItemsFromParent(CurrentNode.rootModelNode);
                    InitialState();
                    Proxyer.Instance.BeginCmd(CommandType.kShapeEntityEditerCmd);
                    Proxyer.Instance.SetCmdParam("DeleteParts", js.ToString());

                }
                else if (CurrentNode.NodeType == "install_entity")
                {
                    RemoveEntityFromParent(CurrentNode);
                }
                else if (CurrentNode.NodeType == "workbenchList")
                {
                    DeleteBenchNodeFromParent(CurrentNode);
                    InitialState();
              
                    MainWindow.GetInstance().SynchronContext();
                }
            }
            else
            {
                DeleteRootModel();
            }

        }

        public void RemoveEntityFromParent(Node_Assemble child_entity)
        {
            if (child_entity == null) return;
            DeleteAssembleNodeFromParent(child_entity);
            InitialState();

        }

        /// <summary>
        /// Works only on the default form with a current node. Types above kPrimitive up to and
        /// including kTool get a stronger warning. Anything but Yes cancels. The tree is detached
        /// and cleaned up before the backend delete call, and the context is then synchronised.
        /// </summary>
        public void DeleteRootModel()
        {

            if (!IsCurForm(FormType.kDefault)) return;
            if (CurrentNode == null)
            {
                return;
            }

            var mdl_type = (EntityNodeType)CurrentNode.GetRootNode().m_type;
            string sentence = "是否确认删除当前模型？";
            if ((int)mdl_type > (int)EntityNodeType.kPrimitive && (int)mdl_type <= (int)EntityNodeType.kTool)
            {
                sentence = "是否删除当前模型，由此可能会删除相关的系统刀路？";

            }
            var result = LogListViewer.Instance.AddLogToBackServerAndWarrningMessageBox(sentence, "");

            if (result != MessageBoxResult.Yes) return;

            JObject js = new JObject();
            js["modeID"] = GetSelectModelIndexAndDelete(CurrentNode);
            // An empty ID from the cleanup stops the operation before any backend call.
            if (js["modeID"].ToString().Length == 0) return;
            js["index"] = -1;
            js["Type"] = (int)mdl_type;

            Proxyer.Instance.BeginCmd(CommandType.kShapeEntityEditerCmd);
            Proxyer.Instance.SetCmdParam("delete", js.ToString());

            MainWindow.GetInstance().SynchronContext();

        }


        /// <summary>
        /// Cuts every relation of node's root model and removes it from the tree. It is detached
        /// from a parent assembly, its installed children are detached, and screw or robot system
        /// data is removed. The root's ID is returned for the backend call, or "" for a null node.
        /// </summary>
        public string GetSelectModelIndexAndDelete(Node_Assemble node)
        {
            if (node == null) return "";
            var root = node.rootModelNode;

            //删除会借部件中的元素
            if (root.parent_assemble != null)
            {
                foreach (Node_Assemble item in root.parent_assemble.GetInstallNodes())
                {
                    if (item.m_installer != null && item.m_installer.install_entity_id == root.ID)
                    {
                        DeleteAssembleNodeFromParent(root);
                        break;
                    }
                 
                }
            }

            // Slots with an empty install_entity_id hold nothing and are skipped. IDs not found in
            // the view model are skipped too.
            foreach (Node_Assemble item in root.GetInstallNodes())
            {
                if (item.m_installer != null && item.m_installer.install_entity_id != "")
                {
                    var install_node = viewModel.GetNodeFromID(item.m_installer.install_entity_id);

                    if (install_node != null)
                        DeleteAssembleNodeFromParent(install_node);
                }
            }
            //删除系统模型运动单元
            if (root.m_type == (int)EntityNodeType.kScrew)
            {
                var workbench_set = RightMenuInAssemble.GetNodeByType(EntityNodeType.kRobot);
                for (int i = 0; i < workbench_set.Count; ++i)
                {
                    if (RobotSystem.SystemHasBench(workbench_set[i].ID, root))
                    {
                        var bench_node = workbench_set[i].GetSystemBenchNode();
                        for (int k = 0; k < bench_node.Children.Count; ++k)
                        {
                            if (((Node_Assemble)bench_node.Children[k]).ID == root.ID)
                            {
                                DeleteBenchNodeFromParent((Node_Assemble)bench_node.Children[k]);
                                break;
                            }
                        }
                    }

                }

            }

 
            if (root.m_type == (int)EntityNodeType.kRobot)
            {
                var bench_node = root.GetSystemBenchNode();
                if (bench_node != null && bench_node.Children.Count > 0)
                {
                    // DeleteBenchNodeFromParent removes the child from bench_node, so the benches
                    // are taken from the end.
                    for (int i = bench_node.Children.Count - 1; i >= 0; --i)
                    {
                        DeleteBenchNodeFromParent((Node_Assemble)bench_node.Children[i]);
                    }
                }
                // After its benches are gone, the robot's own system entry is dropped.
                RobotSystem.GetSystemData().Remove(root.ID);

            }

            viewModel.Children.Remove(root);
            InitialState();
            return root.ID;
        }



        /// <summary>
        /// Sends the tree selection to the backend, on the default form only. The first selected
        /// item becomes current. Nothing is sent when that item is already current and is the only
        /// one selected.
        /// </summary>
        internal void OnSelectItem()
        {
            if (!IsCurForm(FormType.kDefault)) return;
            ObservableCollection<Node_Assemble> lists = new ObservableCollection<Node_Assemble>();
            for (int i = 0; i < this.assemble_treeView.SelectedItems.Count; ++i)
            {
                lists.Add(this.assemble_treeView.SelectedItems[i] as Node_Assemble);
            }
          
            if (lists.Count == 0)
            {
                return;
            }
            if (lists[0].NodeType == "element" || lists[0].NodeType == "root") SetFormNameSufix(lists[0]);

            if (CurrentNode == lists[0] && lists.Count == 1)
            {
                return;
            }
            int num = lists.Count;
            CurrentNode = lists[0];

            int parts_count = 0;
            string ID = lists[0].rootModelNode.ID;
            // A root (hash index 0) is addressed by its own ID. A part is addressed by its root
            // model's ID.
            if (lists[0].m_hash_index == 0) ID = lists[0].ID;

            // Example: elements with hash 4, 7 and 9 give [4, 7, 9] and a count of 3. A selected
            // root gives [0] and a count of 1, meaning the whole model.
            ulong[] hash_indice = new ulong[num];
            for (int i = 0; i < num; ++i)
            {

                if (lists[i].NodeType == "element")
                {
                    hash_indice[i] = lists[i].m_hash_index;
                    parts_count++;
                }
                else
                {
                    if (lists[i].m_hash_index == 0)
                    {
                        hash_indice = new ulong[1];
                        parts_count = 1;
                        break;
                    }
                    // Selecting a joint list selects all of its parts. The array is replaced with
                    // one sized to the list.
                    if (lists[i].NodeType == "AxesModels")
                    {
                        parts_count = lists[i].Children.Count;
                        hash_indice = new ulong[parts_count];
                        for (int j = 0; j < parts_count; j++)
                        {
                            hash_indice[j] = lists[i].Children[j].m_hash_index;
                        }

                        break;
                    }
                }

            }

            // With no parts counted, or with no ID, nothing is sent.
            if (parts_count == 0 || ID.Length == 0) return;
            JObject js = null;


            if (IsCurForm(FormType.kDefault))
            {
                JObject jData = new JObject();
                jData["model_id"] = ID;
                JArray lis = new JArray();
                for (int i = 0; i < hash_indice.Length; ++i)
                {
                    lis.Add(hash_indice[i]);
                }
                jData["select_items"] = lis;
                js = Proxyer.Instance.SetAndGetCmdParam("SelectModel", jData.ToString());
            }


            //切换关节菜单进行显示
            if (parts_count == 1)
            {
                SetLocation(js);
            }

        }
        /// <summary>
        /// 更新元素位姿面板
        /// </summary>
        public void UpdatePositionForm(string id)
        {
            // An empty ID does nothing. On the default form the model becomes current, is selected
            // in the tree, and its transform is fetched and shown. On any other form the backend
            // is only told which model is selected.
            if (id == "") return;
            JObject jData = new JObject();
            jData["model_id"] = id;
            if (IsCurForm(FormType.kDefault))
            {
                CurrentNode = AssembleTree.GetRootNodeByID(id);
                if (CurrentNode == null) return;
                CurrentNode.AddCurrentNodeToSelect(true);
                jData["select_items"] = new JArray(0);
                JObject js = Proxyer.Instance.SetAndGetCmdParam("SelectModel", jData.ToString());
                SetLocation(js);
            }
            else
            {
                Proxyer.Instance.SetCmdParam("SelectModelEntity", jData.ToString());
            }

        }

        public static Node_Assemble GetCurreentNode()
        {
            return CurrentNode;
        }
        JArray GetLocationJson()
        {
            return m_six_form.GetLocationJson();
        }
        /// <summary>
        /// The type is reset to kNone first, so a missing current node leaves the export form with
        /// no model type.
        /// </summary>
        void SetCurrentNodeInfo()
        {
            m_layout_export_form.SetModelType(EntityNodeType.kNone);
            if (CurrentNode == null) return;
            m_layout_export_form.SetModelType((EntityNodeType)CurrentNode.rootModelNode.m_type);
        }
        /// <summary>
        /// Applies a SelectModel reply to whichever form box is showing, matched against the
        /// control's own visibility. The position box gets the transform. The assemble box, for an
        /// installer, refreshes the install matrix, and rebuilds the link list only when its first
        /// item belongs to another model.
        /// </summary>
        void SetLocation(JObject jData)
        {
            if (CurrentNode == null)
                return;
            if (jData == null)
            {
                return;
            }
            var root = CurrentNode.rootModelNode;

            if (GBox_Position.Visibility == this.Visibility)
            {
                if (CurrentNode.ID.Length >0)
                {
                    
                    SetSixTrsfUI(jData["Six"]);
                }
               
            }
            else if (GBox_AssemblePts.Visibility == this.Visibility)
            {

                if (CurrentNode.NodeType == "installer")
                {
                    var base_item = (Combox_AssemblePts.Items[0] as ComboBoxItem).DataContext as Node_Assemble;
                    m_cur_form.data = CurrentNode;

                    UpdateAssemlyMatrix();
                    UpdateInstallPosItems(base_item != root);
                }
            }
        }
        /// <summary>
        /// Called when the six form changes. The position box moves the selected model or part and
        /// commits at once. The assemble box sends the new install transform. The motion box stores
        /// the new link centre. The viewer is redrawn in every case.
        /// </summary>
        void ChangeLocation()
        {
            if (CurrentNode == null)
                return;

            var root = CurrentNode.rootModelNode;
            if (GBox_Position.Visibility == this.Visibility)
            {
                if (CurrentNode.ID.Length != 0)
                {
                    JObject jData = new JObject();
                    jData["ID"] = root.ID;
                    jData["Six"] = GetLocationJson();
                    jData["Part"] = CurrentNode.m_hash_index;
                    Proxyer.Instance.BeginCmd(CommandType.kDataChangeCommand);
                    Proxyer.Instance.SetCmdParam("ChangeLocation", jData.ToString());
                    Proxyer.Instance.SetCmdParam("Commit", "");

                    // Path entities also refresh the path list, so it shows the new location.
                    if (CurrentNode.m_type == (int)EntityNodeType.kPath)
                    {
                        ContextEntityManager.Instance.UpdatePathList();
                   }
                }

            }
            else if (GBox_AssemblePts.Visibility == this.Visibility)
            {
                SetAssemlyMatrixSix(root);
            }
            else
            {
                if (curLink != null && GBox_Motion.Visibility == this.Visibility)
                {
                    curLink.trsfSix = GetLocationJson();
                    Proxyer.Instance.SetCmdParam("UpdateLinkChanged", LinkToString(curLink));
                }
            }
            Proxyer.GetProxy().UpdateCurrentViewer();

        }
        /// <summary>
        /// The form remembers the name, so SetCurForm can restore it when this form is shown again.
        /// </summary>
        public void SetFormNameSufix(string str)
        {

            GBox_header.Header = m_cur_form.Header;
            m_six_form.SetName(str);
            m_cur_form.m_model_name = str;
        }

        /// <summary>
        /// A root gives its own name. Any other node gives root, parent and node names joined by
        /// "_". Example: root "R1", parent "G" and node "P3" give "R1_G_P3". A null node gives "".
        /// </summary>
        public static string GetFormNameSufix(Node_Assemble node)
        {
            string str = "";
            if (node == null)
            {
                return str;
            }
            if (node.rootModelNode == node)
            {
                str = node.Name;
            }
            else
            {
                str = node.rootModelNode.Name + "_" + node.ParentNode.Name + "_" + node.Name;
            }
            return str;
        }
        public void SetFormNameSufix(Node_Assemble node)
        {
            SetFormNameSufix(GetFormNameSufix(node));
        }

        /// <summary>
        /// With aVis true, the form depends on the current node. An "AxesPara" entry or a shortcut
        /// under "运动轴" opens the motion form for its link. An installer opens the assemble form.
        /// With false, the default form returns, the backend commits, the ribbon resets, and the
        /// root model is selected again.
        /// </summary>
        public void OpenMotionMenu(bool aVis)
        {
            if (aVis)
            {
                if (CurrentNode == null) return;
                //打开运动参数菜单
                if (CurrentNode.NodeType == "AxesPara" || ((Node_Assemble)CurrentNode.ParentNode) != null && ((Node_Assemble)CurrentNode.ParentNode).Name == "运动轴")
                {
                    bool state_change = SetCurForm(FormType.kMotion);
                    //若当前选中节点为link根节点
                    Node_Assemble.Link link_val = ((Node_Assemble)CurrentNode.ParentNode).LinkAxes;

                    if (((Node_Assemble)CurrentNode.ParentNode).Name == "运动轴")
                    {
                        link_val = CurrentNode.LinkAxes;
                    }
                    curLink = link_val;

                    if (state_change)
                        Proxyer.Instance.BeginCmd(CommandType.kEditLinkNodeCmd);
                    SetFormNameSufix(CurrentNode);
                    UpdateLinkPara(link_val);
                }
                else if (CurrentNode.NodeType == "installer")
                {
                    // The installer node is stored as the form's data. GetInstallerData and
                    // UpdateAssemlyMatrix later read its install slot from there.
                    bool state_change = SetCurForm(FormType.kAssemble);


                    m_cur_form.data = CurrentNode;               

                    SetFormNameSufix(CurrentNode);
                    Proxyer.Instance.BeginCmd(CommandType.kEditAssembleTrsfCommand);
                    JObject jData = new JObject();
                    jData["ID"] = CurrentNode.rootModelNode.ID;
                    Proxyer.Instance.SetCmdParam("SetPara", jData.ToString());

                    UpdateAssemlyMatrix();

                    // The link combo box is rebuilt only on a real form switch. Re-selecting
                    // inside the open form keeps its items and only reselects.
                    UpdateInstallPosItems(state_change);
                }
            }
            else
            {
                SetCurForm(FormType.kDefault);
                if (CurrentNode != null)
                {
                    SetFormNameSufix(CurrentNode.rootModelNode);
                }
                Proxyer.Instance.SetCmdParam("Commit", "");
                MainWindowRibbon.Instance.SetDefaultSelection();

                SelectRootNode();
            }
        }

        /// <summary>
        /// Selects the root model of the current node and sends that selection to the backend. If
        /// the root was already current, OnSelectItem sends nothing.
        /// </summary>
        void SelectRootNode()
        {
            assemble_treeView.SelectedItems.Clear();
            if (CurrentNode != null)
                assemble_treeView.SelectedItems.Add(CurrentNode.rootModelNode);
            OnSelectItem();
        }
        /// <summary>
        /// Reads the backend's link fields back. joint_type packs two enums: example 5 gives method
        /// 5 / 3 = 1 and direction 5 % 3 = 2. A null reply leaves the link unchanged. Missing keys
        /// throw.
        /// </summary>
        void UpdateLinkInfoByJson(Node_Assemble.Link link_info, JObject json)
        {
            if (json == null)
                return;

            link_info.link_hash = (ulong)json["link_hash"];
            link_info.trsfSix = (JArray)json["center_trsf"];
            link_info.lower = (double)json["axis_min"];
            link_info.upper = (double)json["axis_max"];
            link_info.current_value = (double)json["joint_value"];
            link_info.move_method = (Node_Assemble.Link.Method)((int)json["joint_type"] / 3);
            link_info.model_motion_dir = (Node_Assemble.Link.MotionDir)((int)json["joint_type"] % 3);
            link_info.rooAssemb.LoadCoupledFromJson((JArray)json["CouplingAxes"]);

        }
        /// <summary>
        /// Refreshes the link from the backend, then fills every motion control while
        /// updateLinkPara suppresses their handlers. The coupling panel starts collapsed, and its
        /// check box shows whether this link is already coupled.
        /// </summary>
        void UpdateLinkPara(Node_Assemble.Link aLink)
        {
            if (aLink != null)
            {
                updateLinkPara = true;
                //从后端获取新坐标
                JObject data = new JObject();
                data["ID"] = aLink.rooAssemb.ID;
                data["link_hash"] = aLink.link_hash;
                data["parent_link_hash"] = (aLink.parent_link != null ? aLink.parent_link.link_hash : 0);
                data["update"] = true;
                JObject result = Proxyer.Instance.SetAndGetCmdParam("updateLinkNodeAndGetInfo", data.ToString());
                if (result != null)
                {
                    UpdateLinkInfoByJson(aLink, result);

                }

                SetSixTrsfUI(aLink.trsfSix);
                btn_SelectCenter.IsChecked = false;
                btn_SelectCenter.Content = "点选";
                Combox_MotionDir.SelectedIndex = (int)aLink.model_motion_dir;
                Combox_MotionType.SelectedIndex = (int)aLink.move_method;
                TextBox_Upper.Value = aLink.upper;
                TextBox_Lower.Value = aLink.lower;
                Slider_AxesValue.Value = aLink.current_value;

                coupled_panel.Visibility = Visibility.Collapsed;
                coupled_axis.IsChecked = false;

                var pair = aLink.rooAssemb.GetPairCoupled(aLink.link_hash);
                coupled_axis.IsChecked = (pair != null);

                AxesBounderUpdate();
                updateLinkPara = false;
                right_panel_scroll.ScrollToTop();
            }
        }
        /// <summary>
        /// Works only on a root-level node. The ABS command runs through the main window's
        /// ThreadAction and is awaited. The six form is then zeroed and the context synchronised.
        /// </summary>
        public async void RestoreEntityLocation_Click()
        {
            if (CurrentNode !=null && CurrentNode.m_hash_index == 0)
            {
                await MainWindow.GetInstance().ThreadAction(() => ConfirmModelABS(CurrentNode.rootModelNode),false);
                SetInitialObjTrsf();
                Proxyer.Instance.SetCmdParam("SynchronContext", "");
            }
        }
        /// <summary>
        /// Sends ABS for the node's root model with index -1. Nothing is sent for a null node or an
        /// empty model ID.
        /// </summary>
        public static void ConfirmModelABS(Node_Assemble node)
        {
            if (node == null)
                return;
            JObject jData = new JObject();
            jData["modeID"] = node.rootModelNode.ID;
            if (jData["modeID"].ToString().Length == 0)
            {
                return;
            }
            jData["index"] = -1;
            Proxyer.Instance.BeginCmd(CommandType.kDataChangeCommand);
            Proxyer.Instance.SetCmdParam("ABS", jData.ToString());

        }
        /// <summary>
        /// Starts a pick only when the button still shows its idle label. On the assemble form the
        /// backend gets the installed root ID, and on the motion form it gets nothing. The result
        /// arrives later through MouseRelease and InitialAllState.
        /// </summary>
        void Button_SelectCenter(object sender, RoutedEventArgs e)
        {
            ToggleButton center_button = sender as ToggleButton;
            if (center_button == null) return;
          
            if (center_button.Content as string == "点选")
            {
                center_button.Content = "选择轴心";

                string data = "";
                if (IsCurForm(FormType.kAssemble))
                {
                    JObject js = new JObject();

                    Node_Assemble assemble_node = m_cur_form.data as Node_Assemble;
                    js["ID"] = assemble_node.rootModelNode.ID;

                    data = js.ToString();
                }
                else if (IsCurForm(FormType.kMotion))
                {
                    data = "";
                }

                Proxyer.Instance.SetCmdParam("SelectCenter", data);

                MainWindowRibbon.Instance.SetSelection(2);

                MainWindowRibbon.Instance.ShowStateBar(1);
            }
        }
        /// <summary>
        /// The SelectionChanged handler is detached while items and the selection change here, so
        /// rebuilding does not send trsfAssmPts. It is attached again at the end.
        /// </summary>
        void UpdateInstallPosItems(bool updata)
        {
            this.Combox_AssemblePts.SelectionChanged -= Combox_AssemblePts_Changed;
            if (updata)
            {
                List<Node_Assemble> links = new List<Node_Assemble>();

                // Item 0 is always the model root. The valid joints follow in depth-first order.
                // Each of them shows its own transform when clicked.
                GetAllInstallPosFromLinks(ref links, CurrentNode.rootModelNode, true);
                Combox_AssemblePts.Items.Clear();
                var cur_items = Combox_AssemblePts.Items;

                var item = new ComboBoxItem();
                item.Content = "根节点";
                item.DataContext = CurrentNode.rootModelNode;
                cur_items.Add(item);

                for (int i = 0; i < links.Count; i++)
                {
                    var base_item = new ComboBoxItem();
                    base_item.Content = links[i].Name;
                    base_item.DataContext = links[i];
                    base_item.PreviewMouseUp += InstallItem_MouseUp;
                    this.Combox_AssemblePts.Items.Add(base_item);
                }


            }
            this.btn_SelectCenter_assemble.IsChecked = false;
            this.btn_SelectCenter_assemble.Content = "点选";

            // Index 0 (root) is the default. The first joint whose link hash matches the
            // installer's stored hash is then selected.
            Combox_AssemblePts.SelectedIndex = 0;
            var install_node = m_cur_form.data as Node_Assemble;
            for (int i = 1; i < Combox_AssemblePts.Items.Count; ++i)
            {
                var item = Combox_AssemblePts.Items[i] as ComboBoxItem;
                var dcontext = item.DataContext as Node_Assemble;
                if (dcontext.LinkAxes.link_hash == install_node.m_installer.link_hash)
                {
                    this.Combox_AssemblePts.SelectedItem = item;
                    break;
                }
            }

            this.Combox_AssemblePts.SelectionChanged += Combox_AssemblePts_Changed;

        }

        void InstallItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var base_item = sender as ComboBoxItem;
            var dcontext = base_item.DataContext as Node_Assemble;
            if (dcontext == null)
            {
                return;
            }
            // A link with no full six-value transform is given an all-zero one before display, so
            // the six form always gets six numbers.
            if ((dcontext.LinkAxes.trsfSix).Count != 6)
            {
                dcontext.LinkAxes.trsfSix = new JArray(0, 0, 0, 0, 0, 0);
            }
            SetSixTrsfUI(dcontext.LinkAxes.trsfSix);

        }

        /// <summary>
        /// Collects "Axes" nodes depth-first, each joint before its sub-joints. With valid set,
        /// only nodes passing IsValideLinkNode are added, but the search still goes below the ones
        /// left out.
        /// </summary>
        public void GetAllInstallPosFromLinks(ref List<Node_Assemble> links, Node_Assemble nod, bool valid = false)
        {
            for (int i = 0; i < nod.Children.Count; ++i)
            {
                Node_Assemble child = (Node_Assemble)nod.Children[i];
                if (child.NodeType != "Axes")
                {
                    continue;
                }
                if (valid && child.IsValideLinkNode())
                {
                    links.Add(child);
                }
                else if (!valid)
                {
                    links.Add(child);
                }
                GetAllInstallPosFromLinks(ref links, child, valid);
            }
        }


        /// <summary>
        /// Reads the install settings from the form and stores them in the installer: the selected
        /// joint's link hash (0 for the root item) and the six form transform. Returns them as JSON
        /// with the slot index. A null root gives an empty object.
        /// </summary>
        JObject GetInstallerData(Node_Assemble a_root)
        {
            JObject js = new JObject();
            if (a_root == null) return js;
            js["ID"] = a_root.ID;
            js["isSix"] = true;
            js["link_hash"] = 0;
            if (this.Combox_AssemblePts.SelectedIndex != 0 && this.Combox_AssemblePts.SelectedItem != null)
            {
                js["link_hash"] = ((Combox_AssemblePts.SelectedItem as ComboBoxItem).DataContext as Node_Assemble).LinkAxes.link_hash;
            }

            var install_node = m_cur_form.data as Node_Assemble;
            js["install_index"] = install_node.m_hash_index;
            install_node.m_installer.link_hash = (ulong)js["link_hash"];
            install_node.m_installer.trsf_euler = GetLocationJson();
            js["Six"] = install_node.m_installer.trsf_euler;

            return js;
        }

        /// <summary>
        /// Sends the current install settings with update set. The backend returns the link it
        /// actually used and the resulting flange frame, and the installer and the six form take
        /// those values.
        /// </summary>
        void UpdateAssemlyMatrix()
        {
            if (CurrentNode == null)
            {
                return;
            }
            JObject js = GetInstallerData(CurrentNode.rootModelNode);
            if (js == null)
            {
                return;
            }

            Node_Assemble hashmdlNode = m_cur_form.data as Node_Assemble;
            hashmdlNode.m_installer.link_hash = (ulong)js["link_hash"];
            js["update"] = true;
            var result = Proxyer.Instance.GetCmdParam("GetInstallerInfo", js.ToString());
            if (result == null)
            {
                return;
            }
            hashmdlNode.m_installer.link_hash = (ulong)result["link_rod_index"];
            SetSixTrsfUI((JArray)result["flange_ocs"]);

        }

        void SetAssemlyMatrixSix(Node_Assemble a_root)
        {
            JObject js = GetInstallerData(a_root.rootModelNode);
            if (js != null)
            {
                Proxyer.Instance.SetCmdParam("trsfAssmPts", js.ToString());
            }
        }

        string LinkToString(Node_Assemble.Link aLink)
        {
            return LinkToJson(aLink).ToString();
        }
        /// <summary>
        /// Serialises a link for the backend. The parent hash is 0 for a top joint. The limits are
        /// written under two key pairs, and joint_type packs the enums as 3 × method + direction.
        /// Example: method 1 with direction 2 gives 5.
        /// </summary>
        private JObject LinkToJson(Node_Assemble.Link aLink)
        {
            JObject jData = new JObject();

            jData["ID"] = aLink.rooAssemb.ID;
            jData["link_hash"] = aLink.link_hash;
            jData["name"] = aLink.linkNode.Name;
            jData["parent_link_hash"] = (aLink.parent_link != null ? aLink.parent_link.link_hash : 0);
            var children = new JArray();
            for (int i = 0; i < aLink.ChildrenLink.Count; ++i)
            {
                children.Add(aLink.ChildrenLink[i].link_hash);
            }
            jData["sub_links"] = children;

            children = new JArray();
            for (int i = 0; i < aLink.motion_parts.Count; ++i)
            {
                children.Add(aLink.motion_parts[i]);
            }
            jData["motionAxes"] = children;
            jData["center_trsf"] = aLink.trsfSix;
            jData["joint_value"] = aLink.current_value;

            jData["axis_max"] = jData["upper"] = aLink.upper;
            jData["axis_min"] = jData["lower"] = aLink.lower;
            jData["joint_type"] = 3 * (int)aLink.move_method + (int)aLink.model_motion_dir;

            jData["update"] = true;
            return jData;
        }
        /// <summary>
        /// Changing direction or motion type resets the joint value to 0 before sending, so the old
        /// position is not read under the new motion type.
        /// </summary>
        void Combox_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (updateLinkPara) return;
            var tmp = sender as System.Windows.Controls.ComboBox;
            if (tmp == null || CurrentNode == null) return;

            if (curLink != null)
            {
                curLink.current_value = 0;
                if (tmp.Name == "Combox_MotionDir")
                {
                    curLink.model_motion_dir = (Node_Assemble.Link.MotionDir)tmp.SelectedIndex;
                }
                else if (tmp.Name == "Combox_MotionType")
                {
                    curLink.move_method = ((Node_Assemble.Link.Method)tmp.SelectedIndex);
                }
                Proxyer.Instance.SetCmdParam("UpdateLinkChanged", LinkToString(curLink));
            }

        }
        /// <summary>
        /// Stores the edited upper or lower limit and re-bounds the slider, which may pull the
        /// value inside the new range. The link takes that value before being sent.
        /// </summary>
        void UpdateLimitToBcakServer(object sender, Node_Assemble.Link link_)
        {
            NumTextBox textbox = sender as NumTextBox;
            if (textbox == null) return;

            //更新数据
            if (curLink != null)
            {
                if (textbox.Name == "TextBox_Upper")
                {
                    curLink.upper = textbox.Value;
                }
                else if (textbox.Name == "TextBox_Lower")
                {
                    curLink.lower = textbox.Value;
                }
                AxesBounderUpdate();
                curLink.current_value = Text_AxesValue.Value;
                Proxyer.Instance.SetCmdParam("UpdateLinkChanged", LinkToString(curLink));
            }

        }
        /// <summary>
        /// The key overload sends the limit only on Enter. The routed-event overload sends it on
        /// every raise.
        /// </summary>
        void ChangeLimit(object sender, KeyEventArgs e)
        {
            if (updateLinkPara) return;
            if (e.Key != Key.Enter) return; ;
            UpdateLimitToBcakServer(sender, curLink);

        }
        void ChangeLimit(object sender, RoutedEventArgs e)
        {
            if (updateLinkPara) return;
            UpdateLimitToBcakServer(sender, curLink);

        }
        /// <summary>
        /// Slider Maximum and Minimum change while the flag is set, and WPF coerces the slider
        /// value into the new range. Example: with the value at 120 and an upper limit of 90,
        /// slider and text both show 90. No linkMove is sent.
        /// </summary>
        void AxesBounderUpdate()
        {
            //更新轴范围
            updateLinkPara = true;
            Slider_AxesValue.Maximum = TextBox_Upper.Value;
            Slider_AxesValue.Minimum = TextBox_Lower.Value;
            Text_AxesValue.Value = Slider_AxesValue.Value;
            updateLinkPara = false;
        }

        /// <summary>
        /// Sends only the joint value for the current link. The local value is updated first, so
        /// later serialisations use it.
        /// </summary>
        void LinkMoved()
        {
            if (curLink == null) return;
            JObject json = new JObject();
            json["value"] = Text_AxesValue.Value;
            json["link_hash"] = curLink.link_hash;
            json["ID"] = curLink.rooAssemb.ID;
            curLink.current_value = Text_AxesValue.Value;

            Proxyer.Instance.SetCmdParam("linkMove", json.ToString());
        }

        /// <summary>
        /// Lists the joint ranges and values for a model and for its parent assembly. Types above
        /// kScrew, or unknown IDs, return null. links is cleared and then filled with each listed
        /// link, keyed by hash.
        /// </summary>
        public JObject GetAllRelativeLink(string id, ref Dictionary<ulong, Node_Assemble.Link> links)
        {
            JObject result = new JObject();
            var root = viewModel.GetNodeFromID(id);
            if (root == null) return null;

            result["ID"] = root.ID;
            result["name"] = root.Name;
            result["type"] = root.m_type;

            if (root.m_type > (int)EntityNodeType.kScrew)
            {
                return null;
            }
            links.Clear();
            // The model's own links come first, followed by the parent assembly's chain down to
            // the slot where this model is installed. Without a parent, only the model's own links
            // are listed.
            result["links"] = GetRelativeLink(root,null,ref links);
            var parent = root.parent_assemble;


            JArray parent_relative = GetRelativeLink(parent, root,ref links);
            if (parent_relative != null)
            {
                foreach (var item in parent_relative.Children())
                {
                    ((JArray)result["links"]).Add(item);
                }
            }

            return result;
        }
        JArray GetRelativeLink(Node_Assemble root, Node_Assemble childe_node, ref Dictionary<ulong, Node_Assemble.Link> links)
        {
            JArray result = new JArray();
            if (root == null) return null;
            ulong hash = 0;
            // For a child model, the parent's install slot holding that child gives the link it
            // sits on. A hash of 0 means the root, or no slot was found.
            if (childe_node != null)
            {
                foreach (Node_Assemble item in root.GetInstallNodes())
                {
                    if(item.m_installer!=null && item.m_installer.install_entity_id == childe_node.ID)
                    {
                        hash = item.m_installer.link_hash;
                        break;
                    }
                }
            }
 

            List<Node_Assemble.Link> mdls = new List<Node_Assemble.Link>();
            if (hash != 0)
            {
                var link = root.GetLinkNodeByHashID(hash);
                // The walk goes from the install link up through its parents, and the list is then
                // reversed into top-down order. Example: install link C under B under A gives [A,
                // B, C].
                while (link != null)
                {
                    mdls.Add(link);
                    if (link.parent_link == null) break;
                    link = link.parent_link;
                }


                mdls.Reverse();
            }
            else
            {
                // Without an install link, every shortcut joint of the model is listed.
                var linkGroup = root.GetShortCutRoot();
                for (int i = 0; i < linkGroup.Children.Count; ++i)
                {
                    var linkNode = (Node_Assemble)linkGroup.Children[i];
                    mdls.Add(linkNode.LinkAxes);
                }
            }

            // Robots with more than six links skip the sixth entry (index 5). Example: seven links
            // give entries 0–4 and 6.
            bool isSix = false;
            if (root.rootModelNode.m_type == (int)EntityNodeType.kRobot && mdls.Count > 6)
            {
                isSix = true;
            }
            for (int i = 0; i < mdls.Count; ++i)
            {
                if (isSix && i == 5) continue;
                var tmp = new JObject();
                var link = mdls[i];

                tmp["ID"] = root.ID;
                tmp["link_hash"] = link.link_hash;
                tmp["upper"] = link.upper;
                tmp["lower"] = link.lower;
                tmp["value"] = link.current_value;
                links[link.link_hash] = link;
                result.Add(tmp);
            }

            return result;
        }
        /// <summary>
        /// Ignored unless the motion box is visible, links are not being filled, and there is a
        /// link. The text box handler is detached while the text follows the slider, so only one
        /// linkMove goes out.
        /// </summary>
        private void Slider_AxesMoved(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (GBox_Motion.Visibility != Visibility.Visible) return;
            if (updateLinkPara) return;
            if (curLink == null) return;
            Text_AxesValue.TextChanged -= TextAxisChangedEvent;
            Text_AxesValue.Value = Slider_AxesValue.Value;
            curLink.current_value = Slider_AxesValue.Value;
            Text_AxesValue.TextChanged += TextAxisChangedEvent;
            LinkMoved();
        }
        private void Combox_AssemblePts_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (CurrentNode != null)
                SetAssemlyMatrixSix(CurrentNode.rootModelNode);
        }
        /// <summary>
        /// Mirror of Slider_AxesMoved. The slider handler is detached while the slider follows the
        /// text, so the move is sent once.
        /// </summary>
        private void TextAxisChangedEvent(object sender, TextChangedEventArgs e)
        {
            if (updateLinkPara) return;
            Slider_AxesValue.ValueChanged -= Slider_AxesMoved;
            Slider_AxesValue.Value = Text_AxesValue.Value;
            Slider_AxesValue.ValueChanged += Slider_AxesMoved;
            LinkMoved();
        }

        /// <summary>
        /// The tree takes the control height minus 305 for the panels below it, never below 0.
        /// Example: 800 gives 495, and 250 gives 0.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            assemble_treeView.Height = System.Math.Max(0, e.NewSize.Height - 305);
        }

        /// <summary>
        /// Refreshes the parent's install slots from the JSON, then attaches mdl to each slot whose
        /// stored entity ID is mdl's ID. Missing data or an unknown parent does nothing.
        /// </summary>
        public void AddModelToAnother(Node_Assemble mdl,JObject install_info)
        {
            if (install_info != null)
            {
                var js_data = install_info;
                if (js_data["ChildEntity"] != null)
                {
                    Node_Assemble parent = AssembleTree.GetRootNodeByID(js_data["ID"].ToString());
                    if (parent == null) return;
                    UpdateInstallers(parent, js_data["ChildEntity"]);

                    var install_nodes = parent.GetInstallNodes();
                    foreach (Node_Assemble item in install_nodes)
                    {
                        if (item.m_installer.install_entity_id != mdl.ID) continue;

                        AddAssembledNodeToParentNoBack(mdl, item);
                    }
                }
            } 
            

        }
        /// <summary>
        /// Loads a layout in passes. It builds the generic entities first, then the workpieces with
        /// their install into a parent. A second pass over the generic entities attaches the
        /// installed children, which exist only once every model is built, and restores the bench
        /// lists of screw systems. Any failure is logged and returns false.
        /// </summary>
        public bool UpdateItemNOdeFromLayoutJson(JObject js_data)
        {
            if (js_data == null) return false;
            try
            {
                if (js_data["GenericEntity"] != null)
                {
                    foreach (var item in js_data["GenericEntity"].Children())
                    {
                        UpdateItemNode((JObject)item);
                    }
                }
                if (js_data["workpiece"] != null)
                {
                    foreach (var item in js_data["workpiece"].Children())
                    {
                        var mdl = UpdateItemNode((JObject)item);
                        AddModelToAnother(mdl, (JObject)item["PInstall"]);
                    }
                }


                if (js_data["GenericEntity"] != null)
                {
                    foreach (var item in js_data["GenericEntity"].Children())
                    {
                        var node_ = GetRootNodeByID(item["ID"].ToString());
                        if (node_ == null) continue;
                        var install_nodes = node_.GetInstallNodes();
                        foreach (Node_Assemble x in install_nodes)
                        {
                            // The entity recorded in this slot is found by ID and attached under
                            // the slot. Empty slots find nothing and are skipped.
                            var parent = AssembleTree.GetRootNodeByID(x.m_installer.install_entity_id);
                            if (parent != null)
                                AddAssembledNodeToParentNoBack(parent, x);
                        }
          

                        if (node_.m_type == (int)EntityNodeType.kScrew)
                        {
                            if (item["WorkbenchSystem"] != null)
                            {
                                foreach (var it in (JArray)item["WorkbenchSystem"])
                                {
                                    // A bench is added to the tree only when the context menu
                                    // accepts it into the system.
                                    var child = viewModel.GetNodeByTempHashItem((ulong)it);
                                    if (!m_right_menu.AddBenchToSystem(child, node_)) continue;
                                    child.AddNodeToWorkbench(node_);

                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                LogListViewer.LogTryExceptionMessage(e);
                return false;
            }
            return true;
        }
        public bool UpdateItemNodeFromJson(JObject js_data)
        {
            if (js_data == null)
            {
                return false;
            }
            return UpdateItemNode((JObject)js_data["GenericEntity"]) != null;

        }
        /// <summary>
        /// Builds one model from its JSON: the root node, then the link tree from child_root, using
        /// the LinkRod entries keyed by hash text, then the install slots. Returns the root, or
        /// null after logging a failure.
        /// </summary>
        Node_Assemble UpdateItemNode(JObject js_data)
        {
            try
            {
                if (js_data == null)
                {
                    return null;
                }
                var node = MainWindow.GetInstance().AddAssembleModelNode(js_data);

                Dictionary<string, JToken> map_link_loader = new Dictionary<string, JToken>();

                if (js_data["LinkRod"] != null)
                {
                    foreach (var item in js_data["LinkRod"].Children())
                    {
                        map_link_loader[item["link_hash"].ToString()] = item;
                    }
                }


                if (js_data["child_root"] != null)
                {
                    var js = (JArray)js_data["child_root"];
                    AddNewLinkByJson(node, js, map_link_loader);
                }
                if (js_data["ChildEntity"] != null)
                {
                    UpdateInstallers(node, js_data["ChildEntity"]);
                }




                CAMFormView.Instance.UpdateListForm(node.ID);
                return node;
            }
            catch (Exception e)
            {
                LogListViewer.LogTryExceptionMessage(e);
                return null;
            }



        }

        /// <summary>
        /// The slot count is first raised so there is one slot more than there are entries.
        /// Example: one slot and two entries add slots 1 and 2. The entries then fill the slots in
        /// order with their transform, link and child entity ID. Slots without an installer are
        /// skipped.
        /// </summary>
        void UpdateInstallers(Node_Assemble parent_link, JToken data)
        {
            if (parent_link == null) return;
            var nodes = parent_link.GetInstallNodes();
            for (int i = nodes.Count; i <= data.Children().Count(); ++i)
            {
                parent_link.AddEmptyInstallNode(i);
            }

            int X = 0;
            foreach (var item in data.Children())
            {
                var node = nodes[X++];

                if (node.m_installer == null) continue;

                node.m_installer.trsf_euler = (JArray)item["flange_ocs"];
                node.m_installer.link_hash = (ulong)item["link_rod_index"];

                node.m_installer.install_entity_id = item["child_entity"].ToString();
            }
        }
        /// <summary>
        /// Each listed part ID is looked up within the joint's root model, moved into the joint's
        /// part group (child 0), and recorded in the link's motion parts. Unknown IDs are skipped.
        /// </summary>
        void LoadAxesModel(JToken a_Js, Node_Assemble aNod)
        {
            foreach (var item in a_Js.Children())
            {
                string id = item.ToString();
                Node_Assemble mdl = viewModel.GetNodeFromID(aNod.rootModelNode, id);
                if (mdl != null)
                {
                    MoveNode(mdl, (Node_Assemble)aNod.Children[0]);
                    aNod.LinkAxes.motion_parts.Add(mdl.m_hash_index);
                }
            }
        }

        /// <summary>
        /// Rebuilds joints recursively. Link i sits at child index 2 + i, because a root has two
        /// fixed children before its joints and a joint has two before its sub-joints. For i &gt; 0
        /// a sibling is added first. AddLink on each loaded joint creates the child slot that the
        /// recursion fills next.
        /// </summary>
        void AddNewLinkByJson(Node_Assemble parent_link, JArray jToken, Dictionary<string, JToken> link_container)
        {
            if (jToken == null) return;
            for (int i = 0; i < jToken.Count; ++i)
            {
                if (i > 0)
                {
                    AddChildLinkNode(parent_link);
                }
                Node_Assemble assResult = (Node_Assemble)parent_link.Children[2 + i];


                // Hashes are looked up as text in the loader map. The numeric hash is written into
                // the entry before it is read, so link_hash is always present there. A hash
                // missing from the map throws.
                JToken link_child = link_container[jToken[i].ToString()];
                link_child["link_hash"] = (ulong)jToken[i];
                UpdateLinkInfoByJson(assResult.LinkAxes, (JObject)link_child);
                JArray axis_models = (JArray)link_child["axis_models"];
                if (axis_models != null)
                {
                    LoadAxesModel(axis_models, assResult);
                }
                AddLink(assResult);
                AddNewLinkByJson(assResult, (JArray)link_child["sub_links"], link_container);
            }
        }


        private void Button_CommitEvent(object sender, RoutedEventArgs e)
        {
          
            // Committing is the same as closing the form: OpenMotionMenu(false) sends Commit and
            // returns to the default form.
            OpenMotionMenu(false);
        }



        private void Button_CancelEvent(object sender, RoutedEventArgs e)
        {
            CancelEvent();
        }
        /// <summary>
        /// Cancel is sent before the form closes. Closing then also sends Commit.
        /// </summary>
        public void CancelEvent()
        {
            Proxyer.Instance.SetCmdParam("Cancel", "");
            OpenMotionMenu(false);
        }




        /// <summary>
        /// Unchecking only hides the coupling panel. Checking fills the partner list while
        /// updateLinkPara is set: "无" first, then every valid joint except this one that is either
        /// uncoupled or is this link's partner. The partner and its ratio are preselected,
        /// otherwise "无".
        /// </summary>
        private void LinkAdvanceSettingUI(object sender, RoutedEventArgs e)
        {
            CheckBox check = (CheckBox)sender;
            if (check == null) return;
            if (curLink == null)
            {
                return;
            }
            if (check.IsChecked.Value)
            {
                updateLinkPara = true;
                right_panel_scroll.ScrollToBottom();
                coupled_panel.Visibility = Visibility.Visible;
                coupled_factor.Value = 1;
                combox_coupl.Items.Clear();
                combox_coupl.Items.Add("无");
                try
                {
                    Node_Assemble root = CurrentNode.rootModelNode;

                    // The link counts as main when it has no pair, or when it is the pair's main
                    // index. Only a main link may edit the coupling, so the panel is disabled for
                    // a vice link.
                    bool is_main = true;
                    var couple_pair = root.GetPairCoupled(curLink.link_hash);
                    if (couple_pair != null)
                    {
                        is_main = (couple_pair != null && couple_pair.main_coupling_index == curLink.link_hash);
                    }
                    main_axis.IsChecked = is_main;
                    coupled_panel.IsEnabled = is_main;

                    ulong pair_hash = 0;
                    if (couple_pair != null)
                        pair_hash = is_main ? couple_pair.vice_coupling_index : couple_pair.main_coupling_index;


                    List<Node_Assemble> links = new List<Node_Assemble>();
                    int pair_index = -1;

                    GetAllInstallPosFromLinks(ref links, root);
                    for (int i = 0; i < links.Count; i++)
                    {
                        if (links[i] == curLink.linkNode  || !links[i].IsValideLinkNode())continue;

                        ulong link_hash = links[i].LinkAxes.link_hash;

                        // The current partner keeps its place in the list and records its index.
                        // Joints coupled to some other link are left out.
                        if (couple_pair != null && (pair_hash == link_hash))
                        {
                            pair_index = combox_coupl.Items.Count;
                            coupled_factor.Value = couple_pair.ratio;
                        }
                        else if (root.GetPairCoupled(link_hash) != null)
                        {
                            continue;

                        }
                        var base_item = new ComboBoxItem();
                        base_item.Content = links[i].Name;
                        base_item.DataContext = link_hash;
                        this.combox_coupl.Items.Add(base_item);
                    }
                    combox_coupl.SelectedIndex = pair_index;
                    if (combox_coupl.SelectedIndex == -1)
                    {
                        combox_coupl.SelectedIndex = 0;
                    }
                    updateLinkPara = false;
                }
                catch (Exception ex)
                {
                    LogListViewer.LogTryExceptionMessage(ex);
                }
            }
            else
            {
                coupled_panel.Visibility = Visibility.Collapsed;
            }

        }
        /// <summary>
        /// Identifies the current link by root ID and hash. Returns null without a current link.
        /// </summary>
        JObject GetCurrentLinkNodeJson()
        {
            if (curLink == null) return null;
            JObject js = new JObject();
            js["ID"] = curLink.rooAssemb.ID;
            js["link_hash"] = curLink.link_hash;
            return js;
        }
        /// <summary>
        /// A real partner selection first records the coupling on the root with the chosen ratio. A
        /// hash of 0 shows an error and sends nothing. The root's full coupling list is then sent,
        /// whatever is selected.
        /// </summary>
        private void UpdateLinkToBackServer()
        {
            if (curLink == null)
            {

                return;
            }
            var root = curLink.rooAssemb;
            if (root == null) return;

            if (combox_coupl.SelectedIndex > 0)
            {
                ulong vice_hash = (ulong)(((ComboBoxItem)combox_coupl.SelectedItem).DataContext);
                if (vice_hash == 0)
                {
                    LogListViewer.Instance.AddLogToBackServerAndErrorMessageBox("耦合轴数据错误", "");
                    return;
                }

                root.AddCoupled(curLink.link_hash, vice_hash, coupled_factor.Value);

            }
            JObject js = new JObject();
            js["ID"] = root.ID;
            js["link_hash"] = curLink.link_hash;
            js["CouplingAxes"] = root.ToCoupledJson();

            Proxyer.Instance.SetCmdParam("UpdateCoupledAxes", js.ToString());
        }
        /// <summary>
        /// The routed, selection and key overloads share this path. Each is ignored while the panel
        /// is being filled.
        /// </summary>
        void CoupledChanged(object sender, RoutedEventArgs e)
        {
            if (updateLinkPara) return;
            UpdateLinkToBackServer();

        }

        void CoupledCombox_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (updateLinkPara) return;

            UpdateLinkToBackServer();

        }

        void CoupledChanged(object sender, KeyEventArgs e)
        {
            if (updateLinkPara) return;
            UpdateLinkToBackServer();

        }
        /// <summary>
        /// Starts renaming the current root model in its row. The remembered text box is focused
        /// and its text selected. The tree's LostFocus handler is detached and re-attached, so
        /// leaving the tree ends the edit exactly once.
        /// </summary>
        public void EntityReName()
        {
            if (CurrentNode != null)
            {
                Node_Assemble root = CurrentNode.rootModelNode;
                edit_state = true;
                root.SetEditState(true);
                if (textBox != null)
                {
                    assemble_treeView.LostFocus -= AssembleTree_LostFocus;
                    // Focusable is enabled just long enough to take focus, then disabled. If the
                    // focused element of that focus scope is not under the mouse, the scope flag
                    // is cleared before editing is enabled again.
                    textBox.Focusable = true;
                    textBox.Focus();
                    textBox.Focusable = false;
                    textBox.Foreground = Brushes.Black;
                    DependencyObject scope = FocusManager.GetFocusScope(textBox);
                    if (scope != null)
                    {
                        IInputElement currentFocus = FocusManager.GetFocusedElement(scope);
                        if (currentFocus != null && !currentFocus.IsMouseOver)
                        {
                            FocusManager.SetIsFocusScope(scope, false);
                        }
                    }
                    textBox.Focusable = true;
                    textBox.SelectAll();
                    assemble_treeView.LostFocus += AssembleTree_LostFocus;
                }
            }

        }

        private void AssembleTree_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox_LostFocus(sender, e);
        }
        /// <summary>
        /// Ending the edit also removes the tree's LostFocus handler, so it runs once per rename.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (textBox != null)
            {
                NodeTextEditLost();
                assemble_treeView.LostFocus -= AssembleTree_LostFocus;
            }
        }
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && (textBox != null && textBox.Focusable))
            {
                {
                    NodeTextEditLost();
                }
            }
        }
        /// <summary>
        /// Runs once per rename: edit_state blocks a second call. The root's current name is sent,
        /// and the backend's reply supplies the final name and primitive name, which also go to the
        /// context manager. The text box then leaves edit mode.
        /// </summary>
        private void NodeTextEditLost()
        {
            if (!edit_state) return;
            if (CurrentNode != null)
            {
                Node_Assemble root = CurrentNode.rootModelNode;
                root.SetEditState(false);
                JObject jData = new JObject();
                jData["Name"] = root.Name;
                jData["ID"] = root.ID;

                Proxyer.Instance.BeginCmd(CommandType.kShapeEntityEditerCmd);
                JObject result = Proxyer.Instance.SetAndGetCmdParam("EntityReName", jData.ToString());
                if (result != null && result["Result"] != null)
                {
                    result = result["Result"].Value<JObject>();
                    root.Name = result["Name"].ToString();
                    root.name_primetive = result["Primitive_Name"].ToString();
                    ContextEntityManager.Instance.UpdateEnityData(result);
                }

                if (textBox != null)
                {
                    textBox.Focusable = false;
                    textBox.Foreground = Brushes.White;
                }

            }

            edit_state = false;
        }
    }
   
 

}
