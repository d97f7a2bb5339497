/*
 * Shows the joint and axis controls for one selected assembly at a time. UpdateListForm asks the
 * assemble tree for the link data of a root ID. AddListARMForm turns that data into a form of
 * JointValueUI rows and stores it by display name in the view model, and SetCurForm and
 * SetCurrentView put the form's rows into the panels. The links dictionary is shared between the
 * tree query and row creation, so each row's m_axes points at the Link for its hash. The radio
 * buttons pick through RbState whether the second panel is empty or shows the base rows or the
 * tool rows, and rows call back through the static Instance to disable or enable every row during
 * a long press.
 */
using ZenlaRia.ViewModels;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using static tainicom.TreeViewEx.Node_Assemble;

namespace ZenlaRia
{
    /// <summary>
    /// CAMFormView.xaml 的交互逻辑
    /// </summary>
    public partial class CAMFormView : UserControl, IBaseForm
    {
        /// <summary>
        /// Taken from the DataContext in the constructor; a DataContext of another type leaves it
        /// null.
        /// </summary>
        CAMFormViewModel viewModel;
        public static CAMFormView Instance { get; private set; }
        public CAMFormView()
        {
            InitializeComponent();
            // Rows reach the view through this static, so it holds the most recently constructed
            // view.
            Instance = this;
            this.viewModel = this.DataContext as CAMFormViewModel;
            this.dataGrid.RowBackground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF343437"));
        }
        bool SetCurForm(string FormName)
        {
            // An unregistered name throws KeyNotFoundException; otherwise the result is always
            // true.
            this.viewModel.m_cur_form = this.viewModel.m_form_map[FormName];
            this.SetCurrentView();
            this.g_name.Header = FormName;
            return true;
        }
        /// <summary>
        /// Keyed by link hash and passed by ref to GetAllRelativeLink; AddListARMForm then looks up
        /// every link_hash of the returned JSON here to attach each row to its Link.
        /// </summary>
        Dictionary<ulong, Link> links = new Dictionary<ulong, Link>();
        void SetCurrentView()
        {
            // The rows are reused controls, and WPF allows an element only one parent, so both
            // panels are emptied before the rows are added again.
            this.list_view.Children.Clear();
            this.liner_control.Children.Clear();
            var displayForm = this.viewModel.m_cur_form;
            for (int i = 0; i < displayForm.m_list.Count; i++)
            {
                this.list_view.Children.Add(displayForm.m_list[i]);
            }
            // RbState 0 leaves the second panel empty, 1 shows the base rows and 2 the tool rows;
            // non-robot forms have empty base and tool lists, so 1 and 2 show nothing for them.
            switch (viewModel.RbState)
            {
                case 0:
                    break;
                case 1:
                    for (int i = 0; i < displayForm.m_base_list.Count; i++)
                    {
                        this.liner_control.Children.Add(displayForm.m_base_list[i]);
                    }
                    break;
                case 2:
                    for (int i = 0; i < displayForm.m_tool_list.Count; i++)
                    {
                        this.liner_control.Children.Add(displayForm.m_tool_list[i]);
                    }
                    break;
                default:
                    break;
            }
        }
        public void InitializeParam(JObject data)
        {
            // The data argument is not read; the current form is rebuilt from its stored ID, and
            // an empty ID skips the rebuild.
            if (this.viewModel.m_cur_form.ID.Length > 0)
            {
                this.UpdateListForm(this.viewModel.m_cur_form.ID);
            }
        }

        public bool UpdateParam(string aname)
        {
            return true;
        }


        public void MouseRelease(ButtonData data)
        {

        }

        public void InitialAllState()
        {

        }
        public void SetEnableOtherButton(bool enable)
        {
            foreach (var i in viewModel.m_cur_form.m_list)
            {
                i.SetEnable(enable);
            }
            foreach (var i in viewModel.m_cur_form.m_base_list)
            {
                i.SetEnable(enable);
            }
            foreach (var i in this.viewModel.m_cur_form.m_tool_list)
            {
                i.SetEnable(enable);
            }
            // Update leaves m_need_update false, so the flag is set after it; while the buttons
            // are disabled for a jog the flag stays true.
            this.Update();
            this.SetNeedUpdateCamUi(!enable);
        }

        public void ClearAll()
        {
            this.viewModel.Clear();
            this.list_view.Children.Clear();
            // Resets the group header to its default caption.
            this.g_name.Header = "机器人";
            this.links.Clear();
        }

        public void SetNeedUpdateCamUi(bool need)
        {
            viewModel.m_need_update = need;
        }
        #region 绘图
        private void AddListARMForm(JObject json)
        {
            // This check runs on the caller's JSON, and the name and type are read from it before
            // json is replaced by the proxy reply.
            if (json == null || json["links"] == null) return;
            var displayname = json["name"].ToString();
            var type = (EntityNodeType)(int)json["type"];
            // Only type values 1 to 4 build a form; any other value leaves the current form
            // unchanged.
            if ((int)type < 1 || (int)type > 4)
            {
                return;
            }
            // The reply supplies the ID, the HashID and the links array read below; a null reply
            // aborts without a form.
            json = Proxyer.Instance.GetCmdParam("IDToHashUtility", json.ToString());
            if (json == null)
            {
                return;
            }

            var formData = new CAMFormViewModel.FormArmJoint
            {
                Name = displayname,
                ID = json["ID"].ToString(),
                m_hash_id = (ulong)json["HashID"]
            };
            // Robots also get six base rows (mode 1) and six tool rows (mode 2), with axis indices
            // 0 to 5.
            if (type == EntityNodeType.kRobot)
            {
                for (int i = 0; i < 6; i++)
                {
                    JointValueUI temp = new JointValueUI();
                    temp.SetID(json["ID"].ToString());
                    temp.SetLinnerMode(1, i);
                    formData.m_base_list.Add(temp);
                }
            }
            if (type == EntityNodeType.kRobot)
            {
                for (int i = 0; i < 6; i++)
                {
                    JointValueUI temp = new JointValueUI();
                    temp.SetID(json["ID"].ToString());
                    temp.SetLinnerMode(2, i);
                    formData.m_tool_list.Add(temp);
                }
            }
            int index = 1;
            foreach (var link in json["links"].Children())
            {
                if (link == null)
                {
                    continue;
                }
                JointValueUI temp = new JointValueUI();
                

                // A robot's first six links are labelled J1 to J6; from the seventh on, the type
                // switches to pedestal and numbering restarts, so eight links give J1..J6, G1, G2.
                if (index > 6 && type == EntityNodeType.kRobot)
                {
                    index = 1;
                    type = EntityNodeType.kPedestal;
                }
                switch (type)
                {
                    case EntityNodeType.kRobot:
                        link["label"] = $"J{index++}";
                        break;
                    case EntityNodeType.kPedestal:
                        link["label"] = $"G{index++}";
                        break;
                    case EntityNodeType.kBench:
                        link["label"] = $"B{index++}";
                        break;
                    case EntityNodeType.kTool:
                        link["label"] = $"E{index++}";
                        break;
                    default:
                        break;
                }
                // A link_hash that is missing from links throws here; the form is then never
                // registered, because registration comes after the loop.
                temp.m_axes = links[(ulong)link["link_hash"]];
                temp.UpdateDataLimite(link as JObject);
                formData.m_list.Add(temp);
            }
            // Adding the same display name again replaces the earlier form.
            this.viewModel.m_form_map[displayname] = formData;

            SetCurForm(displayname);
        }
        public void ClearAt(string name)
        {
            if (!viewModel.m_form_map.ContainsKey(name))
            {
                return;
            }
            // Forms are compared by Name; removing the shown form swaps in an empty one and clears
            // both panels, so rows of the removed form don't stay visible.
            if (viewModel.m_cur_form.Name == this.viewModel.m_form_map[name].Name)
            {
                this.viewModel.m_cur_form = new CAMFormViewModel.FormArmJoint();
                list_view.Children.Clear();
                liner_control.Children.Clear();
                this.g_name.Header = "机器人";
            }
            this.viewModel.m_form_map.Remove(name);
        }
        public void UpdateListForm(string root_id)
        {
            try
            {
                // Exceptions from the tree query or from building the form are logged instead of
                // being passed on.
                var json = MainWindow.GetInstance().GetAssembleTree().GetAllRelativeLink(root_id, ref this.links);
                if (json != null)
                {
                    AddListARMForm(json);
                    this.Update();
                }
            }
            catch (System.Exception e)
            {
                LogListViewer.LogTryExceptionMessage(e);
            }

        }


        void Update()
        {
            // The flag is raised only for the length of the view model update and then cleared.
            this.viewModel.m_need_update = true;
            this.UpdateCamData();
            this.viewModel.m_need_update = false;
        }
        public void UpdateCamData()
        {
            this.viewModel.UpdateCamData();
        }
        #endregion
        #region 事件
        void RibbonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var buttonSender = sender as RadioButton;
            if (buttonSender != null)
            {
                // Tag is converted to the RbState number, and the panels are rebuilt only when the
                // selection actually changes.
                if (this.viewModel.RbState != System.Convert.ToInt32(buttonSender.Tag))
                {
                    viewModel.RbState = System.Convert.ToInt32(buttonSender.Tag);
                    this.SetCurrentView();
                }
            }

        }
        #endregion
    }
}
