/*
 * Shows a two-pane picker: a source tree lists the non-virtual signals of the model's active
 * layers plus the virtual channels with sources in them, and a target tree holds the chosen
 * entries. ShowDialog stores the model and previous IDs, fills both trees, shows the window
 * modally, and on confirmation flattens the target tree into a list of definitions. Clicking or
 * right-clicking source nodes copies them to the target, and double-click, Delete and right-click
 * remove them from it. Each filter box re-filters its tree on every edit and once after each fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ALDAVEL.Objects;
using ALDAVEL.custom_Controls;

namespace ALDAVEL.Custom_Windows
{
    /// <summary>
    /// Interaction logic for SignalSelectionWindow.xaml
    /// </summary>
    /// 
    public partial class SignalSelectionWindow : Window
    {
        /// <summary>
        /// Replaced by the caller's list in ShowDialog; PopulateTarget turns each ID into one
        /// target entry.
        /// </summary>
        List<string> PreviousIDs = new List<string>();
        Model model;

        //--------------------------------------------------------------------------------------------------
        //-- class initialization and loading
        //--------------------------------------------------------------------------------------------------
        public SignalSelectionWindow()
        {
            InitializeComponent();

            // Handlers attached here are detached again in Close, which both Submit and
            // CloseWindow call.
            SourceList.NodeClicked += SourceNodeClicked;
            SourceList.NodeRightClick += SourceNodeRightClick;
            SourceList.isDragAllowed = false;

            TargetList.SelectionMode = SignalNodeTreeView.SelectionModes.SINGLE;
            TargetList.NodeClicked += TargetNodeClicked;
            TargetList.NodeDoubleClick += TargetDoubleClicked;
            TargetList.KeyDown += TargetListKeyDown;
            TargetList.NodeRightClick += TargetListNodeRightClick;
            TargetList.isDragAllowed = false;


        }

        /// <summary>
        /// Returns null when the dialog is cancelled, otherwise the definitions of the target
        /// entries in tree order.
        /// </summary>
        public List<SignalDefinition> ShowDialog(Model Model, List<string> previousIDs)
        {
            model = Model;
            PreviousIDs = previousIDs;
            PopulateSource();
            PopulateTarget();
            ShowDialog();
            if (DialogResult == true)
            {
                List <SignalDefinition> ret = new List<SignalDefinition>();
                foreach (SignalNode node in TargetList.Source)
                {
                    if(node == null) continue;

                    // A group contributes its children's definitions, not its own, so a group
                    // holding signals A and B yields A then B.
                    switch (node.NodeType)
                    {
                        case SignalNode.NodeTypes.Group:
                            foreach(SignalNode n in node.Children)
                            {
                                ret.Add(n.Definition);
                            }
                            break;

                        default:
                            ret.Add(node.Definition);
                            break;
                            

                    }

                }
                    

                return ret;
            }

            return null;
        }

        //-- loads the SourceList data from the latest Layer Master Signal Database
        private void PopulateSource()
        {
            try
            {
                SourceList.ClearList();
                // The layer number handed to hasSourcesInLayer is the layer's own Number.
                for (int i = 0; i < model.ActiveLayerInfo.Count; i++) //-- gather signals from all layer info, not just secondary layers
                {
                    // Virtual definitions stored in layers are skipped; virtual channels are added
                    // from the model's list below instead.
                    foreach (SignalDefinition def in model.ActiveLayerInfo[i].SignalDefinitions)
                    {
                        if (def.IsVirtualChannel == false)
                            SourceList.AddSignalDefinition(def);
                    }


                    foreach(VCDefinition VCDef in model.VirtualChannel_Definitions)
                    {
                        if (VCDef.hasSourcesInLayer(model.ActiveLayerInfo[i].Number))
                        {
                            // A fresh definition carrying only the name and the virtual flag
                            // stands for the channel.
                            SignalDefinition sig = new SignalDefinition();
                            sig.IsVirtualChannel = true;
                            sig.Name = VCDef.Name;
                            // The ID check keeps a virtual channel that matches several layers
                            // from being added again once a node with that ID exists.
                            if (SourceList.Source.Where(x => x.ID == sig.ID).Count() == 0)
                                SourceList.AddSignalDefinition(sig);
                        }

                    }

                }


            }
            catch (Exception err)
            {
                // After a failure the tree keeps whatever was added before the exception, and the
                // filter below still runs.
                MessageBox.Show("error in PopulateSource");
            }

            SourceList.FilterList(FilterSourceBox.Text);
        }

        //-- Loads the TargetList with the SignalDefinitions being passed into this window
        private void PopulateTarget()
        {
            try
            {
                TargetList.ClearList();
                foreach (var id in PreviousIDs)
                {
                    bool found = false;
                    SignalDefinition foundDefinition = null;

                    // Every active layer is searched without stopping, so when several layers hold
                    // the ID the last match is used.
                    foreach (LayerInfo info in model.ActiveLayerInfo)
                    {
                        SignalDefinition match = info.SignalDefinitions.Where(x => x.ID == id).FirstOrDefault();
                        if (match != null)
                        {
                            foundDefinition = match;
                            found = true;
                        }
                    }

                    if (found)
                    {
                        TargetList.AddSignalDefinition(foundDefinition);
                    }else
                    {
                        // IDs not found in any active layer still get a placeholder entry, so the
                        // previous selection stays visible.
                        foundDefinition = new SignalDefinition();
                        var temp = id.Split('#');
                        // For an ID like "L1#Speed" the name becomes "Speed" and the tag marks it
                        // unavailable; an ID without '#' gets a definition with neither set.
                        if(temp.Length > 1)
                        {
                            foundDefinition.Name = temp[1];
                            foundDefinition.Tag = "UNAVAILABLE";
                        } 
                           
                       
                            



                        TargetList.AddSignalDefinition(foundDefinition);
                    }


                }

            }
            catch (Exception err)
            {
                MessageBox.Show("error in PopulateTarget");
            }
            TargetList.FilterList(FilterTargetBox.Text);
        }

        //--------------------------------------------------------------------------------------------------
        //-- window functions
        //--------------------------------------------------------------------------------------------------
        public void CloseWindow()
        {
            DialogResult = false;

            this.Close();
        }

        public void Submit()
        {
                DialogResult = true;
                Close();
        }

        /// <summary>
        /// Hides Window.Close: it only detaches the tree handlers, and the window itself closes
        /// because DialogResult was set on a modal window.
        /// </summary>
        public new void Close()
        {
            SourceList.NodeClicked -= SourceNodeClicked;
            SourceList.NodeRightClick -= SourceNodeRightClick;

            TargetList.NodeClicked -= TargetNodeClicked;
            TargetList.NodeDoubleClick -= TargetDoubleClicked;
            TargetList.KeyDown -= TargetListKeyDown;
            TargetList.NodeRightClick -= TargetListNodeRightClick;
        }
        //--------------------------------------------------------------------------------------------------
        //-- windows specific handlers
        //--------------------------------------------------------------------------------------------------


        private void Submit_Button_Click(object sender, RoutedEventArgs e)
        {
            Submit();
        }


        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void FilterSourceBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SourceList.FilterList(FilterSourceBox.Text);
        }

        private void FilterTargetBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TargetList.FilterList(FilterTargetBox.Text);
        }

        private void SourceNodeClicked(object sender, SignalNodeTreeView.NodeClickedEventArgs e)
        {
            // Group nodes are ignored on left click; only signal and channel nodes are copied to
            // the target.
            switch (e.Node.NodeType)
            {
                case SignalNode.NodeTypes.Group:
                    break;

                case SignalNode.NodeTypes.Signal:
                    TargetList.AddNode(e.Node);
                    break;

                case SignalNode.NodeTypes.Channel:
                    TargetList.AddNode(e.Node);
                    break;
            }

            
        }

        private void TargetNodeClicked(object sender, SignalNodeTreeView.NodeClickedEventArgs e)
        {

        }

        private void SourceNodeRightClick(object source, SignalNodeTreeView.NodeRightClickEventArgs e)
        {
            // Unlike a left click, a right click copies the node whatever its type, groups
            // included.
            TargetList.AddNode(e.Node);
        }

        private void TargetDoubleClicked(object source, SignalNodeTreeView.NodeClickedEventArgs e)
        {
            // Group nodes cannot be removed by double-click; focus returns to the tree either way
            // so keyboard input keeps reaching it.
            if (e.Node.NodeType != SignalNode.NodeTypes.Group)
                TargetList.RemoveNode(e.Node);
            TargetList.SignalTree.Focus();
        }

        private void TargetListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete )
            {
                if(TargetList.SelectedItem != null)
                {
                    SignalNode node = TargetList.SelectedItem;
                    // The following node is fetched before removal so the selection can move to
                    // it, letting repeated Delete presses clear entries in turn.
                    SignalNode node2 = TargetList.GetNextNode(node);
                    TargetList.RemoveNode(node);
                    if (node2 != null)
                        node2.IsSelected = true;

                    TargetList.SignalTree.Focus();
                }
                
            }
        }

        private void TargetListNodeRightClick(object source, SignalNodeTreeView.NodeRightClickEventArgs e)
        {
            if(e.Node != null)
            {
                // Only top-level nodes are removed; right-clicking a child of a group leaves the
                // tree unchanged.
                if(e.Node.Parent == null)
                {
                    TargetList.RemoveNode(e.Node);
                }
            }
        }
    }
}
