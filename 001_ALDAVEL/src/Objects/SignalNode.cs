/*
 * Builds a tree of named nodes for the GUI and raises PropertyChanged for selection and visibility
 * so bound views refresh. Each node has a type, an optional SignalDefinition and an observable
 * list of children. AddSubNode links a child to its parent, and ID and ParentID read definition
 * ids through that link. NodeCopy clones a node and its direct children, but the children's own
 * children are not carried over.
 */
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Collections.ObjectModel;
using System.Windows;
//***************************************************************************************
//
// Object : SignalNode
//
// This object support the data organization in the GUI
//
//
//***************************************************************************************
using System.Text.RegularExpressions;

namespace ALDAVEL.Objects
{
	public class SignalNode : INotifyPropertyChanged
	{
        public SignalDefinition Definition;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
		{
			// The event is null when nothing has subscribed, so the check avoids calling an empty
			// handler.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        public enum NodeTypes
        {
            Group,
            Signal,
            Channel
        }

        public SignalNode Parent { get { return _Parent; } }
        private SignalNode _Parent = null;
        public string Name { get; set; } = "";
        public ObservableCollection<SignalNode> Children { get; set; } = new ObservableCollection<SignalNode>();
        public NodeTypes NodeType { get; set; } = NodeTypes.Group;
        public bool IsExpanded { get; set; } = false;
        public bool IsMousePressed { get; set; } = false;
        private bool m_IsSelected = false;
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                // Assigning the current value again raises no event, so repeated selection clicks
                // do not cause extra view updates.
                if (value != m_IsSelected)
                {
                    m_IsSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        private Visibility m_Visibility = Visibility.Visible;
        public Visibility Visibility
        {
            get { return m_Visibility; }
            set
            {
                if (m_Visibility != value)
                {
                    m_Visibility = value;
                    NotifyPropertyChanged("Visibility");
                    // Hiding or showing a node also raises a "Children" change on the parent, so a
                    // view bound to the parent's children can re-evaluate. This works because the
                    // private method can be called on another instance of the same class.
                    if(_Parent != null) _Parent.NotifyPropertyChanged("Children");
                }
            }
        }

        public string ID
        {
            get
            {
                // Signal and Channel nodes return the definition's ID, or "" when no definition is
                // set. Groups return null, so callers can tell a group apart from a signal that
                // has no definition.
                switch (NodeType)
                {
                    case NodeTypes.Signal:
                        if (Definition == null) return "";
                        return Definition.ID;
                    
                    case NodeTypes.Channel:
                        if (Definition == null) return "";
                        return Definition.ID;
                    
                    case NodeTypes.Group:
                        return null;
                }
                return null;
            }
        }

        public string ParentID
        {
            get 
            {
                // A root node has no parent and gives null. A node whose parent is a Group also
                // gives null.
                if (_Parent != null)
                    return _Parent.ID;
                return null;
            }
        }

        public string Tag { get; set; }

        public void AddSubNode(SignalNode n)
        {
            // The child's NodeType is forced to Signal whatever it was before. For example, a
            // Channel node passed in here becomes a Signal.
            n._Parent = this;
            n.NodeType = NodeTypes.Signal;
            Children.Add(n);
        }

        public override string ToString()
        {
            return Name;
        }

        public SignalNode NodeCopy()
        {
            SignalNode rval = new SignalNode();
            
            rval.Name = Name;

            rval.Definition = Definition;
            
            rval.NodeType = NodeType;
            rval.IsExpanded = IsExpanded;
            // Setting these on the new node raises PropertyChanged, but the new node has no
            // subscribers yet.
            rval.IsSelected = IsSelected;
            rval.Visibility = Visibility;

            if (Children != null && Children.Count > 0)
            {
                foreach (SignalNode n in Children)
                {
                    // Each child goes through AddSubNode, so copied children get this node as
                    // their parent and become Signal type.
                    rval.AddSubNode(n._ChildCopy());
                }
            }

            
            return rval;
        }
        /// <summary>
        /// The copy has no children and no parent; a parent is set only when the copy is passed to
        /// AddSubNode.
        /// </summary>
        private SignalNode _ChildCopy()
        {
            SignalNode rval = new SignalNode();
            
            rval.Name = Name;

            rval.Definition = Definition;
            
            rval.NodeType = NodeType;
            rval.IsExpanded = IsExpanded;
            rval.IsSelected = IsSelected;
            rval.Visibility = Visibility;

            return rval;
        }
        private SignalNode _ParentCopy()
        {
            SignalNode rval = new SignalNode();
            
            rval.Name = Name;

            rval.Definition = Definition;
            
            rval.NodeType = NodeType;
            rval.IsExpanded = IsExpanded;
            rval.IsSelected = IsSelected;
            rval.Visibility = Visibility;

            return rval;
        }


    }
}
