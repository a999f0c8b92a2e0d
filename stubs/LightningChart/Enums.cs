// Stand-in for the commercial LightningChart chart library: the enumerations the program names.
namespace Arction.Wpf.SemibindableCharting
{
    public enum AlignmentHorizontal { Left = 0, Center = 1, Right = 2 }

    public enum AlignmentVertical { Top = 0, Center = 1, Bottom = 2 }

    /// <summary>
    /// LightningChart offers more annotation styles than these two; only None and ArrowLowerRight
    /// exist in this stub.
    /// </summary>
    public enum AnnotationStyle { None = 0, ArrowLowerRight = 1 }

    public enum AxisBinding { XAxis = 0, YAxis = 1 }

    public enum AxisMouseWheelAction { None = 0, Zoom = 1, ScaleRange = 2 }

    public enum BorderType { None = 0, LineSimple = 1 }

    public enum ChartUpdateTypes { SyncRender = 0, ForceFullRedraw = 1 }

    public enum CoordinateSystem { AxisValues = 0, ScreenCoordinates = 1 }

    public enum ErrorType { BitmapSizeOverRuntimeLimit = 0, PrintPageSizeError = 1 }

    public enum GradientFill { Solid = 0, Linear = 1 }

    // Signed: the program also casts raw dash masks such as -1 to it.
    public enum LinePattern : int { Solid = 0, Dot = 1, Dotted1 = 4, Dotted2 = 5, Dashed1 = 6, DashDot1 = 7 }

    public enum MouseButtonAction { None = 0, Zoom = 1, Pan = 2, ZoomRectangle = 3, ContextMenu = 4 }

    public enum MouseOverHighlight { None = 0, Simple = 1 }

    public enum MouseWheelZooming { Off = 0, Horizontal = 1, Vertical = 2, HorizontalAndVertical = 3 }

    public enum PanDirection { Both = 0, PanAllDirections = 1 }

    public enum PointColoringTarget { Off = -1, Color1 = 0 }

    public enum RectangleZoomDirection { Both = 0, Horizontal = 1, Vertical = 2, X_and_Y_Axes = 3, X_Axes_Only = 4, Y_Axes_Only = 5 }

    public enum RectFillStyle { None = 0, ColorOnly = 1 }

    public enum RightToLeftZoomActionXY { DoNothing = 0, Undo = 1 }

    public enum TextShadowStyle { Off = 0, None = 1 }

    public enum XAxisAutoPlacement { OppositePivotY = 0 }

    public enum YAxesLayout { Layout2 = 0, ManualLayout = 1 }
}
