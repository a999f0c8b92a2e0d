// Stand-in for the AvalonDock docking library: base of the layout model. The model is plain
// classes (no WPF objects), so a layout can be built and serialized without a window.
using System.Collections.ObjectModel;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public interface ILayoutElement
    {
        ILayoutRoot Root { get; }
    }

    public interface ILayoutPanelElement : ILayoutElement
    {
    }

    public interface ILayoutRoot
    {
        DockingManager Manager { get; }
    }

    public abstract class LayoutElement : ILayoutElement
    {
        internal LayoutElement Parent { get; set; }

        public ILayoutRoot Root
        {
            get
            {
                LayoutElement element = this;
                while (element != null && !(element is LayoutRoot))
                    element = element.Parent;
                return element as LayoutRoot;
            }
        }

        internal void RemoveFromParent()
        {
            if (Parent != null) Parent.RemoveChild(this);
        }

        internal virtual void RemoveChild(LayoutElement child)
        {
        }

        internal virtual void OnChildAdded(LayoutElement child)
        {
        }

        internal virtual void OnChildRemoved(LayoutElement child)
        {
        }

        // Tells the docking manager that shows this layout to show it again.
        internal void RaiseChanged()
        {
            LayoutRoot root = Root as LayoutRoot;
            if (root != null) root.OnChanged();
        }
    }

    // Child list of a layout element: keeps each child's parent, so an element added to a second
    // list leaves the first one.
    internal class LayoutCollection<T> : ObservableCollection<T> where T : class
    {
        private readonly LayoutElement owner;

        public LayoutCollection(LayoutElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            LayoutElement element = item as LayoutElement;
            if (element.Parent == owner) return;
            element.RemoveFromParent();
            base.InsertItem(index > Count ? Count : index, item);
            element.Parent = owner;
            owner.OnChildAdded(element);
            owner.RaiseChanged();
        }

        protected override void RemoveItem(int index)
        {
            LayoutElement element = this[index] as LayoutElement;
            base.RemoveItem(index);
            element.Parent = null;
            owner.OnChildRemoved(element);
            owner.RaiseChanged();
        }

        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
                (item as LayoutElement).Parent = null;
            base.ClearItems();
            owner.RaiseChanged();
        }
    }
}
