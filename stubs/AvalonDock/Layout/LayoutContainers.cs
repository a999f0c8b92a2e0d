// Stand-in for the AvalonDock docking library: the containers of a layout (root, panels, pane
// groups, panes, floating windows). A pane, group or panel that loses its last child leaves its
// parent.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutRoot : LayoutElement, ILayoutRoot
    {
        public LayoutRoot()
        {
            RootPanel = new LayoutPanel { Parent = this };
            FloatingWindows = new LayoutCollection<LayoutFloatingWindow>(this);
            Hidden = new LayoutCollection<LayoutAnchorable>(this);
        }

        /// <summary>
        /// RootPanel is fixed when the root is built in this stub, unlike AvalonDock, where
        /// RootPanel has a public setter.
        /// </summary>
        public LayoutPanel RootPanel { get; }

        public ObservableCollection<LayoutFloatingWindow> FloatingWindows { get; }

        public ObservableCollection<LayoutAnchorable> Hidden { get; }

        public DockingManager Manager { get; internal set; }

        internal event Action Changed;

        internal void OnChanged()
        {
            if (Changed != null) Changed();
        }

        internal override void RemoveChild(LayoutElement child)
        {
            if (child is LayoutFloatingWindow) FloatingWindows.Remove((LayoutFloatingWindow)child);
            else if (child is LayoutAnchorable) Hidden.Remove((LayoutAnchorable)child);
        }

        // Every anchorable of the layout: docked ones first, then floating, then hidden.
        internal List<LayoutAnchorable> Anchorables()
        {
            List<LayoutAnchorable> list = new List<LayoutAnchorable>();
            Collect(RootPanel, list);
            foreach (LayoutFloatingWindow window in FloatingWindows)
                list.AddRange(window.Pane.Children);
            list.AddRange(Hidden);
            return list;
        }

        private static void Collect(ILayoutPanelElement element, List<LayoutAnchorable> list)
        {
            if (element is LayoutAnchorablePane)
                list.AddRange(((LayoutAnchorablePane)element).Children);
            else if (element is LayoutAnchorablePaneGroup)
                foreach (LayoutAnchorablePane pane in ((LayoutAnchorablePaneGroup)element).Children)
                    list.AddRange(pane.Children);
            else if (element is LayoutPanel)
                foreach (ILayoutPanelElement child in ((LayoutPanel)element).Children)
                    Collect(child, list);
        }
    }

    // Lays its children side by side; the docking manager turns the direction at each level.
    public class LayoutPanel : LayoutElement, ILayoutPanelElement
    {
        public LayoutPanel()
        {
            Children = new LayoutCollection<ILayoutPanelElement>(this);
        }

        public ObservableCollection<ILayoutPanelElement> Children { get; }

        internal override void RemoveChild(LayoutElement child)
        {
            Children.Remove((ILayoutPanelElement)child);
        }

        internal override void OnChildRemoved(LayoutElement child)
        {
            if (Children.Count == 0 && !(Parent is LayoutRoot)) RemoveFromParent();
        }
    }

    public class LayoutAnchorablePaneGroup : LayoutElement, ILayoutPanelElement
    {
        public LayoutAnchorablePaneGroup()
        {
            Children = new LayoutCollection<LayoutAnchorablePane>(this);
        }

        public ObservableCollection<LayoutAnchorablePane> Children { get; }

        internal override void RemoveChild(LayoutElement child)
        {
            Children.Remove((LayoutAnchorablePane)child);
        }

        internal override void OnChildRemoved(LayoutElement child)
        {
            if (Children.Count == 0) RemoveFromParent();
        }
    }

    // Holds anchorables as tabs; one of them is selected and shown.
    public class LayoutAnchorablePane : LayoutElement, ILayoutPanelElement
    {
        public LayoutAnchorablePane()
        {
            Children = new LayoutCollection<LayoutAnchorable>(this);
        }

        public ObservableCollection<LayoutAnchorable> Children { get; }

        /// <summary>
        /// SelectedContent is internal here and is found from the children's IsSelected flags,
        /// unlike AvalonDock, where it is public and follows SelectedContentIndex.
        /// </summary>
        internal LayoutAnchorable SelectedContent
        {
            get
            {
                foreach (LayoutAnchorable child in Children)
                    if (child.IsSelected) return child;
                return Children.Count > 0 ? Children[0] : null;
            }
        }

        internal void Select(LayoutAnchorable selected)
        {
            foreach (LayoutAnchorable child in Children)
                child.IsSelected = child == selected;
        }

        internal override void RemoveChild(LayoutElement child)
        {
            Children.Remove((LayoutAnchorable)child);
        }

        internal override void OnChildAdded(LayoutElement child)
        {
            Select((LayoutAnchorable)child);
        }

        internal override void OnChildRemoved(LayoutElement child)
        {
            LayoutAnchorable removed = (LayoutAnchorable)child;
            if (removed.IsSelected && Children.Count > 0) Select(Children[0]);
            removed.IsSelected = false;
            if (Children.Count == 0) RemoveFromParent();
        }
    }

    // A window of its own outside the docking area, holding one pane; it goes away when the pane
    // is empty.
    public class LayoutFloatingWindow : LayoutElement
    {
        /// <summary>
        /// LayoutFloatingWindow is concrete here and holds a single pane, unlike AvalonDock, where
        /// it is abstract and LayoutAnchorableFloatingWindow holds a pane group as its root panel.
        /// </summary>
        public LayoutFloatingWindow()
        {
            Pane = new LayoutAnchorablePane { Parent = this };
        }

        internal LayoutAnchorablePane Pane { get; }

        internal override void RemoveChild(LayoutElement child)
        {
            RemoveFromParent();
        }
    }
}
