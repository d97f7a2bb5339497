/*
 * Builds one WPF context menu per tree-entity type and opens the one that matches the current
 * selection while the connection is up. InitMouseMenu fills the dictionary once and appends Delete
 * and Hide to the end of every menu. Each menu object is reused for every node of its type, so
 * GetRightItemType re-applies that node's check marks, item visibility and Hide header each time,
 * before ShowRightMenu opens the menu. The click handlers read the selection again, check its
 * entity type and pack hash indices into JSON. They send that JSON through Proxyer, usually as
 * BeginCmd followed by SetCmdParam, or they open panels and forms with it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using tainicom.TreeViewEx;


namespace ZenlaRia
{
    /// <summary>
    /// Menus are built once in the constructor and live as long as the instance. Handlers do not
    /// capture the node when the menu opens; they ask ContextEntityManager for the selection again
    /// at click time.
    /// </summary>
    class RightMenuInContextLayout
    {
        /// <summary>
        /// Maps an entity type to its menu. Types missing from the map, such as kPath or kOther,
        /// get no menu from ShowRightMenu. kPedestal and kBench map to menus that hold only Delete
        /// and Hide.
        /// </summary>
        Dictionary<EntityNodeType, ContextMenu> m_menu_list = new Dictionary<EntityNodeType, ContextMenu>();
        public RightMenuInContextLayout()
        {
            InitMouseMenu();
        }
        /// <summary>
        /// GetRightItemType reaches items by index, so any change to the add order in an
        /// Initial*Menu builder must be mirrored there. Delete and Hide come after the
        /// type-specific items, which puts them at indices 11 and 12 of the workpiece menu.
        /// </summary>
        void InitMouseMenu()
        {
            m_menu_list = new Dictionary<EntityNodeType, ContextMenu>();
            m_menu_list[EntityNodeType.kSystem] =  InitialPathMenu();
            m_menu_list[EntityNodeType.kRobot] =InitialRobotMenu();
            m_menu_list[EntityNodeType.kPedestal] = new ContextMenu();
            m_menu_list[EntityNodeType.kBench] = new ContextMenu();
            m_menu_list[EntityNodeType.kTool] = InitialToolMenu();
            m_menu_list[EntityNodeType.kSafePnt] = InitialSafePntMenu();
            m_menu_list[EntityNodeType.kWorkPath] = InitialWorkPathMenu();
            m_menu_list[EntityNodeType.kWorkpiece] = InitialWorkpieceMenu();

            // Each menu gets its own Delete and Hide MenuItem instances. A WPF element can have
            // only one logical parent, so a single shared pair could not sit in several menus.
            foreach (var item in m_menu_list)
            {
                MenuItem deleteItem = new MenuItem(){ Header = "删除"};
                deleteItem.Click += DeleteNode;
                item.Value.Items.Add(deleteItem);

                MenuItem hideItem = new MenuItem() { Header = "隐藏" };
                hideItem.Click += HideNode;
                item.Value.Items.Add(hideItem);
            }
        }

        /// <summary>
        /// This is the only source of the selection, and each handler rejects a null result before
        /// using it.
        /// </summary>
        private ModelItem GetCurrentSelectItem()
        {
            return ContextEntityManager.Instance.GetCurrentSelectItem();
        }

        /// <summary>
        /// Nothing opens while MainWindow.IsConnected is false or nothing is selected.
        /// GetRightItemType is called for its side effects as well as its result: it updates the
        /// shared menu's items for this node before IsOpen shows the menu.
        /// </summary>
        public void ShowRightMenu()
        {
            if (!MainWindow.IsConnected)
            {
                return;
            }
            ModelItem select_item = GetCurrentSelectItem();

            if (null != select_item)
            {
                EntityNodeType select_item_type = GetRightItemType(select_item);
                if (select_item_type == EntityNodeType.kNone)
                {
                    return;
                }
                // Item types with no menu of their own show none.
                if (m_menu_list.TryGetValue(select_item_type, out ContextMenu new_menu))
                {
                    new_menu.IsOpen = true;
                }
            }
        }
        /// <summary>
        /// Returns kNone when the node's ParentNode is not a ModelItem, so top-level tree nodes get
        /// no menu. For robots and workpieces it also rewrites items of the shared menu from this
        /// node's state. For any type that has a menu, it sets the Hide header when the node has an
        /// assemble root node.
        /// </summary>
        EntityNodeType GetRightItemType(ModelItem item)
        {
            EntityNodeType resultType = EntityNodeType.kNone;
            ModelItem parent_item = item.ParentNode as ModelItem;
            // The lookup is by ID and may return null. A null result skips the workpiece block and
            // the Hide header update.
            Node_Assemble a_node = AssembleTree.GetRootNodeByID(item.ID);
            if (null == parent_item)
            {
                return resultType;
            }

            resultType = item.entity_type;
            // This relies on enum order: every value from kMultPath upward is treated as a path
            // and shares the kWorkPath menu. The robot branch below restores Items[0] and
            // Items[1], the best-workspace and unsafe-space check boxes, from the flags their
            // click handlers stored on the ModelItem. It must do this because the same two check
            // boxes serve every robot.
            if (resultType >= EntityNodeType.kMultPath)
            {
                resultType = EntityNodeType.kWorkPath;
            }
            else if (resultType == EntityNodeType.kRobot)
            {

                (m_menu_list[resultType].Items[0] as MenuItem).IsChecked = item.m_best_workspace;
                (m_menu_list[resultType].Items[1] as MenuItem).IsChecked = item.m_unsafe_space;

            }
            else if (resultType == EntityNodeType.kWorkpiece)
            {
                // A workpiece with no assemble root node returns early. It keeps whatever item
                // visibility the shared menu had from the last workpiece, and its Hide header is
                // not updated.
                if (null == a_node) return resultType;

                // Items[1], edit parameters, is shown only when the backend reports that the
                // workpiece can be edited. Items[3], release, starts collapsed before the submenu
                // is rebuilt.
                CheckWorkpiece(a_node, m_menu_list[resultType].Items[1] as MenuItem);
                (m_menu_list[resultType].Items[3] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
                // UpdateAssemMdlsMenu rebuilds Items[2], the place-on-bench submenu. It returns
                // false only when the workpiece already has a parent assembly, so exactly one of
                // place and release is visible. For example, an unmounted part shows the bench
                // list and hides release, while a mounted part shows only release.
                bool has_anouter = UpdateAssemMdlsMenu(a_node, m_menu_list[resultType].Items[2] as MenuItem);
                if (!has_anouter)
                {
                    (m_menu_list[resultType].Items[3] as MenuItem).Visibility = System.Windows.Visibility.Visible;
                }
                for (int i = 4; i <= 8; i++)//隐藏所有刀路菜单项
                {
                    (m_menu_list[resultType].Items[i] as MenuItem).Visibility = Visibility.Collapsed;
                }

                // ModelType decides which path generators reappear. Value 2 shows Dwg path
                // generation (Items[4]). Value 1 shows mesh path, mesh to point cloud and
                // one-click generation (Items[5] to Items[7]). Value 3 shows point-cloud split
                // path (Items[8]). Any other value leaves all five hidden.
                if(a_node.ModelType == 2)
                {
                    (m_menu_list[resultType].Items[4] as MenuItem).Visibility = Visibility.Visible;
                }
                else if (a_node.ModelType == 1)
                {
                    (m_menu_list[resultType].Items[5] as MenuItem).Visibility = Visibility.Visible;
                    (m_menu_list[resultType].Items[6] as MenuItem).Visibility = Visibility.Visible;
                    (m_menu_list[resultType].Items[7] as MenuItem).Visibility = Visibility.Visible;
                }
                else if (a_node.ModelType == 3)
                {
                    (m_menu_list[resultType].Items[8] as MenuItem).Visibility = Visibility.Visible;
                }
            }

            // The last item is always Hide, appended in InitMouseMenu. Its header follows the
            // node's current hide state. Types with no menu of their own have none to set.
            if (a_node != null && m_menu_list.ContainsKey(resultType))
            {
                (m_menu_list[resultType].Items[m_menu_list[resultType].Items.Count - 1] as MenuItem).Header = a_node.IsHideState ? "显示" : "隐藏";
            }

            return resultType;
        }
        /// <summary>
        /// Hides the item first, then shows it only if the GetWorkpieceIsModification reply
        /// contains BaseModelEditor set to true; a null reply or a missing key leaves it hidden.
        /// The query uses the node's root hash index, while EditWorkpiecePara later sends the
        /// selected ModelItem's m_hash_index.
        /// </summary>
        void CheckWorkpiece(Node_Assemble a_nod, MenuItem menu_i)
        {
            menu_i.Visibility = Visibility.Collapsed;

            JObject check_info = new JObject();
            check_info["HashID"] = a_nod.m_root_hash_index;
            JObject re = Proxyer.Instance.GetCmdParam("GetWorkpieceIsModification", check_info.ToString());
            if (null != re)
            {
                if (null != re["BaseModelEditor"] && (bool)re["BaseModelEditor"])
                    menu_i.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Menu for kSystem nodes. The order is: tool edit, separator, add safe point, extract
        /// weld, separator, face path, multi-segment face path, separator, one-click path
        /// generation, auto sort, separator; Delete and Hide follow. Each path-creating entry
        /// carries its Commands value in DataContext, which AddRobotPathCmd casts to int as
        /// CmdType.
        /// </summary>
        ContextMenu InitialPathMenu()
        {
            ContextMenu pathMenuItem = new ContextMenu();

            
            MenuItem toolEditMenu = new MenuItem()
            {
                Header = "编辑工具",
            };
                toolEditMenu.Click += ToolEditEvent;
                pathMenuItem.Items.Add(toolEditMenu);// 工具编辑

                pathMenuItem.Items.Add(new Separator());
                MenuItem safeCmd = new MenuItem()
                {
                    Header = "添加安全过渡点",
                };
                safeCmd.Click += AddSafePntClick;
                pathMenuItem.Items.Add(safeCmd);// 增加安全点


                MenuItem extractPntMenu = new MenuItem()
                {
                    Header = "提取焊缝",
                };
                extractPntMenu.DataContext = Commands.kweldPath;
                extractPntMenu.Click += AddRobotPathCmd;
                pathMenuItem.Items.Add(extractPntMenu);



                pathMenuItem.Items.Add(new Separator());

                MenuItem facePathMenu = new MenuItem()
                {
                    Header = "面轨迹",
                };
                facePathMenu.DataContext = Commands.kfacePath;
                facePathMenu.Click += AddRobotPathCmd;
                pathMenuItem.Items.Add(facePathMenu);

                MenuItem facePathMultMenu = new MenuItem()
                {
                    Header = "多段面轨迹",
                };
                facePathMultMenu.DataContext = Commands.kmultFacePath;
                facePathMultMenu.Click += AddRobotPathCmd;
                pathMenuItem.Items.Add(facePathMultMenu);

                pathMenuItem.Items.Add(new Separator());

                MenuItem pathGeneMenu = new MenuItem()
                {
                    Header = "一键生成刀路",
                };
                pathGeneMenu.Click += AutoGenePathEvent;// 自动生成刀路
                pathMenuItem.Items.Add(pathGeneMenu);

                MenuItem robotSortMenu = new MenuItem()
                {
                    Header = "自动排序"
                };
                robotSortMenu.Click += AutoSortEvent;
                pathMenuItem.Items.Add(robotSortMenu);

                pathMenuItem.Items.Add(new Separator());
                return pathMenuItem;

        }

        /// <summary>
        /// Accepts only robot or system nodes, like the other handlers of this menu. The Sort panel
        /// gets the node's hash index only when OpenCommandPanel returns a SortPathsPara; otherwise
        /// no index is set.
        /// </summary>
        private void AutoSortEvent(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || (select_item.entity_type != EntityNodeType.kRobot && select_item.entity_type != EntityNodeType.kSystem))
            {
                return;
            }
            var panel = MainWindowDocking.Instance.OpenCommandPanel("Sort") as SortPathsPara;
            
            if (panel != null)
            {
                panel.SetSystemIndex(select_item.m_hash_index);
            }
        }

        /// <summary>
        /// The two checkable entries must stay at Items[0] and Items[1], because GetRightItemType
        /// sets their IsChecked by index from the selected robot's flags. The tooltip on the first
        /// entry says that the current tool frame must point roughly like the default one, with the
        /// X axis down.
        /// </summary>
        ContextMenu InitialRobotMenu()
        {
            ContextMenu robotMenuItem = new ContextMenu();

            MenuItem item = new MenuItem()
            {
                Header = "最佳工作空间",
                IsCheckable = true,
                ToolTip = "显示最佳工作空间时，需要保证当前工具坐标系与默认工具坐标系朝向近似（X轴朝下）"
            };
            item.Click += ShowSystemBestWorkspace;
            robotMenuItem.Items.Add(item);

            item = new MenuItem()
            {
                Header = "非安全空间",
                Foreground = System.Windows.Media.Brushes.Red,
                IsCheckable = true,
            };
            item.Click += ShowUnSaftyWorkspace;
            robotMenuItem.Items.Add(item);

            item = new MenuItem()
            {
                Header = "末端运动",
            };
            item.Click += RobotCurrentToolMoved;
            robotMenuItem.Items.Add(item);

                 return robotMenuItem;
        }

     

        /// <summary>
        /// Sets up the UI before starting the command. It calls ShowStateBar with DealState.kError,
        /// sets the viewer's move state and the CAM form's update flag, then begins a kCAMCmd.
        /// UpdateData then sends the robot's HashID, following the BeginCmd-then-SetCmdParam
        /// pairing used elsewhere in this class.
        /// </summary>
        private void RobotCurrentToolMoved(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || select_item.entity_type != EntityNodeType.kRobot)
            {
                return;
            }
            MenuItem new_menu = sender as MenuItem;
            if (new_menu != null)

            {
                MainWindowRibbon.Instance.ShowStateBar(DealState.kError);
                MainWindowDocking.Viewer.SetMoveCmdState(true);
                CAMFormView.Instance.SetNeedUpdateCamUi(true);
                var jsonData = new JObject();
                jsonData["HashID"] = select_item.m_hash_index;
                Proxyer.Instance.BeginCmd(CommandType.kCAMCmd);
                Proxyer.Instance.SetCmdParam("UpdateData", jsonData.ToString());
            }
        }

        /// <summary>
        /// The entry is checkable, so WPF has already toggled IsChecked when Click fires, and the
        /// value read here is the new state. It is sent as Show and also stored in m_unsafe_space,
        /// so the check box can be restored when this robot's menu opens again.
        /// </summary>
        private void ShowUnSaftyWorkspace(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || select_item.entity_type != EntityNodeType.kRobot)
            {
                return;
            }
            MenuItem new_menu = sender as MenuItem;
            if (new_menu != null)
            {
                JObject v_args = new JObject();
                v_args["Show"] = new_menu.IsChecked;
                v_args["HashID"] = select_item.m_hash_index;

                select_item.m_unsafe_space = new_menu.IsChecked;

                Proxyer.Instance.SetAppData("ShowUnSaftyWorkspace", v_args.ToString());
            }
        }
        /// <summary>
        /// Same flow as ShowUnSaftyWorkspace, but it uses m_best_workspace and the
        /// ShowSystemBestWorkspace key. It also logs the tool-frame orientation requirement from
        /// the tooltip at trace level.
        /// </summary>
        private void ShowSystemBestWorkspace(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || select_item.entity_type != EntityNodeType.kRobot)
            {
                return;
            }
            MenuItem new_menu = sender as MenuItem;
            if (new_menu != null)
            {

                JObject v_args = new JObject();
                v_args["Show"] = new_menu.IsChecked;
                v_args["HashID"] = select_item.m_hash_index;

                select_item.m_best_workspace = new_menu.IsChecked;
                
                Proxyer.Instance.SetAppData("ShowSystemBestWorkspace", v_args.ToString());
                LogListViewer.Instance.AddLogToBackServer(LoggerLevel.trace,
                "显示最佳工作空间时，需要保证当前工具坐标系与默认工具坐标系朝向近似（X轴朝下）", "");
            }
        }

        /// <summary>
        /// Tool menu: one edit-parameters entry, followed by Delete and Hide.
        /// </summary>
        ContextMenu InitialToolMenu()
        {
            ContextMenu view_menu = new ContextMenu();
            MenuItem chSize = new MenuItem()
            {
                Header = "修改工具参数"
            };
            chSize.Click += EditToolPara;
            view_menu.Items.Add(chSize);

                return view_menu;
        }
        /// <summary>
        /// First asks the backend whether the tool's dimensions can be changed. A null reply or
        /// IsModification false shows a warning box saying that the selected tool does not support
        /// structural size changes, and the handler stops. Otherwise the weld-gun edit form opens
        /// with the tool's HashID.
        /// </summary>
        private void EditToolPara(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || select_item.entity_type != EntityNodeType.kTool)
            {
                return;
            }
            JObject checkJson = new JObject();
            checkJson["HashID"] = select_item.m_hash_index;
            var re = Proxyer.Instance.GetCmdParam("GetToolIsModification",
                checkJson.ToString());
            if (null == re || !(bool)re["IsModification"])
            {
                LogListViewer.Instance.AddLogToBackServerAndWarrningMessageBox("当前所选工具不支持结构尺寸修改。", "");
                return;
            }
            MenuItem new_menu = sender as MenuItem;
            if (new_menu != null)
            {
                JObject v_args = new JObject();
                v_args["HashID"] = select_item.m_hash_index;
                MainWindowRibbon.Instance.OpenWeldGunEditForm(true, v_args);
            }
        }
        /// <summary>
        /// Queries GetWorkpieceIsModification again with the selected item's hash index and passes
        /// the reply unchanged to the CADBaseModel form. This entry is visible only when
        /// CheckWorkpiece found BaseModelEditor true.
        /// </summary>
        private void EditWorkpiecePara(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || select_item.entity_type != EntityNodeType.kWorkpiece)
            {               
                return;
            }
            MenuItem new_menu = sender as MenuItem;
            if (new_menu != null)
            {
                JObject v_args = new JObject();
                v_args["HashID"] = select_item.m_hash_index;
                var re = Proxyer.Instance.GetCmdParam("GetWorkpieceIsModification",
                    v_args.ToString());
                LeftFormManager.Instance.OPenForm("CADBaseModel", re);
            }
        }
        /// <summary>
        /// Safe-point menu: view the current position, then move to it. Both handlers send
        /// kPathManagerCmd commands keyed by the point and its parent system.
        /// </summary>
        ContextMenu InitialSafePntMenu()
        {
            ContextMenu pntMenu = new ContextMenu();

            MenuItem checkPos = new MenuItem()
            {
                Header = "查看当前位置",
            };
            checkPos.Click += CheckSafePnt;
            pntMenu.Items.Add(checkPos);

            MenuItem moveToPntCmd = new MenuItem()
            {
                Header = "移动到当前位置"
            };
            moveToPntCmd.Click += MoveToSafePnt;
            pntMenu.Items.Add(moveToPntCmd);

            return pntMenu;
        }
        /// <summary>
        /// Shared by kWorkPath and every type that GetRightItemType folds into it: edit path, then
        /// manual editing of path points.
        /// </summary>
        ContextMenu InitialWorkPathMenu()
        {
            ContextMenu workMenuItem = new ContextMenu();
                MenuItem editPathMenu = new MenuItem()
                {
                    Header = "编辑刀路",
                };
                editPathMenu.Click += EditWorkPath;// 编辑刀路
                workMenuItem.Items.Add(editPathMenu);

                MenuItem manuEditPntMenu = new MenuItem()
                {
                    Header = "轨迹点手动编辑",
                };
                manuEditPntMenu.Click += ManuEditWorkPathTarget;
                workMenuItem.Items.Add(manuEditPntMenu);
                return workMenuItem;
        }

        /// <summary>
        /// Item order is fixed by index in GetRightItemType: 0 move, 1 edit parameters, 2 place on
        /// bench, 3 release, 4 to 8 the model-type-specific generators, 9 guiding path, 10
        /// simplification. Items 3 to 8 start collapsed and are shown per node each time the menu
        /// opens.
        /// </summary>
        ContextMenu InitialWorkpieceMenu()
        {
            ContextMenu workpieceMenu = new ContextMenu();
                MenuItem moveWorkpieceMenu = new MenuItem()
                {
                    Header = "挪动工件",
                };
                moveWorkpieceMenu.Click += MoveWorkpiece;
                workpieceMenu.Items.Add(moveWorkpieceMenu);

                MenuItem editWorkpieceMenu = new MenuItem()
                {
                    Header = "修改工件参数",
                };
                editWorkpieceMenu.Click += EditWorkpiecePara;
                workpieceMenu.Items.Add(editWorkpieceMenu);

                MenuItem installWorkpieceMenu = new MenuItem()
                {
                    Header = "摆放到工作台",
                };
                // This entry has no Click handler of its own. UpdateAssemMdlsMenu fills it with
                // one sub-item per available bench, and those sub-items carry the click.
                workpieceMenu.Items.Add(installWorkpieceMenu);

                MenuItem releaseWorkpieceMenu = new MenuItem()
                {
                    Header = "解除摆放",
                };
                releaseWorkpieceMenu.Click += ReleaseWorkpiece;
                releaseWorkpieceMenu.Visibility = Visibility.Collapsed;
                workpieceMenu.Items.Add(releaseWorkpieceMenu);

                MenuItem dxfeneMenu = new MenuItem()
                {
                    Header = "Dwg轨迹生成",
                };
                dxfeneMenu.DataContext = Commands.kdxfPath;
                dxfeneMenu.Click += AddWorkpiecePathCmd;
                dxfeneMenu.Visibility = Visibility.Collapsed;
                workpieceMenu.Items.Add(dxfeneMenu);

                MenuItem meshGeneMenu = new MenuItem()
                {
                    Header = "网格轨迹生成"
                };
                meshGeneMenu.DataContext = Commands.kmeshPath;
                meshGeneMenu.Click += AddWorkpiecePathCmd;
                meshGeneMenu.Visibility = Visibility.Collapsed;
                workpieceMenu.Items.Add(meshGeneMenu);

            MenuItem m2cMenu = new MenuItem()
            {
                Header = "网格离散点云"
            };
                m2cMenu.DataContext = Commands.kmesh2Cloud;
                m2cMenu.Click += MeshToCloudCmd;
                m2cMenu.Visibility = Visibility.Collapsed;
                workpieceMenu.Items.Add(m2cMenu);

                MenuItem meshGeneAllMenu = new MenuItem()
                {
                    Header = "一键生成",
                };
                meshGeneAllMenu.DataContext = Commands.kmeshPathAll;
                meshGeneAllMenu.Click += AutoGeneMeshAllPath;
                meshGeneAllMenu.Visibility = Visibility.Collapsed;
                workpieceMenu.Items.Add(meshGeneAllMenu);

                MenuItem autoGeneCloudPathMenu = new MenuItem()
                {
                    Header = "点云分割轨迹",
                };
                autoGeneCloudPathMenu.DataContext = Commands.kmeshPathAll;
                autoGeneCloudPathMenu.Click += AutoGeneCloudPathCmd;
                autoGeneCloudPathMenu.Visibility = Visibility.Collapsed;
                workpieceMenu.Items.Add(autoGeneCloudPathMenu);

                MenuItem guidingPathGeneMenu = new MenuItem()
                {
                    Header = "辅助示教轨迹"
                };
                guidingPathGeneMenu.DataContext = Commands.kguidingPath;
                guidingPathGeneMenu.Click += AddWorkpiecePathCmd;
                // This entry sits outside the 4-to-8 range that GetRightItemType collapses, and
                // nothing else hides it, so it shows for every workpiece.
                guidingPathGeneMenu.Visibility = Visibility.Visible;
                workpieceMenu.Items.Add(guidingPathGeneMenu);

                MenuItem nodeSimplyMenu = new MenuItem()
                {
                    Header = "模型简化",
                };
                nodeSimplyMenu.Click += SimplyShapeModel;
                workpieceMenu.Items.Add(nodeSimplyMenu);

            return workpieceMenu;
        }

        /// <summary>
        /// Only path nodes get through: types at or below kMultPath are rejected, and so is any
        /// state that PathCmd.CheckCAMState refuses. SystemID is the parent system's hash index,
        /// and the item's own m_path_edit_cmd chooses which work-path form opens.
        /// </summary>
        private void EditWorkPath(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || select_item.entity_type <= EntityNodeType.kMultPath)
            {
                return;
            }
            if (!PathCmd.CheckCAMState())
            {
                return;
            }
            JObject json_data = new JObject();
            json_data["SystemID"] = select_item.ParentNode.m_hash_index;
            json_data["HashID"] = select_item.m_hash_index;
            json_data["Name"] = select_item.Name;
            json_data["SameNameCount"] = select_item.m_index_same_name;

            LeftFormManager.Instance.OpenWorkPathForm(select_item.m_path_edit_cmd, json_data);
        }

        /// <summary>
        /// Same checks and payload as EditWorkPath, but it always opens the PathManuEdit form.
        /// </summary>
        private void ManuEditWorkPathTarget(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || select_item.entity_type <= EntityNodeType.kMultPath)
            {
                return;
            }
            if (!PathCmd.CheckCAMState())
            {
                return;
            }
            JObject json_data = new JObject();
            json_data["SystemID"] = select_item.ParentNode.m_hash_index;
            json_data["HashID"] = select_item.m_hash_index;
            json_data["Name"] = select_item.Name;
            json_data["SameNameCount"] = select_item.m_index_same_name;
            LeftFormManager.Instance.OPenForm("PathManuEdit", json_data);
        }
        /// <summary>
        /// Sends a request that flips the current node's HideState. The node's state is then taken
        /// from the reply, so a refused request leaves it unchanged.
        /// </summary>
        void HideNode(object sender, RoutedEventArgs e)
        {
            ModelItem item = GetCurrentSelectItem();

            if (null == item)
            {
                return;
            }

            // The toggle acts on AssembleTree.CurrentNode and on the JSON from GetCurrentNodeJson,
            // not on the selected ModelItem. Without a current node nothing is sent.
            if (null == AssembleTree.CurrentNode)
            {
                return;
            }

            // Only assembly-type nodes can be hidden. For systems, safe points and paths, the Hide
            // entry in their menus does nothing.
            switch (item.entity_type)
            {
                case EntityNodeType.kRobot:
                case EntityNodeType.kPedestal:
                case EntityNodeType.kBench:
                case EntityNodeType.kTool:
                case EntityNodeType.kWorkpiece:
                    {

                        JObject json_data = AssembleTree.GetCurrentNodeJson();
                        if (json_data != null)
                        {
                            json_data["HideState"] = !AssembleTree.CurrentNode.IsHideState;
                            json_data = Proxyer.Instance.SetAndGetCmdParam("SetShpState",
                                json_data.ToString());
                            if (json_data != null)
                            {
                                // The entry's header is not changed here; GetRightItemType derives
                                // it from IsHideState the next time the menu opens.
                                AssembleTree.CurrentNode.IsHideState = (bool)json_data["HideState"];
                            }
                        }
                    }
                    break;
				default:
					break;
			}
        }

        /// <summary>
        /// Deletion takes one of two routes by type. Assembly nodes are removed through the main
        /// window's assemble tree. Safe points and paths get a DeletePath kPathManagerCmd, then
        /// removal from their parent ModelItem. kPath, kOther, kObsetruction, kSystem and any other
        /// type are ignored, so Delete in the system menu has no effect.
        /// </summary>
        void DeleteNode(object sender, RoutedEventArgs e)
        {
            ModelItem item = GetCurrentSelectItem();
            if (null == item)
            {
                return;
            }
            switch (item.entity_type)
            {
                case EntityNodeType.kRobot:
                case EntityNodeType.kPedestal:
                case EntityNodeType.kBench:
                case EntityNodeType.kTool:
                case EntityNodeType.kWorkpiece:
                    {
                        MainWindow.Instance.GetAssembleTree().DeleteNodes(item.ID);
                        // This relies on enum order: only assembly types declared before kTool
                        // also have their CAM form entry cleared by name.
                        if (item.entity_type < EntityNodeType.kTool)
                        {
                            CAMFormView.Instance.ClearAt(item.Name);
                        }
                    }
                    break;
                case EntityNodeType.kPath:
                    break;
                case EntityNodeType.kOther:
                    break;
                case EntityNodeType.kObsetruction:
                    break;
                case EntityNodeType.kSafePnt:
                case EntityNodeType.kWorkPath:
                case EntityNodeType.kPaintPath:
                case EntityNodeType.kWeldPath:
                case EntityNodeType.kComplexPath:
                case EntityNodeType.kMultPath:

                    JObject json_data = new JObject();
                    json_data["HashID"] = item.m_hash_index;
                    json_data["SystemID"] = item.ParentNode.m_hash_index;
                    Proxyer.Instance.BeginCmd(CommandType.kPathManagerCmd);
                    Proxyer.Instance.SetCmdParam("DeletePath",
                        json_data.ToString());

                    // The tree item is removed as soon as the command is sent. No reply is read,
                    // so the local tree does not wait for the backend.
                    item.ParentNode.DeleteItem(item);


                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends CheckSafePntState for the point and its parent system, then calls ShowStateBar
        /// with DealState.kError.
        /// </summary>
        private void CheckSafePnt(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || select_item.entity_type != EntityNodeType.kSafePnt)
            {
                return;
            }
            JObject json_data = new JObject();
            json_data["HashID"] = select_item.m_hash_index;
            json_data["SystemID"] = select_item.ParentNode.m_hash_index;
            Proxyer.Instance.BeginCmd(CommandType.kPathManagerCmd);
            Proxyer.Instance.SetCmdParam("CheckSafePntState", json_data.ToString());
            MainWindow.GetInstance().ShowStateBar(DealState.kError);
        }

        /// <summary>
        /// Same payload as CheckSafePnt, sent as MoveToSafePnt; the status bar is not touched.
        /// </summary>
        private void MoveToSafePnt(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || select_item.entity_type != EntityNodeType.kSafePnt)
            {
                return;
            }

            JObject json_data = new JObject();
            json_data["HashID"] = select_item.m_hash_index;
            json_data["SystemID"] = select_item.ParentNode.m_hash_index;
            Proxyer.Instance.BeginCmd(CommandType.kPathManagerCmd);
            Proxyer.Instance.SetCmdParam("MoveToSafePnt", json_data.ToString());
        }

        /// <summary>
        /// Path creation based on a workpiece. WorkID is the selected workpiece's hash index,
        /// SystemID is sent as 0, and CmdType is the Commands value in the menu item's DataContext.
        /// AddRobotPathCmd builds the system-side variant instead, with SystemID set and no WorkID.
        /// </summary>
        void CreatePathCmd(MenuItem item)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item)
            {
                return;
            }

            if (null != item)
            {
                JObject cmd_param = new JObject();
                cmd_param["WorkID"] = select_item.m_hash_index;
                cmd_param["SystemID"] = 0;
                cmd_param["CmdType"] = (int)item.DataContext;

                PathCmd.ExcumentPathCmd(cmd_param);
            }
        }
        /// <summary>
        /// Looks up the assemble root node by hash index, where most handlers here use the ID, and
        /// passes the result to the simplification form.
        /// </summary>
        private void SimplyShapeModel(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item)
            {
                return;
            }

            ShapeModelCmd.OpenSimplyForm(AssembleTree.GetRootNodeByIndex(select_item.m_hash_index));
        }

        /// <summary>
        /// Builds the same WorkID, SystemID and CmdType payload as CreatePathCmd, but gives it to
        /// the AutoSplitCloudAndGenePath form instead of running a path command.
        /// </summary>
        private void AutoGeneCloudPathCmd(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item)
            {
                return;
            }

            MenuItem item = sender as MenuItem;
            if (null != item)
            {
                JObject cmd_param = new JObject();
                cmd_param["WorkID"] = select_item.m_hash_index;
                cmd_param["SystemID"] = 0;
                cmd_param["CmdType"] = (int)item.DataContext;

                LeftFormManager.Instance.OPenForm("AutoSplitCloudAndGenePath", cmd_param);
            }
        }

        /// <summary>
        /// Declared async void because it is an event handler. The command is begun on this thread
        /// with the payload, and the AutoGeneMeshPath request runs inside MainWindow.ThreadAction.
        /// </summary>
        async void AutoGeneMeshAllPath(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item)
            {
                return;
            }

            MenuItem item = sender as MenuItem;
            if (null != item)
            {
                JObject cmd_param = new JObject();
                cmd_param["WorkID"] = select_item.m_hash_index;
                cmd_param["CmdType"] = (int)item.DataContext;
                cmd_param["SystemID"] = 0;
                Proxyer.Instance.BeginCmd(CommandType.kAutoGeneCloudPathCmd, cmd_param);
                // The steps after this await run only once the request has finished. UpdatePaths,
                // the path-list refresh and Commit therefore always follow it, in that order.
                await MainWindow.Instance.ThreadAction(() =>
                {
                    cmd_param = Proxyer.Instance.SetAndGetCmdParam("AutoGeneMeshPath", 
                        cmd_param.ToString());
                }, false);
                Proxyer.Instance.SetCmdParam("UpdatePaths", "");
                ContextEntityManager.Instance.UpdatePathList();
                Proxyer.Instance.SetCmdParam("Commit", "");
            }
        }


        /// <summary>
        /// Opens the MeshToCloud form with only WorkID and CmdType; unlike CreatePathCmd, no
        /// SystemID is included.
        /// </summary>
        private void MeshToCloudCmd(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item)
            {
                return;
            }

            MenuItem item = sender as MenuItem;
            if (null != item)
            {
                JObject cmd_param = new JObject();
                cmd_param["WorkID"] = select_item.m_hash_index;
                cmd_param["CmdType"] = (int)item.DataContext;
                LeftFormManager.Instance.OPenForm("MeshToCloud",
                    cmd_param);
            }
        }

        /// <summary>
        /// Entry point from the workpiece menu. The selection check here repeats the one in
        /// CreatePathCmd, which does the work.
        /// </summary>
        void AddWorkpiecePathCmd(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item)
            {
                return;
            }

            CreatePathCmd(sender as MenuItem);
        }

        /// <summary>
        /// Entry point from the system menu. The selected node's hash index becomes SystemID and
        /// the item's DataContext becomes CmdType, then PathCmd.ExcumentPathCmd runs it. No
        /// entity-type check is made here.
        /// </summary>
        void AddRobotPathCmd(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item)
            {
                return;
            }

            MenuItem item = sender as MenuItem;

            if (null != item)
            {
                JObject cmd_param = new JObject();
                cmd_param["SystemID"] = select_item.m_hash_index;
                cmd_param["CmdType"] = (int)item.DataContext;

                PathCmd.ExcumentPathCmd(cmd_param);
            }

        }

        /// <summary>
        /// Creates a transition point with the fixed default name under the selected system,
        /// passing the JSON to CheckPathNameIsValid before it is sent. A null reply or Result false
        /// shows the error state bar. On success the reply itself goes to AddPathToSystem.
        /// </summary>
        void AddSafePntClick(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item)
            {
                return;
            }
            JObject SafeJson = new JObject();
            SafeJson["Name"] = "过渡点";
            SafeJson["SystemID"]= select_item.m_hash_index;
            SafeJson["Type"] = (int)Commands.ksafePnt;
            ContextEntityManager.Instance.CheckPathNameIsValid(SafeJson);
            Proxyer.Instance.BeginCmd(CommandType.kPathManagerCmd);
            JObject re = Proxyer.Instance.SetAndGetCmdParam("CreateSafePnt",
                SafeJson.ToString());
            if (null == re || !(bool)re["Result"])
            {
                MainWindow.GetInstance().ShowStateBar(DealState.kError);
            }
            else
            {
                ContextEntityManager.Instance.AddPathToSystem(re);
            }
        }


        /// <summary>
        /// Unlike most handlers here, this one sends the node's ID rather than its hash index. The
        /// kEditSystemDataCmd command is begun and SetRobotSystem sent before the RobotEdit panel
        /// opens.
        /// </summary>
        void ToolEditEvent(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || (select_item.entity_type != EntityNodeType.kRobot && select_item.entity_type !=  EntityNodeType.kSystem))
            {
                return;
            }
            JObject json_data = new JObject();
            json_data["ID"] = select_item.ID;
            Proxyer.Instance.BeginCmd(CommandType.kEditSystemDataCmd);
            Proxyer.Instance.SetCmdParam("SetRobotSystem", json_data.ToString());
            MainWindowDocking.Instance.OpenCommandPanel("RobotEdit");
        }
        /// <summary>
        /// Mirrors AutoSortEvent with the AutoPath panel: the hash index is passed only if the
        /// panel is an AutoGeneratePath.
        /// </summary>
        void AutoGenePathEvent(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || (select_item.entity_type != EntityNodeType.kRobot && select_item.entity_type != EntityNodeType.kSystem))
            {
                return;
            }

            var panel = MainWindowDocking.Instance.OpenCommandPanel("AutoPath") as AutoGeneratePath;
            if (panel != null)
            {
                panel.SetSystemIndex(select_item.m_hash_index);
            }
        }

       
        /// <summary>
        /// Old sub-items are unhooked from InstalledModel_Click before Clear, so discarded items
        /// keep no handler. A workpiece that already has a parent assembly gets the submenu
        /// collapsed and a false result. Otherwise each bench that CanAssembleModel accepts adds at
        /// most one sub-item, bound to its first install node without a model. For example, bench A
        /// with slots [occupied, free, free] yields one entry "A" holding the second slot; a full
        /// bench yields none.
        /// </summary>
        private bool UpdateAssemMdlsMenu(Node_Assemble a_nod, MenuItem menu_i)
        {
            if (null == menu_i)
            {
                MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.err, "MenuItem分配错误", "");
            }
            foreach (MenuItem item in menu_i.Items)
            {
                item.Click -= InstalledModel_Click;
            }
            menu_i.Items.Clear();
            //对于所有其他工作台上获得装配工件
            menu_i.Visibility = Visibility.Visible;
            if (null != a_nod.parent_assemble)
            {
                menu_i.Visibility = Visibility.Collapsed;
                return false;
            }

            // If no bench qualifies, the submenu stays visible but empty, and the method still
            // returns true.
            IList<Node_Assemble> bench_list = RightMenuInAssemble.GetNodeByType(EntityNodeType.kBench);
            foreach (Node_Assemble bench_nod in bench_list)
            {
                if (bench_nod.CanAssembleModel(a_nod))
                {

                    IList<Node_Assemble> sorc_list = bench_nod.GetInstallNodes();
                    foreach (Node_Assemble sorc_nod in sorc_list)
                    {

                        if (!sorc_nod.m_installer.HasModel())
                        {
                            MenuItem item = new MenuItem()
                            {
                                Header = bench_nod.Name,
                                DataContext = sorc_nod
                            };
                            item.Click += InstalledModel_Click;
                            menu_i.Items.Add(item);
                            // The break stops at the first free slot, so each bench appears at
                            // most once.
                            break;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Reverses a placement. The entry is shown only when the workpiece has a parent assembly,
        /// and parent_assemble.ID below depends on that. The workpiece is removed from the bench's
        /// ModelItem first, then detached in AssembleTree. If the bench item is not found, neither
        /// step happens.
        /// </summary>
        void ReleaseWorkpiece(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || select_item.entity_type != EntityNodeType.kWorkpiece)
            {
                return;
            }

            Node_Assemble workpieceNode = AssembleTree.GetRootNodeByID(select_item.ID);
            if(workpieceNode != null)
            {
                ModelItem benceNode = ContextEntityManager.Instance.GetNodeByID(EntityNodeType.kBench, workpieceNode.parent_assemble.ID);
                if (benceNode == null) return;
                benceNode.DeleteItem(workpieceNode.ID);
                AssembleTree.Instance.DeleteAssembleNodeFromParent(workpieceNode);
            }
        }
        /// <summary>
        /// Sets the assemble tree back to its default form and opens the Workpiece panel, then
        /// sends SetShape with the workpiece's HashID.
        /// </summary>
        void MoveWorkpiece(object sender, RoutedEventArgs e)
        {
            ModelItem select_item = GetCurrentSelectItem();
            if (null == select_item || select_item.entity_type != EntityNodeType.kWorkpiece)
            {
                return;
            }

            MainWindow.Instance.GetAssembleTree().SetCurForm(AssembleTree.FormType.kDefault);
            MainWindowDocking.Instance.OpenCommandPanel("Workpiece");

            JObject params_data = new JObject();
            params_data["HashID"] = select_item.m_hash_index;
            Proxyer.Instance.SetCmdParam("SetShape", params_data.ToString());

        }
        /// <summary>
        /// Runs for a sub-item built by UpdateAssemMdlsMenu, whose DataContext is a free install
        /// node. The bench's ModelItem is found through that node's rootModelNode, and a new
        /// ModelItem is created under it with the selected workpiece's name and ID. The current
        /// selection must therefore still be the workpiece the menu was opened for.
        /// </summary>
        void InstalledModel_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            Node_Assemble sorc_nod = item.DataContext as Node_Assemble;
            ModelItem bench_model = ContextEntityManager.Instance.GetNodeByID(EntityNodeType.kBench,
                sorc_nod.rootModelNode.ID);
            
            ModelItem sorc_model = new ModelItem(null, bench_model, bench_model)
            {
                DisplayIma = Visibility.Visible
            };
            sorc_model.Name = GetCurrentSelectItem().Name;
            sorc_model.ID = GetCurrentSelectItem().ID;
            // The workpiece's assemble root node and the chosen install node are handed together
            // to RightMenuInAssemble.InstalledModel.
            Node_Assemble tag_node = AssembleTree.GetRootNodeByID(sorc_model.ID);
            RightMenuInAssemble.InstalledModel(sorc_nod, tag_node);
        }
    }
}
