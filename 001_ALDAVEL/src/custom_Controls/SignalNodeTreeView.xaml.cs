/*
 * A WPF user control that shows SignalNode objects as a tree. It keeps every top-level node in the
 * Source set but binds only the ViewList_Signals collection to the TreeView. AddNode,
 * AddSignalDefinition and RemoveNode change Source, folding signals into group nodes by name.
 * AddNode and RemoveNode then reapply the last filter text through Controller.FilterNodes to
 * refresh the visible list. Mouse handlers on each item's Grid turn presses into NodeClicked,
 * NodeDoubleClick and NodeRightClick events and can start a drag of the node, while SelectionMode
 * decides whether a clicked node stays selected or is marked only for the length of the click.
 */
using ALDAVEL.Objects;
using ALDAVEL.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaction logic for SignalNodeTreeView.xaml
    /// </summary>
    public partial class SignalNodeTreeView : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; SetSource is the caller here, for "Source".
        /// </summary>
        void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
               PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns the set itself, not a copy, so callers that add or remove through it change what
        /// later filtering works on.
        /// </summary>
        public HashSet<ALDAVEL.Objects.SignalNode> Source { get => _Source; }
        /// <summary>
        /// Null whenever SelectionMode is NONE, even if the tree has a selected item, and null when
        /// the selected item is not a SignalNode.
        /// </summary>
        public ALDAVEL.Objects.SignalNode SelectedItem { get { if(SelectionMode == SelectionModes.SINGLE && SignalTree.SelectedItem != null) return SignalTree.SelectedItem as ALDAVEL.Objects.SignalNode; else return null; } }
        /// <summary>
        /// Starts as an empty set; SetSource swaps in the caller's set, after which ClearList and
        /// the add and remove methods work on that caller-owned instance.
        /// </summary>
        private HashSet<ALDAVEL.Objects.SignalNode> _Source { get; set; } = new HashSet<ALDAVEL.Objects.SignalNode>();
        public SelectionModes SelectionMode { get; set; } = SelectionModes.NONE;

        /// <summary>
        /// The collection bound to the tree; it holds the shown top-level nodes, while Source holds
        /// all of them.
        /// </summary>
        private ObservableCollection<ALDAVEL.Objects.SignalNode> ViewList_Signals { get; set; } = new ObservableCollection<ALDAVEL.Objects.SignalNode>();

        /// <summary>
        /// Filter text reused by FilterByLast after each add or remove; empty until FilterList is
        /// first called.
        /// </summary>
        String _LastFilter = "";

        /// <summary>
        /// When true, every item press ends by starting a drag of the node; when false, the
        /// MouseEnter handler instead raises NodeClicked for items entered with the left button
        /// held.
        /// </summary>
        public bool isDragAllowed = true;
        public SignalNodeTreeView()
        {
            InitializeComponent();
            // Setting the control itself as DataContext lets the XAML bind to the control's own
            // properties.
            this.DataContext = this;
            ViewList_Signals = new ObservableCollection<ALDAVEL.Objects.SignalNode>();
            // The tree shows the visible list directly, so any change to ViewList_Signals appears
            // at once without rebinding.
            SignalTree.ItemsSource = ViewList_Signals;
        }        
        /// <summary>
        /// NONE keeps no lasting selection: a pressed node is flagged selected only during the
        /// press and the old node is unflagged on change; SINGLE keeps the tree's selection and
        /// mirrors it in IsSelected.
        /// </summary>
        public enum SelectionModes
        {
            NONE = 0,
            SINGLE = 1
        }
        /// <summary>
        /// Handlers receive the pressed SignalNode as the source argument, not this control.
        /// </summary>
        public delegate void NodeClickedEventHandler(object source, NodeClickedEventArgs e);
        public event NodeClickedEventHandler NodeClicked;
        /// <summary>
        /// Double clicks are delivered with NodeClickedEventArgs as well.
        /// </summary>
        public delegate void NodeDoubleClickEventHandler(object source, NodeClickedEventArgs e);
        public event NodeDoubleClickEventHandler NodeDoubleClick;
        public delegate void NodeRightClickEventHandler(object source, NodeRightClickEventArgs e);
        public event NodeRightClickEventHandler NodeRightClick;



        public class NodeClickedEventArgs : EventArgs
        {
            public ALDAVEL.Objects.SignalNode Node;
            public NodeClickedEventArgs(ALDAVEL.Objects.SignalNode node)
            {
                this.Node = node;
            }
        }
        public class NodeDoubleClickEventArgs : EventArgs
        {
            public ALDAVEL.Objects.SignalNode Node;
            public NodeDoubleClickEventArgs(ALDAVEL.Objects.SignalNode node)
            {
                this.Node = node;
            }
        }
        /// <summary>
        /// Unlike the other two argument types it does not derive from EventArgs, and it carries a
        /// Handled flag that subscribers can set.
        /// </summary>
        public class NodeRightClickEventArgs
        {
            public ALDAVEL.Objects.SignalNode Node;
            public bool Handled = false;
            public NodeRightClickEventArgs(ALDAVEL.Objects.SignalNode node)
            {
                this.Node = node;
            }
        }
        /// <summary>
        /// Keeps each node's IsSelected flag in step with the TreeView selection; the console line
        /// writes the newly selected node's name.
        /// </summary>
        private void SignalTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (SignalTree.SelectedItem != null) Console.WriteLine("Selected Item = " + (SignalTree.SelectedItem as ALDAVEL.Objects.SignalNode).Name);
            switch (SelectionMode)
            {
                case SelectionModes.NONE:
                    // In NONE mode the previous node is unflagged and focus returns to the tree
                    // whenever something is selected.
                    if (SignalTree.SelectedItem != null)
                    {
                        if(e.OldValue != null) (e.OldValue as ALDAVEL.Objects.SignalNode).IsSelected = false;
                        SignalTree.Focus();
                    }
                    break;
                case SelectionModes.SINGLE:
                    // The sync runs only when the previous selection is a top-level entry of the
                    // visible list, so moving away from a child node, or selecting with no
                    // previous item, changes no flags here.
                    if (ViewList_Signals.Contains<object>(e.OldValue))
                    {
                        if (e.OldValue != null) (e.OldValue as ALDAVEL.Objects.SignalNode).IsSelected = false;
                        if(e.NewValue != null) (e.NewValue as ALDAVEL.Objects.SignalNode).IsSelected = true;
                        // Marks the routed event handled so it stops bubbling to outer elements.
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }

        #region Handlers
        /// <summary>
        /// Sender is the Grid of an item template whose DataContext is the node; the steps are mark
        /// selected, raise at most one event, then optionally drag.
        /// </summary>
        private void Signal_TreeViewItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            object d = (sender as Grid).DataContext;
            if (sender is Grid)
            {
                ALDAVEL.Objects.SignalNode Node = (sender as Grid).DataContext as ALDAVEL.Objects.SignalNode;
                if (Node == null) return;
                try
                {
                    //Handle Select                         
                    if (SelectionMode == SelectionModes.NONE && Node != null)
                    {
                        // In NONE mode this flag lasts only until the finally block below clears
                        // it.
                        Node.IsSelected = true; 
                    }
                    //Handle Event   
                    if (NodeRightClick != null && Node != null && e.RightButton == MouseButtonState.Pressed)
                    {
                        // A right press raises NodeRightClick only if the element actually hit is
                        // a TextBlock or Border whose DataContext is this same node; other hit
                        // elements raise nothing. With no NodeRightClick subscriber, a right press
                        // falls through to the click branches below.
                        TextBlock _OriginalTextBlock = e.OriginalSource as TextBlock;
                        Border _OriginalBorder = e.OriginalSource as Border;
                        bool c = false;
                        if (_OriginalTextBlock != null)
                        {
                            if (_OriginalTextBlock.DataContext == d) c = true;                            
                        }
                        else if(_OriginalBorder != null)
                        {
                            if (_OriginalBorder.DataContext == d) c = true;
                        }
                        if (c)
                            NodeRightClick.Invoke(Node, new NodeRightClickEventArgs(Node));
                    }                        
                    else if (NodeClicked != null && Node != null && e.ClickCount < 2 )
                    {                        
                        // The first press of a double click has ClickCount 1 and the second has 2,
                        // so a double click raises NodeClicked once and then NodeDoubleClick.
                        NodeClicked.Invoke(Node, new NodeClickedEventArgs(Node));
                    }
                    else if (NodeDoubleClick != null && Node != null && e.ClickCount >= 2)
                    {
                        NodeDoubleClick.Invoke(Node, new NodeClickedEventArgs(Node));
                    }
                    if (isDragAllowed)
                    {
                        if (Node != null)
                        {
                            // DoDragDrop blocks until the drag ends, so the finally step and the
                            // refocus below run only after the drop or cancel; the node itself is
                            // the drag data.
                            DragDrop.DoDragDrop(SignalTree, Node, System.Windows.DragDropEffects.All);
                        }
                    }

                }
                catch (Exception eeeeeeee)
                {

                }
                finally
                {
                    // Exceptions from subscribers or the drag are caught above and not rethrown,
                    // so in NONE mode this clearing runs after every press and the node does not
                    // stay flagged.
                    if (SelectionMode == SelectionModes.NONE)
                    {
                        Node.IsSelected = false;
                    }
                }                
                SignalTree.Focus();
            }
        }  
        private void Signal_TreeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Active only when dragging is off: entering an item with the left button held raises
            // NodeClicked for it, so sweeping the pointer across items clicks each one.
            if (sender is Grid && e.LeftButton == MouseButtonState.Pressed && !isDragAllowed)
            {
                ALDAVEL.Objects.SignalNode Node = (sender as Grid).DataContext as ALDAVEL.Objects.SignalNode;
                if (NodeClicked != null && Node != null)
                    NodeClicked.Invoke(Node, new NodeClickedEventArgs(Node));
            }
        }
        #region methods

        /// <summary>
        /// Copies or merges the given node into Source rather than adding the instance itself, then
        /// refreshes the visible list with the last filter.
        /// </summary>
        public void AddNode(ALDAVEL.Objects.SignalNode node)
        {
            if (node == null) return;
            switch (node.NodeType)
            {
                case SignalNode.NodeTypes.Group:

                    // A top-level node with the same name means the group is merged: each child's
                    // definition goes through AddSignalDefinition, which places it by that
                    // definition's own Group.
                    if (Source.Where(x => x.Name == node.Name).Count() >0)
                    {
                        SignalNode _existingRootNode = Source.Where(x => x.Name == node.Name).FirstOrDefault();
                        foreach (var item in node.Children)
                        {
                            AddSignalDefinition(item.Definition);
                        }
                    }
                    else
                    {
                        // A new group enters the tree as the copy returned by NodeCopy, not as the
                        // caller's instance.
                        SignalNode _copiedNode = node.NodeCopy();
                        _ADDNode(_copiedNode);
                    }
                    break;
                default:

                    // A top-level node with the same ID already present means nothing is added.
                    if (Source.Where(x => x.ID == node.ID).Count() > 0)
                    {

                    }
                    else if (Source.Where(x => x.Name == node.Definition.Group).Count() > 0)
                    {
                        // A top-level node named after the definition's Group receives a copy of
                        // the node as a child unless one of its children has that ID. Example:
                        // group "Engine" with child IDs 1 and 2; adding ID 3 appends a copy,
                        // adding ID 2 does nothing.
                        SignalNode _existingGroupNode = Source.Where(x => x.Name == node.Definition.Group).FirstOrDefault();
                        if (_existingGroupNode == null) // check if Group node not exists but sub signal already does in wrong group
                        {
                            if (Source.Where(x => x.Definition.ID == node.ID).Count() > 0)
                            {
                            }
                            else
                                AddSignalDefinition(node.Definition);
                        }
                        else
                        {
                            bool exit = false;
                            foreach (var item in _existingGroupNode.Children)
                            {
                                if (item.ID == node.ID)
                                {
                                    exit = true;
                                    break;
                                }
                            }
                            if (!exit)
                            {
                                _existingGroupNode.AddSubNode(node.NodeCopy());
                            }                            
                        }
                        
                    }
                    else
                    {
                        // With no matching top-level node, AddSignalDefinition builds the node,
                        // and possibly a new group, from the definition.
                        AddSignalDefinition(node.Definition);
                    }
                    break;
            }
            // Reapplies the stored filter so the visible list reflects the change.
            FilterByLast();

        }
        /// <summary>
        /// Puts the node in Source and straight into the visible list; AddSignalDefinition runs no
        /// filter afterwards, so this is how its nodes become visible.
        /// </summary>
        private void _ADDNode(SignalNode node)
        {
            Source.Add(node);
            ViewList_Signals.Add(node);
        }
        public void RemoveNode(ALDAVEL.Objects.SignalNode node)
        {
            // Group nodes leave only Source here and the visible list is left to the FilterByLast
            // call at the end; a child is detached from its parent, and a parent left with no
            // children is dropped from both collections. Null input goes straight to the refilter.
            if(node != null) 
            switch (node.NodeType)
            {
                case SignalNode.NodeTypes.Group:
                    Source.Remove(node);
                    break;
                default:

                    SignalNode _parent = node.Parent;
                    if (_parent != null)
                    {
                        _parent.Children.Remove(node);
                        if (_parent.Children.Count == 0)
                        {
                            Source.Remove(_parent);
                            ViewList_Signals.Remove(_parent);
                        }                            
                    }
                    else
                    {
                        Source.Remove(node);
                        ViewList_Signals.Remove(node);
                    }
                    break;
            }
            FilterByLast();
        }
        /// <summary>
        /// Places a definition as a new child of a top-level node whose name equals its Group, as a
        /// top-level Signal or Channel node when it has no group, or inside a new group folder. The
        /// stopwatch only times the call for the console message.
        /// </summary>
        public void AddSignalDefinition(SignalDefinition def)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            if (def == null) return;
            // The lookup compares names with Group only, not with SourceGroup.
            if (Source.Where(x => x.Name != null && x.Name.ToString() == def.Group).Count() > 0)
            {
                SignalNode ex = Source.Where(x => x.Name != null && x.Name.ToString() == def.Group).FirstOrDefault();
                // Skips a definition whose ID is already a child of that folder, so repeated calls
                // do not duplicate it.
                if (ex.Children.Where(x => x.ID == def.ID).Count() > 0) 
                    return;

                SignalNode _Node = new SignalNode { Name = def.Name, Definition = def };
                ex.AddSubNode(_Node);
            }
            else
            {
                // Both group fields empty means a top-level node; IsVirtualChannel picks Channel
                // over Signal, and Tag is copied only on this path.
                if (def.SourceGroup == "" && def.Group == "")
                {
                    if (!def.IsVirtualChannel)
                    {
                        SignalNode _Node = new SignalNode
                        {
                            Name = def.Name,
                            NodeType = SignalNode.NodeTypes.Signal,
                            Definition = def,
                            Tag = def.Tag
                        };
                        _ADDNode(_Node);
                    }
                    else
                    {
                        SignalNode _Node = new SignalNode
                        {
                            Name = def.Name,
                            NodeType = SignalNode.NodeTypes.Channel,
                            Definition = def,
                            Tag = def.Tag
                        };
                        _ADDNode(_Node);
                    }
                }
                else
                {
                    // A non-empty Group wins over SourceGroup. Example: Group "" and SourceGroup
                    // "Bus1" give a folder "Bus1"; Group "Engine" gives "Engine". A null Group
                    // counts as non-empty, so the name becomes null and the ?? below turns it into
                    // "".
                    String _Group = def.SourceGroup; if (def.Group != "") _Group = def.Group;
                    SignalNode _Folder = new SignalNode
                    {
                        Name = _Group ?? "",
                        NodeType = SignalNode.NodeTypes.Group,
                    };

                    SignalNode _Node = new SignalNode
                    {
                        Name = def.Name,
                        NodeType = SignalNode.NodeTypes.Signal,
                        Definition = def
                    };

                    _Folder.AddSubNode(_Node);
                    _ADDNode(_Folder);
                }
            }
            sw.Stop();
            Console.WriteLine("Add Definition nr " + ViewList_Signals.Count + " in" +sw.Elapsed.TotalMilliseconds.ToString() + " ms");
        }        
        /// <summary>
        /// Adopts the caller's set by reference and empties the visible list, which stays empty
        /// until a filter call or an add fills it.
        /// </summary>
        public void SetSource(HashSet<ALDAVEL.Objects.SignalNode> SourceList)
        {
            ViewList_Signals.Clear();
            _Source = SourceList;
            NotifyPropertyChanged("Source");
        }
        /// <summary>
        /// Remembers the text for FilterByLast and lets Controller.FilterNodes fill the visible
        /// list from Source; a null Source, possible after SetSource(null), just empties the list.
        /// </summary>
        public void FilterList(String FilterText)
        {
            _LastFilter = FilterText;
            if (Source != null)
                ALDAVEL.Controller.FilterNodes(Source, ViewList_Signals, FilterText);
            else ViewList_Signals.Clear();
        }
        public void FilterByLast()
        {
            FilterList(_LastFilter);
        }

        /// <summary>
        /// Clears the current set in place, so a set handed in through SetSource is emptied for its
        /// owner too; the last filter text is kept.
        /// </summary>
        public void ClearList()
        {
            _Source.Clear();
            ViewList_Signals.Clear();
        }

        /// <summary>
        /// Picks a neighbouring node, preferring the next over the previous, or null if there is
        /// none. For a child whose parent is in the visible list, the parent's position is used, so
        /// the result is the parent's neighbour; siblings are used only when the parent is not
        /// listed.
        /// </summary>
        public SignalNode GetNextNode(SignalNode node)
        {
            if (node !=null)
            {
                int index = -1;
                int childindex = -1;
                switch (node.NodeType)
                {
                    case SignalNode.NodeTypes.Group:
                        index = ViewList_Signals.IndexOf(node);
                        break;
                    default:
                        if(node.Parent != null)
                        {
                            SignalNode _Parent = node.Parent;
                            // childindex stays -1 for an only child, so an only child whose parent
                            // is not listed yields null.
                            if(_Parent.Children.Count >1)
                            {
                                childindex = _Parent.Children.IndexOf(node);
                            }
                            index = ViewList_Signals.IndexOf(node.Parent);
                        }                        
                        else index = ViewList_Signals.IndexOf(node);
                        break;
                }
                if(index >=0 )
                {
                    // Example: visible list [A, B, C]: B gives C, C gives B, and a lone A gives
                    // null.
                    if (index < (ViewList_Signals.Count - 1 ) && ViewList_Signals.Count >= 2)
                        return ViewList_Signals[index + 1];
                    else if (index > 0)
                        return ViewList_Signals[index - 1];
                    else return null;
                }else if(childindex >= 0)
                {
                    SignalNode _Parent = node.Parent;
                    // Example: siblings [x, y, z] under an unlisted parent: x gives y, and z gives
                    // y.
                    if (childindex < (_Parent.Children.Count - 1) && _Parent.Children.Count >= 2)
                        return _Parent.Children[childindex + 1];
                    else if (childindex > 0)
                        return _Parent.Children[childindex - 1];
                    else return null;
                }
                
            }
            return null;
        }

        #endregion

        #endregion
    }
}
