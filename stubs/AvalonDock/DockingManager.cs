// Stand-in for the AvalonDock docking library: the control that shows a layout. Docked panes are
// laid side by side with splitters (the direction turns at each level), each pane shows a row of
// tabs and its selected window; floating windows get a window of their own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Themes;

namespace Xceed.Wpf.AvalonDock
{
    public class DockingManager : Control
    {
        private readonly Border host = new Border();
        private readonly List<Border> contentHosts = new List<Border>();
        private readonly Dictionary<LayoutFloatingWindow, LayoutFloatingWindowControl> floatingControls = new Dictionary<LayoutFloatingWindow, LayoutFloatingWindowControl>();
        private bool loaded;

        public DockingManager()
        {
            GridSplitterWidth = 6;
            GridSplitterHeight = 6;
            host.SetBinding(Border.BackgroundProperty, new Binding("Background") { Source = this });
            host.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush") { Source = this });
            host.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness") { Source = this });
            host.SetBinding(Border.PaddingProperty, new Binding("Padding") { Source = this });
            AddLogicalChild(host);
            AddVisualChild(host);

            // Layout is created here and cannot be replaced, unlike AvalonDock, where Layout is a
            // settable dependency property that can be assigned or bound.
            Layout = new LayoutRoot();
            Layout.Manager = this;
            Layout.Changed += Refresh;
            Loaded += (s, e) => { loaded = true; Refresh(); };
            Unloaded += (s, e) => { loaded = false; Refresh(); };
            Refresh();
        }

        public LayoutRoot Layout { get; }

        /// <summary>
        /// Theme is stored but never read in this stub, unlike AvalonDock, which applies the
        /// theme's resources to the manager when it is set.
        /// </summary>
        public Theme Theme { get; set; }

        public ContextMenu AnchorableContextMenu { get; set; }

        /// <summary>
        /// DocumentContextMenu is only stored: this stub has no document panes, so nothing opens
        /// this menu, unlike AvalonDock, which opens it on a right click on a document.
        /// </summary>
        public ContextMenu DocumentContextMenu { get; set; }

        public double GridSplitterWidth { get; set; }

        public double GridSplitterHeight { get; set; }

        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows
        {
            get { return new List<LayoutFloatingWindowControl>(floatingControls.Values); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return host;
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { host }.GetEnumerator(); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            host.Measure(constraint);
            return host.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            host.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        // Shows the layout again after any change. Every window content is first released from
        // where it was shown, because a control can sit in one place only. Floating windows are
        // shown only while the manager is loaded (its page is on screen).
        private void Refresh()
        {
            foreach (Border contentHost in contentHosts)
                contentHost.Child = null;
            contentHosts.Clear();

            foreach (LayoutFloatingWindow window in new List<LayoutFloatingWindow>(floatingControls.Keys))
            {
                LayoutFloatingWindowControl control = floatingControls[window];
                if (window.Parent != Layout || !loaded)
                {
                    floatingControls.Remove(window);
                    control.CloseFromManager();
                }
                else control.ReleaseContent();
            }

            host.Child = BuildPanelElement(Layout.RootPanel, false);

            if (!loaded) return;
            foreach (LayoutFloatingWindow window in Layout.FloatingWindows)
            {
                LayoutFloatingWindowControl control;
                if (!floatingControls.TryGetValue(window, out control))
                {
                    control = new LayoutFloatingWindowControl(window);
                    floatingControls.Add(window, control);
                    Window owner = Window.GetWindow(this);
                    if (owner != null && new WindowInteropHelper(owner).Handle != IntPtr.Zero) control.Owner = owner;
                    control.Show();
                }
                control.ShowContent();
            }
        }

        private UIElement BuildPanelElement(ILayoutPanelElement element, bool vertical)
        {
            if (element is LayoutAnchorablePane)
                return BuildPane((LayoutAnchorablePane)element);
            List<UIElement> children = new List<UIElement>();
            if (element is LayoutAnchorablePaneGroup)
                foreach (LayoutAnchorablePane pane in ((LayoutAnchorablePaneGroup)element).Children)
                    children.Add(BuildPane(pane));
            else
                foreach (ILayoutPanelElement child in ((LayoutPanel)element).Children)
                    children.Add(BuildPanelElement(child, !vertical));
            if (children.Count == 1) return children[0];

            Grid grid = new Grid();
            for (int i = 0; i < children.Count; i++)
            {
                if (i > 0)
                {
                    GridSplitter splitter = new GridSplitter();
                    splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                    splitter.VerticalAlignment = VerticalAlignment.Stretch;
                    splitter.Background = Brushes.Transparent;
                    AddToGrid(grid, splitter, vertical, new GridLength(vertical ? GridSplitterHeight : GridSplitterWidth));
                }
                AddToGrid(grid, children[i], vertical, new GridLength(1, GridUnitType.Star));
            }
            return grid;
        }

        private static void AddToGrid(Grid grid, UIElement element, bool vertical, GridLength size)
        {
            if (vertical)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = size });
                Grid.SetRow(element, grid.RowDefinitions.Count - 1);
            }
            else
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                Grid.SetColumn(element, grid.ColumnDefinitions.Count - 1);
            }
            grid.Children.Add(element);
        }

        // A row of tabs (title and a hide button) above the selected window. Click selects, a
        // double click floats, a right click opens AnchorableContextMenu on the window's content.
        private UIElement BuildPane(LayoutAnchorablePane pane)
        {
            DockPanel panel = new DockPanel();
            WrapPanel tabs = new WrapPanel();
            DockPanel.SetDock(tabs, Dock.Top);
            panel.Children.Add(tabs);

            LayoutAnchorable selected = pane.SelectedContent;
            foreach (LayoutAnchorable anchorable in pane.Children)
            {
                LayoutAnchorable item = anchorable;
                TextBlock title = new TextBlock { Text = item.Title, Margin = new Thickness(4, 1, 4, 1), VerticalAlignment = VerticalAlignment.Center };
                Button hide = new Button { Content = "x", Padding = new Thickness(3, 0, 3, 0), Margin = new Thickness(0, 1, 2, 1) };
                hide.Click += (s, e) => item.Hide();
                StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
                header.Children.Add(title);
                header.Children.Add(hide);
                Border tab = new Border { Child = header, Margin = new Thickness(0, 0, 2, 0) };
                if (item == selected)
                {
                    tab.Background = SystemColors.HighlightBrush;
                    title.Foreground = SystemColors.HighlightTextBrush;
                }
                else
                {
                    tab.Background = SystemColors.ControlBrush;
                    title.Foreground = SystemColors.ControlTextBrush;
                }
                tab.MouseLeftButtonDown += (s, e) =>
                {
                    item.IsActive = true;
                    if (e.ClickCount == 2) item.Float();
                    else if (item != pane.SelectedContent)
                    {
                        pane.Select(item);
                        pane.RaiseChanged();
                    }
                };
                tab.MouseRightButtonUp += (s, e) => e.Handled = OpenAnchorableContextMenu(item);
                tabs.Children.Add(tab);
            }

            Border contentHost = new Border();
            if (selected != null)
            {
                contentHost.Child = AsElement(selected.Content);
                contentHost.PreviewMouseDown += (s, e) => selected.IsActive = true;
                contentHost.PreviewGotKeyboardFocus += (s, e) => selected.IsActive = true;
            }
            contentHosts.Add(contentHost);
            panel.Children.Add(contentHost);
            return panel;
        }

        internal bool OpenAnchorableContextMenu(LayoutAnchorable item)
        {
            if (AnchorableContextMenu == null) return false;
            AnchorableContextMenu.PlacementTarget = item.Content as UIElement;
            AnchorableContextMenu.IsOpen = true;
            return true;
        }

        internal static UIElement AsElement(object content)
        {
            if (content == null || content is UIElement) return content as UIElement;
            return new ContentPresenter { Content = content };
        }
    }
}
