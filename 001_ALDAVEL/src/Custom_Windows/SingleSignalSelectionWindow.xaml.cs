/*
 * Shows a single tree of signals from which the user picks one. One ShowDialog overload lists
 * every active layer's non-virtual signals plus virtual channels with sources there; the other
 * lists only the layer whose Number matches its argument. Submit accepts only when the tree has a
 * selected item, reached from the button or from a double-click on a non-group node. ShowDialog
 * then returns that node's definition, or null when cancelled.
 */
using ALDAVEL.Objects;
using ALDAVEL.custom_Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ALDAVEL.Custom_Windows
{
    /// <summary>
    /// Interaction logic for SingleSignalSelectionWindow.xaml
    /// </summary>
    /// 
    public partial class SingleSignalSelectionWindow : Window
    {

        private SignalNode SelectedNode = null;
        Model model;

        //--------------------------------------------------------------------------------------------------
        //-- class initialization and loading
        //--------------------------------------------------------------------------------------------------
        public SingleSignalSelectionWindow()
        {
            InitializeComponent();


            // Single selection matches the one definition the dialog returns.
            SignalList.SelectionMode = SignalNodeTreeView.SelectionModes.SINGLE;
            SignalList.isDragAllowed = false;
            SignalList.NodeDoubleClick += NodeDoubleClick;
        }
        public SignalDefinition ShowDialog(Model Model)
        {
            model = Model;
            PopulateSource();
            ShowDialog();
            if (DialogResult == true)
            {
                // Submit only sets DialogResult to true when SelectedItem is non-null, so the node
                // read here exists.
                return (SignalList.SignalTree.SelectedItem as SignalNode).Definition;
            }

            return null;
        }

        public SignalDefinition ShowDialog(Model Model, int layernumber)
        {
            model = Model;
            // The layer is looked up in LayerInfos by its Number rather than by position; when no
            // layer matches, the tree is not filled before the window opens.
            LayerInfo layer = model.LayerInfos.Where(x => x.Number == layernumber).FirstOrDefault();
            if (layer != null)
                PopulateSource(layer);
            // Focus goes to the filter box so the user can type a filter as soon as the window
            // opens.
            FilterBox.Focus();
            ShowDialog();
            if (DialogResult == true)
            {
                return (SignalList.SignalTree.SelectedItem as SignalNode).Definition;
            }

            return null;
        }

        //-- loads the SourceList data from the latest Layer Master Signal Database
        private void PopulateSource()
        {
            try
            {
                SignalList.ClearList();
                // The layer number passed to hasSourcesInLayer is the layer's own Number.
                for (int i = 0; i < model.ActiveLayerInfo.Count; i++) //-- gather signals from all layer info, not just secondary layers
                {
                    foreach (SignalDefinition def in model.ActiveLayerInfo[i].SignalDefinitions)
                    {
                        // Layer-stored virtual definitions are skipped; virtual channels come from
                        // the model's list instead, one placeholder per ID.
                        if (def.IsVirtualChannel == false)
                            SignalList.AddSignalDefinition(def);
                    }
                    foreach(VCDefinition VCdef in model.VirtualChannel_Definitions)
                    {
                        if(VCdef.hasSourcesInLayer(model.ActiveLayerInfo[i].Number))
                        {
                            SignalDefinition sig = new SignalDefinition();
                            sig.IsVirtualChannel = true;
                            sig.Name = VCdef.Name;
                            // Skips a virtual channel already added for an earlier layer, judged
                            // by node ID.
                            if (SignalList.Source.Where(x => x.ID == sig.ID).Count() == 0)
                                SignalList.AddSignalDefinition(sig);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // The filter below still runs after a failure, over whatever was added.
                MessageBox.Show("error in PopulateSource");
            }

            SignalList.FilterList(FilterBox.Text);
        }
        private void PopulateSource(LayerInfo LAYER)
        {
            try
            {
                SignalList.ClearList();
                    // Same steps as the overload above, restricted to the one layer passed in.
                    foreach (SignalDefinition def in LAYER.SignalDefinitions)
                    {
                        if (def.IsVirtualChannel == false)
                            SignalList.AddSignalDefinition(def);
                    }
                    foreach (VCDefinition VCdef in model.VirtualChannel_Definitions)
                    {
                        if (VCdef.hasSourcesInLayer(LAYER.Number))
                        {
                            SignalDefinition sig = new SignalDefinition();
                            sig.IsVirtualChannel = true;
                            sig.Name = VCdef.Name;
                            if (SignalList.Source.Where(x => x.ID == sig.ID).Count() == 0)
                                SignalList.AddSignalDefinition(sig);
                        }

                    }
                
            }
            catch (Exception err)
            {
                MessageBox.Show("error in PopulateSource");
            }

            SignalList.FilterList(FilterBox.Text);
        }

        //--------------------------------------------------------------------------------------------------
        //-- window functions
        //--------------------------------------------------------------------------------------------------
        public void CloseWindow()
        {
            // Assigning false marks the dialog cancelled, so both ShowDialog overloads return
            // null.
            DialogResult = false;

            this.Close();
        }

        public void Submit()
        {
            // With nothing selected the call does nothing and the window stays open.
            if (SignalList.SignalTree.SelectedItem != null)
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Hides Window.Close with an empty body, so the calls from Submit and CloseWindow do
        /// nothing themselves; the modal window closes because DialogResult was assigned.
        /// </summary>
        public new void Close()
        {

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

        private void FilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SignalList.FilterList(FilterBox.Text);
        }
        private void NodeDoubleClick(object source, SignalNodeTreeView.NodeClickedEventArgs e)
        {
            if(e.Node != null)
            {
                // Double-clicking a group does nothing; any other node goes through Submit, which
                // sets the result.
                if (e.Node.NodeType != SignalNode.NodeTypes.Group)
                    Submit();
            }
        }
    }
}
