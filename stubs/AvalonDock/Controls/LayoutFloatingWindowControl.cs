// Stand-in for the AvalonDock docking library: the window that shows a floating pane of a layout.
// Closing it hides its window in the layout (the Hiding handlers decide); "Dock" puts it back
// into the docking area.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    public class LayoutFloatingWindowControl : Window
    {
        private readonly LayoutFloatingWindow model;
        private readonly Border contentHost = new Border();
        private bool closingFromManager;
        private bool closingByUser;

        internal LayoutFloatingWindowControl(LayoutFloatingWindow model)
        {
            this.model = model;
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.ToolWindow;

            LayoutAnchorable anchorable = model.Pane.SelectedContent;
            Left = anchorable.FloatingLeft;
            Top = anchorable.FloatingTop;
            Width = anchorable.FloatingWidth > 0 ? anchorable.FloatingWidth : 300;
            Height = anchorable.FloatingHeight > 0 ? anchorable.FloatingHeight : 300;

            Button dock = new Button { Content = "Dock", HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(4, 0, 4, 0) };
            dock.Click += (s, e) =>
            {
                LayoutAnchorable shown = model.Pane.SelectedContent;
                if (shown != null) shown.Dock();
            };
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(dock, System.Windows.Controls.Dock.Top);
            panel.Children.Add(dock);
            panel.Children.Add(contentHost);
            Content = panel;

            LocationChanged += (s, e) =>
            {
                LayoutAnchorable shown = model.Pane.SelectedContent;
                if (shown == null) return;
                shown.FloatingLeft = Left;
                shown.FloatingTop = Top;
            };
            SizeChanged += (s, e) =>
            {
                LayoutAnchorable shown = model.Pane.SelectedContent;
                if (shown == null) return;
                shown.FloatingWidth = ActualWidth;
                shown.FloatingHeight = ActualHeight;
            };
            Activated += (s, e) =>
            {
                LayoutAnchorable shown = model.Pane.SelectedContent;
                if (shown != null) shown.IsActive = true;
            };
        }

        internal void ShowContent()
        {
            LayoutAnchorable shown = model.Pane.SelectedContent;
            if (shown == null) return;
            Title = shown.Title;
            UIElement element = DockingManager.AsElement(shown.Content);
            if (contentHost.Child != element) contentHost.Child = element;
        }

        internal void ReleaseContent()
        {
            LayoutAnchorable shown = model.Pane.SelectedContent;
            if (shown == null || contentHost.Child != shown.Content) contentHost.Child = null;
        }

        internal void CloseFromManager()
        {
            contentHost.Child = null;
            if (closingByUser) return;
            closingFromManager = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (closingFromManager) return;
            LayoutAnchorable shown = model.Pane.SelectedContent;
            if (shown == null) return;
            closingByUser = true;
            shown.Hide();
            closingByUser = false;
            if (shown.Parent == model.Pane) e.Cancel = true;
        }
    }
}
