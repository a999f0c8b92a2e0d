// Stand-in for the AvalonDock docking library: the dockable windows of a layout. Each one carries
// a ContentId (kept in the layout XML), a Title and the Content it shows.
using System;
using System.ComponentModel;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutContent : LayoutElement
    {
        private string title;
        private object content;
        private bool isActive;
        private bool isClosing;

        public string ContentId { get; set; }

        public string Title
        {
            get { return title; }
            set { title = value; RaiseChanged(); }
        }

        public object Content
        {
            get { return content; }
            set { content = value; RaiseChanged(); }
        }

        public bool CanClose { get; set; } = true;

        // The tab shown in its pane.
        public bool IsSelected { get; internal set; }

        // The last window the user worked in; only one in a layout is active.
        public bool IsActive
        {
            get { return isActive; }
            internal set
            {
                LayoutRoot root = Root as LayoutRoot;
                if (value && root != null)
                    foreach (LayoutAnchorable other in root.Anchorables())
                        other.isActive = false;
                isActive = value;
            }
        }

        public bool IsFloating
        {
            get { return Parent is LayoutAnchorablePane && Parent.Parent is LayoutFloatingWindow; }
        }

        public double FloatingLeft { get; set; }

        public double FloatingTop { get; set; }

        public double FloatingWidth { get; set; }

        public double FloatingHeight { get; set; }

        public event EventHandler<CancelEventArgs> Closing;

        // Asks the Closing handlers, then takes the window out of the layout.
        public void Close()
        {
            if (isClosing || Parent == null) return;
            isClosing = true;
            CancelEventArgs args = new CancelEventArgs();
            if (Closing != null) Closing(this, args);
            isClosing = false;
            if (!args.Cancel) RemoveFromParent();
        }

        // Moves the window out of the docking area into a floating window of the same layout,
        // placed by FloatingLeft/Top/Width/Height. Only a window that sits in the layout can float.
        public void Float()
        {
            LayoutRoot root = Root as LayoutRoot;
            LayoutAnchorable anchorable = this as LayoutAnchorable;
            if (root == null || anchorable == null || IsFloating || !(Parent is LayoutAnchorablePane)) return;
            LayoutFloatingWindow window = new LayoutFloatingWindow();
            window.Pane.Children.Add(anchorable);
            root.FloatingWindows.Add(window);
        }

        // Moves a floating window back into the docking area, as a pane of its own.
        internal void Dock()
        {
            LayoutRoot root = Root as LayoutRoot;
            LayoutAnchorable anchorable = this as LayoutAnchorable;
            if (root == null || anchorable == null || !IsFloating) return;
            LayoutAnchorablePane pane = new LayoutAnchorablePane();
            pane.Children.Add(anchorable);
            root.RootPanel.Children.Add(pane);
        }
    }

    public class LayoutAnchorable : LayoutContent
    {
        public event EventHandler<CancelEventArgs> Hiding;

        public bool CanAutoHide { get; set; }

        // Shown in a pane (docked or floating), not hidden or closed.
        public bool IsVisible
        {
            get { return Parent is LayoutAnchorablePane; }
        }

        // Asks the Hiding handlers, then moves the window to the layout's Hidden list.
        internal void Hide()
        {
            LayoutRoot root = Root as LayoutRoot;
            if (root == null || !IsVisible) return;
            CancelEventArgs args = new CancelEventArgs();
            if (Hiding != null) Hiding(this, args);
            if (args.Cancel || !IsVisible) return;
            root.Hidden.Add(this);
        }
    }
}
