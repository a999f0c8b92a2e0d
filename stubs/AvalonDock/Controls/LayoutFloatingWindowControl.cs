// Stand-in for the AvalonDock docking library: the window that shows a floating pane of a layout.
// Closing it hides its window in the layout (the Hiding handlers decide); "Dock" puts it back
// into the docking area. A right click on its title opens the manager's window menu.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// Concrete here, with an internal constructor, unlike AvalonDock, where
    /// LayoutFloatingWindowControl is abstract and a floating anchorable is shown by the derived
    /// LayoutAnchorableFloatingWindowControl.
    /// </summary>
    public class LayoutFloatingWindowControl : Window
    {
        private const int WM_NCRBUTTONDOWN = 0x00A4;
        private const int WM_NCRBUTTONUP = 0x00A5;
        private const int HTCAPTION = 2;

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

        // A right press and release on the caption (HTCAPTION) open AnchorableContextMenu instead
        // of the system menu.
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook((IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
            {
                LayoutRoot root = model.Root as LayoutRoot;
                LayoutAnchorable shown = model.Pane.SelectedContent;
                if ((msg == WM_NCRBUTTONDOWN || msg == WM_NCRBUTTONUP) && wParam.ToInt32() == HTCAPTION
                    && root != null && root.Manager != null && root.Manager.AnchorableContextMenu != null && shown != null)
                {
                    if (msg == WM_NCRBUTTONUP) root.Manager.OpenAnchorableContextMenu(shown);
                    handled = true;
                }
                return IntPtr.Zero;
            });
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
