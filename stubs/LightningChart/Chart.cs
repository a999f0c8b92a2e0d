// Stand-in for the commercial LightningChart chart library: the chart control and its base types.
// It keeps what is set on it, maps axis values to pixels linearly, and draws nothing.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.Titles;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;

namespace Arction.Wpf.SemibindableCharting
{
    public delegate void ChartErrorEventHandler(ErrorType errorType, string errorDescription, string details, LightningChartUltimate chart, object source, DateTime timeStamp);

    public class LightningChartUltimate : Control, IDisposable
    {
        private static string deploymentKey;
        private ViewXY viewXY;
        private int updateCount;
        private Point dragStart;
        private MouseButtonAction dragAction;
        private List<RangeChangeInfo> dragXRanges;
        private List<RangeChangeInfo> dragYRanges;
        private MouseItemBase dragItem;

        public LightningChartUltimate()
        {
            ChartBackground = new Fill();
            ChartRenderOptions = new ChartRenderOptions();
            Options = new ChartOptions();
            Title = new ChartTitle();
            ViewXY = new ViewXY();
            Focusable = true;
        }

        public event EventHandler<AfterRenderingEventArgs> AfterRendering;
        public event ChartErrorEventHandler ChartError;

        public Fill ChartBackground { get; private set; }
        public ChartRenderOptions ChartRenderOptions { get; private set; }
        public ChartOptions Options { get; private set; }
        public ChartTitle Title { get; private set; }

        public ViewXY ViewXY
        {
            get { return viewXY; }
            set
            {
                if (viewXY != null)
                    viewXY.Chart = null;
                viewXY = value;
                if (viewXY != null)
                    viewXY.Chart = this;
                InvalidateVisual();
            }
        }

        // Takes the key and checks nothing.
        public static void SetDeploymentKey(string key)
        {
            deploymentKey = key;
        }

        public int BeginUpdate()
        {
            return ++updateCount;
        }

        public int EndUpdate()
        {
            if (updateCount > 0)
                updateCount--;
            if (updateCount == 0)
                InvalidateVisual();
            return updateCount;
        }

        public int GetBeginUpdateCount()
        {
            return updateCount;
        }

        // Nothing is drawn, so there is nothing to copy.
        public void CopyToClipboard()
        {
        }

        // No rendering engine is started.
        public EngineInitResult[] GetLastEngineInitResults()
        {
            return new EngineInitResult[0];
        }

        /// <summary>
        /// This stub releases nothing; in LightningChart, Dispose frees the chart's rendering
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            AfterRendering?.Invoke(this, new AfterRenderingEventArgs());
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (viewXY == null)
                return;
            Point p = e.GetPosition(this);
            foreach (MouseItemBase item in viewXY.MouseItems())
            {
                bool over = item.MouseInteraction && item.IsMouseOver((int)p.X, (int)p.Y);
                if (over != item.IsHovered)
                {
                    item.IsHovered = over;
                    item.RaiseMouseOver(over, e);
                }
            }
            if (dragAction == MouseButtonAction.Pan && dragXRanges != null)
                viewXY.Pan(dragXRanges, dragYRanges, p.X - dragStart.X, p.Y - dragStart.Y);
            if (dragItem != null && e.LeftButton == MouseButtonState.Pressed)
            {
                dragItem.DragBy(dragStart, p);
                dragStart = p;
                dragItem.RaiseMovedByMouse(e);
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (viewXY == null)
                return;
            Point p = e.GetPosition(this);
            foreach (MouseItemBase item in viewXY.MouseItems())
            {
                if (item.MouseInteraction && item.IsMouseOver((int)p.X, (int)p.Y))
                {
                    item.RaiseMouseDown(e);
                    dragStart = p;
                    AxisXYBase axis = item as AxisXYBase;
                    if (e.ChangedButton == MouseButton.Left && item.Draggable)
                        dragItem = item;
                    else if (e.ChangedButton == MouseButton.Left && axis != null && axis.PanningEnabled)
                    {
                        // A left press on an axis pans that axis alone.
                        dragAction = MouseButtonAction.Pan;
                        dragXRanges = viewXY.CurrentRanges(axis is AxisX ? new[] { axis } : new AxisXYBase[0]);
                        dragYRanges = viewXY.CurrentRanges(axis is AxisY ? new[] { axis } : new AxisXYBase[0]);
                    }
                    return;
                }
            }
            ZoomPanOptions options = viewXY.ZoomPanOptions;
            dragAction = e.ChangedButton == MouseButton.Left ? options.LeftMouseButtonAction
                : e.ChangedButton == MouseButton.Right ? options.RightMouseButtonAction
                : e.ChangedButton == MouseButton.Middle ? options.MiddleMouseButtonAction : MouseButtonAction.None;
            dragStart = p;
            dragXRanges = viewXY.CurrentRanges(viewXY.XAxes);
            dragYRanges = viewXY.CurrentRanges(viewXY.YAxes);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (viewXY != null && (dragAction == MouseButtonAction.ZoomRectangle || dragAction == MouseButtonAction.Zoom))
            {
                Point p = e.GetPosition(this);
                if (p.X < dragStart.X)
                {
                    if (viewXY.ZoomPanOptions.RightToLeftZoomAction == RightToLeftZoomActionXY.Undo)
                        viewXY.ZoomToFit();
                }
                else
                {
                    viewXY.ZoomToRectangle(new Rect(dragStart, p));
                }
            }
            dragAction = MouseButtonAction.None;
            dragXRanges = null;
            dragYRanges = null;
            dragItem = null;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (viewXY != null)
                viewXY.ZoomByWheel(e.GetPosition(this), e.Delta > 0 ? 0.8 : 1.25);
        }
    }

    public class ChartNode : DependencyObject
    {
    }

    public class MouseObject : DependencyObject
    {
        public object Tag { get; set; }

        internal ViewXY View { get; set; }
    }

    public class MouseItemBase : MouseObject
    {
        internal bool IsHovered;

        public MouseItemBase()
        {
            MouseInteraction = true;
        }

        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseOverOn;
        public event MouseEventHandler MouseOverOff;
        public event MouseEventHandler MovedByMouse;

        public bool MouseInteraction { get; set; }

        public virtual bool IsMouseOver(int x, int y, bool useDIP = true)
        {
            return false;
        }

        // Whether a left press on the item drags it, and the drag by the mouse from one chart
        // pixel to another.
        internal virtual bool Draggable
        {
            get { return false; }
        }

        internal virtual void DragBy(Point from, Point to)
        {
        }

        internal void RaiseMouseDown(MouseEventArgs e)
        {
            MouseDown?.Invoke(this, e);
        }

        internal void RaiseMouseOver(bool over, MouseEventArgs e)
        {
            if (over)
                MouseOverOn?.Invoke(this, e);
            else
                MouseOverOff?.Invoke(this, e);
        }

        internal void RaiseMovedByMouse(MouseEventArgs e)
        {
            MovedByMouse?.Invoke(this, e);
        }
    }

    public class HighlightingItemBase : MouseItemBase
    {
        public MouseOverHighlight MouseHighlight { get; set; }
    }

    public class AfterRenderingEventArgs : EventArgs
    {
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double newValue)
        {
            NewValue = newValue;
        }

        public double NewValue { get; private set; }
    }

    public class EngineInitResult
    {
        public EngineInitResult(string deviceType, bool success)
        {
            DeviceType = deviceType;
            Success = success;
            Exceptions = new List<Exception>();
        }

        public string DeviceType { get; private set; }
        public bool Success { get; private set; }
        public List<Exception> Exceptions { get; private set; }
    }

    public class GraphSegmentInfo
    {
    }

    public struct RectangleXY
    {
        public float Width;
        public float Height;

        public RectangleXY(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }

    public struct SegmentLine
    {
        public double AX;
        public double AY;
        public double BX;
        public double BY;
        public object Tag;
    }

    public struct SeriesPoint
    {
        public double X;
        public double Y;
        public Color PointColor;
        public object Tag;

        public SeriesPoint(double x, double y)
        {
            X = x;
            Y = y;
            PointColor = Colors.Transparent;
            Tag = null;
        }

        public SeriesPoint(double x, double y, Color pointColor)
        {
            X = x;
            Y = y;
            PointColor = pointColor;
            Tag = null;
        }
    }
}
