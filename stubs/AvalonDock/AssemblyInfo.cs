// Stand-in for the AvalonDock docking library: maps its XAML namespace URI to the namespaces
// of this replacement.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "Xceed.Wpf.AvalonDock.Layout")]
[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "Xceed.Wpf.AvalonDock.Controls")]
[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "Xceed.Wpf.AvalonDock.Themes")]
