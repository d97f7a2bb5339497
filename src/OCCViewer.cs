/*
 * Hosts a 3D view inside a borderless child form and turns its window events into calls on
 * Proxyer.GetProxy(). A 50 ms timer keeps redrawing the view and feeds the cursor position to a
 * DragFrame. Left presses drive clicking, rectangle selection, polygon selection or, while a move
 * command is active, dragging. The middle button rotates, Shift with the left button pans, and the
 * wheel zooms, while the host pushes key state in through OnKeyDown and OnKeyUp. While a selection
 * frame is drawn with GDI+, IsRectVisible holds back the proxy's redraws so they do not paint over
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using TreeViewEx;
using Application = System.Windows.Forms.Application;
using Button = System.Windows.Forms.Button;
using Control = System.Windows.Forms.Control;
using DataFormats = System.Windows.Forms.DataFormats;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using Form = System.Windows.Forms.Form;
using MessageBox = System.Windows.MessageBox;
using MouseButtons = System.Windows.Forms.MouseButtons;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using PaintEventArgs = System.Windows.Forms.PaintEventArgs;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using Timer = System.Windows.Forms.Timer;

namespace ZenlaRia
{
    public class OCCViewer : Form
    {
        /// <summary>
        /// Each mouse, wheel, key and drag-and-drop handler returns at once while this is false;
        /// painting, resizing, pointer entry and the timer are not gated by it.
        /// </summary>
        public bool ClickValid { get; set; } //是否可以进入窗体事件
        /// <summary>
        /// Only ever set to CurAction3d_Nothing in this class; a left release in
        /// CurAction3d_DynamicZooming just returns it to that state.
        /// </summary>
        public CurrentAction3d CurrentMode { get; private set; } // 视图模式和选择模式
        /// <summary>
        /// Set by OnKeyDown and cleared by OnKeyUp. Shift makes a left drag pan and a left press
        /// record a multi-select anchor, while Ctrl turns a left release into ShiftSelect or
        /// MultiDragEvent and sets the Shift flag of a polygon selection.
        /// </summary>
        private CurrentPressedKey CurrentPressedKey { get; set; }
        /// <summary>
        /// While true, the timer tick, OnPaint, OnSizeChanged and OCCViewer_MouseEnter skip their
        /// proxy calls, so the GDI+ frame drawn on top of the view is not overwritten.
        /// </summary>
        private bool IsRectVisible { get; set; } //判断框选状态是否可见
        /// <summary>
        /// True while a move command is active: a left press then goes to dragFrame instead of
        /// starting a selection, and left drags call MouseMove on the proxy.
        /// </summary>
        private bool IsMoveCmd { get; set; }
        /// <summary>
        /// When true, PrePressedState leaves IsMoveCmd unchanged whatever MousePrePress reports.
        /// </summary>
        private bool AutoSwitchLock { get; set; }

        /// <summary>
        /// Chooses whether a plain left drag draws a rectangle or each left press adds a polygon
        /// vertex.
        /// </summary>
        private SelectModel m_select_mode = SelectModel.Rectangle;

        /// <summary>
        /// myXmin/myYmin hold the left-press point. myXmax/myYmax hold the latest pointer position,
        /// which is set on every press and updated during drags; they serve as the far corner of
        /// the rectangle and as the previous point for panning.
        /// </summary>
        private int myXmin; // 坐标
        private int myYmin;
        private int myXmax;
        private int myYmax;

        /// <summary>
        /// Receives the larger corner of the last drawn rectangle; with a press at (10,40) and the
        /// pointer at (30,20) it becomes (30,40).
        /// </summary>
        private int myRectDownX;
        private int myRectDownY;

        /// <summary>
        /// Anchor shared by DragEvent and MultiDragEvent: the press that records it may come from
        /// one and the release that reads it from the other.
        /// </summary>
        private int myButtonDownX; //上一帧的坐标
        private int myButtonDownY;

        /// <summary>
        /// Kept between calls so DrawRectangle and DrawPolygon can release the previous Graphics
        /// before they create a new one.
        /// </summary>
        private Graphics gr = null; //  画框需要的graphics
        private DragFrame dragFrame = null; //托拽对象模型

        /// <summary>
        /// Only gates a console line in OnTimerTick.
        /// </summary>
        private bool print = false; // 调试用

        /// <summary>
        /// Vertices of the polygon being drawn, in client pixels. A left press in polygon mode adds
        /// one, and the list is cleared when a right click finishes the polygon or the form loses
        /// focus.
        /// </summary>
        private List<PointF> poly_points = new List<PointF>();
        /// <summary>
        /// Set by a left press and required by DrawRectangle, DrawPolygon and the selection made on
        /// release. It is cleared for move commands, after a release in rectangle mode, after a
        /// finished polygon and on loss of focus.
        /// </summary>
        private bool RectEnable = false;
        /// <summary>
        /// Created only when the proxy's Init succeeds in InitView.
        /// </summary>
        private Timer timer; //每帧更新
        //构造函数
        public OCCViewer()
        {
            // The form is configured and its events are wired before InitView hands the window
            // handle to the proxy.
            InitializeComponent();
            this.FormBorderStyle = FormBorderStyle.None;
            ClickValid = true;
            CurrentMode = CurrentAction3d.CurAction3d_Nothing;
            CurrentPressedKey = CurrentPressedKey.CurPressedKey_Nothing;
            IsRectVisible = false;
            IsMoveCmd = false;
            InitView();
            // Created after InitView; the timer started there checks it for null before use.
            dragFrame = new DragFrame();

        }
        // 初始化相关
        public void SetSelectMode(SelectModel mode)
        {
            m_select_mode = mode;
        }

        /// <summary>
        /// PrePressedState calls this on every unlocked press, so a value set here lasts only until
        /// the next such press.
        /// </summary>
        public void SetMoveCmdState(bool flag)
        {
            IsMoveCmd = flag;
        }

        // 锁住自动状态
        public void LockAutoState(bool state)
        {
            // While locked, a move command set through SetMoveCmdState stays in force across mouse
            // presses.
            AutoSwitchLock = state;
        }

        /// <summary>
        /// Binds the proxy to this form's window handle. When Init reports failure the method
        /// returns without starting the timer, and the view is then only updated by paint and
        /// resize events.
        /// </summary>
        public void InitView()
        {
            if (!Proxyer.GetProxy().Init(Handle))
            {
                return;
            }

            StartTimer();
        }

        ~OCCViewer()
        {
            // Stops the timer but keeps the Timer object.
            StopTimer();
        }
        // 定时器启动
        private void StartTimer()
        {
            // 50 ms gives about 20 ticks per second, and as a Windows Forms timer each tick runs
            // on the UI thread.
            timer = new Timer();
            timer.Interval = 50; // 每50ms触发一次
            timer.Tick += OnTimerTick;
            timer.Enabled = true;
            timer.Start();
        }

        /// <summary>
        /// Stops an enabled timer and keeps the instance; calling it again, or before the timer
        /// exists, does nothing.
        /// </summary>
        public void StopTimer()
        {
            if (timer != null && timer.Enabled)
                timer.Stop();
        }

        public void SetRedrawViewState(bool flag)
        {
            // Inverse switch: true lets redraws run again, while false holds them back as if a
            // selection frame were showing.
            IsRectVisible = !flag;
        }
        // 每50ms的更新 绘制
        private void OnTimerTick(object sender, EventArgs e)
        {
            if (print)
            {
                Console.WriteLine(1);
            }

            if (!IsRectVisible)
            {
                // Redraws the view on every tick, then sends DragFrame a synthetic event with no
                // button at the cursor position. A drag in progress therefore follows the pointer
                // even when no MouseMove arrives.
                Proxyer.GetProxy().RedrawView();
                if (dragFrame != null)
                {
                    var cursorPosition = Cursor.Position;
                    try
                    {
                        // Cursor.Position is in screen coordinates and PointToClient converts it
                        // to this form's, so a cursor outside the form gives negative or
                        // larger-than-client values. Exceptions are written to the console and the
                        // tick carries on.
                        var mouseLoc = this.PointToClient(cursorPosition);
                        var newE = new MouseEventArgs(MouseButtons.None, 0, mouseLoc.X, mouseLoc.Y, 1);
                        dragFrame.UpdatePosition(this, newE);
                        //更新托拽坐标
                    }
                    catch (Exception exception)
                    {
                        Console.Write(exception.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// TopLevel false lets the form be placed inside another control, and AllowDrop enables the
        /// DragEnter and DragDrop handlers wired below.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            ControlBox = false;
            TopLevel = false;
            ImeMode = ImeMode.NoControl;
            AllowDrop = true;
            ClientSize = new Size(284, 261);
            ControlBox = false;
            Name = "OCCViewer";
            SizeChanged += OnSizeChanged;
            DragDrop += OnMouseDragDropEvent;
            DragEnter += OnMouseDragEnter;
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            MouseWheel += OnMouseWheel;
            Paint += OnPaint;
            LostFocus += OCCViewer_LostFocus;
            MouseEnter += OCCViewer_MouseEnter;
            ResumeLayout(false);

        }

        private void OCCViewer_MouseEnter(object sender, EventArgs e)
        {
            if(!IsRectVisible)
            {
                // When the pointer enters, the proxy refreshes the selection of all models unless
                // a selection frame is showing.
                Proxyer.GetProxy().UpdateAllModelSelection();
            }
        }

        private void OCCViewer_LostFocus(object sender, EventArgs e)
        {
            // Losing focus abandons any selection in progress: the frame flag, RectEnable and the
            // polygon vertices are reset, so redraws resume on the next tick.
            IsRectVisible = false;
            RectEnable = false;
            poly_points.Clear();
        }
        private void OnPaint(object sender, PaintEventArgs e)
        {
            if (!IsRectVisible)
            {
                // Paint and resize both ask the proxy to update the view, except while a selection
                // frame is showing.
                Proxyer.GetProxy().UpdateView();
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            if (!IsRectVisible)
            {
                Proxyer.GetProxy().UpdateView();
            }
        }
        // 模型文件读入 目前支持格式 brep，js（json格式），stp, step, ifc, igs，obj, stl
        public async Task<bool> ImportModel()
        {
            // Each filter pair separates a label from semicolon-separated patterns, and the four
            // groups make four entries in the dialog's type list.
            string filter = "几何参数模型 (*.brep *.rle *.json *.js *.stp *.step *.ifc *.IFC *.igs)|*.stp; *.step; *.ifc; *.IFC; *.igs; *iges; *.json; *.js; *.brep; *.rle";
            filter += "|网格模型 (*.obj *.3ds *.glb *.x *.stl *.fbx *.dae *.blend *.off)|*.obj; *.3ds; *.glb; *.x; *.stl; *.fbx; *.dae; *.blend; *.off";
            filter += "|二维图纸 (*.dwg *.dxf)|*.dwg; *.dxf";
            filter += "|点云数据 (*.ply *.pcd)|*.ply; *.pcd";
            // 支持打开模型的
            var paths = Utility.GetFilePath(filter);
            // 可以实现多个文件的先后导入
            for (var i = 0; i < paths.Count; i++)
            {
                // Empty paths are skipped; the others load one after another, and each load is
                // awaited before the next starts.
                if (paths[i].Length != 0)
                {
                    await Utility.LoadModelFromLocal(paths[i]);
                }
            }

            // Runs once after all files have loaded, even when no file was chosen, and the method
            // always returns true.
            Proxyer.GetProxy().ZoomAllView(); // 导入模型后全显
            MainWindow.GetInstance().SynchronContext();
            MainWindow.Instance.Ribbon.SetDefaultSelection(); // 加载单个完成后进入ParaModify
            return true;
        }
        // 旧模型导出 现在去掉菜单导出，参数化导出
        // 读入json文件 修改模型参数 重构导出为新模型
        public async void ExportModel()
        {
            if (AssembleTree.GetCurreentNode() == null)
            {
                // Export needs a selected node in the assembly tree; without one, only a log entry
                // is written.
                LogListViewer.Instance.AddLogToBackServer(LoggerLevel.info,"未选择模型,请选中具体导出模型");
                return;
            }

            var anSaveDialog = new SaveFileDialog();
            var aFilter = "ZenlaRiaModel Files (*.json *.js)|*.json; *.js";
            aFilter += "|BREP Files (*.brep *.rle)|*.brep;";
            aFilter += "|STEP Files (*.stp *.step)|*.step";
            aFilter += "|OBJ Files (*.obj *.obj)|*.obj";

            // The suggested name is the root model node's name with .json, whichever filter is
            // chosen.
            anSaveDialog.FileName = AssembleTree.GetCurreentNode().rootModelNode.Name + ".json";

            anSaveDialog.Filter = aFilter;

            var state = anSaveDialog.ShowDialog();
            if (state == DialogResult.OK)
            {
                var aFileName = anSaveDialog.FileName;
                if (aFileName.Length == 0)
                    return;

                MainWindow.GetInstance().ShowProgressBar(true); //实测生效了
                // BeginCmd runs on a thread-pool thread and is awaited, so the UI stays
                // responsive; the code after it continues on the UI thread.
                await Task.Run(()=>Proxyer.Instance.BeginCmd(CommandType.kDataChangeCommand));
                JObject work = new JObject();
                this.Cursor = Cursors.WaitCursor;
                // The parameter is JSON of the form {"path": file, "data": {"id": root node ID}},
                // passed under the name ExportModelLocal.
                work["path"] = aFileName;
                JObject data = new JObject();
                data["id"] = AssembleTree.GetCurreentNode().rootModelNode.ID;
                work["data"] = data;
                Proxyer.Instance.SetCmdParam("ExportModelLocal", work.ToString());
                this.Cursor = Cursors.Default;
                MainWindow.GetInstance().ShowProgressBar(false);
            }
        }

        // 鼠标滚轮缩放
        public void OnMouseWheel(object sender, MouseEventArgs e)
        {
            if (!ClickValid) return;
            int new_x = e.X;
            int new_y = e.Y;
            // The second point is the cursor moved 16 pixels diagonally. A wheel-up at (100,100)
            // sends Zoom(100,100,116,116), and a wheel-down sends Zoom(100,100,84,84); a Delta of
            // 0 counts as down.
            int wheel_increment = 16;
            if (e.Delta > 0)
            {
                new_x += wheel_increment;
                new_y += wheel_increment;
            }
            else
            {
                new_x -= wheel_increment;
                new_y -= wheel_increment;
            }


            Proxyer.GetProxy().Zoom(e.X, e.Y, new_x, new_y);
        }

        // Keypress keyup为了记录前置操作，为了实现true false 记录开关的bool值
        // 键盘按下 记录前置操作
        public void OnKeyDown(System.Windows.Input.Key theKey)
        {
            if (!ClickValid) return;
            // Only Shift and Ctrl are recorded; any other key leaves the state as it is, and the
            // later of the two presses wins.
            if (theKey == System.Windows.Input.Key.LeftShift || theKey == System.Windows.Input.Key.RightShift)
            {
                // SHIFT：连续框选模式
                CurrentPressedKey = CurrentPressedKey.CurPressedKey_Shift;
            }
            else if (theKey == System.Windows.Input.Key.LeftCtrl || theKey == System.Windows.Input.Key.RightCtrl)
            {
                CurrentPressedKey = CurrentPressedKey.CurPressedKey_Ctrl;
            }

        }


        public void OnKeyUp()
        {
            if (!ClickValid) return;

            // Any key release clears the recorded key, not just the one that set it.
            CurrentPressedKey = CurrentPressedKey.CurPressedKey_Nothing;
        }
        // 框选多选
        protected void MultiDragEvent(int x, int y, int theState) // -1 mouse button down // 1 mouse move // 2 mouse button up
        {
            // theState -1 records the anchor, and 1 selects the box between the anchor and (x,y)
            // with its corners normalised. A drag from (200,50) to (100,150) calls
            // ShiftSelect(100,50,200,150); other values do nothing.
            if (theState == -1)
            {
                myButtonDownX = x;
                myButtonDownY = y;
            }
            else if (theState == 1)
            {
                Proxyer.GetProxy().ShiftSelect(Math.Min(myButtonDownX, x), Math.Min(myButtonDownY, y), Math.Max(myButtonDownX, x), Math.Max(myButtonDownY, y));
            }
        }
        // 框选独选
        protected void DragEvent(int x, int y, int theState) // -1 mouse button down // 1 mouse move // 2 mouse button up
        {
            // Same anchor handling as MultiDragEvent, but it calls Select instead of ShiftSelect.
            if (theState == -1)
            {
                myButtonDownX = x;
                myButtonDownY = y;
            }
            else if (theState == 1)
            {
                Proxyer.GetProxy().Select(Math.Min(myButtonDownX, x), Math.Min(myButtonDownY, y), Math.Max(myButtonDownX, x), Math.Max(myButtonDownY, y));
            }
        }

        // 绘制多边形 由于两帧间隔显示，会导致闪烁的问题 , Qt原本的方案
        private void DrawPolygon(bool draw, PointF cur_point)
        {
            // Needs an active selection and at least one vertex; the shape drawn is the stored
            // vertices closed through cur_point.
            if (!RectEnable || poly_points.Count == 0)
                return;

            // The view is repainted to wipe the previous frame before the new one is drawn on top.
            Proxyer.GetProxy().UpdateView();// clear up old rectangle
            // Each call makes a new Graphics, so the one of the previous call is released first.
            gr?.Dispose();
            gr = CreateGraphics();  // create graphics - g has to be defined as a global variable

            Pen aPen = null;

            //if its the last square, delete it
            if (draw)
            {
                aPen = new Pen(Color.Black);
                aPen.Width = 3;
                // Setting this stops the timer and paint handlers from repainting over the frame
                // about to be drawn.
                IsRectVisible = true;
            }

            // With draw false the method stops after the repaint, which erases the frame without
            // drawing a new one.
            if (aPen == null)
            {
                return;
            }

            List<PointF> rect = new List<PointF>();

            for (int i = 0; i < poly_points.Count; i++)
            {
                rect.Add(poly_points[i]);
            }

            // The cursor point closes the shape: with vertices (0,0) and (50,0) and the cursor at
            // (50,40), a triangle is outlined and filled.
            rect.Add(cur_point);
            gr.DrawPolygon(aPen, rect.ToArray());


            // Alpha 50 of 255 makes the fill about one fifth opaque, so the model stays visible
            // beneath it.
            Color transColor = Color.FromArgb(50, Color.Blue); // 50不透明度
            SolidBrush transBrush = new SolidBrush(transColor);
            gr.FillPolygon(transBrush, rect.ToArray());
            transBrush.Dispose();
            aPen.Dispose();
        }
        // 绘制方框 由于两帧间隔显示，会导致闪烁的问题 , Qt原本的方案
        private void DrawRectangle(bool draw)
        {
            if (!RectEnable)
                return;

            Proxyer.GetProxy().UpdateView();// clear up old rectangle
            // Each call makes a new Graphics, so the one of the previous call is released first.
            gr?.Dispose();
            gr = CreateGraphics();  // create graphics - g has to be defined as a global variable

            Pen aPen = null;

            //if its the last square, delete it
            if (draw)
            {
                aPen = new Pen(Color.Black);
                aPen.Width = 3;
                IsRectVisible = true;
            }

            // As in DrawPolygon, a call with draw false only clears; OnMouseMove makes that call
            // before it moves the corner.
            if (aPen == null)
            {
                return;
            }

            // Corners are normalised so that a drag up or to the left still gives a positive size.
            // A press at (80,60) with the pointer at (20,10) draws from (20,10) with a size of 60
            // by 50.
            int xmin = Math.Min(myXmin, myXmax);
            int ymin = Math.Min(myYmin, myYmax);

            gr.DrawRectangle(aPen, xmin, ymin, Math.Abs(myXmax - myXmin), Math.Abs(myYmax - myYmin));

            // 填充半透明蓝色矩形  

            Color transColor = Color.FromArgb(50, Color.Blue); // 50不透明度
            SolidBrush transBrush = new SolidBrush(transColor);
            gr.FillRectangle(transBrush, xmin, ymin, Math.Abs(myXmax - myXmin), Math.Abs(myYmax - myYmin));
            transBrush.Dispose();
            aPen.Dispose();

            myRectDownX = Math.Max(myXmin, myXmax);
            myRectDownY = Math.Max(myYmin, myYmax);
        }


        // 鼠标按键类型 左键0 中键1 右键2
        private int GetMouseType(MouseButtons mb) // 
        {
            // Left and any unlisted or combined state give 0, Middle gives 1 and Right gives 2,
            // the same codes OnMouseUp sends on release.
            int aFlags = 0;
            switch (mb)
            {
                case MouseButtons.Left:
                    aFlags = 0;
                    break;
                case MouseButtons.None:
                    break;
                case MouseButtons.Right:
                    aFlags = 2;
                    break;
                case MouseButtons.Middle:
                    aFlags = 1;
                    break;
                case MouseButtons.XButton1:
                    break;
                case MouseButtons.XButton2:
                    break;
            }
            return aFlags;
        }
        // 预按键 prePressedState
        private void PrePressedState(int state) // -1 mouse button down the window // 1 mouse move // 2 mouse button up
        {
            // Every unlocked press first clears the move command, which is set again only when the
            // proxy's MousePrePress returns 1.
            if (AutoSwitchLock) return;
            SetMoveCmdState(false); //初始化，避免误操作
            switch (state)
            {
                case 0: break;
                case 1:
                    {
                        SetMoveCmdState(true);
                    }
                    break;
                default: break;
            }
            // 通过标识符执行操作
        }

        private void PolygonSelected()
        {
            // Sends the vertices as [[x,y],...] in client pixels, with the Shift field true when
            // Ctrl is the recorded key. It is called on a left release after movement and when a
            // right click finishes the polygon.
            JObject data = new JObject();
            data["Shift"] = this.CurrentPressedKey == CurrentPressedKey.CurPressedKey_Ctrl;
            JArray poly = new JArray();
            for (int i = 0; i < poly_points.Count; i++)
            {
                JArray point = new JArray();
                point.Add(poly_points[i].X);
                point.Add(poly_points[i].Y);
                poly.Add(point);
            }
            data["Polygons"] = poly;
            Proxyer.Instance.SetAppData("PolygonSelect", data.ToString());
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (!ClickValid) return;
            // myXmax/myYmax are set for every button, so a Shift pan measures its first step from
            // this press.
            myXmax = e.X;
            myYmax = e.Y;
            // The proxy sees every press first, and its answer decides whether this press runs as
            // a move command.
            PrePressedState(Proxyer.GetProxy().MousePrePress(GetMouseType(e.Button), e.X, e.Y));
            if (e.Button == MouseButtons.Left) // left is for selection and XFORM
            {
                // Both corners start at the press point, so OnMouseUp recognises a release without
                // movement as a click.
                myXmin = e.X; //Left Mouse MOtion
                myXmax = e.X;
                myYmin = e.Y;
                myYmax = e.Y;

                RectEnable = true;

                if (IsMoveCmd) // 处于移动命令的状态
                {
                    // A move command skips selection and hands the press to dragFrame instead.
                    RectEnable = false;
                    dragFrame.drag_frame = true;
                    dragFrame.OnMouseDown(sender, e);
                }
                // 同屏多模型可以直接移动 实现模型移动的跨模型互动 
                // 加锁 move后解锁、自动切换模式；DragEvent后不会解锁
                else // 没处于移动命令的状态
                {
                    //判断是否为连续框选 不为按下 的 shift 则清空原来的
                    if (CurrentPressedKey == CurrentPressedKey.CurPressedKey_Shift)
                    {
                        // Both branches write the same anchor, which OnMouseUp later reads through
                        // either MultiDragEvent or DragEvent.
                        MultiDragEvent(myXmax, myYmax, -1);
                    }
                    else
                    {
                        // In polygon mode each left press adds a vertex, so clicks build the
                        // outline and a right click ends it.
                        if (m_select_mode == SelectModel.Rectangle)
                            DragEvent(myXmax, myYmax, -1);
                        else if (m_select_mode == SelectModel.Polygon)
                            poly_points.Add(new PointF(myXmin, myYmin));
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
            }

            if (e.Button == MouseButtons.Middle) // middle is for rotation
            {
                // Rotation starts from the middle-press point and continues in OnMouseMove.
                Proxyer.GetProxy().StartRotation(e.X, e.Y);
            }
        }


        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (!ClickValid) return;

            // Button code sent with the release: 0 for left, 1 for middle and 2 for right, while
            // other buttons keep 0.
            int _PressedFlags = 0;
            // mouse_state starts as down and switches to up only when a right click finishes a
            // polygon.
            ButtonData pressButton = new ButtonData{X = e.X, Y = e.Y, mouse_state = MouseViewState.down}; // 按键信息

            if (e.Button == MouseButtons.Left) //left is for selection and XFORM
            {
                
                // dragFrame receives every left release, whether or not a drag was under way.
                dragFrame.OnMouseUp(sender, e);
                dragFrame.drag_frame = false;
                _PressedFlags = 0;
                switch (CurrentMode)
                {
                    case CurrentAction3d.CurAction3d_Nothing:
                        // A release exactly at the press point counts as a click; any single pixel
                        // of movement makes it a drag.
                        if (e.X == myXmin && e.Y == myYmin)// mouse up on the same location
                        {
                            myXmax = e.X;
                            myYmax = e.Y;
                            if (CurrentPressedKey == CurrentPressedKey.CurPressedKey_Ctrl)// control button down
                                Proxyer.GetProxy().ShiftSelect(_PressedFlags); //_PressedFlags = 0
                            else
                                Proxyer.GetProxy().MousePress(0, e.X, e.Y);
                        }
                        else
                        {
                            // The box uses myXmax/myYmax, the last position seen by OnMouseMove,
                            // rather than the release position.
                            if (RectEnable && m_select_mode == SelectModel.Rectangle)
                            {
                                if (CurrentPressedKey == CurrentPressedKey.CurPressedKey_Ctrl)
                                    MultiDragEvent(myXmax, myYmax, 1);
                                else
                                    DragEvent(myXmax, myYmax, 1);
                            }
                            else if (poly_points.Count > 0 && RectEnable)
                            {
                                // The outline is sent but its vertices stay, so further presses
                                // can extend it.
                                PolygonSelected();
                            }
                        }
                        break;
                    case CurrentAction3d.CurAction3d_DynamicZooming:
                        CurrentMode = CurrentAction3d.CurAction3d_Nothing;
                        break;
                }
            }
            else if (e.Button == MouseButtons.Middle)
            {
                _PressedFlags = 1;
            }
            else if (e.Button == MouseButtons.Right)
            {
                _PressedFlags = 2;
                switch (CurrentMode) // 右键弹出菜单
                {
                    case CurrentAction3d.CurAction3d_Nothing:

                        // A right click finishes a polygon: the outline is sent, and the vertices
                        // and frame flags are cleared.
                        if (m_select_mode == SelectModel.Polygon)
                        {
                            if (poly_points.Count > 0 && RectEnable)
                            {
                                PolygonSelected();
                                poly_points.Clear();
                                IsRectVisible = false;
                                RectEnable = false;
                                pressButton.mouse_state = MouseViewState.up; // 双击右键等于单击右键弹菜单
                            }
                        }
                        else if (m_select_mode == SelectModel.Rectangle)
                        {
                            // With Ctrl held, the right click goes to ShiftSelect(2); otherwise it
                            // goes to MousePress with code 2.
                            if (CurrentPressedKey == CurrentPressedKey.CurPressedKey_Ctrl)// control button down
                                Proxyer.GetProxy().ShiftSelect(_PressedFlags); //_PressedFlags = 2
                            else
                                Proxyer.GetProxy().MousePress(_PressedFlags, e.X, e.Y);
                        }
                        break;
                }
            }

            // The 0/1/2 code is cast to System.Windows.Input.MouseButton, where 0 is Left, 1 is
            // Middle and 2 is Right.
            pressButton.button_ = (System.Windows.Input.MouseButton)_PressedFlags;
            // Only rectangle mode ends the frame on release; a polygon frame stays until a right
            // click or a loss of focus.
            if (m_select_mode == SelectModel.Rectangle)
            {
                IsRectVisible = false;
                RectEnable = false; //隐藏矩形
            }
            // Every release reaches the proxy and then the main window, after any selection made
            // above.
            Proxyer.GetProxy().MouseRelease(_PressedFlags, e.X, e.Y);
            MainWindow.GetInstance().MouseReleaseEvent(pressButton); //传递鼠标事件给Window
        }

        //鼠标的移动事件
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!ClickValid) return;

            // Shift with the left button pans instead of selecting. The offset is measured from
            // the last position with Y inverted, because screen Y grows downward, so a move from
            // (100,100) to (110,95) calls Pan(10,5).
            if (CurrentPressedKey == CurrentPressedKey.CurPressedKey_Shift)//shift button down
            {
                //pan动作
                if (e.Button == MouseButtons.Left)
                {
                    Proxyer.GetProxy().Pan(e.X - myXmax, myYmax - e.Y);
                    myXmax = e.X;
                    myYmax = e.Y;
                }
            }
            else
            {
                // Left Mouse Button Motion
                if (e.Button == MouseButtons.Left)
                {
                    if (IsMoveCmd)
                    {
                        // During a move command, left drags reach the proxy with code 0.
                        Proxyer.GetProxy().MouseMove(0, e.X, e.Y);// 对选取模型设置预转换状态
                    }
                    else if (m_select_mode == SelectModel.Rectangle)
                    {
                        // Clear the old frame, move the far corner to the pointer, then draw the
                        // new frame.
                        DrawRectangle(false);
                        myXmax = e.X;
                        myYmax = e.Y;
                        DrawRectangle(true);
                    }
                }
                else
                {
                    // Without the left button, middle gives code 1 and every other state gives
                    // code 2.
                    int flag_ButtonsDown = 0;
                    // With no polygon vertices the move goes to the proxy; with vertices it only
                    // redraws the outline through the cursor.
                    if (poly_points.Count == 0)
                    {
                        if (e.Button == MouseButtons.Left) ///改为不运动时可以选中
                        {
                            flag_ButtonsDown = 0;
                        }
                        else if (e.Button == MouseButtons.Middle)
                        {
                            flag_ButtonsDown = 1;
                        }
                        else
                            flag_ButtonsDown = 2; // buttons are not down, for Hilight with no selection	

                        myXmax = e.X;
                        myYmax = e.Y;
                        Proxyer.GetProxy().MouseMove(flag_ButtonsDown, e.X, e.Y);
                    }
                    else if (poly_points.Count > 0)
                    {
                        myXmax = e.X;
                        myYmax = e.Y;
                        DrawPolygon(true, new PointF(e.X, e.Y));
                    }


                } // end moving with no button

                //用于拖拽实现的 后续特殊功能的代码
                dragFrame.OnMouseMove(sender, e);
                // Rotation continues on every middle-button move, after dragFrame has seen the
                // event.
                if (e.Button == MouseButtons.Middle)
                {
                    Proxyer.GetProxy().Rotation(e.X, e.Y);
                }

            }


        }

        //鼠标拖入
        private void OnMouseDragEnter(object sender, DragEventArgs e)
        {
            if (!ClickValid) return;

            // Only file drops are accepted; DragDropEffects.None for other data means DragDrop is
            // not raised for them.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }
        //鼠标托拽事件松开后触发
        private async void OnMouseDragDropEvent(object sender, DragEventArgs e)
        {
            if (!ClickValid) return;

            // Files load one at a time in drop order. A true result from LoadFile ends the
            // handler, which skips the remaining files and SynchronContext.
            int size_files = (e.Data.GetData(DataFormats.FileDrop) as Array).Length;

            for (int i = 0; i < size_files; i++)
            {
                var path = (e.Data.GetData(DataFormats.FileDrop) as Array).GetValue(i).ToString();
                bool res = await MainWindow.Instance.LoadFile(path);
                if(res)
                    return;
            }

            MainWindow.GetInstance().SynchronContext();
        }
    }
}
