// Stand-in for the AvalonDock docking library: themes are plain markers; the docking manager
// keeps the one assigned to it and draws the same either way.
namespace Xceed.Wpf.AvalonDock.Themes
{
    public abstract class Theme
    {
    }

    public class AeroTheme : Theme
    {
    }

    public class VS2010Theme : Theme
    {
    }
}
