/*
 * Lets the user give the selected assembly model an entity type, with a robot inverse type and a
 * tool work type, and export either one model or a whole layout. When the group box becomes
 * visible, the combo boxes are filled from the engine's "GetEntityTypeInfo". Combo changes are
 * written back through "UpdateEntityType". Each export goes through ExportModel: it validates,
 * zeroes the joints, has the engine write the model file, builds a JSON record and hands it to
 * AddContextAction. All entry points share m_current_node: each sets it before ExportModel or
 * CreateCurrentModelContext reads it.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using tainicom.TreeViewEx;
using static tainicom.TreeViewEx.Node_Assemble;

namespace ZenlaRia
{
    /// <summary>
    /// LayoutExport.xaml 的交互逻辑
    /// </summary>
    public partial class LayoutExport : UserControl,IBaseForm
    {
        /// <summary>
        /// Receives each exported model's record, built by CreateCurrentModelContext and keyed by
        /// the model ID, once the export finishes.
        /// </summary>
        public System.Action<JObject> AddContextAction;
        /// <summary>
        /// Node the current operation works on; every export and sync path sets it first, and most
        /// of them use its rootModelNode.
        /// </summary>
        private Node_Assemble m_current_node;
        /// <summary>
        /// Relative to the process working directory; the engine writes exported model files here
        /// before they are copied on.
        /// </summary>
        private const string s_temp_path = "./temp";
        public LayoutExport()
        {
            InitializeComponent();
            // Starting hidden means the first time the box is shown IsVisibleChanged fires, and
            // the combos are loaded from the engine then.
            GBox_layout_export.Visibility = System.Windows.Visibility.Hidden;
            this.GBox_layout_export.IsVisibleChanged += LayoutIsVisibleChanged;
        }

        private void LayoutIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            LayoutExportIsVisibleChanged();
        }

        private void LayoutExportIsVisibleChanged()
        {
            // Runs on hide as well as show, so returning here skips the engine query while the box
            // is not on screen.
            if(GBox_layout_export.Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }
            // Always reads the type of the model's root node, even when a child node is selected.
            m_current_node = AssembleTree.GetCurreentNode()?.rootModelNode;
            if (m_current_node == null)
            {
                return;
            }
            JObject param = new JObject();
            param["ID"] = m_current_node.ID;
            Proxyer.Instance.BeginCmd(CommandType.kShapeEntityEditerCmd);
            // The combo index doubles as the entity type value, since other code compares
            // SelectedIndex with (int)EntityNodeType members.
            JObject json = Proxyer.Instance.GetCmdParam("GetEntityTypeInfo", param.ToString());
            if (json != null)
            {
                int index = (int) json["type"];
                // Any type above 4 has no entry in the combo, so it shows index 0, the "no type
                // chosen" slot that exports refuse.
                if((int)json["type"] > 4)
                {
                    index = 0;
                }
                Combox_modelType.SelectedIndex = index;
                Combox_InvType.SelectedIndex = (int)json["RobotInvType"];
                Combox_toolType.SelectedIndex = (int)json["ToolWorkType"];
            }
            return;
        }

        public void InitializeParam(JObject data)
        {
            return;
        }

        public bool UpdateParam(string aname)
        {
            return true;
        }

        public void MouseRelease(ButtonData data)
        {
            return;
        }

        public void InitialAllState()
        {
        }

        /// <summary>
        /// Refreshes the robot and tool panels for the current combo selection, then reloads all
        /// three combos from the engine.
        /// </summary>
        public void SetModelType(EntityNodeType type)
        {
            UpdateUILoad();
            LayoutExportIsVisibleChanged();
        }
        /// <summary>
        /// Exports every model of every type in the layout, in dictionary order, as a non-package
        /// file in the scene's model folder. It stops at the first model whose m_type is still 0,
        /// warning that it must first be exported by hand, or at the first failed export. Models
        /// exported before the stop keep their files and records.
        /// </summary>
        private async Task<bool> CheckLayoutModelType(Dictionary<EntityNodeType, List<Node_Assemble>> layout_models)
        {
            foreach (var item in layout_models)
            {
                for(int i = 0; i < item.Value.Count; i++)
                {
                    var model = item.Value[i];
                    if (model.m_type == 0)
                    {
                        string tip = "【"+ model.Name+ "】不能导出,请先选中对应节点手动导出到本地场景模型";
                        MessageBox.Show(tip, "导出场景", MessageBoxButton.OK);
                        return false;
                    }
                    m_current_node = model;
                    bool res = await ExportModel(m_current_node.m_type, false, false);
                    if (!res)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        private async void Button_ClickDefault(object sender, RoutedEventArgs e)
        {
            if (AssembleTree.GetCurreentNode() == null) return;
            // Index 0 means no type is chosen, so nothing is exported and no message is shown.
            if (Combox_modelType.SelectedIndex == 0)
            {
                return;
            }
            m_current_node = AssembleTree.GetCurreentNode();
            int type = Combox_modelType.SelectedIndex;
            // package false: the model file goes into the scene's model folder and no save dialog
            // is shown.
            bool res = await ExportModel(type, false,true);
            if (res)
            {
                MessageBox.Show("导出成功", "导出场景", MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show("导出失败", "导出场景", MessageBoxButton.OK);
            }
        }

        private async void Button_ClickModelCompress(object sender, RoutedEventArgs e)
        {
            if (AssembleTree.GetCurreentNode() == null) return;
            if (Combox_modelType.SelectedIndex == 0)
            {
                return;
            }
            m_current_node = AssembleTree.GetCurreentNode();
            int type = Combox_modelType.SelectedIndex;
            // package true: ExportModel first asks for a .bcdmpkg location, and the model file is
            // copied beside it.
            bool res = await ExportModel(type, true, true);
            if (res)
            {
                MessageBox.Show("导出成功", "导出场景", MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show("导出失败", "导出场景", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Treats dest as a file path and uses only its folder, creating it if needed; the source
        /// keeps its own name and overwrites any existing file. For example, src "temp/X.obj" with
        /// dest "out/a.bcdmpkg" gives "out/X.obj". Copy errors are thrown to the caller rather than
        /// returned as false.
        /// </summary>
        private bool CopyFileToDestDir(string src, string dest)
        {
            System.IO.FileInfo fileInfoDest = new System.IO.FileInfo(dest);
            dest = fileInfoDest.Directory.FullName;
            if (!System.IO.Directory.Exists(dest))
            {
                System.IO.Directory.CreateDirectory(dest);
            }
            System.IO.FileInfo fileInfoSrc = new System.IO.FileInfo(src);
            string tmp_des_path = System.IO.Path.Combine(dest, fileInfoSrc.Name);
            fileInfoSrc.CopyTo(tmp_des_path, true);
            return true;
        }

        private async void Button_ClickLayout(object sender, RoutedEventArgs e)
        {
            // The layout must hold exactly one robot and exactly one track, at least one
            // workbench/positioner, and at most one tool. For robot and track, a present key with
            // a count other than 1 gets the "only one" message, and a missing key gets the "at
            // least one" message.
            var layout = MainWindow.GetInstance().GetAssembleTree().GetLayoutModels();
            if (layout.ContainsKey(EntityNodeType.kRobot) && layout[EntityNodeType.kRobot].Count != 1)
            {
                MessageBox.Show("导出失败: 场景只能导出一个机器人设备", "导出场景", MessageBoxButton.OK);
                return;
            }
            if (!layout.ContainsKey(EntityNodeType.kRobot))
            {
                MessageBox.Show("导出失败: 场景中至少包含一个机器人设备", "导出场景", MessageBoxButton.OK);
                return;
            }
            if (layout.ContainsKey(EntityNodeType.kPedestal) && layout[EntityNodeType.kPedestal].Count != 1)
            {
                MessageBox.Show("导出失败: 场景只能导出一个地轨设备", "导出场景", MessageBoxButton.OK);
                return;
            }
            if (!layout.ContainsKey(EntityNodeType.kPedestal))
            {
                MessageBox.Show("导出失败: 场景中至少包含一个地轨设备", "导出场景", MessageBoxButton.OK);
                return;
            }
            if (!layout.ContainsKey(EntityNodeType.kBench))
            {
                MessageBox.Show("导出失败: 场景需要添加至少一个工作台/变位机", "导出场景", MessageBoxButton.OK);
                return;
            }
            if (layout.ContainsKey(EntityNodeType.kTool) && layout[EntityNodeType.kTool].Count > 1)
            {
                MessageBox.Show("导出失败: 场景只能导出一个工具", "导出场景", MessageBoxButton.OK);
                return;
            }
            // Every model is exported into its own record before the save dialog opens, so
            // cancelling the dialog still leaves those exports done.
            if (!await CheckLayoutModelType(layout)) return;
            string file_path = GetExportPath("layout",1);
            // An empty path (the dialog cancelled) writes nothing.
            await MainWindowRibbon.Instance.Export_Layout(file_path);
        }

        private string GetExportPath(string file_name,int type)
        {
            // The name gets a timestamp suffix of the form name_yyyy_MM_dd_HH_mm_ss, so repeated
            // exports do not propose the same file name.
            file_name = file_name + "_" + DateTime.Now.ToString("yyyy_MM_dd") + "_" + DateTime.Now.ToString("HH_mm_ss");
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            // type 0 asks for a single-model package (.bcdmpkg); any other value asks for a layout
            // package (.bcdlpkg).
            string filter = type == 0 ? "ZenlaRiaModel Files (*.bcdmpkg)|*.bcdmpkg":"CpyWeldLayout Files (*.bcdlpkg)|*.bcdlpkg";
            saveFileDialog.FileName = file_name;
            saveFileDialog.Filter = filter;

            System.Windows.Forms.DialogResult result = saveFileDialog.ShowDialog();
            // Returns "" when the dialog is cancelled or no name was given; callers treat an empty
            // result as "stop".
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string file_path = saveFileDialog.FileName;
                if (file_path.Length == 0)
                {
                    return "";
                }
                else
                    return file_path;
            }
            else
                return "";
        }

        /// <summary>
        /// Returns true only when a record was built and stored on the node. Every exception is
        /// caught here, shown with its stack trace, and turned into false.
        /// </summary>
        private async Task<bool> ExportModel(int type,bool package = false, bool abs_location = true)
        {
            try
            {
                JObject JData = new JObject();
                if (type == 0)
                {
                    MessageBox.Show("导出失败,请选择导出类型", "导出场景", MessageBoxButton.OK);
                    return false;
                }
                string open_path = "";
                if (package)
                {
                    // The dialog proposes the root model's name; cancelling ends the export before
                    // any engine work or progress bar.
                    open_path = GetExportPath(m_current_node.rootModelNode.Name, 0);
                    if (open_path.Length == 0)
                    {
                        return false;
                    }
                }
                // A track or workbench goes through CheckPara, which may ask whether to export it
                // without an assembly point.
                if(type == (int)EntityNodeType.kBench || type== (int)EntityNodeType.kPedestal)
                {
                    if (!CheckPara(m_current_node))
                    {
                        return false;
                    }
                }
                MainWindow.GetInstance().ShowProgressBar(true,false);
                // The zeroing and the file export run off the UI thread while the progress bar
                // shows the steps at 5, 95 and 100 percent.
                await Task.Run(() =>
                {
                    Proxyer.Instance.SetCmdParam("ProgressData", "{ \"value\" : 5, \"info\" : \"回零\",\"title\" : \"导出场景\" }");
                    // The C# link values and the engine pose ("linkZero") are both reset to zero,
                    // so the model is written and recorded in its zero pose.
                    BackZeroValue(m_current_node);
                    JObject param = new JObject();
                    param["ID"] = m_current_node.rootModelNode.ID;
                    Proxyer.Instance.SetCmdParam("linkZero", param.ToString());
                    Proxyer.Instance.SetCmdParam("ProgressData", "{ \"value\" : 95, \"info\" : \"导出模型\",\"title\" : \"导出场景\" }");
                    // JData is captured by the lambda and replaced with the built record, which is
                    // read back on the UI thread after the await.
                    JData = CreateCurrentModelContext(type, package, open_path);
                    Proxyer.Instance.SetCmdParam("ProgressData", "{ \"value\" : 100, \"info\" : \"导出成功\",\"title\" : \"导出场景\" }");
                });
                MainWindow.GetInstance().ShowProgressBar(false, false);
                // The model's record goes into the scene file.
                AddContextAction.Invoke(JData);
                if (JData != null)
                {
                    // The record's entry under the model ID is kept on the node for later use.
                    m_current_node.m_root_json = (JObject)JData[m_current_node.rootModelNode.ID];
                    return true;
                }
                return false;
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message + "\n" + e.StackTrace,"错误",MessageBoxButton.OK);
                return false;
            }
        }

        /// <summary>
        /// Puts the joint values of the node's model back to zero, as the engine's "linkZero"
        /// does on its side.
        /// </summary>
        public void BackZeroValue(Node_Assemble a_node)
        {
            // A null node leaves every link unchanged.
            if (a_node == null) return;
            var links = new List<Link>();
            GetModelLinks(a_node.rootModelNode, links);
            foreach (var link in links)
            {
                link.current_value = 0;
            }
        }
        // The links of the model below the node, parents before their children.
        private static void GetModelLinks(TreeViewEx.BaseExItem a_node, List<Link> a_links)
        {
            // Depth-first, with each parent added before its children. Only "Axes" nodes add a
            // link, but the walk goes on into every child, so axes nested under other nodes are
            // still found.
            foreach (Node_Assemble child in a_node.Children)
            {
                if (child.NodeType == "Axes")
                {
                    a_links.Add(child.LinkAxes);
                }
                GetModelLinks(child, a_links);
            }
        }
        /// <summary>
        /// Builds the current model's record for the scene file: "TYPE", "ID", "NAME" and, under
        /// the ID, the model's type, file path, links, degrees of freedom and, for a track or a
        /// workbench, its assembly point. The engine writes the model's file to the temp folder,
        /// from where it is copied beside the package, or into the scene's model folder.
        /// </summary>
        private JObject CreateCurrentModelContext(int type_tag, bool package,string path_compress)
        {
            // Example for a workbench with ID "X":
            // {"TYPE":"Workbench","ID":"X","NAME":name,"X":{"type":...,"path":"$(rootDir)/model/X.obj","links":[...],"DOF":n,"assemble":...}}
            // when not packaged.
            JObject root = new JObject();
            if (!System.IO.Directory.Exists(s_temp_path))
            {
                System.IO.Directory.CreateDirectory(s_temp_path);
            }
            Node_Assemble model_node = m_current_node.rootModelNode;
            string id = model_node.ID;
            string file_name = id + ".obj";
            // The path is made absolute because it is handed to the engine, which writes the file
            // there through "ExportModelLocal".
            string temp_file = System.IO.Path.GetFullPath(System.IO.Path.Combine(s_temp_path, file_name));
            JObject work = new JObject();
            work["path"] = temp_file;
            JObject data = new JObject();
            data["id"] = id;
            work["data"] = data;
            Proxyer.Instance.BeginCmd(CommandType.kDataChangeCommand);
            Proxyer.Instance.SetCmdParam("ExportModelLocal", work.ToString());

            JObject model = new JObject();
            model["type"] = type_tag;
            // Packaged: the copy goes beside the chosen package file. Otherwise it goes into the
            // scene root's model folder.
            string dest = package ? path_compress : TContextManager.m_root_dir_name + "/model/" + file_name;
            // A packaged record stores an absolute path. A scene record stores the $(rootDir)
            // placeholder so the path stays relative to the scene.
            model["path"] = package ? System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path_compress), file_name) : "$(rootDir)/model/" + file_name;
            // If the engine wrote no file, nothing is copied, but the record still names the path.
            if (System.IO.File.Exists(temp_file))
            {
                CopyFileToDestDir(temp_file, dest);
            }

            var links = new List<Link>();
            GetModelLinks(model_node, links);
            JArray link_infos = new JArray();
            foreach (var link in links)
            {
                // One engine query per link, in walk order; a null answer drops that link from
                // "links".
                string info = GetLinkInfoFromCPlusPlus("updateLinkNodeAndGetInfo", link);
                if (info != null)
                {
                    link_infos.Add(JObject.Parse(info));
                }
            }
            model["links"] = link_infos;
            // links[0] is the first link in the walk's order, so DOF is counted from there.
            model["DOF"] = links.Count > 0 ? GetDOF(links[0]) : 0;
            if (type_tag == (int)EntityNodeType.kPedestal || type_tag == (int)EntityNodeType.kBench)
            {
                // Flag 2 asks the engine for the assembly point, the same query CheckPara checks
                // before export.
                string assemble_info = GetMatrixInfoFromCPlusPlus(id, 2);
                if (assemble_info != null)
                {
                    model["assemble"] = JObject.Parse(assemble_info)["assemble"];
                }
            }

            // The scene file's top entries: "Workbench" for a workbench, "Entity" for every other model.
            root["TYPE"] = type_tag == (int)EntityNodeType.kBench ? "Workbench" : "Entity";
            root["ID"] = id;
            root["NAME"] = model_node.Name;
            root[id] = model;
            return root;
        }
        /// <summary>
        /// Counts the links that have at least one child link, recursively. For a chain
        /// base→l1→l2→l3: base 1, l1 1, l2 1, l3 0, so DOF is 3.
        /// </summary>
        private int GetDOF(Link a_root_link)
        {
            int dof = 0;
            if (a_root_link.ChildrenLink.Count > 0) 
            { 
                dof = 1;
                foreach (Link child in a_root_link.ChildrenLink)
                {
                    dof += GetDOF(child);
                }
            }
            return dof;
        }
        private bool CheckPara(Node_Assemble node)
        {
            if(node == null)
            {
                return false;
            }
            // The "assemble" array is read as at least six numbers.
            string assemble_info = GetMatrixInfoFromCPlusPlus(node.rootModelNode.ID, 2);
            JObject json = JObject.Parse(assemble_info);
            string describe = ((JArray)json["assemble"]).ToString();
            //check empty array
            bool is_empty = true;
            // The point counts as unset only when entries 0–4 are all 0 and entry 5 is 1. For
            // example, [0,0,0,0,0,1] is unset, while [0,0,0,0,0,0] or [0,1,0,0,0,1] are not.
            for(int i = 0; i < 6; ++i)
            {
                if(i < 5)
                {
                    if((int)json["assemble"][i] != 0)
                    {
                        is_empty = false;
                        break;
                    }
                }
                else
                {
                    if ((int)json["assemble"][i] == 1)
                    {
                        continue;
                    }
                    else
                        is_empty = false;
                }
            }
            if(is_empty)
            {
                // Only an unset point prompts the user: OK continues the export, and Cancel or
                // closing the box stops it.
                var res = MessageBox.Show("【" + node.rootModelNode.Name + "】地轨/工作台场景装配节点未配置，是否需要导出？", "场景导出",
                    MessageBoxButton.OKCancel,MessageBoxImage.Warning);
                if(res != MessageBoxResult.OK)
                {
                    return false;
                }
            }
            return true;
        }

        private string GetMatrixInfoFromCPlusPlus(string a_id, int a_pts_flag)
        {
            JObject param = new JObject();
            param["ID"] = a_id;
            param["flag"] = a_pts_flag;

            // Returns the engine's reply as a string, or null when the call returns null.
            return  Proxyer.GetProxy().GetCmdParam("getPedestalAssam", param.ToString())?.ToString();
        }
        private void CopyFile(string ori_model_path)
        {
        }
        private string GetLinkInfoFromCPlusPlus(string aCmd,Link aLink)
        {
            JObject param = new JObject();
            param["ID"] = aLink.rooAssemb.ID;
            param["link_hash"] = aLink.link_hash;
            // The root link has no parent and sends 0 as its parent hash.
            param["parent_link_hash"] = aLink.parent_link == null ? 0 : aLink.parent_link.link_hash;
            return Proxyer.GetProxy().GetCmdParam(aCmd, param.ToString())?.ToString();
        }

        private void Combox_modelType_LostFocus(object sender, RoutedEventArgs e)
        {
            ToBackServer();
        }

        private void ToBackServer()
        {
            // Writes the combo selections for the current node's root model back to the node and
            // to the engine.
            m_current_node = AssembleTree.GetCurreentNode();
            if (m_current_node == null)
            {
                return;
            }
            Node_Assemble root = m_current_node.rootModelNode;
            root.m_type = Combox_modelType.SelectedIndex;
            // Index 0 is stored as kOther, so a type saved here is never 0, which
            // CheckLayoutModelType would refuse at export.
            if (root.m_type == 0)
            {
                root.m_type = (int)EntityNodeType.kOther;
            }
            UpdateNodeEntityInfoToBackServer(root);
        }
        /// <summary>
        /// All three combo values are sent together whatever the type, so the inverse and tool
        /// types are stored even for non-robot or non-tool models.
        /// </summary>
        public void UpdateNodeEntityInfoToBackServer(Node_Assemble root)
        {
            if( root == null )
            {
                return;
            }
            JObject obj = new JObject();
            obj["ID"] = root.ID;
            obj["type"] = root.m_type;
            obj["RobotInvType"] = Combox_InvType.SelectedIndex;
            obj["ToolWorkType"] = Combox_toolType.SelectedIndex;
            Proxyer.Instance.BeginCmd(CommandType.kShapeEntityEditerCmd);
            Proxyer.Instance.SetCmdParam("UpdateEntityType", obj.ToString());
        }
        private void ComboxRobotInvChanged(object sender, SelectionChangedEventArgs e)
        {
            ToBackServer();
        }

        /// <summary>
        /// Changing the type only switches the panels; the new type reaches the node and the engine
        /// through ToBackServer.
        /// </summary>
        private void ComboxTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateUILoad();
        }

        private void UpdateUILoad()
        {
            UpdateRobotPanel();
            UpdateToolPanel();
        }

        private void UpdateRobotPanel()
        {
            // update is false only while UpdateBenchNode forces the combo back to robot, so panel
            // updates triggered by that change return early.
            if(!update)
            {
                return;
            }
            if (this.Combox_modelType == null || this.robot_panel == null) return;
            // Choosing robot adds the workbench node under the robot; any other type asks for it
            // to be removed.
            if (Combox_modelType.SelectedIndex == (int) EntityNodeType.kRobot)
            {
                this.robot_panel.Visibility = System.Windows.Visibility.Visible;
                UpdateBenchNode(true);
            }
            else
            {
                this.robot_panel.Visibility = System.Windows.Visibility.Hidden;
                UpdateBenchNode(false);
            }
        }
        private bool update = true;
        private void UpdateToolPanel()
        {
            if (!update)
            {
                return;
            }
            if (this.Combox_modelType == null || this.tool_panel == null) return;
            if (Combox_modelType.SelectedIndex == (int)EntityNodeType.kTool)
            {
                this.tool_panel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.tool_panel.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Does nothing unless the export box is visible and a node is selected. flag true adds the
        /// workbench node, false removes it.
        /// </summary>
        private void UpdateBenchNode(bool flag)
        {
            if (GBox_layout_export.Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }
            m_current_node = AssembleTree.GetCurreentNode();
            if (m_current_node == null)
            {
                return;
            }
            Node_Assemble bench = m_current_node.AddOrDeleteWorkbenchNode(flag);
            if (bench != null)
            {
                // A workbench node that still has children is kept: a warning says to empty it by
                // hand before switching the type, and robot is selected again.
                if (!flag && bench.Children.Count > 0) {
                    LogListViewer.Instance.AddLogToBackServerAndWarrningMessageBox("当前机器人装置的 工作台 节点不为空节点，需要手动清空，再进行装置类型切换", "");
                    update = false;
                    // This forces the selection back to robot (index 1), and shows its panel again,
                    // because the workbench node could not be dropped.
                    Combox_modelType.SelectedIndex = (int)EntityNodeType.kRobot;
                    this.robot_panel.Visibility = System.Windows.Visibility.Visible;
                    update = true;
                }
            }

        }

        private void ComboxToolWorkTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            ToBackServer();
        }
    }
}
