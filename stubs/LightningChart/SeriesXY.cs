// Stand-in for the commercial LightningChart chart library: XY series, bands, constant lines and
// line collections. Series keep their points and answer lookups on them; nothing is drawn.
using System;
using System.Windows;
using System.Windows.Media;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.EventMarkers;
using Arction.Wpf.SemibindableCharting.Titles;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;

namespace Arction.Wpf.SemibindableCharting.SeriesXY
{
    public class SeriesBaseXY : HighlightingItemBase
    {
        public SeriesBaseXY()
        {
            Title = new SeriesTitle();
            Visible = true;
        }

        public int AssignXAxisIndex { get; set; }
        public int AssignYAxisIndex { get; set; }
        public bool Behind { get; set; }
        public bool LimitYToStackSegment { get; set; }
        public SeriesTitle Title { get; private set; }
        public bool Visible { get; set; }

        internal AxisX XAxis()
        {
            return View != null && AssignXAxisIndex >= 0 && AssignXAxisIndex < View.XAxes.Count ? View.XAxes[AssignXAxisIndex] : null;
        }

        internal AxisY YAxis()
        {
            return View != null && AssignYAxisIndex >= 0 && AssignYAxisIndex < View.YAxes.Count ? View.YAxes[AssignYAxisIndex] : null;
        }
    }

    public class PointLineSeriesBase : SeriesBaseXY
    {
        private SeriesPoint[] points = new SeriesPoint[0];

        public PointLineSeriesBase()
        {
            LineStyle = new LineStyle();
            PointStyle = new PointShapeStyle();
            SeriesEventMarkers = new FreezableCollection<SeriesEventMarker>();
        }

        public PointLineSeriesBase(ViewXY owner, AxisX axisX, AxisY axisY)
            : this()
        {
            View = owner;
            AssignXAxisIndex = Math.Max(0, owner.XAxes.IndexOf(axisX));
            AssignYAxisIndex = Math.Max(0, owner.YAxes.IndexOf(axisY));
        }

        public PointColoringTarget IndividualPointColoring { get; set; }
        public LineStyle LineStyle { get; private set; }
        public PointShapeStyle PointStyle { get; private set; }
        public bool PointsVisible { get; set; }
        public FreezableCollection<SeriesEventMarker> SeriesEventMarkers { get; private set; }

        public SeriesPoint[] Points
        {
            get { return points; }
            set { points = value ?? new SeriesPoint[0]; }
        }

        public int PointCount
        {
            get { return points.Length; }
        }

        /// <summary>
        /// The invalidateChart argument is ignored here, since nothing is drawn, whereas the
        /// library redraws the chart after adding when it is true.
        /// </summary>
        public int AddPoints(SeriesPoint[] points, bool invalidateChart)
        {
            var joined = new SeriesPoint[this.points.Length + points.Length];
            this.points.CopyTo(joined, 0);
            points.CopyTo(joined, this.points.Length);
            this.points = joined;
            return joined.Length;
        }

        public void Clear()
        {
            points = new SeriesPoint[0];
        }

        public double[] GetYValues()
        {
            var values = new double[points.Length];
            for (int i = 0; i < points.Length; i++)
                values[i] = points[i].Y;
            return values;
        }

        // The point whose X is nearest to xValue.
        public LineSeriesValueSolveResult SolveYValueAtXValue(double xValue)
        {
            var result = new LineSeriesValueSolveResult { NearestX = double.NaN, NearestY = double.NaN };
            double best = double.MaxValue;
            foreach (SeriesPoint p in points)
            {
                double d = Math.Abs(p.X - xValue);
                if (d < best)
                {
                    best = d;
                    result.NearestX = p.X;
                    result.NearestY = p.Y;
                }
            }
            return result;
        }

        // The point nearest to the pixel (x, y) on this series' axes.
        public bool SolveNearestDataPointByCoord(int x, int y, out double nearestX, out double nearestY, out int nearestIndex)
        {
            nearestX = 0;
            nearestY = 0;
            nearestIndex = -1;
            AxisX axisX = XAxis();
            AxisY axisY = YAxis();
            if (axisX == null || axisY == null)
                return false;
            double best = double.MaxValue;
            for (int i = 0; i < points.Length; i++)
            {
                double dx = axisX.ValueToCoord(points[i].X) - x;
                double dy = axisY.ValueToCoord(points[i].Y) - y;
                double d = dx * dx + dy * dy;
                if (d < best)
                {
                    best = d;
                    nearestIndex = i;
                }
            }
            if (nearestIndex < 0)
                return false;
            nearestX = points[nearestIndex].X;
            nearestY = points[nearestIndex].Y;
            return true;
        }

        // Over the series when a point lies within a few pixels.
        public override bool IsMouseOver(int x, int y, bool useDIP = true)
        {
            double nx, ny;
            int index;
            if (!Visible || !SolveNearestDataPointByCoord(x, y, out nx, out ny, out index))
                return false;
            double dx = XAxis().ValueToCoord(nx) - x;
            double dy = YAxis().ValueToCoord(ny) - y;
            return dx * dx + dy * dy <= 25;
        }
    }

    public class PointLineSeries : PointLineSeriesBase
    {
        public PointLineSeries()
        {
        }

        public PointLineSeries(ViewXY owner, AxisX axisX, AxisY axisY)
            : base(owner, axisX, axisY)
        {
        }
    }

    public class FreeformPointLineSeries : PointLineSeriesBase
    {
        public FreeformPointLineSeries()
        {
        }

        public FreeformPointLineSeries(ViewXY owner, AxisX axisX, AxisY axisY)
            : base(owner, axisX, axisY)
        {
        }
    }

    public struct LineSeriesValueSolveResult
    {
        public double NearestX;
        public double NearestY;
    }

    public class Band : SeriesBaseXY
    {
        public Band()
        {
            Fill = new Fill();
        }

        public AxisBinding Binding { get; set; }
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public Fill Fill { get; private set; }
        public double ValueBegin { get; set; }
        public double ValueEnd { get; set; }

        public override bool IsMouseOver(int x, int y, bool useDIP = true)
        {
            AxisBase axis = Binding == AxisBinding.XAxis ? (AxisBase)XAxis() : YAxis();
            if (!Visible || axis == null)
                return false;
            double a = axis.ValueToCoord(ValueBegin);
            double b = axis.ValueToCoord(ValueEnd);
            double c = Binding == AxisBinding.XAxis ? x : y;
            return c >= Math.Min(a, b) && c <= Math.Max(a, b);
        }
    }

    public class ConstantLine : SeriesBaseXY
    {
        private double value;

        public ConstantLine()
        {
            LineStyle = new LineStyle();
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public LineStyle LineStyle { get; private set; }
        public bool MoveByMouse { get; set; }

        public double Value
        {
            get { return value; }
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                ValueChanged?.Invoke(this, new ValueChangedEventArgs(value));
            }
        }

        public override bool IsMouseOver(int x, int y, bool useDIP = true)
        {
            AxisY axis = YAxis();
            return Visible && axis != null && Math.Abs(axis.ValueToCoord(value) - y) <= 3;
        }

        internal override bool Draggable
        {
            get { return MoveByMouse; }
        }

        internal override void DragBy(Point from, Point to)
        {
            AxisY axis = YAxis();
            if (axis != null)
                Value += axis.DragDelta(from.Y, to.Y);
        }
    }

    public class LineCollection : SeriesBaseXY
    {
        public LineCollection()
        {
            LineStyle = new LineStyle();
            Lines = new SegmentLine[0];
        }

        public SegmentLine[] Lines { get; set; }
        public LineStyle LineStyle { get; private set; }
    }
}

namespace Arction.Wpf.SemibindableCharting.EventMarkers
{
    public class SeriesEventMarker : MouseItemBase
    {
        public SeriesEventMarker()
        {
            Visible = true;
        }

        public bool Visible { get; set; }
        public double XValue { get; set; }
        public double YValue { get; set; }
    }
}
