// Stand-in for the commercial LightningChart chart library: namespaces the program only names in
// `using` lines. Each holds one empty type so that the namespace exists.
namespace Arction
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.Axes.Elements
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.Axes.TickStrategies
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.Effects
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.IndicatorsNonGeneric
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.LegendBoxBuilders
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.LightningScrollbar
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.LinearGauges
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.RectangleFigures
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.Series3D
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.SeriesOptions
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.SeriesXY.PointLineSeriesFormatters
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.Tools
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.X3DModel
{
    public static class NamespacePlaceholder { }
}

namespace Arction.Wpf.SemibindableCharting.XYWave3D
{
    public static class NamespacePlaceholder { }
}
