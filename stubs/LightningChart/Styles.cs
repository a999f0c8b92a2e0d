// Stand-in for the commercial LightningChart chart library: style and option holders.
// They only keep what is set on them.
using System.Windows.Media;

namespace Arction.Wpf.SemibindableCharting
{
    public class AxisTickStyle : ChartNode
    {
        public AxisTickStyle(int lineLength)
        {
            Color = Colors.White;
            LineLength = lineLength;
        }

        public Color Color { get; set; }
        public int LineLength { get; set; }
    }

    public class BorderStyle : ChartNode
    {
        public Color Color1 { get; set; }
        public BorderType Style { get; set; }
        public double Width { get; set; }
    }

    public class ChartOptions : ChartNode
    {
        public ChartOptions()
        {
            AllowInternalMouseCursorChange = true;
        }

        public bool AllowInternalMouseCursorChange { get; set; }
    }

    public class ChartRenderOptions : ChartNode
    {
        public int AntiAliasLevel { get; set; }
        public ChartUpdateTypes UpdateType { get; set; }
    }

    public class Fill : ChartNode
    {
        public Color Color { get; set; }
        public Color GradientColor { get; set; }
        public GradientFill GradientFill { get; set; }
        public RectFillStyle Style { get; set; }
    }

    public class GridOptions : ChartNode
    {
        public GridOptions()
        {
            Color = Colors.Gray;
            PatternScale = 1;
            Visible = true;
        }

        public Color Color { get; set; }
        public LinePattern Pattern { get; set; }
        public double PatternScale { get; set; }
        public bool Visible { get; set; }
    }

    public class LineStyle : ChartNode
    {
        public LineStyle()
        {
            Color = Colors.White;
            Width = 1;
        }

        public Color Color { get; set; }
        public LinePattern Pattern { get; set; }
        public double Width { get; set; }
    }

    public class PointShapeStyle : ChartNode
    {
        public PointShapeStyle()
        {
            Width = 5;
            Height = 5;
            BodyThickness = 1;
        }

        public double BodyThickness { get; set; }
        public Color Color1 { get; set; }
        public Color Color2 { get; set; }
        public Color Color3 { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
    }

    public class TextShadow : ChartNode
    {
        public TextShadowStyle Style { get; set; }
    }

    public class WpfFont
    {
        public WpfFont()
        {
            Family = new FontFamily("Segoe UI");
            Size = 10;
        }

        public FontFamily Family { get; private set; }
        public double Size { get; set; }
    }
}
