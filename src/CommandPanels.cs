using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace ZenlaRia
{
    /// <summary>
    /// A command panel of LeftFormManager's map that only runs its engine command: opening it
    /// begins the command with the given data, and OK or Cancel ends it. A panel with no command
    /// of its own ends the one its caller began.
    /// </summary>
    public class CommandPanel : UserControl, IBaseForm
    {
        private readonly CommandType? m_cmd;

        protected CommandPanel(CommandType? cmd)
        {
            m_cmd = cmd;
        }

        public void InitializeParam(JObject data)
        {
            if (m_cmd != null)
            {
                Proxyer.Instance.BeginCmd(m_cmd.Value, data);
            }
        }

        public bool UpdateParam(string aname)
        {
            if (aname == "Commit" || aname == "Cancel")
            {
                Proxyer.Instance.SetCmdParam(aname, "");
            }
            return true;
        }

        public void MouseRelease(ButtonData data)
        {
        }

        public void InitialAllState()
        {
        }

        /// <summary>
        /// Tells the command which robot system it works on.
        /// </summary>
        public void SetSystemIndex(ulong system_id)
        {
            JObject js = new JObject();
            js["SystemID"] = system_id;
            Proxyer.Instance.SetCmdParam("SetSystem", js.ToString());
        }
    }

    public class WriteCamForm : CommandPanel
    {
        public WriteCamForm() : base(CommandType.kCAMCmd) { }
    }

    public class SortPathsPara : CommandPanel
    {
        public SortPathsPara() : base(CommandType.kPathManagerCmd) { }
    }

    public class AutoGeneratePath : CommandPanel
    {
        public AutoGeneratePath() : base(CommandType.kAutoGenePathCmd) { }
    }

    /// <summary>
    /// The DWG path panel (kAddDwgPathCmd), begun by its caller.
    /// </summary>
    public class DwgPathGene : CommandPanel
    {
        public DwgPathGene() : base(null) { }
    }

    /// <summary>
    /// The mesh path panel (kAddMeshPathCmd), begun by its caller.
    /// </summary>
    public class GeneCarMeshPath : CommandPanel
    {
        public GeneCarMeshPath() : base(null) { }
    }

    public class SimplyModel : CommandPanel
    {
        public SimplyModel() : base(CommandType.kShapeEntityEditerCmd) { }
    }

    public class AutoSplitCloudAndGenePath : CommandPanel
    {
        public AutoSplitCloudAndGenePath() : base(CommandType.kAutoGeneCloudPathCmd) { }
    }

    /// <summary>
    /// The taught path from face panel (kAddTeachedPathFromFace), begun by its caller.
    /// </summary>
    public class GeneTeachedPathFromFace : CommandPanel
    {
        public GeneTeachedPathFromFace() : base(null) { }
    }

    public class CADBaseModel : CommandPanel
    {
        public CADBaseModel() : base(CommandType.kCADModelCreateCmd) { }
    }

    /// <summary>
    /// The face path planning panel (kAddFacePathCmd, kAddMultFacePathCmd), begun by its caller.
    /// </summary>
    public class FacePlan : CommandPanel
    {
        public FacePlan() : base(null) { }
    }

    /// <summary>
    /// The robot system's tool editor (kEditSystemDataCmd), begun by its caller.
    /// </summary>
    public class RobotEdit : CommandPanel
    {
        public RobotEdit() : base(null) { }
    }
}
