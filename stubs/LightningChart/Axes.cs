// Stand-in for the commercial LightningChart chart library: axes. An axis keeps its range and maps
// values to pixels linearly over the graph area of its view; it draws nothing.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Arction.Wpf.SemibindableCharting.Titles;

namespace Arction.Wpf.SemibindableCharting.Axes
{
    public class AxisBase : HighlightingItemBase
    {
        private double minimum;
        private double maximum = 10;

        public AxisBase()
        {
            AxisColor = Colors.White;
            AxisThickness = 2;
            LabelsColor = Colors.White;
            LabelsFont = new WpfFont();
            LabelsVisible = true;
            LabelTicksGap = 3;
            MajorDivTickStyle = new AxisTickStyle(7);
            MinorDivTickStyle = new AxisTickStyle(4);
            MouseScaling = true;
            Visible = true;
        }

        public event EventHandler<RangeChangedEventArgs> RangeChanged;

        public Color AxisColor { get; set; }
        public double AxisThickness { get; set; }
        public Color LabelsColor { get; set; }
        public WpfFont LabelsFont { get; private set; }
        public bool LabelsVisible { get; set; }
        public double LabelTicksGap { get; set; }
        public AxisTickStyle MajorDivTickStyle { get; private set; }
        public AxisTickStyle MinorDivTickStyle { get; private set; }
        public bool MouseScaling { get; set; }
        public bool Visible { get; set; }

        public double Minimum
        {
            get { return minimum; }
            set { SetRange(value, maximum); }
        }

        public double Maximum
        {
            get { return maximum; }
            set { SetRange(minimum, value); }
        }

        // The new range is set, then RangeChanged is raised; an end the handler changed in the
        // event arguments is applied after it.
        public bool SetRange(double minimum, double maximum)
        {
            if (minimum == this.minimum && maximum == this.maximum)
                return false;
            this.minimum = minimum;
            this.maximum = maximum;
            var args = new RangeChangedEventArgs(this, minimum, maximum);
            RangeChanged?.Invoke(this, args);
            if (args.NewMin != minimum)
                this.minimum = args.NewMin;
            if (args.NewMax != maximum)
                this.maximum = args.NewMax;
            return true;
        }

        /// <summary>
        /// useDIP is ignored in this stub, so the coordinate is the same either way; in
        /// LightningChart, false gives physical pixels instead of device-independent ones.
        /// </summary>
        public float ValueToCoord(double value, bool useDIP = true)
        {
            double start, length;
            bool vertical;
            GetPixelSpan(out start, out length, out vertical);
            double fraction = maximum != minimum ? (value - minimum) / (maximum - minimum) : 0;
            return (float)(vertical ? start + length - fraction * length : start + fraction * length);
        }

        public float[] ValuesToCoords(double[] values, bool useDIP = true)
        {
            float[] coords = new float[values.Length];
            for (int i = 0; i < values.Length; i++)
                coords[i] = ValueToCoord(values[i], useDIP);
            return coords;
        }

        /// <summary>
        /// useDIP and ignoreReversed are ignored in this stub, which has no reversed axes and one
        /// pixel unit; in LightningChart, useDIP chooses device-independent or physical pixels.
        /// </summary>
        public bool CoordToValue(float coord, out double value, bool useDIP = true, bool ignoreReversed = false)
        {
            double start, length;
            bool vertical;
            GetPixelSpan(out start, out length, out vertical);
            if (length <= 0)
            {
                value = minimum;
                return false;
            }
            double fraction = vertical ? (start + length - coord) / length : (coord - start) / length;
            value = minimum + fraction * (maximum - minimum);
            return true;
        }

        // The value distance a drag from one pixel to another covers; 0 on an axis without pixels.
        internal double DragDelta(double from, double to)
        {
            double a, b;
            return CoordToValue((float)from, out a) && CoordToValue((float)to, out b) ? b - a : 0;
        }

        // The pixel span of the axis in chart coordinates; vertical spans grow upwards.
        internal virtual void GetPixelSpan(out double start, out double length, out bool vertical)
        {
            start = 0;
            length = 0;
            vertical = false;
        }
    }

    public class AxisXYBase : AxisBase
    {
        public AxisXYBase()
        {
            MajorGrid = new GridOptions();
            PanningEnabled = true;
            ZoomingEnabled = true;
            RangeRevertEnabled = true;
            RangeRevertMinimum = 0;
            RangeRevertMaximum = 10;
        }

        public GridOptions MajorGrid { get; private set; }
        public bool PanningEnabled { get; set; }
        public bool ZoomingEnabled { get; set; }
        public bool RangeRevertEnabled { get; set; }
        public double RangeRevertMinimum { get; set; }
        public double RangeRevertMaximum { get; set; }

        // Width and height of the axis' own strip (line, ticks, labels and title) beside the graph.
        public RectangleXY GetActiveAxisArea()
        {
            double start, length;
            bool vertical;
            GetPixelSpan(out start, out length, out vertical);
            TitleBase title = AxisTitle();
            double depth = AxisThickness + MajorDivTickStyle.LineLength + LabelTicksGap;
            if (LabelsVisible)
                depth += vertical ? LabelsFont.Size * 0.6 * LabelWidthChars() : LabelsFont.Size * 1.3;
            if (title != null && title.Visible && !string.IsNullOrEmpty(title.Text))
                depth += title.Font.Size * 1.3;
            return vertical ? new RectangleXY((float)depth, (float)length) : new RectangleXY((float)length, (float)depth);
        }

        internal virtual TitleBase AxisTitle()
        {
            return null;
        }

        internal int LabelWidthChars()
        {
            return Math.Max(Minimum.ToString("G6").Length, Maximum.ToString("G6").Length);
        }

        public override bool IsMouseOver(int x, int y, bool useDIP = true)
        {
            return HitStrip(x, y);
        }

        internal bool HitStrip(int x, int y)
        {
            if (!Visible || View == null)
                return false;
            Rect graph = View.GetMarginsRect();
            double start, length;
            bool vertical;
            GetPixelSpan(out start, out length, out vertical);
            RectangleXY area = GetActiveAxisArea();
            if (vertical)
                return x >= graph.Left - area.Width && x <= graph.Left && y >= start && y <= start + length;
            return y >= graph.Bottom && y <= graph.Bottom + area.Height && x >= start && x <= start + length;
        }

        // Range of the series values this axis shows, or false when there are none.
        internal bool DataRange(bool xValues, out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            if (View == null)
                return false;
            int index = xValues ? View.XAxes.IndexOf((AxisX)this) : View.YAxes.IndexOf((AxisY)this);
            foreach (SeriesXY.PointLineSeriesBase series in View.AllPointSeries())
            {
                if ((xValues ? series.AssignXAxisIndex : series.AssignYAxisIndex) != index)
                    continue;
                foreach (SeriesPoint p in series.Points)
                {
                    double v = xValues ? p.X : p.Y;
                    if (double.IsNaN(v) || double.IsInfinity(v))
                        continue;
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                }
            }
            return min <= max;
        }
    }

    public class AxisX : AxisXYBase
    {
        public AxisX()
        {
            Title = new AxisXTitle();
        }

        public AxisXTitle Title { get; private set; }

        public bool Fit(out bool scaleChanged, bool updateChart)
        {
            double min, max;
            scaleChanged = false;
            if (!DataRange(true, out min, out max))
                return false;
            if (min == max)
            {
                min -= 0.5;
                max += 0.5;
            }
            scaleChanged = SetRange(min, max);
            return true;
        }

        internal override TitleBase AxisTitle()
        {
            return Title;
        }

        internal override void GetPixelSpan(out double start, out double length, out bool vertical)
        {
            vertical = false;
            if (View == null)
            {
                start = 0;
                length = 0;
                return;
            }
            Rect graph = View.GetMarginsRect();
            start = graph.Left;
            length = graph.Width;
        }
    }

    public class AxisY : AxisXYBase
    {
        public AxisY()
        {
            Title = new AxisYTitle();
        }

        public AxisYTitle Title { get; private set; }
        public AlignmentHorizontal Alignment { get; set; }
        public int SegmentIndex { get; set; }

        // 0 = automatic division.
        public double MajorDiv { get; set; }

        public int MajorDivCount
        {
            get { return Math.Max(0, GetMajorTicks().Length - 1); }
        }

        public double[] GetMajorTicks()
        {
            double range = Maximum - Minimum;
            if (!(range > 0) || double.IsInfinity(range))
                return new double[0];
            double step = MajorDiv > 0 ? MajorDiv : NiceStep(range / 5);
            var ticks = new List<double>();
            for (double v = Math.Ceiling(Minimum / step) * step; v <= Maximum + step * 1e-9 && ticks.Count < 1000; v += step)
                ticks.Add(Math.Round(v / step) * step);
            return ticks.ToArray();
        }

        public bool Fit(double marginPercents, out bool scaleChanged, bool updateChart, bool compactOnly)
        {
            double min, max;
            scaleChanged = false;
            if (!DataRange(false, out min, out max))
                return false;
            double margin = (max - min) * marginPercents / 100;
            if (margin == 0)
                margin = 0.5;
            min -= margin;
            max += margin;
            if (compactOnly && min <= Minimum && max >= Maximum)
                return true;
            scaleChanged = SetRange(min, max);
            return true;
        }

        internal override TitleBase AxisTitle()
        {
            return Title;
        }

        internal override void GetPixelSpan(out double start, out double length, out bool vertical)
        {
            vertical = true;
            if (View == null)
            {
                start = 0;
                length = 0;
                return;
            }
            View.GetSegmentSpan(SegmentIndex, out start, out length);
        }

        private static double NiceStep(double rough)
        {
            double power = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double f = rough / power;
            return (f < 1.5 ? 1 : f < 3 ? 2 : f < 7 ? 5 : 10) * power;
        }
    }

    public class AxisXTitle : TitleBase
    {
        public AxisXTitle()
        {
            DistanceToAxis = 5;
        }

        public double DistanceToAxis { get; set; }
    }

    public class AxisYTitle : TitleBase
    {
    }

    public class Range
    {
    }

    public class RangeChangedEventArgs : EventArgs
    {
        public RangeChangedEventArgs(AxisBase axis, double newMin, double newMax)
        {
            Axis = axis;
            NewMin = newMin;
            NewMax = newMax;
        }

        public AxisBase Axis { get; private set; }
        public double NewMin { get; set; }
        public double NewMax { get; set; }
    }

    public class RangeChangeInfo
    {
        public RangeChangeInfo(AxisBase axis, double oldMin, double oldMax, double newMin, double newMax)
        {
            Axis = axis;
            OldMin = oldMin;
            OldMax = oldMax;
            NewMin = newMin;
            NewMax = newMax;
        }

        public AxisBase Axis { get; private set; }
        public double OldMin { get; private set; }
        public double OldMax { get; private set; }
        public double NewMin { get; private set; }
        public double NewMax { get; private set; }
    }
}
