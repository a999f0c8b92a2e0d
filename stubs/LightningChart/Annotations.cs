// Stand-in for the commercial LightningChart chart library: annotations. They keep their place,
// text and style; nothing is drawn.
using System;
using System.Windows;
using System.Windows.Media;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;

namespace Arction.Wpf.SemibindableCharting.Annotations
{
    public class AnnotationXY : HighlightingItemBase
    {
        public AnnotationXY()
        {
            Anchor = new PointFloatXY();
            ArrowLineStyle = new LineStyle();
            BorderLineStyle = new LineStyle();
            Fill = new Fill();
            LocationAxisValues = new PointDoubleXY();
            LocationCoordinateSystem = CoordinateSystem.ScreenCoordinates;
            LocationScreenCoords = new PointFloatXY();
            Shadow = new AnnotationShadow();
            TargetAxisValues = new PointDoubleXY();
            Text = "";
            TextStyle = new AnnotationTextStyle();
            Visible = true;
        }

        public AnnotationXY(ViewXY owner, AxisX axisX, AxisY axisY)
            : this()
        {
            View = owner;
            AssignXAxisIndex = Math.Max(0, owner.XAxes.IndexOf(axisX));
            AssignYAxisIndex = Math.Max(0, owner.YAxes.IndexOf(axisY));
        }

        public PointFloatXY Anchor { get; private set; }
        public bool AnchorAdjustByMouse { get; set; }
        public LineStyle ArrowLineStyle { get; private set; }
        public int AssignXAxisIndex { get; private set; }
        public int AssignYAxisIndex { get; private set; }
        public LineStyle BorderLineStyle { get; private set; }
        public Fill Fill { get; private set; }
        public PointDoubleXY LocationAxisValues { get; private set; }
        public CoordinateSystem LocationCoordinateSystem { get; set; }
        public PointFloatXY LocationScreenCoords { get; private set; }
        public bool ResizeByMouse { get; set; }
        public bool RotateByMouse { get; set; }
        public AnnotationShadow Shadow { get; private set; }
        public AnnotationStyle Style { get; set; }
        public PointDoubleXY TargetAxisValues { get; private set; }
        public string Text { get; set; }
        public AnnotationTextStyle TextStyle { get; private set; }
        public bool Visible { get; set; }

        // Over the annotation when within a text-sized box around its location.
        public override bool IsMouseOver(int x, int y, bool useDIP = true)
        {
            // useDIP is ignored in this stub, so the same box is tested either way; in
            // LightningChart it chooses between device-independent and physical pixels.
            if (!Visible)
                return false;
            double lx = LocationScreenCoords.X;
            double ly = LocationScreenCoords.Y;
            if (LocationCoordinateSystem == CoordinateSystem.AxisValues)
            {
                if (View == null || AssignXAxisIndex >= View.XAxes.Count || AssignYAxisIndex >= View.YAxes.Count)
                    return false;
                lx = View.XAxes[AssignXAxisIndex].ValueToCoord(LocationAxisValues.X);
                ly = View.YAxes[AssignYAxisIndex].ValueToCoord(LocationAxisValues.Y);
            }
            double halfWidth = Math.Max(10, (Text ?? "").Length * 3.5);
            return Math.Abs(x - lx) <= halfWidth && Math.Abs(y - ly) <= 10;
        }

        internal override bool Draggable
        {
            get { return true; }
        }

        // Moves the location (not the target) by the dragged pixels, in its own coordinate system.
        internal override void DragBy(Point from, Point to)
        {
            if (LocationCoordinateSystem != CoordinateSystem.AxisValues)
            {
                LocationScreenCoords.X += (float)(to.X - from.X);
                LocationScreenCoords.Y += (float)(to.Y - from.Y);
                return;
            }
            if (View == null || AssignXAxisIndex >= View.XAxes.Count || AssignYAxisIndex >= View.YAxes.Count)
                return;
            LocationAxisValues.X += View.XAxes[AssignXAxisIndex].DragDelta(from.X, to.X);
            LocationAxisValues.Y += View.YAxes[AssignYAxisIndex].DragDelta(from.Y, to.Y);
        }
    }

    public class AnnotationShadow : ChartNode
    {
        public Color Color { get; set; }
    }

    public class AnnotationTextStyle : ChartNode
    {
        public AnnotationTextStyle()
        {
            Color = Colors.Black;
        }

        public Color Color { get; set; }
        public AlignmentHorizontal MultiLineTextHorizontalAlign { get; set; }
    }

    public class PointDoubleXY
    {
        public double X;
        public double Y;
    }

    public class PointFloatXY
    {
        public float X;
        public float Y;
    }
}
