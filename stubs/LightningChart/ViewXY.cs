// Stand-in for the commercial LightningChart chart library: the XY view. It holds the axes, series
// and options, lays out the graph area from the chart size and margins, and applies zoom and pan
// to the axis ranges after the Before* events (which may cancel them). Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using Arction.Wpf.SemibindableCharting.Annotations;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.SeriesXY;

namespace Arction.Wpf.SemibindableCharting.Views.ViewXY
{
    public class ViewXY : ChartNode
    {
        public ViewXY()
        {
            Annotations = Owned(new FreezableCollection<AnnotationXY>());
            Bands = Owned(new FreezableCollection<Band>());
            ConstantLines = Owned(new FreezableCollection<ConstantLine>());
            FreeformPointLineSeries = Owned(new FreezableCollection<FreeformPointLineSeries>());
            LineCollections = Owned(new FreezableCollection<LineCollection>());
            LineSeriesCursors = Owned(new FreezableCollection<LineSeriesCursor>());
            PointLineSeries = Owned(new FreezableCollection<PointLineSeries>());
            XAxes = Owned(new FreezableCollection<AxisX>());
            YAxes = Owned(new FreezableCollection<AxisY>());
            AxisLayout = new AxisLayout();
            GraphBackground = new Fill();
            Margins = new Thickness(60, 30, 20, 50);
            ZoomPanOptions = new ZoomPanOptions();
        }

        public event EventHandler<BeforePanningXYEventArgs> BeforePanning;
        public event EventHandler<BeforeZoomingXYEventArgs> BeforeZooming;

        public FreezableCollection<AnnotationXY> Annotations { get; private set; }
        public AxisLayout AxisLayout { get; private set; }
        public FreezableCollection<Band> Bands { get; private set; }
        public FreezableCollection<ConstantLine> ConstantLines { get; private set; }
        public FreezableCollection<FreeformPointLineSeries> FreeformPointLineSeries { get; private set; }
        public Fill GraphBackground { get; private set; }
        public System.Windows.Media.Color GraphBorderColor { get; set; }
        public FreezableCollection<LineCollection> LineCollections { get; private set; }
        public FreezableCollection<LineSeriesCursor> LineSeriesCursors { get; private set; }
        public Thickness Margins { get; set; }
        public FreezableCollection<PointLineSeries> PointLineSeries { get; private set; }
        public FreezableCollection<AxisX> XAxes { get; private set; }
        public FreezableCollection<AxisY> YAxes { get; private set; }
        public ZoomPanOptions ZoomPanOptions { get; private set; }

        internal LightningChartUltimate Chart { get; set; }

        // The graph area inside the margins, in chart pixels.
        public Rect GetMarginsRect()
        {
            double width = Chart != null ? Chart.ActualWidth : 0;
            double height = Chart != null ? Chart.ActualHeight : 0;
            return new Rect(Margins.Left, Margins.Top,
                Math.Max(0, width - Margins.Left - Margins.Right), Math.Max(0, height - Margins.Top - Margins.Bottom));
        }

        /// <summary>
        /// This stub returns a new GraphSegmentInfo without filling it from AxisLayout or the graph
        /// size, whereas the library reports the actual positions of the graph segments.
        /// </summary>
        public GraphSegmentInfo GetGraphSegmentInfo()
        {
            return new GraphSegmentInfo();
        }

        public void ZoomToFit()
        {
            var args = new BeforeZoomingXYEventArgs(false);
            foreach (AxisX axis in XAxes)
                AddFitRange(args.XRanges, axis, true);
            foreach (AxisY axis in YAxes)
                AddFitRange(args.YRanges, axis, false);
            Apply(args.XRanges, args.YRanges, args, a => BeforeZooming?.Invoke(this, a));
        }

        // Vertical span of Y segment 'index': segments share the graph height by their Height
        // weights, top to bottom, with SegmentsGap between them; without segments it is the whole graph.
        internal void GetSegmentSpan(int index, out double start, out double length)
        {
            Rect graph = GetMarginsRect();
            start = graph.Top;
            length = graph.Height;
            int count = AxisLayout.Segments.Count;
            if (count == 0)
                return;
            index = Math.Max(0, Math.Min(index, count - 1));
            double total = 0;
            foreach (YAxisSegment segment in AxisLayout.Segments)
                total += Math.Max(0, segment.Height);
            double free = Math.Max(0, graph.Height - AxisLayout.SegmentsGap * (count - 1));
            for (int i = 0; i < count; i++)
            {
                double weight = Math.Max(0, AxisLayout.Segments[i].Height);
                length = total > 0 ? free * weight / total : free / count;
                if (i == index)
                    return;
                start += length + AxisLayout.SegmentsGap;
            }
        }

        internal IEnumerable<PointLineSeriesBase> AllPointSeries()
        {
            foreach (PointLineSeriesBase series in PointLineSeries)
                yield return series;
            foreach (PointLineSeriesBase series in FreeformPointLineSeries)
                yield return series;
        }

        // Items under the mouse are looked for in this order, the topmost first.
        internal List<MouseItemBase> MouseItems()
        {
            var items = new List<MouseItemBase>();
            items.AddRange(Annotations);
            items.AddRange(LineSeriesCursors);
            items.AddRange(ConstantLines);
            items.AddRange(AllPointSeries());
            items.AddRange(Bands);
            items.AddRange(XAxes);
            items.AddRange(YAxes);
            return items;
        }

        internal List<RangeChangeInfo> CurrentRanges(IEnumerable axes)
        {
            var ranges = new List<RangeChangeInfo>();
            foreach (AxisBase axis in axes)
                ranges.Add(new RangeChangeInfo(axis, axis.Minimum, axis.Maximum, axis.Minimum, axis.Maximum));
            return ranges;
        }

        // Moves the ranges taken at the start of a drag by the dragged pixels.
        internal void Pan(List<RangeChangeInfo> startX, List<RangeChangeInfo> startY, double dx, double dy)
        {
            Rect graph = GetMarginsRect();
            var args = new BeforePanningXYEventArgs();
            foreach (RangeChangeInfo r in startX)
            {
                if (!((AxisXYBase)r.Axis).PanningEnabled || graph.Width <= 0)
                    continue;
                double shift = -dx / graph.Width * (r.OldMax - r.OldMin);
                args.XRanges.Add(new RangeChangeInfo(r.Axis, r.Axis.Minimum, r.Axis.Maximum, r.OldMin + shift, r.OldMax + shift));
            }
            foreach (RangeChangeInfo r in startY)
            {
                double start, length;
                GetSegmentSpan(((AxisY)r.Axis).SegmentIndex, out start, out length);
                if (!((AxisXYBase)r.Axis).PanningEnabled || length <= 0)
                    continue;
                double shift = dy / length * (r.OldMax - r.OldMin);
                args.YRanges.Add(new RangeChangeInfo(r.Axis, r.Axis.Minimum, r.Axis.Maximum, r.OldMin + shift, r.OldMax + shift));
            }
            Apply(args.XRanges, args.YRanges, args, a => BeforePanning?.Invoke(this, a));
        }

        internal void ZoomToRectangle(Rect rect)
        {
            RectangleZoomDirection direction = ZoomPanOptions.RectangleZoomDirection;
            bool zoomX = direction != RectangleZoomDirection.Vertical && direction != RectangleZoomDirection.Y_Axes_Only;
            bool zoomY = direction != RectangleZoomDirection.Horizontal && direction != RectangleZoomDirection.X_Axes_Only;
            var args = new BeforeZoomingXYEventArgs(false);
            if (zoomX)
                foreach (AxisX axis in XAxes)
                    AddCoordRange(args.XRanges, axis, rect.Left, rect.Right);
            if (zoomY)
                foreach (AxisY axis in YAxes)
                    AddCoordRange(args.YRanges, axis, rect.Bottom, rect.Top);
            Apply(args.XRanges, args.YRanges, args, a => BeforeZooming?.Invoke(this, a));
        }

        // Scales the ranges by 'factor' around the value under the mouse.
        internal void ZoomByWheel(Point mouse, double factor)
        {
            MouseWheelZooming zooming = ZoomPanOptions.MouseWheelZooming;
            if (zooming == MouseWheelZooming.Off || !GetMarginsRect().Contains(mouse))
                return;
            var args = new BeforeZoomingXYEventArgs(true);
            if (zooming != MouseWheelZooming.Vertical)
                foreach (AxisX axis in XAxes)
                    AddScaledRange(args.XRanges, axis, (float)mouse.X, factor);
            if (zooming != MouseWheelZooming.Horizontal)
                foreach (AxisY axis in YAxes)
                    AddScaledRange(args.YRanges, axis, (float)mouse.Y, factor);
            Apply(args.XRanges, args.YRanges, args, a => BeforeZooming?.Invoke(this, a));
        }

        private static void AddFitRange(List<RangeChangeInfo> ranges, AxisXYBase axis, bool xValues)
        {
            double min, max;
            if (axis.ZoomingEnabled && axis.DataRange(xValues, out min, out max) && min < max)
                ranges.Add(new RangeChangeInfo(axis, axis.Minimum, axis.Maximum, min, max));
        }

        private static void AddCoordRange(List<RangeChangeInfo> ranges, AxisXYBase axis, double from, double to)
        {
            double min, max;
            if (axis.ZoomingEnabled && axis.CoordToValue((float)from, out min) && axis.CoordToValue((float)to, out max) && min < max)
                ranges.Add(new RangeChangeInfo(axis, axis.Minimum, axis.Maximum, min, max));
        }

        private static void AddScaledRange(List<RangeChangeInfo> ranges, AxisXYBase axis, float coord, double factor)
        {
            double center;
            if (!axis.ZoomingEnabled || !axis.CoordToValue(coord, out center))
                return;
            ranges.Add(new RangeChangeInfo(axis, axis.Minimum, axis.Maximum,
                center - (center - axis.Minimum) * factor, center + (axis.Maximum - center) * factor));
        }

        private void Apply<T>(List<RangeChangeInfo> xRanges, List<RangeChangeInfo> yRanges, T args, Action<T> raise)
            where T : CancelRangesEventArgs
        {
            if (xRanges.Count == 0 && yRanges.Count == 0)
                return;
            raise(args);
            if (args.Cancel)
                return;
            foreach (RangeChangeInfo r in xRanges)
                r.Axis.SetRange(r.NewMin, r.NewMax);
            foreach (RangeChangeInfo r in yRanges)
                r.Axis.SetRange(r.NewMin, r.NewMax);
        }

        private FreezableCollection<T> Owned<T>(FreezableCollection<T> collection) where T : MouseObject
        {
            ((INotifyCollectionChanged)collection).CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (MouseObject item in e.NewItems)
                        item.View = this;
            };
            return collection;
        }
    }

    public class CancelRangesEventArgs : EventArgs
    {
        public CancelRangesEventArgs()
        {
            XRanges = new List<RangeChangeInfo>();
            YRanges = new List<RangeChangeInfo>();
        }

        public bool Cancel { get; set; }
        public List<RangeChangeInfo> XRanges { get; private set; }
        public List<RangeChangeInfo> YRanges { get; private set; }
    }

    public class BeforePanningXYEventArgs : CancelRangesEventArgs
    {
    }

    public class BeforeZoomingXYEventArgs : CancelRangesEventArgs
    {
        public BeforeZoomingXYEventArgs(bool byWheel)
        {
            ByWheel = byWheel;
        }

        public bool ByWheel { get; private set; }
    }

    /// <summary>
    /// These settings have no effect in this stub, since no Y range is ever refitted. In the
    /// library, enabling it refits the Y axes to the data every UpdateInterval.
    /// </summary>
    public class AutoYFit : ChartNode
    {
        public bool Enabled { get; set; }
        public bool TargetAllYAxes { get; set; }
        public int UpdateInterval { get; set; }
    }

    public class AxisLayout : ChartNode
    {
        public AxisLayout()
        {
            AutoAdjustAxisGap = 5;
            AutoAdjustMargins = true;
            Segments = new FreezableCollection<YAxisSegment>();
            SegmentsGap = 10;
        }

        public double AutoAdjustAxisGap { get; set; }
        public bool AutoAdjustMargins { get; set; }
        public FreezableCollection<YAxisSegment> Segments { get; private set; }
        public double SegmentsGap { get; set; }
        public XAxisAutoPlacement XAxisAutoPlacement { get; set; }
        public YAxesLayout YAxesLayout { get; set; }
    }

    public class YAxisSegment : ChartNode
    {
        public YAxisSegment()
        {
            Height = 1;
        }

        public double Height { get; set; }
    }

    public class LineSeriesCursor : HighlightingItemBase
    {
        public LineSeriesCursor()
        {
            LineStyle = new LineStyle();
            TrackPoint = new TrackPointStyle();
        }

        public LineStyle LineStyle { get; private set; }
        public bool SnapToPoints { get; set; }
        public TrackPointStyle TrackPoint { get; private set; }
        public double ValueAtXAxis { get; set; }

        public override bool IsMouseOver(int x, int y, bool useDIP = true)
        {
            return View != null && View.XAxes.Count > 0 && Math.Abs(View.XAxes[0].ValueToCoord(ValueAtXAxis) - x) <= 3;
        }
    }

    public class TrackPointStyle : ChartNode
    {
        public bool Antialiasing { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
    }

    public class ZoomPanOptions : ChartNode
    {
        public ZoomPanOptions()
        {
            AutoYFit = new AutoYFit();
            LeftMouseButtonAction = MouseButtonAction.Zoom;
            RightMouseButtonAction = MouseButtonAction.Pan;
            MouseWheelZooming = MouseWheelZooming.HorizontalAndVertical;
            ZoomOutRectFill = new Fill();
            ZoomOutRectLine = new LineStyle();
            ZoomRectFill = new Fill();
            ZoomRectLine = new LineStyle();
        }

        public bool AltEnabled { get; set; }
        public AutoYFit AutoYFit { get; private set; }
        public AxisMouseWheelAction AxisMouseWheelAction { get; set; }
        public bool CtrlEnabled { get; set; }
        public MouseButtonAction LeftMouseButtonAction { get; set; }
        public MouseButtonAction MiddleMouseButtonAction { get; set; }
        public MouseWheelZooming MouseWheelZooming { get; set; }
        public PanDirection PanDirection { get; set; }
        public RectangleZoomDirection RectangleZoomDirection { get; set; }
        public bool RectangleZoomLimitInsideGraph { get; set; }
        public MouseButtonAction RightMouseButtonAction { get; set; }
        public RightToLeftZoomActionXY RightToLeftZoomAction { get; set; }
        public bool ShiftEnabled { get; set; }
        public Fill ZoomOutRectFill { get; private set; }
        public LineStyle ZoomOutRectLine { get; private set; }
        public Fill ZoomRectFill { get; private set; }
        public LineStyle ZoomRectLine { get; private set; }
    }
}
