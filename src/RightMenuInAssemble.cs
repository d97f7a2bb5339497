/*
 * Builds the right-click context menus for the assembly tree and carries out the commands picked
 * from them. The constructor builds one ContextMenu per NodeType once. ShowRightMenu takes
 * AssembleTree.CurrentNode and asks GetRightItemType which menu fits it. For some node kinds that
 * method also rebuilds submenus (install targets, robots, other models, link nodes) before the
 * menu opens. Click handlers read the current node or the selection from the tree, send JSON
 * requests through Proxyer, and apply the reply back to the tree. Some handlers start a command
 * with BeginCmd first. Several methods find menu entries by their position, so the build order in
 * the Create methods and the indexes used in GetRightItemType must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TreeViewEx;
using tainicom.TreeViewEx;
using System.Collections.ObjectModel;
using System.Collections;
using Newtonsoft.Json.Linq;

namespace ZenlaRia
{
    /// <summary>
    /// Holds a fixed set of context menus and refreshes their dynamic submenus each time one is
    /// opened. Most state lives in AssembleTree (the current node and the selection), not here; the
    /// static helpers reach the tree through MainWindow.
    /// </summary>
    public class RightMenuInAssemble
    {
        #region "switch menu"
        /// <summary>
        /// Says which menu to show. kNone has no entry in m_menu_list and makes ShowRightMenu open
        /// nothing.
        /// </summary>
        public enum NodeType
        {
            kRoot = 0,
            kSubMdl,
            kLink,
            kAssemble,
            kNone,
            kBench,
        }
        /// <summary>
        /// Filled once by InitMouseMenu; the same ContextMenu objects are reused every time a menu
        /// opens.
        /// </summary>
        private Dictionary<NodeType, ContextMenu> m_menu_list = new Dictionary<NodeType, ContextMenu>();
        /// <summary>
        /// Keys count only MenuItems in the sub-model menu and skip separators, so key 3 is
        /// "合并多个模型", while Items[3] of the ContextMenu is "拆分模型".
        /// </summary>
        Dictionary<int, MenuItem> sub_mdls_menu_items = new Dictionary<int, MenuItem>();
        /// <summary>
        /// Same keying as sub_mdls_menu_items, for the root-model menu. GetRightItemType uses key 7
        /// ("移动模型节点") as the parent of the move-to-model list.
        /// </summary>
        Dictionary<int, MenuItem> root_menu_items = new Dictionary<int, MenuItem>();
        public RightMenuInAssemble()
        {
            InitMouseMenu();
        }
        /// <summary>
        /// Gets the tree held by the main window. The static helpers use it so that no
        /// RightMenuInAssemble instance is needed.
        /// </summary>
        public static AssembleTree GetTree()
        {
            return MainWindow.Instance.GetAssembleTree();
        }
        /// <summary>
        /// Each Create method also registers its MenuItems in the key maps, so building the menus
        /// twice would throw on duplicate keys; the constructor is the only caller.
        /// </summary>
        private void InitMouseMenu()
        {
            m_menu_list[NodeType.kRoot] = CreateRootMenu();
            m_menu_list[NodeType.kLink] = CreateLinkMenu();
            m_menu_list[NodeType.kSubMdl] = CreateMdlMenu();
            m_menu_list[NodeType.kAssemble] = CreateAssembleMenu();
            m_menu_list[NodeType.kBench] = CreateBenchMenu();
        }
        /// <summary>
        /// 模型根节点右键菜单
        /// </summary>
        /// <returns></returns>

        private ContextMenu CreateRootMenu()
        {
            ContextMenu menuItems = new ContextMenu();
            // The first two entries have no click handler of their own. GetRightItemType fills
            // them with submenus, reading them as Items[0] and Items[1], so they must stay first
            // and in this order.
            MenuItem menuItem = new MenuItem() { Header = "安装至" }; menuItems.Items.Add(menuItem); root_menu_items.Add(0, menuItem);
            menuItem = new MenuItem() { Header = "添加到工位" }; menuItems.Items.Add(menuItem); root_menu_items.Add(1, menuItem);
            menuItem = new MenuItem() { Header = "回零位" }; menuItem.Click += BackToZeroModel; menuItems.Items.Add(menuItem); root_menu_items.Add(2, menuItem);
            menuItems.Items.Add(new Separator());
            menuItem = new MenuItem() { Header = "设置零位", ToolTip = "修改模型的初始导入位置为当前状态" }; menuItem.Click += SetZeroState; menuItems.Items.Add(menuItem);
            root_menu_items.Add(3, menuItem);
            menuItems.Items.Add(new Separator());
            menuItem = new MenuItem() { Header = "添加节点" }; menuItem.Click += this.AddLinkNode; menuItems.Items.Add(menuItem); root_menu_items.Add(4, menuItem);
            menuItems.Items.Add(new Separator());
            menuItem = new MenuItem() { Header = "设置装置类型" }; menuItem.Click += SetMechanismType; menuItems.Items.Add(menuItem); root_menu_items.Add(5, menuItem);
            menuItem = new MenuItem() { Header = "导出装置到库" }; menuItem.Click += ExportMechanismEntityBkg; menuItems.Items.Add(menuItem); root_menu_items.Add(6, menuItem);
            menuItems.Items.Add(new Separator());
            menuItem = new MenuItem() { Header = "移动模型节点" }; menuItems.Items.Add(menuItem); root_menu_items.Add(7, menuItem);
            menuItem = new MenuItem() { Header = "模型简化" }; menuItem.Click += ShapeSimply; menuItems.Items.Add(menuItem); root_menu_items.Add(8, menuItem);
            menuItem = new MenuItem() { Header = "重命名" }; menuItem.Click += EntityReName; menuItems.Items.Add(menuItem); root_menu_items.Add(9, menuItem);
            menuItems.Items.Add(new Separator());
            menuItem = new MenuItem() { Header = "解除安装", ToolTip = "从父级模型装置上解除安装，并返回原点位置" }; menuItem.Click += RemoveEntityFromParent; menuItems.Items.Add(menuItem); root_menu_items.Add(10, menuItem);
            menuItems.Items.Add(new Separator());
            menuItem = new MenuItem() { Header = "删除" }; menuItem.Click += DeleteEntity; menuItems.Items.Add(menuItem); root_menu_items.Add(11, menuItem);
            return menuItems;
        }

        /// <summary>
        /// Menu for workbench-list nodes; it only deletes.
        /// </summary>
        private ContextMenu CreateBenchMenu()
        {
            ContextMenu menuItems = new ContextMenu();
            MenuItem menuItem = new MenuItem() { Header = "删除" }; menuItem.Click += DeleteEntity; menuItems.Items.Add(menuItem);
            return menuItems;
        }
        /// <summary>
        /// 连杆节点右键菜单
        /// </summary>
        /// <returns></returns>
        private ContextMenu CreateLinkMenu()
        {
            ContextMenu menuItems = new ContextMenu();
            MenuItem menuItem = new MenuItem() { Header = "添加节点" }; menuItem.Click += this.AddLinkNode; menuItems.Items.Add(menuItem);
            return menuItems;
        }

        private ContextMenu CreateAssembleMenu()
        {
            ContextMenu menuItems = new ContextMenu();
            MenuItem menuItem = new MenuItem() { Header = "添加安装位置" }; menuItem.Click += this.AddAssembledNode; menuItems.Items.Add(menuItem);
            return menuItems;
        }
        /// <summary>
        /// Mdl节点右键菜单
        /// </summary>
        /// <returns></returns>
        /// 
        private ContextMenu CreateMdlMenu()
        {
            // Item positions in this ContextMenu, separators included: 0 move-to-node, 1
            // move-to-model, 2 separator, 3 split, 4 merge. GetRightItemType toggles Items[3] and
            // Items[4] directly.
            ContextMenu menuItems = new ContextMenu();
            MenuItem menuItem = new MenuItem() { Header = "移动到节点" }; menuItems.Items.Add(menuItem);
            sub_mdls_menu_items.Add(0, menuItem);
            menuItem = new MenuItem() { Header = "移动到模型" }; menuItems.Items.Add(menuItem);
            sub_mdls_menu_items.Add(1, menuItem);
            menuItems.Items.Add(new Separator());
            menuItem = new MenuItem() { Header = "拆分模型" }; menuItem.Click += SplitShape; menuItems.Items.Add(menuItem);
            sub_mdls_menu_items.Add(2, menuItem);
            // Starts hidden. GetRightItemType shows it only when more than one item is selected.
            menuItem = new MenuItem() { Header = "合并多个模型"}; menuItem.Click += MergeShapes; menuItem.Visibility = Visibility.Collapsed; menuItems.Items.Add(menuItem);
            sub_mdls_menu_items.Add(3, menuItem);
            menuItems.Items.Add(new Separator());
            menuItem = new MenuItem() { Header = "模型简化" }; menuItem.Click += ShapeSimply; menuItems.Items.Add(menuItem);
            sub_mdls_menu_items.Add(4, menuItem);
            menuItem = new MenuItem() { Header = "模型图层" }; menuItem.Click += ChangeModelLayer; menuItems.Items.Add(menuItem);
            sub_mdls_menu_items.Add(5, menuItem);
            menuItems.Items.Add(new Separator());
            menuItem = new MenuItem() { Header = "新建独立模型" }; menuItem.Click += CreateNewModelBySubMdls; menuItems.Items.Add(menuItem);
            sub_mdls_menu_items.Add(6, menuItem);
            menuItem = new MenuItem() { Header = "隐藏" }; menuItem.Click += this.SetMdlDisplayModeEvent; menuItems.Items.Add(menuItem);
            sub_mdls_menu_items.Add(7, menuItem);
            menuItem = new MenuItem() { Header = "删除" }; menuItem.Click += DeleteEntity; menuItems.Items.Add(menuItem);
            sub_mdls_menu_items.Add(8, menuItem);
            return menuItems;
        }

        /// <summary>
        /// Opens the layer panel and sets the tree back to its default form.
        /// </summary>
        private void ChangeModelLayer(object sender, RoutedEventArgs e)
        {
            MainWindowDocking.Instance.OpenCommandPanel("Layer");
            GetTree().SetCurForm(AssembleTree.FormType.kDefault);
        }
        private void MergeShapes(object sender, RoutedEventArgs e)
        {
            if (GetTree().GetSelectItems().Count == 0) return;
            // The first selected name is read before DeleteSeleteItemsFromParent removes the
            // selection. The merged result's first entry is then renamed to it.
            string name = (GetTree().GetSelectItems()[0] as Node_Assemble).Name;
            BaseExItem rootModelNode = AssembleTree.CurrentNode.rootModelNode;
            JObject param = new JObject();
            param["ID"] = AssembleTree.CurrentNode.rootModelNode.ID;
            // Takes the selected sub-models off the root model's node and sends the returned IDs
            // as SubIDs. On a null or Result-less reply they are not put back.
            param["SubIDs"] = GetTree().DeleteSeleteItemsFromParent(AssembleTree.CurrentNode.rootModelNode);
            GetTree().InitialState();
            Proxyer.Instance.BeginCmd(CommandType.kShapeEntityEditerCmd);
            param = Proxyer.Instance.SetAndGetCmdParam("MergeShapes", param.ToString());

            // The reply's Result array holds the new sub-models; they are added under the root
            // model node that was captured before the tree was reset.
            if (param != null && param["Result"] != null)
            {
                param["Result"][0]["Name"] = name;
                GetTree().AddSubMdlsToRootNode(rootModelNode as Node_Assemble, param["Result"]);
            }
        }
        private void SplitShape(object sender, RoutedEventArgs e)
        {
            if (GetTree().GetSelectItems().Count == 0) return;
            BaseExItem rootModelNode = AssembleTree.CurrentNode.rootModelNode;
            JObject param = new JObject();
            param["ID"] = AssembleTree.CurrentNode.rootModelNode.ID;
            param["Name"] = (GetTree().GetSelectItems()[0] as Node_Assemble).Name;
            // Same detach-then-request sequence as MergeShapes, but here the first selected name
            // goes to the server in the request.
            param["SubIDs"] = GetTree().DeleteSeleteItemsFromParent(AssembleTree.CurrentNode.rootModelNode);
            GetTree().InitialState();
            Proxyer.Instance.BeginCmd(CommandType.kShapeEntityEditerCmd);
            param = Proxyer.Instance.SetAndGetCmdParam("SplitShape", param.ToString());
            if (param != null && param["Result"] != null)
            {
                GetTree().AddSubMdlsToRootNode(rootModelNode as Node_Assemble, param["Result"]);
                // A non-empty Error text from the reply is logged and shown in a message box; the
                // split pieces are added first either way.
                string err = param["Error"].ToString();
                if (err.Length > 0) LogListViewer.Instance.AddLogToBackServerAndInfoMessageBox(err);
            }
        }
        private void BackToZeroModel(object sender, RoutedEventArgs e)
        {
            GetTree().BackToZeroModel();
        }

        private void RestoreEntityLocation_Click(object sender, RoutedEventArgs e)
        {
            GetTree().RestoreEntityLocation_Click();
        }

        private void AddLinkNode(object sender, RoutedEventArgs e)
        {
            // Adding a link node needs a current node to attach the child under.
            if (AssembleTree.CurrentNode == null) return;
            GetTree().AddChildLinkNode(AssembleTree.CurrentNode);
        }
        private void AddAssembledNode(object sender, RoutedEventArgs e)
        {
            if (AssembleTree.CurrentNode == null) return;
            var root = AssembleTree.CurrentNode.GetRootNode();
            // The new empty install node gets the current count as its index, so a root with three
            // install nodes gets index 3, one past the last.
            root.AddEmptyInstallNode(root.GetInstallNodes().Count);
        }
        private void SetMechanismType(object sender, RoutedEventArgs e)
        {
            GetTree().SetCurForm(AssembleTree.FormType.kLayoutExport);
        }
        private void ExportMechanismEntityBkg(object sender, RoutedEventArgs e)
        {
            Node_Assemble nod = AssembleTree.CurrentNode;
            if (nod == null) return;
            // Whatever node was clicked, the export uses its root model.
            nod = AssembleTree.CurrentNode.rootModelNode;
            JObject param = new JObject();
            param["Name"] = nod.name_primetive;
            param["IDP"] = nod.primitive_id;
            param["ID"] = nod.ID;
            param["Type"] = nod.m_type;
            // Only m_type values 1 to 4 go to the library; other types end here without a message.
            if (nod.m_type > 0 && nod.m_type < 5) MechanismLibForm.AddEntityToLib(param);
        }

        private void SetZeroState(object sender, RoutedEventArgs e)
        {
            if (AssembleTree.CurrentNode == null) return;
            // Closes the motion menu before the current pose is saved as the new zero.
            GetTree().OpenMotionMenu(false);
            GetTree().RestoreEntityLocation_Click();
        }
        private void ShapeSimply(object sender, RoutedEventArgs e)
        {
            ShapeModelCmd.OpenSimplyForm(AssembleTree.CurrentNode);
        }
        private void EntityReName(object sender, RoutedEventArgs e)
        {
            GetTree().EntityReName();
        }
        private void SetMdlDisplayModeEvent(object sender, RoutedEventArgs e)
        {
            if (AssembleTree.CurrentNode == null) return;
            JObject requestParams = AssembleTree.GetCurrentNodeJson();
            if (requestParams != null)
            {
                // The request asks for the opposite of the node's current hide state.
                requestParams["HideState"] = !AssembleTree.CurrentNode.IsHideState;
                requestParams = Proxyer.Instance.SetAndGetCmdParam("SetShpState", requestParams.ToString());
                if (requestParams != null)
                {
                    // The node takes the state the server replies with, not the requested one, so
                    // a refused change leaves it as it was.
                    AssembleTree.CurrentNode.IsHideState = (bool)requestParams["HideState"];
                }
            }
        }
        private void RemoveEntityFromParent(object sender, RoutedEventArgs e)
        {
            AssembleTree.Instance.RemoveEntityFromParent(AssembleTree.CurrentNode);
        }
        private void DeleteEntity(object sender, RoutedEventArgs e)
        {
            MainWindowDocking.Instance.DeleteEntity();
        }

        #endregion
        /// <summary>
        /// The current node is the one the menus act on; the selection list is read separately
        /// where several nodes matter.
        /// </summary>
        Node_Assemble GetCurrentSelectItem()
        {
            return AssembleTree.CurrentNode;
        }
        /// <summary>
        /// 获得已经安装的机构列表
        /// </summary>
        /// <param name="a_nod"></param>
        /// <param name="menu_i">填充列表的父级节点</param>
        /// <returns></returns>
        bool UpdateAssemMdlsMenu(Node_Assemble a_nod, MenuItem menu_i)
        {
            if (menu_i == null)
            {
                MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.err, "MenuItem分配错误");
            }
            foreach (var item in menu_i.Items)
            {
                var mi = item as MenuItem;
                mi.Click -= this.InstalledModel_Click;
            }

            menu_i.Items.Clear();
            menu_i.Visibility = Visibility.Visible;
            // A model that is already installed somewhere gets no "安装至" list. The entry is
            // collapsed and false is returned.
            if (a_nod.parent_assemble != null)
            {
                menu_i.Visibility = Visibility.Collapsed;
                return false;
            }
            // Lists every root model that CanAssembleModel accepts for a_nod. A model is listed
            // even if none of its install nodes is free, and then its submenu is empty.
            var kin = from Node_Assemble o in GetTree().GetRootList()
                      where o.CanAssembleModel(a_nod)
                      select o;
            foreach (var item in kin.ToList())
            {
                var model_item = new MenuItem() { Header = item.Name, DataContext = item };
                // Only install nodes whose installer holds no model are offered as targets.
                foreach (var child in item.GetInstallNodes())
                {
                    if (child.m_installer.HasModel() != true)
                    {
                        var install_item = new MenuItem() { Header = child.Name, DataContext = child };
                        install_item.Click += this.InstalledModel_Click;
                        model_item.Items.Add(install_item);
                    }
                }
                menu_i.Items.Add(model_item);
            }
            return true;
        }
        public static void InstalledModel(Node_Assemble parent, Node_Assemble child)
        {
            // Installing a model into itself is refused, as is a missing child.
            if (child == null || child.ID == parent.rootModelNode.ID)
            {
                return;
            }
            JObject m_APIParam = new JObject();
            m_APIParam["PID"] = parent.rootModelNode.ID;
            m_APIParam["CID"] = child.GetRootNode().ID;
            // The server checks whether the pair is valid. Any reply other than Result true leads
            // to the warning that asks the user to return the model to zero first.
            JObject result = Proxyer.Instance.GetCmdParam("GetEntityIsValid", m_APIParam.ToString());
            if (result != null && (bool)result["Result"] == true)
            {
                // A model that is installed elsewhere is detached from its old parent before it is
                // attached again.
                if (child.parent_assemble != null)
                {
                    GetTree().DeleteAssembleNodeFromParent(child);
                }
                var parent_mdl = parent.rootModelNode;
                var links_list = parent_mdl.GetShortCutRoot().Children;
                if (links_list.Count > 0)
                {
                    // For a single-link model, the install point should sit on the last link. If
                    // the install node's link_hash differs, the user may let it be moved to the
                    // last link's hash. Cancel keeps the current hash.
                    if (parent_mdl.IsSingleLink() == true)
                    {
                        UInt64 value = (links_list.Last() as Node_Assemble).LinkAxes.link_hash;
                        if (value != parent.m_installer.link_hash)
                        {
                            MessageBoxResult answer = MessageBox.Show("当前安装位置不在装置最后一个轴，是否自动调整？","安装",MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                            if (answer == MessageBoxResult.OK)
                            {
                                parent.m_installer.link_hash = value;
                            }
                        }
                    }
                    // This trace line is written whenever the parent model has links, whether or
                    // not the hash was changed.
                    LogListViewer.Instance.AddLogToBackServer(LoggerLevel.trace, string.Format("请检查机构 {0} 的安装{1}，是否是正确的link节点", parent_mdl.Name, parent.Name), "");
                }
                // Updates the tree first, then sends the JSON that the tree returns as the
                // "Assembled" command.
                AddAssembledNodeToParent(child, parent);
            }
            else
            {
                LogListViewer.Instance.AddLogToBackServerAndWarrningMessageBox("存在装置参数设置不合理：模型没有进行归零操作，请位置归零后重试!");
            }
        }
        private void InstalledModel_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            Node_Assemble node = menu.DataContext as Node_Assemble;
            if (menu != null)
            {
                InstalledModel(node, AssembleTree.CurrentNode);
            }
        }
        public static void AddAssembledNodeToParent(Node_Assemble node, Node_Assemble parent_node)
        {
            // The tree change is done locally and no reply is awaited from the "Assembled"
            // request.
            JObject json = GetTree().AddAssembledNodeToParentNoBack(node, parent_node);
           Proxyer.Instance.SetCmdParam("Assembled", json.ToString());
        }

        public void ShowRightMenu()
        {
            // Menus only open while connected and with a current node.
            if (MainWindow.IsConnected == false) return;
            var currentItem = GetCurrentSelectItem();
            if (currentItem == null) return;

                // GetRightItemType also rebuilds submenus as a side effect, so it must run before
                // IsOpen is set.
                var nodetype = GetRightItemType(currentItem);
                if (nodetype == NodeType.kNone) return;
                m_menu_list[nodetype].IsOpen = true;
        }


        public static List<Node_Assemble> GetNodeByType(EntityNodeType t)
        {
            // Root nodes are matched by m_type against the enum's integer value; each root is cast
            // to Node_Assemble.
            var roots = GetTree().GetRootList();
            List<Node_Assemble> ret = new List<Node_Assemble>();
            for (int i = 0; i < roots.Count; i++)
            {
                Node_Assemble item = roots[i] as Node_Assemble;
                if (item.m_type == (int)t) ret.Add(item);
            }
            return ret;
        }

        private Node_Assemble GetSenderNode(object sender)
        {
            MenuItem menu = sender as MenuItem;
            return menu.DataContext as Node_Assemble;
        }


        public bool AddBenchToSystem(Node_Assemble rob, Node_Assemble ben)
        {
            // Refuses a missing robot and adding a model to itself; otherwise the bench goes into
            // the robot's system data at once, before any server call.
            if (rob == null || rob == ben)
                return false;
            // The local system list is changed first; the event handler below then tells the
            // server and updates the tree.
            RobotSystem.GetSystemData(rob.ID).m_benches.Add(ben);
            return true;
        }
        private void AddBenchToSystem(object sender, RoutedEventArgs e)
        {
            Node_Assemble rob = GetSenderNode(sender);
            Node_Assemble ben = AssembleTree.GetCurreentNode().rootModelNode;
            if (AddBenchToSystem(rob, ben) == false)
                return;
            // The robot comes from the clicked item's DataContext and the bench from the current
            // node's root model.
            JObject root = new JObject();
            root["BenchID"] = ben.ID;
            root["SystemID"] = rob.ID;
            Proxyer.Instance.BeginCmd(CommandType.kEditSystemDataCmd);
            Proxyer.Instance.SetCmdParam("AddSystemBenches", root.ToString());
            // After the server command the tree shows the bench under the robot, and the main
            // window is synchronised.
            rob.AddNodeToWorkbench(ben);
            MainWindow.GetInstance().SynchronContext();
        }


        /// <summary>
        /// Fills the "添加到工位" submenu with every robot whose system does not yet hold this model as
        /// a bench. Only models whose root m_type is kBench get entries; otherwise the submenu stays
        /// empty.
        /// </summary>
        void UpdateMenuItems(Node_Assemble nod, MenuItem menu_i)
        {
            if (menu_i == null)
            {
                MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.err, "MenuItem分配错误");
            }
            foreach (var item in menu_i.Items)
            {
                var mi = item as MenuItem;
                mi.Click -= this.AddBenchToSystem;
            }
            // The list is cleared before the type check, so a non-bench model opens with an empty
            // submenu rather than a stale one.
            menu_i.Items.Clear();
            var bench = nod.rootModelNode;
            if (bench.m_type != (int)EntityNodeType.kBench) return;
            var robots = GetNodeByType(EntityNodeType.kRobot);
            if (robots.Count == 0)
                return;
            for (int i = 0; i < robots.Count; i++)
            {
                // A robot whose system already holds this bench is left out, so the same bench is
                // never offered twice to one robot.
                bool sysHas = RobotSystem.SystemHasBench(robots[i].ID, bench);
                if (sysHas == false)
                {
                    var robot_item = new MenuItem() { Header = robots[i].Name, DataContext = robots[i] };
                    robot_item.Click += this.AddBenchToSystem;
                    menu_i.Items.Add(robot_item);
                }
            }
        }
        /// <summary>
        /// 获得菜单类型
        /// </summary>
        /// <param name="node_item"></param>
        /// <returns></returns>
        private NodeType GetRightItemType(Node_Assemble node_item)
        {
            Node_Assemble cur = node_item;
            // A node that is its own root model gets the root menu. Its three dynamic submenus are
            // rebuilt for this node before returning.
            if (node_item == node_item.rootModelNode)
            {
                if (m_menu_list[NodeType.kRoot].Items.Count == 0)
                    return NodeType.kNone;
                // Items[0] and Items[1] rely on the order set in CreateRootMenu;
                // root_menu_items[7] is the "移动模型节点" entry.
                UpdateAssemMdlsMenu(cur, m_menu_list[NodeType.kRoot].Items[0] as MenuItem);
                UpdateMenuItems(cur, m_menu_list[NodeType.kRoot].Items[1] as MenuItem);
                UpdateMdlsMenu(cur, root_menu_items[7]);
                return NodeType.kRoot;
            }
            else if (node_item.NodeType == "Axes")
            {
                return NodeType.kLink;
            }
            else if (node_item.NodeType == "workbenchList")
            {
                return NodeType.kBench;
            }
            else if (node_item.NodeType == "element")
            {
                // Fewer than two items would break the Items[0] and Items[1] accesses below, so no
                // menu is shown.
                if (m_menu_list[NodeType.kSubMdl].Items.Count < 2) return NodeType.kNone;
                UpdateLinkMenuItem(cur, m_menu_list[NodeType.kSubMdl].Items[0] as MenuItem);
                MenuItem menu_item = m_menu_list[NodeType.kSubMdl].Items[1] as MenuItem;
                // Moving to another model starts disabled and is enabled only for elements
                // directly under a "子元素" node.
                menu_item.IsEnabled = false;

                // Only direct sub-models of a model can be split, merged, moved to another model
                // or turned into a new model; other elements have these entries hidden.
                if (node_item.ParentNode.Name == "子元素")
                {
                    menu_item.IsEnabled = true;
                    UpdateMdlsMenu(cur, menu_item);
                    // Two or more selected sets merge visible and split hidden; one selected does
                    // the reverse. An empty selection leaves both as they were last set.
                    if (GetTree().GetSelectItems().Count > 1)
                    {
                        (m_menu_list[NodeType.kSubMdl].Items[3] as MenuItem).Visibility = Visibility.Collapsed;
                        (m_menu_list[NodeType.kSubMdl].Items[4] as MenuItem).Visibility = Visibility.Visible;
                    }
                    else if (GetTree().GetSelectItems().Count == 1)
                    {
                        (m_menu_list[NodeType.kSubMdl].Items[3] as MenuItem).Visibility = Visibility.Visible;
                        (m_menu_list[NodeType.kSubMdl].Items[4] as MenuItem).Visibility = Visibility.Collapsed;
                    }

                    // Keys 1 and 6 are "移动到模型" and "新建独立模型".
                    sub_mdls_menu_items[1].Visibility = Visibility.Visible;
                    sub_mdls_menu_items[6].Visibility = Visibility.Visible;
                }
                else
                {
                    (m_menu_list[NodeType.kSubMdl].Items[3] as MenuItem).Visibility = Visibility.Collapsed;
                    (m_menu_list[NodeType.kSubMdl].Items[4] as MenuItem).Visibility = Visibility.Collapsed;

                    sub_mdls_menu_items[1].Visibility = Visibility.Collapsed;
                    sub_mdls_menu_items[6].Visibility = Visibility.Collapsed;
                }
                // The caption follows the node's current state, which the handler flips.
                sub_mdls_menu_items[7].Header = cur.IsHideState?"显示":"隐藏";
                return NodeType.kSubMdl;
            }
            else if (node_item.NodeType == "assemPts")
            {
                return NodeType.kAssemble;
            }
            return NodeType.kNone;
        }
        /// <summary>
        /// 这个菜单是移动模型到指定模型装置中
        /// </summary>
        /// <param name="a_nod"></param>
        /// <param name="menu_i"></param>
        private void UpdateMdlsMenu(Node_Assemble a_nod, MenuItem menu_i)
        {
            if (menu_i == null)
            {
                MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.err, "MenuItem分配错误");
            }
            foreach (var item in menu_i.Items)
            {
                var mi = item as MenuItem;
                mi.Click -= this.MoveSubModelToAnother_Click;
            }

            menu_i.Items.Clear();
            // Offers every root model except the one a_nod belongs to.
            var kin = from o in GetTree().GetRootList()
                      where o != a_nod.rootModelNode
                      select o;
            foreach (var item in kin.ToList())
            {
                var model_item = new MenuItem() { Header = item.Name, DataContext = item };
                model_item.Click += this.MoveSubModelToAnother_Click;
                menu_i.Items.Add(model_item);
            }
        }
        private void CreateNewModelBySubMdls(object sender, RoutedEventArgs e)
        {
            // Makes an empty model and moves the selected shapes into it. If the new node is null,
            // MoveSelectShapesToNode does nothing.
            Node_Assemble node = Utility.CreateNewModel();
            MoveSelectShapesToNode(node);
        }
        private void MoveSelectShapesToNode(Node_Assemble target)
        {
            Node_Assemble rootModelNode = AssembleTree.CurrentNode.rootModelNode;
            if (target == null || target == rootModelNode) return;
            ObservableCollection<Node_Assemble> sub_nodes = new ObservableCollection<Node_Assemble>();
            // With the root itself clicked, all children of its sub-model parent node move.
            // Otherwise only selected nodes of this root that sit under "子元素" move.
            if (rootModelNode == AssembleTree.CurrentNode)
            {
                Node_Assemble parent_node = rootModelNode.GetSubMdlParentNode() as Node_Assemble;
                foreach (var item in parent_node.Children) sub_nodes.Add(item as Node_Assemble);
            }
            else
            {
                for (int i = 0; i < GetTree().GetSelectItems().Count; i++)
                {
                    Node_Assemble selected = GetTree().GetSelectItems()[i] as Node_Assemble;
                    // Selected nodes from other models or from other branches are skipped, so a
                    // mixed selection moves only the matching part.
                    if (rootModelNode != selected.rootModelNode || selected.ParentNode.Name != "子元素")
                        continue;
                    sub_nodes.Add(selected);
                }
            }
            if (sub_nodes.Count == 0) return;
            MoveElementToAnotherMdl(target, sub_nodes);
        }
        private void MoveSubModelToAnother_Click(object sender, RoutedEventArgs e)
        {
            if (AssembleTree.CurrentNode == null) return;
            Node_Assemble node = GetSenderNode(sender);
            MoveSelectShapesToNode(node);
        }
        private void MoveElementToAnotherMdl(Node_Assemble node, IEnumerable<Node_Assemble> nodeList)
        {
            // Nothing is sent for an empty list or a missing target.
            if (node == null || nodeList.Count() == 0) return;
            JObject json = new JObject();
            json["OldID"] = nodeList.First().rootModelNode.ID;
            json["NewID"] = node.rootModelNode.ID;
            JArray arr = new JArray();
            // From here, node is the target's first child, the container the moved items go under.
            // Its root model is compared below to skip items already in the target.
            node = node.Children[0] as Node_Assemble;
            foreach (var item in nodeList)
            {
                // Only items outside the target model are sent. With three items of which one is
                // already in the target, SubIDs holds two hash indexes.
                if (node.rootModelNode.Equals(item.rootModelNode) == false)
                    arr.Add(item.m_hash_index);
            }
            json["SubIDs"] = arr;
            // The server is called only in the default form. Otherwise json keeps the local
            // request, which has no SubResult, so nothing moves.
            if (GetTree().IsCurForm(AssembleTree.FormType.kDefault))
            {
                Proxyer.Instance.BeginCmd(CommandType.kShapeEntityEditerCmd);
                json = Proxyer.Instance.SetAndGetCmdParam("ChangeSubModel", json.ToString());
            }
            // SubResult entries are used in request order. The counter c steps only over items
            // that were sent, so the second sent item reads arr[1].
            if (json != null && (JArray)json["SubResult"] != null)
            {
                int c = 0;
                arr = (JArray)json["SubResult"];
                foreach (var item in nodeList)
                {
                    if (node.rootModelNode.Equals(item.rootModelNode) == false)
                    {
                        // Each moved item takes the new ID and hash from the reply before it is
                        // moved in the tree.
                        item.ID = arr[c]["ID"].ToString();
                        item.m_hash_index = (UInt64)arr[c++]["HashID"];
                        GetTree().MoveNode(item   , node);
                    }
                }
            }
        }
        private void UpdateLinkMenuItem(Node_Assemble nod, MenuItem menu_i)
        {
            if (menu_i == null)
            {
                MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.err, "MenuItem分配错误");
            }
            foreach (var item in menu_i.Items)
            {
                var mi = item as MenuItem;
                mi.Click -= this.AddLinkModel_Click;
            }
            menu_i.Items.Clear();
            try
            {
                // The node two levels above nod is kept so that it can be left out of the target
                // list below.
                Node_Assemble parent = null;
                if (nod.ParentNode != null)
                    parent = nod.ParentNode.ParentNode as Node_Assemble;
                List<Node_Assemble> lst = new List<Node_Assemble>();
                // Targets are all install positions found under the links of the current
                // selection's root model.
                GetTree().GetAllInstallPosFromLinks(ref lst, GetCurrentSelectItem().rootModelNode);
                for (int i = 0; i < lst.Count; i++)
                {
                    // Skips the node two levels above the element, found before, so it is not
                    // offered as a target.
                    if (lst[i] == parent) continue;
                    var link_item = new MenuItem() { Header = lst[i].Name, DataContext = lst[i] };
                    link_item.Click += this.AddLinkModel_Click;
                    menu_i.Items.Add(link_item);
                }
            }
            catch (System.Exception ex)
            {
                LogListViewer.LogTryExceptionMessage(ex);
            }
        }
        private void AddLinkModel_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            Node_Assemble node = menu.DataContext as Node_Assemble;
            // The chosen target is the clicked item's DataContext; the moved nodes are the
            // selected ones.
            Node_Assemble rootModelNode = AssembleTree.CurrentNode.rootModelNode;
            ObservableCollection<Node_Assemble> sub_nodes = new ObservableCollection<Node_Assemble>();
            for (int i = 0; i < GetTree().GetSelectItems().Count; i++)
            {
                Node_Assemble selected = GetTree().GetSelectItems()[i] as Node_Assemble;
                // Unlike MoveSelectShapesToNode, any selected node of the current root model is
                // taken, whatever its parent.
                if (rootModelNode != selected.rootModelNode)
                    continue;
                sub_nodes.Add(selected);
            }
            // The tree performs the move; this handler sends nothing to the server itself.
            GetTree().MoveElementToLinkChild(node, sub_nodes);
        }
    }
}
