/*
 * Provides WPF helpers for a tree-and-panel front end that exchanges JSON with a command engine
 * through Proxyer. ModelItem extends a tree node with an entity type copied from its parent, a
 * depth level counted by walking ParentNode links, and path and bench display flags. DragFrame
 * shows a popup that follows the mouse during a selection drag, reading "StartState" and
 * "MoveState" data from Proxyer on each mouse event. LeftFormManager fills a caller-supplied
 * dictionary with named command panels and opens panels through MainWindowDocking.
 * LongPressedButton raises start, repeating and end routed events around a timer, and
 * MoveHndWindow embeds an external window handle into a host window through user32 calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using TreeViewEx;
using Button = System.Windows.Controls.Button;

namespace ZenlaRia
{
    public class ModelItem : BaseExItem
    {
        /// <summary>
        /// Shared by every item. It stays null until InitialImageSource runs, so GetShortCutPic
        /// returns null before that call.
        /// </summary>
        private static BitmapImage ShortCutIma;
        public CommandType m_path_edit_cmd;
        public NodeLevel m_node_level;
        /// <summary>
        /// Call once before any item needs the shortcut icon. OnLoad caching reads the whole image
        /// during EndInit, and IgnoreImageCache forces a fresh decode instead of reusing a cached
        /// image for the same URI.
        /// </summary>
        public static void InitialImageSource()
        {
            ShortCutIma =new BitmapImage();
            ShortCutIma.BeginInit();
            ShortCutIma.CacheOption = BitmapCacheOption.OnLoad;
            ShortCutIma.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            ShortCutIma.UriSource = new Uri("/Resources/快捷图标.png", UriKind.Relative);
            ShortCutIma.EndInit();
        }
        public static BitmapImage GetShortCutPic()
        { return ShortCutIma; }
        /// <summary>
        /// Stays kNone unless a parent type is copied in the constructor, CreatePathData accepts a
        /// path type, or SetEntityType is called.
        /// </summary>
        public EntityNodeType entity_type { get; set; } = EntityNodeType.kNone;
        public bool m_unsafe_space = false;
        public bool m_best_workspace = false;

        /// <summary>
        /// Order matters: the parent's entity type is copied first, so UpdateEntityNodeType can
        /// then override it. A child of a kPath parent ends up as kSystem. Both Update methods read
        /// ParentNode and treat null as a root.
        /// </summary>
        public ModelItem(ContextModel model, ModelItem rootModel = null, ModelItem parent = null) : base(model, rootModel, parent)
        {
            // New items start with the path and image markers hidden. CreatePathData is the step
            // in this class that makes OnlyPath visible.
            OnlyPath = Visibility.Collapsed;
            DisplayIma = Visibility.Collapsed;
            if (parent != null)
            {
                SetEntityType(parent.entity_type);
            }
            UpdateNodeType();
            UpdateEntityNodeType();
            m_remap = false;
        }

        public bool IsPath()
        {
            if (OnlyPath == Visibility.Visible)
                return true;
            return false;
        }
        /// <summary>
        /// Only a kPath parent changes anything here: its children become kSystem. Every other
        /// parent type leaves the copied type as it was, and a root returns at once.
        /// </summary>
        void UpdateEntityNodeType()
        {
            if (ParentNode == null)
            { return; }
            switch (((ModelItem)ParentNode).entity_type)
            {
                case EntityNodeType.kNone:
                    //这是系统默认的
                    break;
                case EntityNodeType.kRobot:
                    break;
                case EntityNodeType.kPedestal:
                    break;
                case EntityNodeType.kBench:
                    break;
                case EntityNodeType.kTool:
                    break;
                case EntityNodeType.kPath:
                    entity_type = EntityNodeType.kSystem;
                    break;
                case EntityNodeType.kSystem:
                    break;
                case EntityNodeType.kWorkpiece:
                    break;
                case EntityNodeType.kOther:
                    break;
                case EntityNodeType.kObsetruction:
                    break;
                case EntityNodeType.kSafePnt:
                    break;
                case EntityNodeType.kWorkPath:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The level equals the number of ancestors. A root gives 0, a child of the root gives 1,
        /// and an item with three ancestors gives (NodeLevel)3.
        /// </summary>
        void UpdateNodeType()
        {
            int tmpLevel = 0;
            ModelItem pNode = (ModelItem)ParentNode;
            while (pNode != null)
            {
                tmpLevel++;
                pNode = (ModelItem)pNode.ParentNode;
            }
            // The cast accepts any count. A depth beyond the members that m_level_string lists
            // makes that property return an empty string.
            m_node_level = (NodeLevel)tmpLevel;
        }



        public bool m_remap { get; set; }
        public bool NeedWork { get; set; }
        public Visibility OnlyPath { get; set; }
        public Visibility DisplayIma { get; set; }
        /// <summary>
        /// Text form of m_node_level for display or binding. Any level outside the seven listed
        /// cases yields "", and the private setter discards whatever it is given.
        /// </summary>
        public string m_level_string
        {
            get
            {
                string ret = "";
                switch (m_node_level)
                {
                    case NodeLevel.kRoot:
                        ret = "kRoot";
                        break;
                    case NodeLevel.kFirst:
                        ret = "kFirst";
                        break;
                    case NodeLevel.kSecond:
                        ret = "kSecond";
                        break;
                    case NodeLevel.kThird:
                        ret = "kThird";
                        break;
                    case NodeLevel.kFour:
                        ret = "kFour";
                        break;
                    case NodeLevel.kFive:
                        ret = "kFive";
                        break;
                    case NodeLevel.kSix:
                        ret = "kSix";
                        break;
                }
                return ret;
            }
            private set { }
        }

        private string m_benchName { get; set; }

        /// <summary>
        /// Raises the change notification only when the value actually differs, so setting the same
        /// name twice does not refresh bindings a second time.
        /// </summary>
        public string BenchName
        {
            get => m_benchName;
            set
            {
                if (m_benchName != value)
                {
                    m_benchName = value;
                    OnPropertyChanged("BenchName");
                }
            }
        }

        public Visibility IsDisBenchName { get; set; }
        /// <summary>
        /// The as cast yields null when the matched child is not a ModelItem.
        /// </summary>
        public ModelItem GetSubModelItem(UInt64 id)
        {
            return GetModelItemFromChild(id) as ModelItem;
        }
        /// <summary>
        /// Accepts only types whose numeric value is at least 10 and below kPathEnd. For example, a
        /// value of 9, or kPathEnd itself, is rejected and logged, and entity_type and OnlyPath
        /// stay unchanged.
        /// </summary>
        public void CreatePathData(EntityNodeType pathType)
        {
            if ((int)pathType >= 10 && (int)pathType < (int)EntityNodeType.kPathEnd)
            {
                entity_type = pathType;
                this.OnlyPath = Visibility.Visible;
            }
            else 
            {
                MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.err, "路径类型创建错误", "");
            }
        }

        /// <summary>
        /// Assigns the type without the range check or the OnlyPath change that CreatePathData
        /// applies.
        /// </summary>
        public void SetEntityType(EntityNodeType type)
        {
            entity_type = type;
        }
      
    }

    public class DragFrame 
    {
        /// <summary>
        /// The popup is not hit-test visible, so it never takes mouse input from the view beneath
        /// it. StaysOpen keeps it from closing on outside clicks, which leaves opening and closing
        /// to the mouse handlers.
        /// </summary>
        System.Windows.Controls.Primitives.Popup m_popup = null;
        DragFramePanel m_panel = null;
        /// <summary>
        /// Set from outside to arm the frame. While it is false, the down and up handlers return at
        /// once, and OnMouseMove shows the popup only when a dynamic dimension is requested.
        /// </summary>
        public bool drag_frame = false;
        /// <summary>
        /// Multiplier for the popup's upward offset in UpdatePosition: 2 for a wrapping selection
        /// and 1 otherwise.
        /// </summary>
        int scale = 1;
        public DragFrame()
        {
            m_popup = new System.Windows.Controls.Primitives.Popup();
            m_popup.IsHitTestVisible = false;
            m_popup.StaysOpen = true;
            m_panel = new DragFramePanel();
            m_popup.Child = m_panel;
            m_popup.AllowsTransparency = true;
        }
        //确定开始了
        public void OnMouseDown(object sender,System.Windows.Forms.MouseEventArgs e)
        {
            if (!drag_frame) return;
            var ret = Proxyer.Instance.GetCmdData("StartState");
            // A null start state leaves the popup closed. A kNone mode then turns drag_frame off,
            // so later move and up events are ignored until it is armed again.
            if (ret == null) return;
            var mode = (int)ret["SelectMode"];
            if(mode == (int)DragMode.kNone)
            {
                drag_frame = false;
                return;
            }
            scale = 1;
            //非点选的情况下
            if(mode == (int)DragMode.kWrapping)
            {
                // Wrapping mode doubles the lift: with scale 2 the popup sits 60 pixels above the
                // cursor instead of 30.
                scale = 2;
            }
            // The mode is set before the data, so the panel shows the incoming state under the new
            // mode.
            m_panel.SetMode(mode);
            m_panel.UpdateData(ret);
            m_popup.IsOpen = true;
        }

        public void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!drag_frame) return;
            // Closes the popup but leaves drag_frame set, so the next mouse down can start another
            // frame.
            m_popup.IsOpen = false;
        }

        /// <summary>
        /// Dimension data is requested only while the teach-path-from-face command is current. For
        /// any other command this returns null.
        /// </summary>
        JObject GetNeedDynamicDim()
        {
            if (Proxyer.Instance.IsCurrentCmd(CommandType.kAddTeachedPathFromFace))
            {
                return Proxyer.Instance.GetCmdData("NeedDynamicDim");
            }
            return null;
        }
        public void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The popup stays up in two cases: the current command asks for a dynamic dimension,
            // or a drag is armed. In neither case it is hidden and no move state is fetched.
            JObject need = GetNeedDynamicDim();
            if(need != null && (bool)need["Need"])
            {
                m_popup.IsOpen = true;
            }
            else if(!drag_frame)
            {
                m_popup.IsOpen = false;
                return;
            }
            var ret = Proxyer.Instance.GetCmdData("MoveState");
            if (ret == null) return;
            if(ret["SelectMode"] != null)
            {
                var mode = (int)ret["SelectMode"];
                // Only a switch to kDropped resets the scale and mode during a move. Any other
                // mode in MoveState only updates the panel data.
                if (mode == (int)DragMode.kDropped)
                {
                    scale = 1;
                    m_panel.SetMode(mode);
                }
            }
            m_panel.UpdateData(ret);
        }
        /// <summary>
        /// Repositions only while the popup is open. The mouse location is converted to screen
        /// coordinates through a temporary control parented to the sender form's parent, and using
        /// disposes that control after each call.
        /// </summary>
        public void UpdatePosition(object sender,System.Windows.Forms.MouseEventArgs e)
        {
            if (m_popup.IsOpen)
            {
                using System.Windows.Forms.Control control = new System.Windows.Forms.Control((sender as System.Windows.Forms.Form).Parent, "");
                System.Drawing.Point temp = control.PointToScreen(e.Location);
                m_popup.HorizontalOffset = temp.X + 10;
                // Example: screen point (500, 400) with scale 2 gives horizontal offset 510 and
                // vertical offset 340.
                m_popup.VerticalOffset = temp.Y - 30 * scale;
            }
        }

    }
    public struct PanelAndData
    {
        public object data;
        public object panael;
        public string HeaderName;

        /// <summary>
        /// Stores the box as the panel and the name as the header, while data starts null.
        /// </summary>
        public PanelAndData(object box, string name)
        {
            data = null;
            panael = null;
            HeaderName = "";
            panael = box;
            HeaderName = name;
        }

        public override bool Equals(
            object o
        ) {
            // Equality looks only at the panel reference, so two entries holding the same panel
            // with different data or header compare equal.
            return o is PanelAndData other && panael == other.panael;
        }
        /// <summary>
        /// Returns the same value for every instance, which stays consistent with the panel-only
        /// Equals above.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
        /// <summary>
        /// panael is typed object, so == compares the two panel references, not their contents.
        /// </summary>
        public static bool operator ==(PanelAndData first,PanelAndData second)
        {
            return first.panael == second.panael;
        }
        public static bool operator !=(PanelAndData first, PanelAndData second)
        {
            return first.panael != second.panael;
        }

        

    }
    public class LeftFormManager 
    {
        private ModelChanged m_model_form;
        /// <summary>
        /// Holds the most recently constructed manager.
        /// </summary>
        public static LeftFormManager Instance { get; private set; }
        Dictionary<string,PanelAndData> PanelMap = null;
        public LeftFormManager()
        {
            Instance = this;
        }
        /// <summary>
        /// The caller owns the dictionary and this method adds to it. Dictionary.Add throws on a
        /// duplicate key, so a second call on the same dictionary fails at "Workpiece". It must run
        /// before GetLeftForm, because PanelMap stays null until then.
        /// </summary>
        public void SetMap(Dictionary<string, PanelAndData> p)
        {
            PanelMap = p;
           
            // Every panel is built eagerly here, not when its key is first requested.
            m_model_form = new ModelChanged();
            PanelMap.Add("Workpiece", new PanelAndData(m_model_form, "模型摆放"));
            ColorLayerForm color_layer = new ColorLayerForm();
            PanelMap.Add("Layer", new PanelAndData(color_layer, "模型图层"));
            WriteCamForm cam_form = new WriteCamForm();
            PanelMap.Add("CAMFile", new PanelAndData(cam_form, "导出刀路"));
            SortPathsPara sortpath = new SortPathsPara();
            PanelMap.Add("Sort", new PanelAndData(sortpath, "自动排序"));
            AutoGeneratePath autoform = new AutoGeneratePath();
            PanelMap.Add("AutoPath", new PanelAndData(autoform, "自动生成"));
            ManualWeld manual_weld = new ManualWeld();
            PanelMap.Add("ExtractWeld", new PanelAndData(manual_weld, "焊缝提取"));

            DwgPathGene dwg_path_gene = new DwgPathGene();
            PanelMap.Add("GeneDwgPath",new PanelAndData(dwg_path_gene,"Dwg轨迹生成"));
            GeneCarMeshPath car_path_gene = new GeneCarMeshPath();
            PanelMap.Add("GeneCarMeshPath", new PanelAndData(car_path_gene, "网格轨迹生成"));
            SimplyModel sim = new SimplyModel();
            PanelMap.Add("Simply", new PanelAndData(sim, "模型简化"));

            MechanismLibForm mech = new MechanismLibForm();
            PanelMap.Add("MechanismLib", new PanelAndData(mech, "机械装置"));
            PathManuEdit edit = new PathManuEdit();
            PanelMap.Add("PathManuEdit", new PanelAndData(edit, "轨迹点手动编辑"));

            AutoSplitCloudAndGenePath split = new AutoSplitCloudAndGenePath();
            PanelMap.Add("AutoSplitCloudAndGenePath", new PanelAndData(split, "一键轨迹生成（点云）"));

            MeshToCloud mesh = new MeshToCloud();
            PanelMap.Add("MeshToCloud", new PanelAndData(mesh, "网格离散至点云"));

            GeneTeachedPathFromFace auxParh = new GeneTeachedPathFromFace();
            PanelMap.Add("GeneTeachedPathFromFace", new PanelAndData(auxParh, "辅助示教轨迹"));

            CADBaseModel cad = new CADBaseModel();
            PanelMap.Add("CADBaseModel", new PanelAndData(cad, "基本模型创建"));

            PanelMap.Add("FacePlan", new PanelAndData(new FacePlan(), "面轨迹规划"));
            PanelMap.Add("RobotEdit", new PanelAndData(new RobotEdit(), "编辑工具"));
        }
        
        /// <summary>
        /// Passes the name straight to the docking window without checking it against PanelMap.
        /// </summary>
        public void OPenForm(string name, JObject data = null)
        {
            MainWindowDocking.Instance.OpenCommandPanel(name, data);
        }
        /// <summary>
        /// Maps a path command to a panel key, for example kAddDwgPathCmd to "GeneDwgPath". Any
        /// other type returns before a command starts. data must not be null, because its JSON text
        /// is sent with "UpdatePath".
        /// </summary>
        public void OpenWorkPathForm(CommandType type,JObject data)
        {
            string name = "FacePlan";
            if (type == CommandType.kAddFacePathCmd || type == CommandType.kAddMultFacePathCmd)
            {
                name = "FacePlan";
            }
            else if(type == CommandType.kAdvancedExtractWeldCommand)
            {
                name = "ExtractWeld";
            }
            else if(type == CommandType.kAddDwgPathCmd)
            {
                name = "GeneDwgPath";
            }
            else if(type == CommandType.kAddMeshPathCmd)
            {
                name = "GeneCarMeshPath";
            }
            else if(type == CommandType.kAddTeachedPathFromFace)
            {
                name = "GeneTeachedPathFromFace";
            }
            else
            {
                return;
            }
            // The command is begun before the parameters are sent. If the reply is null or its
            // Result is false, the command has started but no panel opens.
            Proxyer.Instance.BeginCmd(type);
            var ret = Proxyer.Instance.SetAndGetCmdParam("UpdatePath", data.ToString());
            if (ret != null && (bool)ret["Result"])
            {
                MainWindowDocking.Instance.OpenCommandPanel(name, data);
            }
        }

        /// <summary>
        /// Returns the stored panel as object, which the caller casts, or null for an unknown name.
        /// </summary>
        public object GetLeftForm(string name)
        {
            if (PanelMap.ContainsKey(name))
            {
                return PanelMap[name].panael;
            }
            return null;
        }

    }

    /// <summary>
    /// Pressing the left button raises LongStartPress and starts a timer, and each tick raises
    /// LongPress. Release, lost focus, lost capture or the mouse leaving the button ends the press
    /// with LongEndPress.
    /// </summary>
    public class LongPressedButton : Button
    {
        /// <summary>
        /// Interval in milliseconds, 500 by default from the property metadata. It is read when a
        /// press starts, so a change during a press does not affect the running timer.
        /// </summary>
        public int LongPressTime
        {
            get { return (int)GetValue(LongPressTimeProperty); }
            set { SetValue(LongPressTimeProperty, value); }
        }

        /// <summary>
        /// 用来保存改类的主线程
        /// </summary>
        SynchronizationContext mainThreadSynMes;
        public LongPressedButton()
        {
            //记录主线程
            mainThreadSynMes = SynchronizationContext.Current;
        }

        public static readonly DependencyProperty LongPressTimeProperty =
            DependencyProperty.Register("LongPressTime", typeof(int), typeof(LongPressedButton),new PropertyMetadata(500));


        void OnDispatcherTimeOut(object sender, System.Timers.ElapsedEventArgs e)
        {
            // SynchronizationContext.Send blocks the timer's worker thread until RaisePressedEvent
            // has run on the captured context.
            mainThreadSynMes.Send(RaisePressedEvent, null);
        }
        
        /// <summary>
        /// 由于定时器触发在子线程，所以需要调整成主线程的
        /// </summary>
        /// <param name="obj"></param>
        private void RaisePressedEvent(object obj)
        {
            // RaiseEvent must run on the thread that owns the element, which is why callers from
            // other threads go through the captured context.
            RaiseEvent(new RoutedEventArgs(LongPressEvent));
        }


        public static readonly RoutedEvent LongPressEvent =
            EventManager.RegisterRoutedEvent("LongPress", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LongPressedButton));

        public static readonly RoutedEvent LongStartPressEvent =
            EventManager.RegisterRoutedEvent("LongStartPress", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LongPressedButton));

        public static readonly RoutedEvent LongEndPressEvent =
            EventManager.RegisterRoutedEvent("LongEndPress", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LongPressedButton));

        public event RoutedEventHandler LongPress
        {
            add
            {
                AddHandler(LongPressEvent, value);
            }
            remove
            {
                RemoveHandler(LongPressEvent, value);
            }
        }

        public event RoutedEventHandler LongStartPress
        {
            add
            {
                AddHandler(LongStartPressEvent, value);
            }
            remove
            {
                RemoveHandler(LongStartPressEvent, value);
            }
        }

        public event RoutedEventHandler LongEndPress
        {
            add
            {
                AddHandler(LongEndPressEvent, value);
            }
            remove
            {
                RemoveHandler(LongEndPressEvent, value);
            }
        }

        /// <summary>
        /// Non-null exactly while a press is in progress. It both blocks a second start and lets
        /// EndPost raise LongEndPress once.
        /// </summary>
        DispatcherTimer _pressDispatcherTimer;

        /// <summary>
        /// 支持鼠标点击
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // A repeated button-down during a press does not restart the timer or raise a second
            // LongStartPress.
            if (_pressDispatcherTimer == null)
            {
                RaiseEvent(new RoutedEventArgs(LongStartPressEvent));
                _pressDispatcherTimer = new DispatcherTimer();
                // DispatcherTimer ticks on the UI dispatcher and repeats until stopped. With the
                // default 500, LongPress fires at about 500, 1000 and 1500 ms while the button is
                // held.
                _pressDispatcherTimer.Interval = TimeSpan.FromMilliseconds(LongPressTime);
                _pressDispatcherTimer.Tick += _pressDispatcherTimer_Tick;
                _pressDispatcherTimer.Start();
            }
        }



        private void _pressDispatcherTimer_Tick(object sender, EventArgs e)
        {
            RaisePressedEvent(null);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            EndPost();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            EndPost();
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            EndPost();
        }

        protected override void OnIsMouseDirectlyOverChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsMouseDirectlyOverChanged(e);
            // Only losing the direct mouse-over ends the press; gaining it is ignored.
            if ((bool)e.NewValue == false)
            {
                EndPost();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            EndPost();
        }

        /// <summary>
        /// Several triggers can follow one release, such as mouse up and then lost capture. The
        /// null check makes sure LongEndPress is raised only once per press.
        /// </summary>
        private void EndPost()
        {
            if (_pressDispatcherTimer != null)
            {
                RaiseEvent(new RoutedEventArgs(LongEndPressEvent));
                _pressDispatcherTimer?.Stop();
                _pressDispatcherTimer = null;
            }
        }
    }

    /// <summary>
    /// WPF调用外部exe窗口
    /// 进行Windows窗口的操作
    /// </summary>
    public class MoveHndWindow
    {
        
        /// <summary>
        /// 渲染窗口句柄
        /// </summary>
        public IntPtr RenderWindowHandle { get; private set; }
        /// <summary>
        /// 运行窗口句柄
        /// </summary>
        public IntPtr ParentHandle { get; private set; }

        /// <summary>
        /// The private constructor forces every caller through Current.
        /// </summary>
        private MoveHndWindow()
        {
        }

        private static MoveHndWindow pri_instance;
        /// <summary>
        /// The instance is created on first access and reused afterwards.
        /// </summary>
        public static MoveHndWindow Current
        {
            get
            {
                if (pri_instance == null)
                {
                    pri_instance = new MoveHndWindow();
                }
                return pri_instance;
            }
        }
        /// <summary>
        /// 更新渲染窗口的位置和大小
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void UpdateUnityWindow(int x, int y, int width, int height)
        {
            // Does nothing until OpenRenderWindow has stored a handle. An insert-after value of 0
            // places the window at the top of the Z order, and SWP_SHOWWINDOW makes sure it is
            // shown.
            if (RenderWindowHandle == IntPtr.Zero)
                return;

            SetWindowPos(RenderWindowHandle, 0, x, y,
                width, height, SWP_SHOWWINDOW
                );
        }

        private void GetRenderWindowHandle()
        {
        }


        #region 打开或者调整控件面板
        //OpenRenderWindow时调用
        public void SetRenderWindow()
        {
            //去掉Unity程序窗口的标题栏
            SetWindowLong(RenderWindowHandle, GWL_STYLE, WS_POPUP);

            // -1 makes the window topmost. The 200 by 200 size stays until UpdateUnityWindow
            // resizes it, and SetParent then moves the window into ParentHandle.
            SetWindowPos(RenderWindowHandle, -1, 0, 0, 200, 200, SWP_SHOWWINDOW);	//有闪烁但有画面

            //这行代码把unity窗口嵌入到我们设置了容器控件中
            SetParent(RenderWindowHandle, ParentHandle);	//设置窗体在panel容器控件显示
            System.Console.WriteLine("重置渲染窗口");
        }

        /// <summary>
        /// 打开渲染的窗口
        /// </summary>
        /// <param name="ptr"></param>
        /// <param name="pptr"></param>
        public void OpenRenderWindow(IntPtr ptr, IntPtr pptr)
        {
            //? 这里是之前要查询有没有创建的
            if (RenderWindowHandle != IntPtr.Zero)
            {
                // Once a handle is stored, later calls are ignored, so the embedded window cannot
                // be swapped through this method.
                return;
            }

            // Both handles are stored before SetRenderWindow runs, because that method reads the
            // two properties.
            this.ParentHandle = pptr;
            this.RenderWindowHandle = ptr;
            this.SetRenderWindow();

        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]  //设置窗口的显示
        static extern IntPtr SetWindowLong(IntPtr hwnd, int _nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]//调整窗口大小和位置
        static extern bool SetWindowPos(
            IntPtr hWnd,
            int hWndInsertAfter,
            int X,
            int Y,
            int cx,
            int cy,
            uint uFlags);

        [DllImport("user32.dll", EntryPoint = "SetParent")]//给窗口重新设置父类
        extern static IntPtr SetParent(IntPtr Child, IntPtr Parent);

        const UInt32 SWP_SHOWWINDOW = 0x0040;

        const int GWL_STYLE = (-16);
        /// <summary>
        /// 0x80000000 is larger than int.MaxValue, so unchecked keeps the same bit pattern as a
        /// negative int for the P/Invoke parameter.
        /// </summary>
        const int WS_POPUP = unchecked((int)0x80000000);
        const int WS_CHILD = 0x400000;


        [DllImport("user32.dll", EntryPoint = "EnumWindows", SetLastError = true)]
        static extern bool EnumWindows(WNDENUMPROC lpEnumFunc, uint lParam);

        [DllImport("user32.dll", EntryPoint = "GetParent", SetLastError = true)]
        static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref uint lpdwProcessId);

        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        static extern void SetLastError(uint dwErrCode);
        delegate bool WNDENUMPROC(IntPtr hwnd, uint lParam);
        #endregion

    }
}
