/*
 * Lists virtual-channel names and filtered signal names for the model's active layers, and lets
 * the user drag one onto a plot. RefreshLists rebuilds the source sets from the model, then
 * Signal_ListBox_FilterList copies the entries that match the filter box text into the bound view
 * collections. Both steps run again whenever the model's active layer collection or the filter
 * text changes. Selecting an item starts a drag with a quoted key/value string and then clears the
 * selection. Close must be called when the control is discarded so the model stops holding the
 * layer handler.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;


namespace ALDAVEL.custom_Controls
{

    public partial class SignalExplorer : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Starts as an empty delegate so OnPropertyChanged can invoke it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private Model model;
        /// <summary>
        /// Kept in a field so Close can unsubscribe the same delegate instance the constructor
        /// attached.
        /// </summary>
        private NotifyCollectionChangedEventHandler activeLayerChangedHandler;
        public string ContentID;
        public LayoutAnchorable m_HostWindow;
        public LayoutAnchorable HostWindow
        {
            get { return m_HostWindow; }
            set
            {
                m_HostWindow = value;
                if (value != null)
                {
                    HostWindow.Hiding += (object s, CancelEventArgs e) =>
                    {
                    };
                    HostWindow.Closing += (object s, CancelEventArgs e) =>
                    {
                    };
                }
            }
        }
        public string Title = "Signal Explorer";






        /// <summary>
        /// The ObservableCollection is what the signal list box shows, and the HashSet holds the
        /// unfiltered names, so a name added twice appears once.
        /// </summary>
        private ObservableCollection<string> ViewList { get; set; } = new ObservableCollection<string>();
        private HashSet<string> m_Source { get; set; } = new HashSet<string>();
        private HashSet<string> Source { get { return m_Source; } }


        /// <summary>
        /// Same pairing for virtual channels, bound to Channel_ListBox.
        /// </summary>
        private ObservableCollection<string> ViewList_channels { get; set; } = new ObservableCollection<string>();
        private HashSet<string> m_Source_channels { get; set; } = new HashSet<string>();
        private HashSet<string> Source_channels { get { return m_Source_channels; } }

        public SignalExplorer(Model model)
        {
            InitializeComponent();

            this.model = model;

            this.DataContext = this;
            ViewList = new ObservableCollection<string>();
            Signal_ListBox.ItemsSource = ViewList;
            Channel_ListBox.ItemsSource = ViewList_channels;

            Signal_Filter_Box.TextChanged += (object s, TextChangedEventArgs e) =>
            {
                Signal_ListBox_FilterList();
            };

            


            // Any add, remove or reset of active layers triggers a full rebuild of both lists.
            activeLayerChangedHandler = (object s, NotifyCollectionChangedEventArgs e) => RefreshLists();
            model.ActiveLayerInfo.CollectionChanged += activeLayerChangedHandler;


            Signal_ListBox.SelectionChanged += Signal_ListBox_SelectionChanged;
            Channel_ListBox.SelectionChanged += Channel_ListBox_SelectionChanged;

            // Clearing the selection on focus loss lets the same item be picked again later, and
            // picking is what starts a drag.
            Signal_ListBox.LostFocus += (object s, RoutedEventArgs e) => { Signal_ListBox.UnselectAll(); };
            Channel_ListBox.LostFocus += (object s, RoutedEventArgs e) => { Channel_ListBox.UnselectAll(); };




            RefreshLists();
        }

        /// <summary>
        /// Clears and refills both view collections on each call, so their order follows HashSet
        /// enumeration and is not sorted.
        /// </summary>
        private void Signal_ListBox_FilterList()
        {
            int currentIndex = Signal_ListBox.Items.Count;
            ViewList.Clear();
            foreach (string item in Source)
            {
                if (Controller.StringFilterCompare(item, Signal_Filter_Box.Text))
                {
                    ViewList.Add(item);
                }
            }

            ViewList_channels.Clear();
            foreach (string item in Source_channels)
            {
                // Channel names match as case-insensitive substrings, and an empty filter keeps
                // every name; for example, filter "eed" keeps "VC_Speed".
                if (item.ToUpper().Contains(Signal_Filter_Box.Text.ToUpper()) || Signal_Filter_Box.Text == "")
                {
                    ViewList_channels.Add(item);
                }
            }
            OnPropertyChanged("ViewList_channels");
            OnPropertyChanged("ViewList");
            Signal_ListBox.Items.Refresh();
            Channel_ListBox.Items.Refresh();
        }

        /// <summary>
        /// The source sets are cleared first, so a failure part way leaves them partly filled; the
        /// catch reports it and the view lists are still rebuilt from whatever was collected.
        /// </summary>
        public void RefreshLists()
        {
            try
            {
                m_Source.Clear();
                m_Source_channels.Clear();
                foreach (VCDefinition VC in model.VirtualChannel_Definitions)
                {
                    bool virtual_channel_layer_match = false;
                    // A virtual channel is kept if it has sources in at least one active layer;
                    // with active layers A and B, a channel whose sources lie only in B is listed.
                    foreach (LayerInfo layer in model.ActiveLayerInfo)
                        if (VC.hasSourcesInLayer(layer)) virtual_channel_layer_match = true;

                    if (virtual_channel_layer_match) m_Source_channels.Add(VC.Name);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("error in RefreshLists");
            }
            Signal_ListBox_FilterList();
        }

        /// <summary>
        /// Detaches from the model's active layer collection; without this the model's event keeps
        /// this control reachable and still refreshing.
        /// </summary>
        public void Close()
        {
            model.ActiveLayerInfo.CollectionChanged -= activeLayerChangedHandler;
        }

        private void Channel_ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected-items check stops the UnselectAll below, which raises this event again,
            // from starting a second drag.
            if (Channel_ListBox.Items.Count > 0 && Channel_ListBox.SelectedItems.Count > 0)
            {
                // The payload is text of the form "PlotVC":"name"; DoDragDrop blocks until the
                // drop ends, and only then is the selection cleared.
                DragDrop.DoDragDrop(Channel_ListBox, "\"PlotVC\":\"" + Channel_ListBox.SelectedItem.ToString() + "\"", DragDropEffects.All);
                Channel_ListBox.UnselectAll();
            }
        }

        private void Signal_ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Signal_ListBox.Items.Count > 0 && Signal_ListBox.SelectedItems.Count > 0)
            {
                // Same as for channels, but the payload is tagged "PlotSignal".
                DragDrop.DoDragDrop(Signal_ListBox, "\"PlotSignal\":\"" + Signal_ListBox.SelectedItem.ToString() + "\"", DragDropEffects.All);
                Signal_ListBox.UnselectAll();
            }
        }

    }
}
