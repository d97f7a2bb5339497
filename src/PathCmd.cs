using Newtonsoft.Json.Linq;
using tainicom.TreeViewEx;

namespace ZenlaRia
{
    /// <summary>
    /// Ends the ribbon's state bar and starts the path commands of the menus.
    /// </summary>
    public static class PathCmd
    {
        /// <summary>
        /// Confirms the context state (measuring, simulating) and the command begun under the
        /// state bar.
        /// </summary>
        public static void StateCommit()
        {
            Proxyer.Instance.SetStateParam("Commit", "");
            Proxyer.Instance.SetCmdParam("Commit", "");
        }

        public static void StateCancel()
        {
            Proxyer.Instance.SetStateParam("Cancel", "");
            Proxyer.Instance.SetCmdParam("Cancel", "");
        }

        /// <summary>
        /// Commits the CAM command the interrupt editors worked in.
        /// </summary>
        public static void CmdCommit()
        {
            Proxyer.Instance.SetCmdParam("Commit", "");
        }

        /// <summary>
        /// Paths are planned only in the tool-path state of the ribbon.
        /// </summary>
        public static bool CheckCAMState()
        {
            if (MainWindowRibbon.Instance.m_form_state != MainWindowRibbon.FormState.kCam)
            {
                LogListViewer.Instance.AddLogToBackServer(LoggerLevel.warn, "请切换到刀路规划界面");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Begins the path command named by "CmdType" with the given data and opens its panel.
        /// </summary>
        public static void ExcumentPathCmd(JObject data)
        {
            if (data == null || !CheckCAMState()) return;
            CommandType type = (CommandType)(int)data["CmdType"];
            string name = "FacePlan";
            switch (type)
            {
                case CommandType.kAdvancedExtractWeldCommand: name = "ExtractWeld"; break;
                case CommandType.kAddDwgPathCmd: name = "GeneDwgPath"; break;
                case CommandType.kAddMeshPathCmd: name = "GeneCarMeshPath"; break;
                case CommandType.kAddTeachedPathFromFace: name = "GeneTeachedPathFromFace"; break;
            }
            MainWindowDocking.Instance.CancelCommandPanel();
            Proxyer.Instance.BeginCmd(type, data);
            MainWindowDocking.Instance.OpenCommandPanel(name, data);
        }
    }

    public static class ShapeModelCmd
    {
        /// <summary>
        /// Opens the simplify panel for the model that owns the node.
        /// </summary>
        public static void OpenSimplyForm(Node_Assemble node)
        {
            if (node == null) return;
            JObject data = new JObject();
            data["ID"] = node.rootModelNode.ID;
            MainWindowDocking.Instance.OpenCommandPanel("Simply", data);
        }
    }
}
