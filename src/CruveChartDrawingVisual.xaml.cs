/*
 * Renders a scrolling chart into a single DrawingVisual child. SetupData turns a JSON sample set
 * into a ±20 validity trace, a flex trace scaled by 100 and a list of key points. Draw repaints
 * the layer and invalidates the element. DrawContent maps data values -100..100 onto the height
 * left above a 30-pixel margin and flips y so values grow upward. It then draws the grid, labels
 * and both traces, and threads a smooth cubic Bezier curve through the key points. SetupAdjustData
 * replaces the key points and OffsetX shifts the drawn window; both end in the same redraw.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenlaRia
{
    /// <summary>
    /// CruveChartDrawingVisual.xaml 的交互逻辑
    /// </summary>
    public partial class CruveChartDrawingVisual : FrameworkElement
    {
        /// <summary>
        /// The only visual child; DrawContent reopens it on every redraw, so each redraw replaces
        /// its previous content.
        /// </summary>
        private DrawingVisual Layer;
        /// <summary>
        /// Vertical data range mapped onto the chart; its 200 units span the drawable height.
        /// </summary>
        private static int Top_Val_Max = 100;
        private static int Top_Val_Min = -100;

        /// <summary>
        /// Vertical grid positions advance by twice X_Sex pixels, and Y_Sex decides which
        /// horizontal lines and y labels count as primary.
        /// </summary>
        private static int X_Sex = 20;
        private static int Y_Sex = 20;
        /// <summary>
        /// Bottom margin in pixels kept below the data area, where the x labels are drawn.
        /// </summary>
        private static int Bottom = 30;
        /// <summary>
        /// Pixels per data unit, recomputed in every DrawContent from RenderSize and the sample
        /// count.
        /// </summary>
        private double y_scale = 1.0;
        private double x_scale = 1.0;

        /// <summary>
        /// Per-sample traces filled by SetupData: +20 for a true entry, -20 for a false one, and
        /// the flex value times 100.
        /// </summary>
        private System.Collections.Generic.List<double> list_points_colli;
        private System.Collections.Generic.List<double> list_points_flex;
        /// <summary>
        /// 计算给定数组的控制点
        /// </summary>
        /// <param name="points">endpoint数组</param>
        /// <param name="tension">近似张度，值越大曲线越弯曲</param>
        private Point[] MakeCurvePoints(Point[] points, double tension)
        {
            // Builds a cubic Bezier sequence through every point: the start point, then two
            // control points and the next point for each span. So n points give 1 + 3(n-1)
            // entries, the layout PolyBezierSegment reads; fewer than two points yield null.
            if (points.Length < 2) return null;
            // Tension 0.5 gives a factor of 0.175; the chart passes 1, giving 0.35.
            double temp = (tension / 0.5) * 0.175;
            List<Point> result = new List<Point>();
            result.Add(points[0]);

            for (var i = 0; i < points.Length - 1; i++)
            {
                // Neighbours are clamped at the ends, so the first and last spans use their own
                // endpoint as the missing neighbour.
                var p0 = points[Math.Max(i - 1, 0)];
                var p1 = points[i];
                var p2 = points[i + 1];
                var p3 = points[Math.Min(i + 2, points.Length - 1)];

                // Each control point moves along the chord between the neighbours. Example with
                // factor 0.35: p0=p1=(0,0), p2=(10,0), p3=(20,0) gives cp1=(3.5,0) and
                // cp2=(10-0.35*20,0)=(3,0).
                var cp1 = new Point(p1.X + temp * (p2.X - p0.X), p1.Y + temp * (p2.Y - p0.Y));
                var cp2 = new Point(p2.X - temp * (p3.X - p1.X), p2.Y - temp * (p3.Y - p1.Y));

                result.Add(cp1);
                result.Add(cp2);
                result.Add(p2);
            }

            return result.ToArray();
        }

        /// <summary>
        /// 给定Point数组，生成Path
        /// </summary>
        private System.Windows.Shapes.Path MakeBezierPath(Point[] points)
        {
            // One open figure: points[0] is the start and all other points go into a single
            // PolyBezierSegment, which reads them in groups of three.
            var path = new System.Windows.Shapes.Path();
            var geo = new PathGeometry();
            path.Data = geo;
            var figure = new PathFigure();
            geo.Figures.Add(figure);
            figure.StartPoint = points[0];
            var segs = new PathSegmentCollection();
            figure.Segments = segs;
            var pc = new PointCollection(points.Length - 1);
            for (var i = 1; i < points.Length; i++)
            {
                pc.Add(points[i]);
            }
            var pbs = new PolyBezierSegment();
            pbs.Points = pc;
            segs.Add(pbs);

            return path;
        }

        /// <summary>
        /// 生成路径
        /// </summary>
        /// <param name="points">数据点数组</param>
        /// <param name="tension">张度</param>
        private System.Windows.Shapes.Path MakeCurve(Point[] points, double tension)
        {
            // Callers get null for fewer than two points and must handle it, as DrawContent does
            // with ?.Data.
            if (points.Length < 2) return null;
            var pts = MakeCurvePoints(points, tension);
            return MakeBezierPath(pts);
        }
        private void CreateBezier()
        {
            // Builds a fixed geometry of two cubic segments from (0,110) to (600,100) into
            // m_path_draw, independent of any chart data.
            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = new Point(0, 110);

            PointCollection myPointCollection = new PointCollection(6);

            myPointCollection.Add(new Point(100, 110));
            myPointCollection.Add(new Point(200, 120));
            myPointCollection.Add(new Point(300, 100));
            myPointCollection.Add(new Point(300, 100));
            myPointCollection.Add(new Point(400, 100));
            myPointCollection.Add(new Point(600, 100));

            PolyBezierSegment myPolyBezierSegment = new PolyBezierSegment();
            myPolyBezierSegment.Points = myPointCollection;

            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            pathSegmentCollection.Add(myPolyBezierSegment);

            pathFigure.Segments = pathSegmentCollection;

            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            pathFigureCollection.Add(pathFigure);

            m_path_draw = new PathGeometry();
            m_path_draw.Figures = pathFigureCollection;
        }
        /// <summary>
        /// Backing list for VisualChildrenCount and GetVisualChild; holding Layer here is what lets
        /// WPF render it.
        /// </summary>
        private List<Visual> visuals = new List<Visual>();

        /// <summary>
        /// Horizontal shift in pixels set by OffsetX; it becomes the x translation of the flip
        /// matrix and the start of the drawn grid and samples.
        /// </summary>
        double offset_x = 0;
        /// <summary>
        /// Curve key points in sample-index and data-value units; DrawContent scales them to
        /// pixels.
        /// </summary>
        private List<Point> m_list_pnt = null;
        private JObject m_jobject = null;

        Pen pen_valid = new Pen(Brushes.Green, 3);
        Pen pen_invalid = new Pen(Brushes.Red, 3);
        Pen primarygrid_pen = new Pen(Brushes.Black, 1);
        Pen secondgrid_pen = new Pen(Brushes.Gray, 1);
        Pen flex_pen = new Pen(Brushes.Yellow, 1);
        private PathGeometry m_path_draw ;
        public CruveChartDrawingVisual()
        {
            // Frozen pens are immutable and need no change tracking when rendered.
            pen_invalid.Freeze();
            pen_valid.Freeze();
            primarygrid_pen.Freeze();
            secondgrid_pen.Freeze();

            Layer = new DrawingVisual();
            visuals.Add(Layer);
            AddVisualChild(Layer);
        }

        /// <summary>
        /// Expects "size", a boolean "data" array and a numeric "data_flex" array, each with at
        /// least size entries. With a_redraw true, key points reset to every tenth index plus the
        /// last, all at value 0. Size 25 gives indices 0, 10, 20 and 24, while size 21 yields 20
        /// twice. With a_redraw false the old key points stay and may be null, so nothing is drawn
        /// and null is returned.
        /// </summary>
        public List<Point> SetupData(JObject a_data, bool a_redraw = true)
        {
            this.m_jobject = a_data;
            int size = (int)m_jobject["size"];
            JArray ja = JArray.FromObject(m_jobject["data"]);
            JArray ja_flex = JArray.FromObject(m_jobject["data_flex"]);
            list_points_colli = new System.Collections.Generic.List<double>();
            list_points_flex = new System.Collections.Generic.List<double>();
            
            if (a_redraw)
            {
                m_list_pnt = new System.Collections.Generic.List<Point>();

                for (int i = 0; i < size; i++)
                {
                    if (i % 10 == 0)
                    {
                        m_list_pnt.Add(new Point(i, 0));
                    }
                }
                m_list_pnt.Add(new Point(size - 1, 0));
            }
            
           

            for (int i = 0; i < size; i++)
            {
                if ((bool)ja[i])
                {
                    list_points_colli.Add(20);

                }
                else
                {
                    list_points_colli.Add(-20);
                }

                // Scaling by 100 lets a flex value of 1.0 reach the top of the range; the y labels
                // divide by 100 to show the original scale.
                list_points_flex.Add((double)ja_flex[i] * 100);
            }

            Draw();
            return m_list_pnt;
        }

        /// <summary>
        /// Replaces the key points, for example with an adjusted copy of the list SetupData
        /// returned, and redraws; the sample traces stay as they are.
        /// </summary>
        public void SetupAdjustData(List<Point> data)
        {
            m_list_pnt = data;
            Draw();
        }


        /// <summary>
        /// Stores the shift and rebuilds the fixed geometry before redrawing.
        /// </summary>
        public void OffsetX(double offset)
        {

            offset_x = offset;
            this.CreateBezier();
            Draw();
        }

        public void Draw()
        {
            DrawContent();
            this.InvalidateVisual();
        }
  

        private void DrawContent()
        {
            // Nothing is drawn until SetupData has supplied both the traces and the key points.
            if (m_list_pnt == null || list_points_colli == null)
            {
                return;
            }
            Point[] draw_pnts = new Point[m_list_pnt.Count];

            Pen stroke = null;
            DrawingContext dc = Layer.RenderOpen();
            // Example: a height of 230 gives y_scale (230-30)/200 = 1, and 781 samples give
            // x_scale 780/780 = 1. So a value of 20 lands (20+100)*1+30 = 150 pixels up.
            y_scale = (RenderSize.Height - Bottom) / (Top_Val_Max - Top_Val_Min);
            x_scale = 780.0 / (list_points_colli.Count - 1);
            Matrix flip = new Matrix();
            // Mirrors y about half the height so y grows upward from the bottom edge; the x
            // translation is then set to offset_x.
            flip.ScaleAt(1, -1, 0, RenderSize.Height / 2);
            flip.OffsetX = offset_x;

            dc.PushTransform(new MatrixTransform(flip));
 
            // Horizontal lines every 20 data units between the limits, leaving out the outermost
            // ones.
            for (var i = 20; i < Top_Val_Max - Top_Val_Min; i += 20)
            {
                Point A = new Point(offset_x, i * y_scale + Bottom);
                Point B = new Point(offset_x + RenderSize.Width, i * y_scale + Bottom);

                if (i % Y_Sex == 0)
                {
                    dc.DrawLine(primarygrid_pen, A, B);
                }
                else dc.DrawLine(secondgrid_pen, A, B);
            }

            // Positions step by 40 pixels from 0, and those before offset_x are skipped, so drawn
            // positions stay multiples of 40.
            for (var i = 0; i <= offset_x + RenderSize.Width; i += (X_Sex * 2))
            {
                if (i < offset_x)
                {
                    continue;
                }
                var px = i * x_scale;
                Point A = new Point(i, Bottom);
                Point B = new Point(i, (Top_Val_Max - Top_Val_Min) * y_scale + Bottom);

                // With the 40-pixel step this holds at multiples of 200; the label is the sample
                // index at that x, i divided by x_scale.
                if (i % 100 == 0)
                {
                    var text = new FormattedText(
                                ((int)(i / x_scale)).ToString(),
                                CultureInfo.CurrentCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Verdana"),
                                16,
                                Brushes.Black,
                                pixelsPerDip: 1);
                    // The outer flip would mirror the text, so a second flip about the label's
                    // centre makes it upright; Pop restores the outer transform.
                    Matrix text_flip = new Matrix();
                    text_flip.ScaleAt(1, -1, i - text.Width / 2, 8 + text.Height / 2);
                    dc.PushTransform(new MatrixTransform(text_flip));
                    dc.DrawText(
                        text,
                        new Point(i - text.Width / 2, 8));
                    dc.Pop();
                }


                // At x = 400 the y axis is drawn: labels every 20 units from -100 to 100, shown
                // divided by 100 as -1 to 1, then the vertical axis line.
                if (i == 400)
                {
                    for (var j = Top_Val_Min; j <= Top_Val_Max; j += 10)
                    {
                        if (j % Y_Sex == 0)
                        {
                            var text = new FormattedText(
                                (j / 100.0).ToString(),
                                CultureInfo.CurrentCulture,
                                FlowDirection.LeftToRight,
                                new Typeface("Verdana"),
                                12,
                                Brushes.Black,
                                1.0);
                            Matrix text_flip = new Matrix();
                            text_flip.ScaleAt(1, -1, i + 1, (j - Top_Val_Min) * y_scale + Bottom + text.Height / 2);
                            dc.PushTransform(new MatrixTransform(text_flip));
                            dc.DrawText(text,
                                new Point(i + 1, (j - Top_Val_Min) * y_scale + Bottom));
                            dc.Pop();
                        }
                    }
                    dc.DrawLine(primarygrid_pen, A, B);
                }


            }
            if (list_points_colli != null)
            {
                // Starts at the first sample inside the shifted window and stops once a sample
                // lies past its right edge. Each step draws sample i to i+1, so the last index is
                // only an endpoint.
                for (var i = (int)(offset_x / x_scale); i < list_points_colli.Count - 1; i += 1)
                {
                    if (i * x_scale > offset_x + RenderSize.Width)
                    {
                        break;
                    }
                    var j = i * x_scale;


                    // Only the -20 marker of a false entry selects red; any other value draws
                    // green.
                    if (list_points_colli[i] == -20)
                    {
                        stroke = pen_invalid;
                    }
                    else
                    {
                        stroke = pen_valid;
                    }

                    dc.DrawLine(
                        stroke,
                        new Point(j, (list_points_colli[i] - Top_Val_Min) * y_scale + Bottom),
                        new Point((i + 1) * x_scale, (list_points_colli[i + 1] - Top_Val_Min) * y_scale + Bottom));

                    dc.DrawLine(
                         flex_pen,
                         new Point(j, (list_points_flex[i] - Top_Val_Min) * y_scale + Bottom),
                         new Point((i + 1) * x_scale, (list_points_flex[i + 1] - Top_Val_Min) * y_scale + Bottom));

                };

                for (int i = 0; i < m_list_pnt.Count; i++)
                {
                    // Key points go through the same mapping as the traces: x times x_scale, and
                    // value shifted by 100 then scaled, plus the margin.
                    draw_pnts[i] = new Point(m_list_pnt[i].X * x_scale, (m_list_pnt[i].Y - Top_Val_Min) * y_scale + Bottom);

                }


                // The curve uses whichever pen the last sample segment chose, so its colour
                // follows the validity of the last drawn sample.
                // With fewer than two key points there is no curve to draw.
                dc.DrawGeometry(Brushes.Transparent, stroke, MakeCurve(draw_pnts, 1)?.Data);

            }

            // Pops the flip pushed before drawing; Close commits the new content to Layer.
            dc.Pop();

            dc.Close();

        }

 

        protected override int VisualChildrenCount => visuals.Count;
        protected override Visual GetVisualChild(int index) => visuals[index];

        /// <summary>
        /// The scales depend on RenderSize, so the layer is redrawn on every resize.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            DrawContent();

            base.OnRenderSizeChanged(sizeInfo);
        }



        protected override void OnRender(DrawingContext drawingContext)
        {



            // The element's own drawing lies beneath its visual children, so this white rectangle
            // is the background behind Layer.
            drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, RenderSize.Width, RenderSize.Height));
            base.OnRender(drawingContext);

        }


    }
}
