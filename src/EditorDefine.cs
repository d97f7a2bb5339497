namespace ZenlaRia
{
    public struct ButtonData
    {
        public System.Windows.Input.MouseButton button_;
        public int X;
        public int Y;
        /// <summary>
        /// Only values 0 through 3 are used: 0 press, 1 move, 2 release, 3 double click.
        /// </summary>
        public int mouse_state; //0按下1移动2放开3双击
    }

    /// <summary>
    /// The ButtonData.mouse_state values OCCViewer sends on a right release: down (1) for a plain
    /// release, the menu click; up (0) for the release that closes a polygon selection.
    /// </summary>
    public static class MouseViewState
    {
        public const int down = 1;
        public const int up = 0;
    }

    /// <summary>
    /// The engine's drag select modes; the frame modes match DragFramePanel's 2 (angle) and 4
    /// (position).
    /// </summary>
    public enum DragMode
    {
        kNone = 0,
        kWrapping = 2,
        kDropped = 4,
    }

    /// <summary>
    /// The path commands of the menus, sent as CmdType; their values are the engine's command
    /// numbers. ksafePnt is a path type, the offset of kSafePnt from kWorkPath.
    /// </summary>
    public enum Commands
    {
        ksafePnt = -1,
        kmesh2Cloud = 106,
        kmeshPathAll = 153,
        kfacePath = 154,
        kmultFacePath = 155,
        kweldPath = 156,
        kdxfPath = 157,
        kmeshPath = 158,
        kguidingPath = 159,
    }

    public enum SelectModel
    {
        Rectangle,
        Polygon
    }

    public enum CurrentAction3d
    {
        CurAction3d_Nothing,
        CurAction3d_DynamicZooming,
        CurAction3d_WindowZooming,
        CurAction3d_DynamicPanning,
        CurAction3d_GlobalPanning,
        CurAction3d_DynamicRotation
    };
    public enum CurrentPressedKey
    {
        CurPressedKey_Nothing,
        CurPressedKey_Ctrl,
        CurPressedKey_Shift
    };

    public enum CommandType
    {
        /// <summary>
        /// Values are grouped in numbered blocks (1-5, 51, 101-106, 150-159, 300-301); new commands
        /// should keep to their block.
        /// </summary>
        kCommandInvalid = 0,

        /// <summary>
        /// Numbers are set explicitly, so existing values must not change when members are
        /// inserted.
        /// </summary>
        kSoftActivedCmd = 1,  //设置当前子界面
        kContextCmd = 2,   //上下文
        kEditSystemDataCmd = 3,  //设置系统参数
        kGenerateNozzleCmd = 4,
        kCADModelCreateCmd = 5,

        kAutoPlanCmd = 51,

        kEditLinkNodeCmd = 101,    //编辑关联节点
        kGeneConfigCmd = 102,      //build-in提示配置
        kShapeEntityEditerCmd = 103,
        kDataChangeCommand = 104,
        kEditAssembleTrsfCommand = 105,
        kMeshToCloudCmd = 106,

        kPathManagerCmd = 150,      //工艺路径功能
        kManuEditPathTarget = 151,  //示教轨迹操作
        kAutoGenePathCmd = 152,     //根据当前规则生成工艺路径
        kAutoGeneCloudPathCmd = 153,
        kAddFacePathCmd = 154,
        kAddMultFacePathCmd = 155,
        kAdvancedExtractWeldCommand = 156,
        kAddDwgPathCmd = 157,
        kAddMeshPathCmd = 158,
        /// <summary>
        /// Path commands run from 150 to 159 in this block.
        /// </summary>
        kAddTeachedPathFromFace=159,

        /// <summary>
        /// CAM commands start a separate block at 300.
        /// </summary>
        kCAMCmd = 300,
        kDragRobotToolCmd = 301,
    }
}
