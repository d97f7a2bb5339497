/*
 * Keeps a WPF tree of scene entities in step with JSON data and with commands sent through
 * Proxyer. Fixed top-level groups for mechanism parts, workpieces, paths and other models are
 * built once; the Add and Update methods then fill them from JSON objects that carry Name, ID,
 * HashID and Type. Path nodes hang under robot system nodes, which are matched by HashID, and
 * edits, reorders, selections and check changes on paths are reported back as kPathManagerCmd
 * parameters. Mouse-up on the tree sends the first selected item to the position form, the CAM
 * list or a SelectPath command. A toggle swaps the tree between the layout roots and the path
 * roots kept in the model's m_data, and item mouse handlers let a dragged row follow the pointer
 * and scroll the view near its edges.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using tainicom.TreeViewEx;
using TreeViewEx;

namespace ZenlaRia
{
    /// <summary>ContextEntityManager.xaml 的交互逻辑
    /// </summary>
    public partial class ContextEntityManager : UserControl, ZenlaRia.IBaseForm
    {
        /// <summary>
        /// Bundles one group of nodes to select: selects holds their indices, which AddItemToSelect
        /// resolves together with type and parent_index.
        /// </summary>
        public struct SelectItem
        {
            public ObservableCollection<ulong> selects;
            public EntityNodeType type;
            public ulong parent_index;
            /// <summary>
            /// Only `new SelectItem()` runs this constructor, which gives selects an empty
            /// collection; a default(SelectItem) value, such as a fresh array element, leaves
            /// selects null.
            /// </summary>
            public SelectItem()
            {
                type = EntityNodeType.kWorkpiece;
                parent_index = 0;
                selects = null;
                selects = new ObservableCollection<ulong>();
            }
        }
        /// <summary>
        /// Tree model bound to _treeView; it holds the top-level groups, the m_data root lists and
        /// the lookup helpers that every method here goes through.
        /// </summary>
        ContextModel viewModel = null;
      
        /// <summary>
        /// Static, so all instances share it: true while the tree shows only the path roots, set by
        /// LayoutBtnClick.
        /// </summary>
        public static bool path_contents_flag = false;//是否路径上下文选择

        #region 成员变量
        /// <summary>
        /// Vertical drag offset seen at the previous mouse move; ItemMouseMove adds only the change
        /// since then to the transform.
        /// </summary>
        private double lastPosition;

        /// <summary>
        /// Pointer position relative to this control when the drag started; every drag delta is
        /// measured from here.
        /// </summary>
        private System.Windows.Point _mouseDownPosition;
        /// <summary>
        /// Looked up again from the tree's visual children on each scroll step.
        /// </summary>
        private ScrollViewer m_scrollViewer = null;
        /// <summary>
        /// The row's RenderTransform from before the drag, possibly null; ItemMouseUp puts it back
        /// so the row returns to its place.
        /// </summary>
        private TranslateTransform last_trans_pos;
        /// <summary>
        /// Transform moved during a drag, both by pointer movement and by edge scrolling.
        /// </summary>
        private TranslateTransform trans_pos;

        /// <summary>
        /// Context menu shown on right-click from OnMouseUp and ShowRightMenu.
        /// </summary>
        private RightMenuInContextLayout m_right_menu = null;
        /// <summary>
        /// True from ItemMouseDown until ItemMouseUp, or until ItemMouseMove ends the drag; it
        /// gates row movement and edge scrolling.
        /// </summary>
        private bool _isMouseDown = false;
        #endregion

        #region 成员变量

        double dragingItemHeight = 0;
        /// <summary>
        /// The row Border being dragged; ItemMouseUp sets it back to null.
        /// </summary>
        private Border view_item = null;
        /// <summary>
        /// Set to the most recently constructed control, so other forms can reach it without
        /// holding a reference.
        /// </summary>
        public static ContextEntityManager Instance
        {
            get;
            private set;
        }
     
        #endregion

        #region 构造函数
        public ContextEntityManager()
        {
            // Must run first: _treeView comes from the XAML load and is handed to the model on the
            // next line.
            InitializeComponent();
          
            viewModel = new ContextModel(this._treeView);
            Instance = this;
           
            m_right_menu = new RightMenuInContextLayout();
            // Builds the fixed groups and the m_data root lists; every later Add method looks up
            // its parent among these groups.
            InitialItem();
        }
        #endregion

        #region private function
        /// <summary>
        /// 初始化根节点
        /// </summary>

        private void InitialItem()
        {
            // Items built with null parents are the top-level groups; Robot, Pedestal, Bench and
            // Tool pass root as both parent arguments, so they sit under the mechanism group.
            ModelItem root = new ModelItem(viewModel, null, null)
            { Name = "机械装置:", IsExpandedValue = true };
    
            ModelItem Robot = new ModelItem(viewModel, root, root) { Name = "机器人",  entity_type = EntityNodeType.kRobot, IsExpandedValue = true };
      
            ModelItem Pedestal = new ModelItem(viewModel,root, root) { Name = "基座", entity_type = EntityNodeType.kPedestal, IsExpandedValue = true };

            ModelItem Bench = new ModelItem(viewModel, root, root) { Name = "工作台", entity_type = EntityNodeType.kBench, IsExpandedValue = true };

            ModelItem Tool = new ModelItem(viewModel, root, root) { Name = "工具", entity_type = EntityNodeType.kTool, IsExpandedValue = true };

            ModelItem Entities = new ModelItem(viewModel, null, null) { Name = "工件:", entity_type = EntityNodeType.kWorkpiece, IsExpandedValue = true };

            ModelItem Path = new ModelItem(viewModel, null, null) { Name = "轨迹:", entity_type = EntityNodeType.kPath, IsExpandedValue = true };
     
            // The Other group is the only group not expanded at start.
            ModelItem Other = new ModelItem(viewModel, null, null) { Name = "其它:" , entity_type = EntityNodeType.kOther };
            // Drops on the tree come back through LinkElementChanged, which reorders paths.
            viewModel.linkElementChangedAction += LinkElementChanged;

            viewModel.m_data = new Dictionary<string, ObservableCollection<TreeViewEx.BaseExItem>>();
            ObservableCollection<TreeViewEx.BaseExItem> layout_roots = new ObservableCollection<BaseExItem>();
            ObservableCollection<TreeViewEx.BaseExItem> path_roots = new ObservableCollection<BaseExItem>();
            // Every top-level child goes into the Layout list, and a child of type kPath also goes
            // into the Path list, so the path group appears in both views and LayoutBtnClick can
            // swap between them.
            for (int i = 0; i < viewModel.Children.Count; i++)
            {
                if (((ModelItem)viewModel.Children[i]).entity_type == EntityNodeType.kPath)
                {
                    path_roots.Add(viewModel.Children[i]);
                }
                layout_roots.Add(viewModel.Children[i]);
            }
            viewModel.m_data["Layout"] = layout_roots;
            viewModel.m_data["Path"] = path_roots;
        }
        /// <summary>
        /// 根据类型和ID获取节点
        /// </summary>
        public ModelItem GetNodeByID(EntityNodeType type, string id)
        {
            // Only direct children of the group for type are searched, so workpiece rows under a
            // bench node are not found; a missing ID gives null.
            ModelItem node = viewModel.GetLayoutNode((int)type);
            for (int i = 0; i < node.Children.Count; i++)
            {
                if (node.Children[i].ID == id)
                {
                    return node.Children[i] as ModelItem;
                }
            }
            return null;
        }
        public void InitializeParam(Newtonsoft.Json.Linq.JObject data)
        {
        }
        public bool UpdateParam(string aname)
        {
            return true;
        }
        public void MouseRelease(ButtonData data)
        { }
        public void InitialAllState()
        {
        }
        /// <summary>
        /// Lists each system node under the path group as {SystemID: its HashID, Name}, in tree
        /// order, inside the "SystemList" array.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject GetCurrentSystem()
        {
            Newtonsoft.Json.Linq.JObject result = new JObject();

            result["SystemList"] = new JArray();
            var s = viewModel.GetPathNode();
            for (int i = 0; i < s.Children.Count; i++)
            {
                JObject item = new JObject();
                item["SystemID"] = s.Children[i].m_hash_index;
                item["Name"] = s.Children[i].Name;
                ((JArray)result["SystemList"]).Add(item);
            }
            return result;
        }
        /// <summary>
        /// data must carry ID, type, Name and Primitive_Name; an ID and type pair that matches no
        /// node is ignored.
        /// </summary>
        public void UpdateEnityData(Newtonsoft.Json.Linq.JObject data)
        {
            if (data == null)
                return;
            var node = viewModel.GetModelItem(data["ID"].ToString(), (EntityNodeType)((int)data["type"]));
            if (node == null)
                return;
            node.Name = data["Name"].ToString();
            node.name_primetive = data["Primitive_Name"].ToString();
        }

        /// <summary>
        /// Expects SystemID, Type, Name, ID, HashID, EditCmd, NeedWork, SameNameCount and
        /// NeedRemap; a SystemID that matches no system node drops the path without a message.
        /// </summary>
        public void AddPathToSystem(JObject js_path)
        {
            if (js_path == null)
                return;
            ulong system_id = (ulong)js_path["SystemID"];
            var parent_node = viewModel.GetPathNode().GetModelItemFromChild(system_id) as ModelItem;

            if (parent_node == null)
            {
                return;
            }
          
            parent_node.IsExpandedValue = true;
            // Type 0 gives kWorkPath, and each step up gives the next enum member, which selects
            // the primitive label below.
            EntityNodeType type = EntityNodeType.kWorkPath + ((int)js_path["Type"]);
            var node = AddNodeByParentAndJson(parent_node, js_path);
            node.m_path_edit_cmd = (CommandType)(int)js_path["EditCmd"];

            // Any type not listed here gets the generic label.
            switch (type)
            {
                case EntityNodeType.kSafePnt: node.name_primetive = "过渡点"; break;
                case EntityNodeType.kWorkPath: node.name_primetive = "加工面"; break;
                case EntityNodeType.kPaintPath: node.name_primetive = "加工面"; break;
                case EntityNodeType.kWeldPath: node.name_primetive = "焊缝"; break;
                case EntityNodeType.kComplexPath: node.name_primetive = "多段加工面"; break;
                case EntityNodeType.kMultPath: node.name_primetive = "Dwg轨迹"; break;
                default: node.name_primetive = "轨迹"; break;
            }

            node.AllowDrag = true;
            node.AllowDrop = true;
            node.NeedWork = (bool)js_path["NeedWork"];
            node.m_index_same_name = (ulong)js_path["SameNameCount"];
            // Runs after the other fields are set; the derived type reaches the node only through
            // this call, because nothing else here assigns entity_type.
            node.CreatePathData(type);
            node.ParentNode.IsExpandedValue = true;
            node.m_remap = (bool)js_path["NeedRemap"];
        }
        /// <summary>
        /// Finds the path by SystemID and then by HashID and refreshes its editable fields; if
        /// either lookup fails, the tree is left unchanged.
        /// </summary>
        public void UpdatePathData(JObject js_path)
        {
            if (js_path == null)
                return;
            ulong system_id = (ulong)js_path["SystemID"];
            ulong id = (ulong)js_path["HashID"];
            var result = viewModel.GetPathNode().GetModelItemFromChild(system_id);
            if (result == null)
            {
                return;
            }

            var node = result.GetModelItemFromChild(id) as ModelItem;
            if (node == null)
            {
                return;
            }
            // Takes the node out of its parent before its fields change; this also clears the
            // whole tree selection.
            this.RemoveNodeByParentAndJson(node);
            node.AllowDrag = true;
            node.AllowDrop = true;
            node.m_path_edit_cmd = (CommandType)(int)js_path["EditCmd"];
            node.m_index_same_name = (ulong)js_path["SameNameCount"];
            node.m_remap = (bool)js_path["NeedRemap"];
            node.Name = js_path["Name"].ToString();
            node.ParentNode.IsExpandedValue = true;
            // Puts the node back through the model at the index recorded in m_index_in_parent, the
            // same route a drag-drop reorder uses.
            viewModel.MoveItemToAnotherItem(node.m_index_in_parent, node);
        }
        /// <summary>
        /// Prepares a new path's JSON before it is added: gives it a fresh ID and turns Name, read
        /// as the primitive label, into a numbered name unique among siblings of the same type.
        /// </summary>
        public void CheckPathNameIsValid(Newtonsoft.Json.Linq.JObject data)
        {
            if (data == null)
                return;
            data["ID"] = Utility.CreateNewUuid();
            var result = viewModel.GetPathNode().GetModelItemFromChild((ulong)data["SystemID"]);
            if (result == null)
            {
                return;
            }
            // "Type" is an offset from kWorkPath, as AddPathToSystem reads it.
            EntityNodeType cur_type = EntityNodeType.kWorkPath + (int)data["Type"];
            string cur_name = data["Name"].ToString();
            // same_count counts matching siblings; max_count is the highest suffix any of them
            // already uses.
            ulong same_count = 0;
            ulong max_count = 0;
            for (int i = 0; i < result.Children.Count; i++)
            {
                //同一类型下，且primitive的名字相同
                var mitem = result.Children[i] as ModelItem;
                if (mitem.name_primetive == cur_name && mitem.entity_type == cur_type)
                {
                    max_count = Math.Max(max_count, mitem.m_index_same_name);
                    same_count++;
                }
            }
            // Example: if the siblings with this label carry suffixes 2 and 3, same_count is 2,
            // then 3 here; because 3 <= 3 it becomes 4, so "_4" is used instead of repeating "_3".
            same_count++;//包含自己本身
            if (same_count <= max_count)
            {
                same_count = max_count + 1;
            }

            data["Name"] = string.Format(cur_name + "_{0}", same_count);
            // The suffix is stored so that AddPathToSystem can read it back into
            // m_index_same_name.
            data["SameNameCount"] = same_count;
        }
        #endregion
        /// <summary>
        /// 根据json在父节点下添加节点
        /// </summary>
        /// <param name="parent_node"></param>
        /// <param name="json"></param>
        private ModelItem AddNodeByParentAndJson(ModelItem parent_node, JToken json)
        {
            // The JSON must carry Name, ID and HashID; the new item is placed under parent_node,
            // which is passed as both parent arguments.
            return new ModelItem(viewModel, parent_node, parent_node) { Name = json["Name"].ToString() ,ID = json["ID"].ToString(),
                 m_hash_index = (ulong)json["HashID"]};
        }
        private void RemoveNodeByParentAndJson(ModelItem node)
        {

            // Clearing the selection after the delete keeps SelectedItems from holding the removed
            // node, but it drops every other selected item too.
            node.ParentNode.DeleteItem(node);
            _treeView.SelectedItems.Clear();
        }
        /// <summary>
        /// 向布局上添加节点
        /// </summary>
        /// <param name="layout"></param>
        public void AddlayoutNode(JToken layout)
        {
            if (layout == null)
                return;
            // The JSON Type value is cast straight to a group index, so it must be one of the
            // layout types.
            var parent_node = viewModel.GetLayoutNode((int)layout["Type"]);
            var node = AddNodeByParentAndJson(parent_node, layout);
            // A robot also gets, or refreshes, its system node under the path group.
            if (parent_node.entity_type == EntityNodeType.kRobot)
            {
                AddSystemPath(layout);
            }
            else if (parent_node.entity_type == EntityNodeType.kBench)
            {
                // Each entry in the bench's Workpiece array becomes a child row, built without the
                // model and showing its image.
                var children = layout["Workpiece"];

                foreach (var item in children)
                {
                    var bench = new ModelItem(null, node, node);
                    bench.DisplayIma = Visibility.Visible;
                    bench.Name = item["Name"].ToString();
                    bench.ID = item["ID"].ToString();
                }
            }
         
            
        }
        /// <summary>
        /// 向布局上添加模型
        /// </summary>
        /// <param name="workpiece"></param>
        public void Addmodel(JToken workpiece)
        {
            if (workpiece == null)
                return;
            // Workpieces go under the workpiece group; every other Type is treated as a layout
            // part.
            if ((int)workpiece["Type"] == (int)EntityNodeType.kWorkpiece)
            {
                this.AddWorkpiece(workpiece);
                return;
            }
            else
            {
                this.AddlayoutNode(workpiece);
            }
          
        }
        /// <summary>
        /// 向布局上添加工件
        /// </summary>
        /// <param name="workpiece"></param>
        private void AddWorkpiece(JToken workpiece)
        {
            if (workpiece == null)
                return;
          
            AddNodeByParentAndJson(viewModel.GetWorkpieceNode(), workpiece);
        }
   
        /// <summary>
        /// Marks a system node as open to inserts and shows the name of its system's first bench,
        /// or "--" when the system has no bench.
        /// </summary>
        private void UpdateSystemBenchData(ModelItem node)
        {
            if (node == null)
                return;
            node.AllowInsert = true;
            node.IsExpandedValue = true;
            node.IsDisBenchName = Visibility.Visible;
            node.BenchName = "--";
            var data = RobotSystem.GetSystemData(node.ID);
            if (data.m_benches.Count>0)
            {
                node.BenchName = data.m_benches.First().Name;
            }
                
        }

        /// <summary>
        /// 添加机器人系统的轨迹节点
        /// </summary>
        /// <param name="workpiece"></param>
        public void AddSystemPath(JToken workpiece)
        {
            // A robot whose HashID already has a system node only gets its bench data refreshed,
            // so a layout reload adds no duplicate systems.
            if (workpiece == null)
                return;

            var parent_node = viewModel.GetPathNode();
            int count =  parent_node.Children.Count;
            for (int i = 0; i < count; i++)
            {
                if (parent_node.Children[i].m_hash_index == (ulong)workpiece["HashID"])
                {
                    UpdateSystemBenchData(parent_node.Children[i] as ModelItem);
                    return;
                }
            }
            // Changes the caller's JSON Name: with two systems already present, a robot named R
            // becomes "R:系统3".
            workpiece["Name"] = workpiece["Name"].ToString() + string.Format(":系统{0}",count + 1);
            var node = AddNodeByParentAndJson(viewModel.GetPathNode(), workpiece);
            UpdateSystemBenchData(node);
            JObject js = new JObject();
            // Sends the Name-to-ID map of all systems; because JObject keys are names, two systems
            // with the same Name leave only the later ID.
            for (int i = 0; i < parent_node.Children.Count; i++)
            {
                js[parent_node.Children[i].Name] = parent_node.Children[i].ID;
            }

            // BeginCmd opens the path manager command before its parameter is set; every report to
            // the path manager here uses this pair.
            Proxyer.Instance.BeginCmd(CommandType.kPathManagerCmd);
            Proxyer.Instance.SetCmdParam("UpdatePathSystem", js.ToString());
        }
        /// <summary>
        /// 向布局上添加其他对象模型
        /// </summary>
        /// <param name="model"></param>
        public void AddOtherModel(JToken model)
        {


            if (model == null)
                return;
            AddNodeByParentAndJson(viewModel.GetOtherModelNode(), model);
      
        }

        /// <summary>
        /// Selection is cleared before the model is, so no selected entry refers to a removed node.
        /// </summary>
        public void ClearAllNode()
        {
            ClearSelected();
            viewModel.ClearModel();
        }

        /// <summary>
        /// The tree selection and the model selection are separate collections, so both are
        /// emptied.
        /// </summary>
        private void ClearSelected()
        {
            _treeView.SelectedItems.Clear();
            viewModel.SelectedItems.Clear();
        }

        /// <summary>
        /// Clears the workpiece children and returns their IDs under "models" so the caller can
        /// remove the matching objects.
        /// </summary>
        public JObject ClearAllWorkpieceNode()
        {
            ClearSelected();
            var result = new JObject();

            var arr = new JArray();
            // IDs are read before the children are cleared.
            foreach (var item in viewModel.GetWorkpieceNode().Children)
            {
                arr.Add(item.ID);
            }
            result["models"] = arr;
            viewModel.GetWorkpieceNode().Children.Clear();
            return result;
        }

        /// <summary>
        /// Order matters: the path list is rebuilt from the path manager first, so robots passing
        /// through AddSystemPath in Addmodel find their systems by HashID and only refresh bench
        /// data instead of adding new systems.
        /// </summary>
        public void UpdateListView(List<JObject> js)
        {
          
            viewModel.ClearLayoutModel();
            UpdatePathList();
            for (int i = 0; i < js.Count; i++)
            {
                this.Addmodel(js[i]);
               
            }
            // When at least one system exists, the CAM list shows the first one.
            if (viewModel.GetPathNode().Children.Count != 0)
            {
                CAMFormView.Instance.UpdateListForm(viewModel.GetPathNode().Children[0].ID);
            }
            
        }
        /// <summary>
        /// Rebuilds all system nodes from the path manager's "GetPathSystem" data, read under
        /// "Systems". A null reply leaves the path group empty, and an exception is logged, leaving
        /// whatever was added before it.
        /// </summary>
        public void UpdatePathList()
        {
            try
            {
                var path_node = viewModel.GetPathNode();
                path_node.IsExpandedValue = true;
                path_node.Children.Clear();
                Proxyer.Instance.BeginCmd(CommandType.kPathManagerCmd);

                var js = Proxyer.Instance.GetCmdData("GetPathSystem");
                if (js != null)
                {
                    foreach (var item in js["Systems"].Children())
                    {
                        AddSystemNode(path_node, item);
                    }
                }
            }
            catch (Exception e)
            {
                LogListViewer.LogTryExceptionMessage(e);
            }
           
        }
        //只更新某一个系统
        public void UpdateSystemPathList(ulong system_id)
        {
            // Rebuilds one system: its node is removed, all systems are fetched, and only the
            // entry whose HashID equals system_id is added again; an unknown system_id does
            // nothing.
            var path_node = viewModel.GetPathNode();
            var node = path_node.GetModelItemFromChild(system_id);
            if (node == null)
            {
                return;
            }
            this.RemoveNodeByParentAndJson(node as ModelItem);
            path_node.IsExpandedValue = true;
            Proxyer.Instance.BeginCmd(CommandType.kPathManagerCmd);
            var js = Proxyer.Instance.GetCmdData("GetPathSystem");
            // Commit is sent after the data is read and before the tree is rebuilt.
            Proxyer.Instance.SetCmdParam("Commit", "");
            if (js != null)
            {
                foreach (var item in js["Systems"].Children())
                {
                    if ((ulong)item["HashID"] != system_id)
                    {
                        continue;
                    }
                    AddSystemNode(path_node, item);
                }
            }

        }
        /// <summary>
        /// Replaces the selection with the single node found from EntityType and RootIndex at
        /// parent index 0; the selection ends up empty if no node matches.
        /// </summary>
        public void SetSelectObjs(JObject jData)
        {
            var item = new SelectItem();
            item.type = (EntityNodeType)((int)jData["EntityType"]);
            item.parent_index = 0;
            item.selects.Add((ulong)jData["RootIndex"]);

            this.AddItemToSelect(new ObservableCollection<SelectItem>() { item }, true);
        }
        /// <summary>
        /// Adds one system and then its paths; each path's JSON gets SystemID set to the new node's
        /// HashID, so AddPathToSystem finds this node.
        /// </summary>
        private void AddSystemNode(ModelItem parent_node, JToken item)
        {
            var sys_node = AddNodeByParentAndJson(parent_node, item);
            UpdateSystemBenchData(sys_node);
            if (item["Paths"] == null)
            {
                return;
            }
            foreach (var child in item["Paths"].Children())
            {
                child["SystemID"] = sys_node.m_hash_index;
                this.AddPathToSystem(child as JObject);
            }

        }

        /// <summary>
        /// Resolves each index through the model by type and parent index; indices that match no
        /// node are skipped, and the rest are added in input order.
        /// </summary>
        public void AddItemToSelect(ObservableCollection<SelectItem> item_indexs, bool delete_old = false)
        {
            ObservableCollection<ModelItem> items = new ObservableCollection<ModelItem>();
            for (int j = 0; j < item_indexs.Count; j++)
            {
                SelectItem item = item_indexs[j];
                for (int i = 0; i < item.selects.Count; i++)
                {
                    ulong select = item.selects[i];
                    var node = viewModel.GetModelItemFromIndex(select, item.type, item.parent_index);
                    if (node != null)//存在
                    {
                        items.Add(node);
                    }
                }
            }
            AddItemToSelect(items, delete_old);
        }

        private void AddItemToSelect(ObservableCollection<ModelItem> items, bool delete_old = false)
        {
            // Without delete_old, the new items are added to the current selection.
            if (delete_old)
            {
                _treeView.SelectedItems.Clear();
            }
            
            for (int i = 0; i < items.Count; i++)
            {
                _treeView.SelectedItems.Add(items[i]);
            }
   
        }

        /// <summary>
        /// Returns the first selected item, or null when nothing is selected or the first entry is
        /// not a ModelItem.
        /// </summary>
        public ModelItem GetCurrentSelectItem()
        {
            ObservableCollection<ModelItem> childlist = new ObservableCollection<ModelItem>();
            for (int i = 0; i < _treeView.SelectedItems.Count; i++)
            {
                childlist.Add(_treeView.SelectedItems[i] as ModelItem);
            }

            if (childlist.Count == 0)
            {
                return null;
            }
            return childlist[0];
        }
        #region override

        /// <summary>
        /// Mouse-up handling is attached only while the tree is loaded, through the two handlers
        /// below.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _treeView.OnApplyTemplate();
            _treeView.Loaded += OnLoaded;
            _treeView.Unloaded += OnUnLoaded;

            base.ApplyTemplate();
          
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _treeView.MouseUp += OnMouseUp;
        }

        void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            _treeView.MouseUp -= OnMouseUp;
        }

        /// <summary>
        /// Acts on the first selected item, not on the item under the pointer; when there is no
        /// item or its ID is empty, the method returns before the right-click menu as well.
        /// </summary>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ModelItem item = GetCurrentSelectItem();
            if (item == null || item.ID == "")
            {
                return;
            }
            // Types ordered before kWorkPath in the enum go to the position form and CAM list by
            // ID; later types are sent as a path selection with the parent's HashID and their own.
            if ((int)item.entity_type < (int)EntityNodeType.kWorkPath)
            {
                MainWindow.GetInstance().GetAssembleTree().UpdatePositionForm(item.ID);
                CAMFormView.Instance.UpdateListForm(item.ID);
            }
            else
            {
                JObject jparam = new JObject();
                jparam["SystemID"] = item.ParentNode.m_hash_index;
                jparam["HashID"] = item.m_hash_index;

                Proxyer.Instance.SetCmdParam("SelectPath", jparam.ToString());
               
            }

            if (e.ChangedButton == MouseButton.Right)
            {
                m_right_menu.ShowRightMenu();
            }
        }
        /// <summary>
        /// 显示右键菜单
        /// </summary>
        /// <param name="data"></param>
        public void ShowRightMenu(ButtonData data)
        {
            // No context menu is shown while the ribbon is in its config state.
            if (MainWindowRibbon.Instance.m_form_state == MainWindowRibbon.FormState.kConfig)
            {
                return;
            }
            //右键菜单
            if (data.button_ == MouseButton.Right)
            {
                m_right_menu.ShowRightMenu();
            }
        }
        /// <summary>
        /// Handles a drop: index -1 means the drop landed on node itself; otherwise node is the
        /// parent and index is the slot inside it.
        /// </summary>
        private void LinkElementChanged(IDataObject data_object, BaseExItem node, int index)
        {
            if (data_object.GetDataPresent("Nodes"))
            {
                IEnumerable<BaseExItem> obs = data_object.GetData("Nodes") as IEnumerable<BaseExItem>;
                // Only a single dragged node is reordered.
                if (obs.Count() != 1)
                {
                    return;
                }
                var first = obs.First();
                if (index != -1)
                {

                    // Only children of this parent can be reordered here; an index past the end is
                    // clamped, so index 5 with three children targets the third child.
                    if (first.ParentNode != node)
                    {
                        return;
                    }
                    if (index >= node.Children.Count)
                        index = node.Children.Count - 1;
                    node = node.Children[index];
                }
                // Dropping a node onto itself changes nothing.
                if (node == first)
                {
                    return;
                }
                // The dragged node takes the target's index, and that index and the target's
                // system HashID go to the path manager so both sides keep the same order.
                index = node.m_index_in_parent;
                viewModel.MoveItemToAnotherItem(index, first);

                JObject jparam = new JObject();
                jparam["SystemID"] = node.ParentNode.m_hash_index;
                jparam["DropIndex"] = index;
                jparam["DragHashID"] = first.m_hash_index;
                Proxyer.Instance.BeginCmd(CommandType.kPathManagerCmd);
                Proxyer.Instance.SetCmdParam("ChangePathIndexPosition", jparam.ToString());
            }


        }

        /// <summary>
        /// Starts a row drag: stores the start point and the row's original transform, gives the
        /// row a fresh TranslateTransform if it had none, and captures the mouse so moves outside
        /// the row still arrive.
        /// </summary>
        private void ItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            lastPosition = 0;
            _isMouseDown = true;
            view_item = (Border)sender;
            if (view_item == null)
            {
                return;
            }

            var item = view_item.DataContext as ModelItem;

            if (item == null)
            {
                return;
            }
            _mouseDownPosition = e.GetPosition(this);
            // last_trans_pos keeps the original transform, even when it is null, so mouse-up can
            // restore it.
            trans_pos = view_item.RenderTransform as TranslateTransform;
            last_trans_pos = trans_pos;
            if (trans_pos == null)
            {
                trans_pos = new TranslateTransform();
                view_item.RenderTransform = trans_pos;
            }

            view_item.CaptureMouse();
        }

        private void ItemMouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseDown && view_item != null)
            {
                dragingItemHeight = view_item.ActualHeight;
                var _mouseCurrentPostion = e.GetPosition(this); //被拖拽的鼠标位置
                // delta is the total movement since mouse-down, not since the last move.
                var delta = _mouseCurrentPostion - _mouseDownPosition;   //鼠标偏移量 

                // If the transform has been replaced by one that is not a TranslateTransform, the
                // drag ends and the original transform is restored.
                trans_pos = view_item.RenderTransform as TranslateTransform;
                if (trans_pos == null)
                {
                    _isMouseDown = false;
                    view_item.RenderTransform = last_trans_pos;
                    view_item.ReleaseMouseCapture();
                    return;
                }
                // Adds only the change since the last move: deltas of 10 then 25 add 10 then 15,
                // leaving the row 25 below its start.
                trans_pos.Y = trans_pos.Y + (delta.Y - lastPosition);
                lastPosition = delta.Y;
                Console.WriteLine(trans_pos.Y);
            }

        }

        private void ItemMouseUp(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = false;
            // A press that began outside the items has no dragged item to put back.
            if (view_item == null) return;
            // Restoring the original transform drops the drag offset, so the row returns to its
            // place.
            view_item.RenderTransform = last_trans_pos;
            view_item.ReleaseMouseCapture();
            view_item = null;
            // Focus goes back to the tree once capture is released.
            _treeView.Focus();
        }
        private void _treeView_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a dragged item scrolls the view.
            if (!_isMouseDown)
            {
                return;
            }

            var position = e.GetPosition(this);
            // Within 20 pixels of either edge, the view scrolls while the pointer moves: up at the
            // top edge, down at the bottom edge.
            if (position.Y < 20)
            {
                this.ScrollingOnMainThread(false);
            }
            else if (position.Y > _treeView.ActualHeight - 20)
            {
                this.ScrollingOnMainThread(true);
            }
        }
        /// <summary>
        /// obj is a boxed bool, true to scroll down; each call moves 6 pixels and shifts the
        /// dragged row by the same amount, so it stays under the pointer. trans_pos comes from
        /// ItemMouseDown.
        /// </summary>
        private void ScrollingOnMainThread(object obj)
        {
            // The first ScrollViewer inside the tree is looked up on every call; First throws if
            // there is none.
            m_scrollViewer = _treeView.FindVisualChildren<ScrollViewer>().First();
            var down = (bool)obj;
            if (down)
            {
                // Stops once the offset reaches the extent minus the tree's visible height, which
                // is the lowest scroll position.
                if (m_scrollViewer.VerticalOffset >= m_scrollViewer.ExtentHeight - _treeView.ActualHeight)
                    return;
                m_scrollViewer.ScrollToVerticalOffset(m_scrollViewer.VerticalOffset + 6);
               
                trans_pos.Y += 6;
            }
            else
            {
                // At offset 0 there is nothing above to scroll to.
                if (m_scrollViewer.VerticalOffset <= 0)
                    return;
                m_scrollViewer.ScrollToVerticalOffset(m_scrollViewer.VerticalOffset - 6);
                trans_pos.Y -= 6;
            }



        }
        #endregion
        /// <summary>
        /// Swaps between the path-only view and the full view by refilling viewModel.Children from
        /// the root lists in m_data; the same node objects move between views and are not rebuilt.
        /// </summary>
        private void LayoutBtnClick(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            if (btn == null)
            {
                return;
            }
            viewModel.Children.Clear();
            path_contents_flag = btn.IsChecked.Value;
            // The path view expands each path root and its direct children, so paths are visible
            // at once.
            if (path_contents_flag)
            {
                for (int i = 0; i < viewModel.m_data["Path"].Count; i++)
                {
                    viewModel.Children.Add(viewModel.m_data["Path"][i]);
                    viewModel.m_data["Path"][i].IsExpandedValue = true;

                    foreach (var item in viewModel.m_data["Path"][i].Children)
                    {
                        item.IsExpandedValue = true;
                    }
                }
                // The button label shows the current view.
                btn.Content = "迹";
            }
            else
            {
                for (int i = 0; i < viewModel.m_data["Layout"].Count; i++)
                {
                    viewModel.Children.Add(viewModel.m_data["Layout"][i]);
                }
                btn.Content = "全";
            }
        }

        private void RemapBtnClick(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Sends the path's current NeedWork value to the path manager; rows that are not paths, or
        /// whose context is not a ModelItem, are ignored.
        /// </summary>
        private void PathCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            var node = ck.DataContext as ModelItem;
            if (node == null || !node.IsPath())
                return;
            var json = new JObject();
            json["HashID"] = node.m_hash_index;
            json["SystemID"] = node.ParentNode.m_hash_index;
            json["NeedWork"] = node.NeedWork;


            Proxyer.Instance.BeginCmd(CommandType.kPathManagerCmd);
            Proxyer.Instance.SetCmdParam("SetPathState", json.ToString());

        }
    }
}
