/*
 * Lets the user choose signals from one data layer and writes them into a MATLAB .mat file via
 * csmatio, with every signal resampled onto one evenly spaced time grid. ShowDialog(model, layer)
 * must be the entry point. It wires the tree events, stores the model and layer, fills the source
 * tree, pre-fills the export tree from visible plots, sets the time slider range and then blocks.
 * Clicking source nodes adds them to the export tree, loads their data and widens the slider
 * range. Export loads each entry, builds the grid from the slider range and LoggingRate, maps
 * every signal onto it, and writes a Time column plus one column per signal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ALDAVEL.custom_Controls;
using ALDAVEL.LIVE_Data.Live_Data_Models;
using ALDAVEL.Objects;
using csmatio.io;
using csmatio.types;
using Microsoft.Win32;
using static ALDAVEL.custom_Controls.SignalNodeTreeView;

namespace ALDAVEL.Custom_Windows
{
    /// <summary>
    /// Interaction logic for NewExportDataWindow.xaml
    /// </summary>
    public partial class NewExportDataWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty delegate, so OnPropertyChanged can invoke it without a null check
        /// even when nothing is bound.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// When true, the written Time column starts at 0 instead of the slider's lower value.
        /// Signals are still sampled at the absolute times.
        /// </summary>
        public bool StartAtZero { get; set; } = false;

        private double m_ProgressValue = 0;

        /// <summary>
        /// Minimum starts at +infinity and Maximum at -infinity, so the first real timestamp always
        /// replaces them. Neither value is reset later, so repeated recalculation can only widen
        /// the range.
        /// </summary>
        public double Minimum = double.PositiveInfinity;
        public double Maximum = double.NegativeInfinity;

        /// <summary>
        /// Set in ShowDialog. The ProgressValue setter dereferences model.controller, so progress
        /// must not be set before ShowDialog runs.
        /// </summary>
        private Model model;
        private LayerInfo Layer;

        private SolidColorBrush SignalFontBrush => System.Windows.Application.Current.FindResource("DefaultFontBrush") as SolidColorBrush;
        private SolidColorBrush VCFontBrush => System.Windows.Application.Current.FindResource("VirtualChannelFontBrush") as SolidColorBrush;

        /// <summary>
        /// Spacing between exported time stamps, in slider units. Export divides the slider span by
        /// this value: a span of 2.0 with 0.01 gives 200 rows.
        /// </summary>
        public double LoggingRate { get; set; } = 0.01;

        /// <summary>
        /// Percentage from 0 to 100. ProgressbarText is notified as well because its getter embeds
        /// this value. AllowUIToUpdate then lets the bar repaint while the export runs
        /// synchronously on the UI thread.
        /// </summary>
        public double ProgressValue
        {
            get
            {
                return m_ProgressValue;
            }
            set
            {
                m_ProgressValue = value;
                OnPropertyChanged("ProgressValue");
                OnPropertyChanged("ProgressbarText");
                model.controller.AllowUIToUpdate();
            }
        }

        private string m_ProgressbarText = "";
        public string ProgressbarText
        {
            // The getter appends the progress with two decimals, so the label "Converting:" at
            // 42.5 shows "Converting: 42.50%".
            get { return m_ProgressbarText + " " + ProgressValue.ToString("0.00") + "%"; }
            set
            {
                m_ProgressbarText = value;
                OnPropertyChanged("ProgressbarText");
            }
        }

        #region EventHandler
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void addItemToExport(object sender, SelectionChangedEventArgs e)
        {
            if (SourceTree.SelectedItem == null || Layer == null)  return;
        }

        /// <summary>
        /// Adds every top-level source node to the export tree. A non-group node has its data
        /// loaded, or computed if it is a virtual channel. The slider range is recalculated after
        /// each node.
        /// </summary>
        private void All_Button_Click(object sender, RoutedEventArgs e)
        {
            foreach (SignalNode Node in SourceTree.Source)
            {
                switch (Node.NodeType)
                {
                    default:
                        Target_Tree.AddNode(Node);
                        if (Node.Definition.IsVirtualChannel) Layer.CalculateVC(Node.ID);
                        else Layer.LoadSignalFromLayer(Node.ID);
                        break;
                    // Only the group's children are added, and their data is not loaded here.
                    // Export loads them later.
                    case SignalNode.NodeTypes.Group:
                        foreach (SignalNode Child in Node.Children)
                            Target_Tree.AddNode(Child);
                        break;
                }
                RecalculateSliderMinMax(Layer);
            }

            Target_Tree.FilterByLast();
        }

        private void Export_ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
            }
        }

        private void Export_Button_Click(object sender, RoutedEventArgs e)
        {
            // An empty export list returns before any dialog is shown.
            if (Target_Tree.Source.Count == 0)
            {
                return;
            }

            string FileName = "";

            //Open Save File Dialog
            SaveFileDialog sfd = new SaveFileDialog();
            // An empty lastDataFolder leaves the dialog's default starting folder.
            if (model.lastDataFolder != "")
                sfd.InitialDirectory = model.lastDataFolder;
            // AddExtension appends DefaultExt when the user types a name without an extension.
            sfd.AddExtension = true;
            sfd.DefaultExt = ".TKS";
#pragma warning disable IDE0059 // Unnecessary assignment of a value
            // Cancelling returns before any progress value changes.
            if (sfd.ShowDialog(this) == true) FileName = sfd.FileName;
#pragma warning restore IDE0059 // Unnecessary assignment of a value
            else return;

            ProgressValue = 0.0;
            ProgressbarText = "Loading Signals:";

            // Collects loaded signals in export-tree order. A group contributes its children in
            // their order.
            List<MySignal> IScannedSignals = new List<MySignal>();
            // An exception while loading stops the export before any file is written.
            try
            {
                int counter = 0;
                foreach (SignalNode Node in Target_Tree.Source)
                {
                    // Progress is set before each entry loads, so with 4 entries it reads 25, 50,
                    // 75 and 100.
                    ProgressValue = (((double)(counter + 1)) / Target_Tree.Source.Count()) * 100.0;
                    counter++;
                    // A node type other than Group, Signal or Channel matches no case and
                    // contributes nothing.
                    switch (Node.NodeType)
                    {
                        case SignalNode.NodeTypes.Group:
                            {
                                foreach (SignalNode child in Node.Children)
                                {
                                    MySignal scannedSignal = Layer.LoadSignalFromLayer(child.ID);
                                    // A null result is dropped, so a signal the layer cannot
                                    // return is left out without notice.
                                    if (scannedSignal != null)
                                        IScannedSignals.Add(scannedSignal);
                                }
                            }
                            break;
                        case SignalNode.NodeTypes.Signal:
                            {
                                MySignal scannedSignal = Layer.LoadSignalFromLayer(Node.ID);
                                if (scannedSignal != null)
                                    IScannedSignals.Add(scannedSignal);
                            }
                            break;
                        case SignalNode.NodeTypes.Channel:
                            {
                                MySignal scannedChannel = Layer.LoadChannelFromLayer(Node.ID);
                                if (scannedChannel != null)
                                    IScannedSignals.Add(scannedChannel);
                            }
                            break;
                    }
                }

                ProgressValue = 0.0;
                ProgressbarText = "Removing Signals with Errors";
                // Signals that loaded but have null Values are removed. The loop runs backwards,
                // so with 4 removals the progress reads 75, 50, 25 and 0.
                List<MySignal> ToRemoveSignals = IScannedSignals.Where(x => x.Values == null).ToList();
                for (int i = ToRemoveSignals.Count() - 1; i >= 0; i--)
                {
                    ProgressValue = (i / ((double)ToRemoveSignals.Count())) * 100;
                    IScannedSignals.Remove(ToRemoveSignals[i]);
                }
            }
            catch (Exception ex)
            {
                // The message reports the failure, and the return means no file is created.
                MessageBox.Show("Loading the signals failed: " + ex.Message);
                return;
            }
            List<MLArray> list = new List<MLArray>();

            // The cast truncates, so a span of 1.005 with a rate of 0.01 gives 100 points. Any
            // span smaller than one LoggingRate also truncates to 0 and triggers the message
            // below.
            int DataPointCount = (int)((TimeSlider.UpperValue - TimeSlider.LowerValue) / LoggingRate);
            if (DataPointCount == 0)
            {
                MessageBox.Show("Time min. and max. can not be the same!");
                return;
            }
            double[] TimeStamps = new double[DataPointCount];
            // With StartAtZero the first stamp keeps its default 0.0, so the written Time runs 0,
            // 0.01, 0.02, ...
            if (!StartAtZero) TimeStamps[0] = TimeSlider.LowerValue;
            // Each stamp adds LoggingRate to the previous one. With a lower value of 5.0 this
            // gives 5.0, 5.01, 5.02 and so on, and float rounding accumulates along the array.
            for (int i = 1; i < TimeStamps.Length; i++)
                TimeStamps[i] = TimeStamps[i - 1] + LoggingRate;

            MLDouble Time = new MLDouble("Time", TimeStamps, TimeStamps.Length);
            list.Add(Time);
            // Time keeps its copy of the stamps; the signals are sampled at the slider range.
            if (StartAtZero)
                for (int i = 0; i < TimeStamps.Length; i++)
                    TimeStamps[i] += TimeSlider.LowerValue;

            // Each remaining signal becomes one column named after signal.Name, with the same
            // length as Time. Columns follow the order of IScannedSignals.
            for (int i = 0; i < IScannedSignals.Count; i++)
            {
                ProgressValue = (1 + i) / (double)Target_Tree.Source.Count * 100.0;
                ProgressbarText = "Converting: ";
                MySignal signal = IScannedSignals[i];
                double[] data = TransformSignalToData(signal, TimeStamps);
                MLDouble array = new MLDouble(signal.Name, data, data.Length);
                list.Add(array);
            }

            ProgressbarText = "Writing... ";
            ProgressValue = 0;
            // The writer receives Time first and then the signals in list order. No reference to
            // it is kept, and progress is set to 100 right after it is constructed.
            MatFileWriter matwriter = new MatFileWriter(FileName, list, false);
            ProgressbarText = "Completed";
            ProgressValue = 100;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Order matters here. Model and layer are stored before the trees are populated and the
        /// slider is set, because those steps read them. The slider bounds are set before its
        /// values. DataContext = this lets the XAML bind ProgressValue and ProgressbarText.
        /// </summary>
        public void ShowDialog(Model model, LayerInfo layer)
        {
            InitializeComponent();
            SourceTree.isDragAllowed = false;
            SourceTree.NodeClicked += new NodeClickedEventHandler(SourceNodeClicked);
            SourceTree.NodeRightClick += new NodeRightClickEventHandler(SourceNodeRightClick);
            SourceTree.isDragAllowed = false;

            // Single selection means the Delete key in TargetListKeyDown removes exactly one node.
            Target_Tree.SelectionMode = SelectionModes.SINGLE;
            Target_Tree.NodeDoubleClick += new NodeDoubleClickEventHandler(TargetDoubleClicked);
            Target_Tree.KeyDown += TargetListKeyDown;
            Target_Tree.NodeRightClick += new NodeRightClickEventHandler(TargetListNodeRightClick);
            Target_Tree.isDragAllowed = false;

            DataContext = this;

            Layer = layer;
            this.model = model;
            PopulateSource(layer);
            PopulateTarget(layer);

            RecalculateSliderMinMax(layer);

            InitializeComponent();

            // The initial selection comes from the model's current plot range, applied after the
            // bounds from RecalculateSliderMinMax.
            TimeSlider.UpperValue = model.PlotActualMax;
            TimeSlider.LowerValue = model.PlotActualMin;

            // Both filter boxes refilter their tree on every text change.
            Signal_Filter_Box.TextChanged += (object s, TextChangedEventArgs e) => { SourceTree.FilterList(Signal_Filter_Box.Text); };
            Export_Filter_Box.TextChanged += (object s, TextChangedEventArgs e) => { Target_Tree.FilterList(Export_Filter_Box.Text); };
            // Blocks until the window closes. The dialog result is discarded.
            base.ShowDialog();
        }

        /// <summary>
        /// Scans only BasicSignalContainer definitions that have at least one time stamp. Each
        /// container's first stamp is taken as its start and its last stamp as its end. Containers
        /// spanning 0.5 to 10 and 2 to 12 give bounds of 0.5 to 12. If no container has stamps, the
        /// infinite starting values are passed to the slider.
        /// </summary>
        public void RecalculateSliderMinMax(LayerInfo layer)
        {
            IEnumerable<BasicSignalContainer> ToProcess = layer.SignalDefinitions.Where(x => x is BasicSignalContainer).Select(x => x as BasicSignalContainer);
            foreach (BasicSignalContainer container in ToProcess)
            {
                if (container.TimeStamps.Count > 0)
                {
                    Minimum = Math.Min(Minimum, container.TimeStamps.First());
                    Maximum = Math.Max(Maximum, container.TimeStamps.Last());
                }
            }
            TimeSlider.Minimum = Minimum;
            TimeSlider.Maximum = Maximum;
            TimeSlider.LowerValue = TimeSlider.LowerValue;
            TimeSlider.UpperValue = TimeSlider.UpperValue;
        }

        /// <summary>
        /// Maps the given signal to the specified timevector
        /// </summary>
        /// <param name="Signal">Signal to be transformed</param>
        /// <param name="timevector">The new timevector - SORTED!</param>
        /// <returns>new double[] matching the timevector</returns>
        private double[] TransformSignalToData(MySignal Signal, double[] timevector)
        {
            // A new double array is all 0.0, so any sample that no branch writes stays 0.
            double[] ReturnValue = new double[timevector.Length];
            float[] timestamps = model.controller.GetTimeVectorFromSignal(Signal);

            for (int i = 0; i < timevector.Length; i++)
            {
                switch (Layer.StructureType)
                {
                    case Model.StructureTypes.CAN:
                        {
                            int ScannedIndex = model.controller.getTimeIndex((float)timevector[i], timestamps, false);
                            if (Signal.Values.Count() <= ScannedIndex) //We lost our Ram Content, hand our Storage only
                            {
                                // Reassigns Values on the passed signal itself, so later samples
                                // in this loop use the reloaded array.
                                Signal.Values = Layer.LoadSignalFromLayer(Signal.ID).Values;
                            }
                            // This break exits the switch, not the for loop. The sample stays 0.0
                            // and the next grid time is processed.
                            if (Signal.Values.Count() == 0)
                                break;
                            if (ScannedIndex >= 0 && ScannedIndex < Signal.Values.Length)
                            {
                                ReturnValue[i] = Signal.Values[ScannedIndex];
                            }
                            else
                            {
                                // Holds the previous value. If samples 0 to 4 resolve and sample 5
                                // does not, sample 5 repeats sample 4. An unresolved first sample
                                // becomes NaN, and the NaN then carries forward.
                                if (i > 0)
                                {
                                    ReturnValue[i] = ReturnValue[i - 1];
                                }
                                else
                                    ReturnValue[i] = Double.NaN;
                            }
                            break;
                        }
                    default:
                        {
                            // Any exception, such as from null Values, is swallowed. That sample
                            // keeps 0.0 and the loop continues.
                            try
                            {
                                int ScannedIndex = model.controller.getTimeIndex((float)timevector[i], timestamps, false);
                                if (ScannedIndex >= 0 && ScannedIndex < Signal.Values.Length)
                                {
                                    ReturnValue[i] = Signal.Values[ScannedIndex];
                                }
                                else
                                    ReturnValue[i] = Double.NaN;
                                break;
                            }
                            catch (Exception) { }
                            break;
                        }
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// All three structure cases do the same thing. They add the layer's non-virtual
        /// definitions, then one new definition per virtual channel that has sources in the layer.
        /// The new definition carries only the name and the virtual flag. An exception stops the
        /// remaining additions and skips FilterByLast without any message.
        /// </summary>
        private void PopulateSource(LayerInfo layer)
        {
            try
            {
                switch (layer.StructureType)
                {
                    case Model.StructureTypes.CAN:
                        foreach (SignalDefinition Definition in layer.SignalDefinitions.Where(x => !(x.IsVirtualChannel)))
                        {
                            SourceTree.AddSignalDefinition(Definition);
                        }
                        foreach (VCDefinition Definition in model.VirtualChannel_Definitions)
                            if (Definition.hasSourcesInLayer(layer))
                                SourceTree.AddSignalDefinition(new SignalDefinition() { Name = Definition.Name, IsVirtualChannel = true });
                        break;

                    case Model.StructureTypes.ASCII_MultiRate:
                        foreach (SignalDefinition Definition in layer.SignalDefinitions.Where(x => !(x.IsVirtualChannel)))
                        {
                            SourceTree.AddSignalDefinition(Definition);
                        }
                        foreach (VCDefinition Definition in model.VirtualChannel_Definitions)
                            if (Definition.hasSourcesInLayer(layer))
                                SourceTree.AddSignalDefinition(new SignalDefinition() { Name = Definition.Name, IsVirtualChannel = true });
                        break;

                    default:
                        foreach (SignalDefinition Definition in layer.SignalDefinitions.Where(x => !(x.IsVirtualChannel)))
                        {
                            SourceTree.AddSignalDefinition(Definition);
                        }
                        foreach (VCDefinition Definition in model.VirtualChannel_Definitions)
                            if (Definition.hasSourcesInLayer(layer))
                                SourceTree.AddSignalDefinition(new SignalDefinition() { Name = Definition.Name, IsVirtualChannel = true });
                        break;
                }
                SourceTree.FilterByLast();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Pre-fills the export list from plot windows, value displays and scatter plots. A source
        /// qualifies only if its host window is both selected and active and the plot itself is
        /// visible. Each entry's data is loaded or computed immediately.
        /// </summary>
        private void PopulateTarget(LayerInfo layer)
        {
            foreach (LightningChartTest PlotWindow in model.LCPlotWindows)
                if (PlotWindow.HostWindow.IsSelected)
                {
                    if (PlotWindow.HostWindow.IsActive)
                    {
                        if (PlotWindow.IsVisible)
                        {
                            foreach (SignalCluster Cluster in PlotWindow.Signals)
                            {
                                // The layer ID match is checked first. A cluster whose ID exists
                                // in the layer is therefore never treated as a virtual channel,
                                // even if a virtual channel has the same name.
                                if (layer.SignalDefinitions.Where(x => x.ID == Cluster.ID).Count() > 0)
                                {
                                    Target_Tree.AddSignalDefinition(layer.SignalDefinitions.Where(x => x.ID == Cluster.ID).FirstOrDefault());
                                    layer.LoadSignalFromLayer(Cluster.ID);
                                }
                                else if (model.VirtualChannel_Definitions.Where(x => x.Name == Cluster.name).Count() > 0)
                                {
                                    // Virtual channels are matched by the cluster's name and the
                                    // first match is used. The computation itself is keyed by
                                    // Cluster.ID.
                                    VCDefinition Definition = model.VirtualChannel_Definitions.Where(x => x.Name == Cluster.name).FirstOrDefault();
                                    SignalDefinition toadd = new SignalDefinition() { Name = Definition.Name, IsVirtualChannel = true };
                                    Target_Tree.AddSignalDefinition(toadd);
                                    layer.CalculateVC(Cluster.ID);
                                }
                            }
                        }
                    }
                }


            // Value displays follow the same ID-first, then virtual-channel-by-name rules as the
            // plot windows above.
            foreach (ValueDisplay PlotWindow in model.ValueDisplays)
                if (PlotWindow.HostWindow.IsSelected)
                {
                    if (PlotWindow.HostWindow.IsActive)
                    {
                        if (PlotWindow.IsVisible)
                        {
                            foreach (SignalCluster Cluster in PlotWindow.Signals)
                            {
                                if (layer.SignalDefinitions.Where(x => x.ID == Cluster.ID).Count() > 0)
                                {
                                    Target_Tree.AddSignalDefinition(layer.SignalDefinitions.Where(x => x.ID == Cluster.ID).FirstOrDefault());
                                    layer.LoadSignalFromLayer(Cluster.ID);
                                }
                                else if (model.VirtualChannel_Definitions.Where(x => x.Name == Cluster.name).Count() > 0)
                                {
                                    VCDefinition Definition = model.VirtualChannel_Definitions.Where(x => x.Name == Cluster.name).FirstOrDefault();
                                    SignalDefinition toadd = new SignalDefinition() { Name = Definition.Name, IsVirtualChannel = true };
                                    Target_Tree.AddSignalDefinition(toadd);
                                    layer.CalculateVC(Cluster.ID);
                                }
                            }
                        }
                    }
                }


            // The X and Y slots are handled independently. Each slot's own IsVirtualChannel flag
            // decides between a name lookup in the virtual channels and an ID lookup in the layer.
            foreach (ScatterPlot plot in model.ScatterPlots)
            {
                if (plot.HostWindow.IsSelected)
                {
                    if (plot.HostWindow.IsActive)
                    {
                        if (plot.IsVisible)
                        {
                            if (plot.XSlot != null)
                            {
                                if (plot.XSlot.IsVirtualChannel)
                                {
                                    VCDefinition Definition = model.VirtualChannel_Definitions.Where(x => x.Name == plot.XSlot.name).FirstOrDefault();
                                    SignalDefinition toadd = new SignalDefinition() { Name = Definition.Name, IsVirtualChannel = true };
                                    Target_Tree.AddSignalDefinition(toadd);
                                    layer.CalculateVC(plot.XSlot.ID);
                                }
                                else
                                {
                                    Target_Tree.AddSignalDefinition(layer.SignalDefinitions.Where(x => x.ID == plot.XSlot.ID).FirstOrDefault());
                                    layer.LoadSignalFromLayer(plot.XSlot.ID);
                                }
                            }

                            if (plot.YSlot != null)
                            {
                                if (plot.YSlot.IsVirtualChannel)
                                {
                                    VCDefinition Definition = model.VirtualChannel_Definitions.Where(x => x.Name == plot.YSlot.name).FirstOrDefault();
                                    SignalDefinition toadd = new SignalDefinition() { Name = Definition.Name, IsVirtualChannel = true };
                                    Target_Tree.AddSignalDefinition(toadd);
                                    layer.CalculateVC(plot.YSlot.ID);
                                }
                                else
                                {
                                    Target_Tree.AddSignalDefinition(layer.SignalDefinitions.Where(x => x.ID == plot.YSlot.ID).FirstOrDefault());
                                    layer.LoadSignalFromLayer(plot.YSlot.ID);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A left click adds any non-group node and loads or computes its data. Group nodes are
        /// ignored. The slider range is recalculated either way.
        /// </summary>
        private void SourceNodeClicked(object sender, NodeClickedEventArgs e)
        {
            switch (e.Node.NodeType)
            {
                default:
                    Target_Tree.AddNode(e.Node);
                    if (e.Node.Definition.IsVirtualChannel) Layer.CalculateVC(e.Node.ID);
                    else Layer.LoadSignalFromLayer(e.Node.ID);
                    break;
                case SignalNode.NodeTypes.Group:
                    break;
            }
            RecalculateSliderMinMax(Layer);
        }

        /// <summary>
        /// Unlike a left click, a right click adds the node even when it is a group. Only non-group
        /// nodes have their data loaded.
        /// </summary>
        private void SourceNodeRightClick(object source, NodeRightClickEventArgs e)
        {
            Target_Tree.AddNode(e.Node);
            switch (e.Node.NodeType)
            {
                default:
                    if (e.Node.Definition.IsVirtualChannel) Layer.CalculateVC(e.Node.ID);
                    else Layer.LoadSignalFromLayer(e.Node.ID);
                    break;
                case SignalNode.NodeTypes.Group:
                    break;
            }
            RecalculateSliderMinMax(Layer);
        }

        /// <summary>
        /// Group nodes return early. Signal nodes and every other type fall through to RemoveNode.
        /// </summary>
        private void TargetDoubleClicked(object source, NodeClickedEventArgs e)
        {
            switch (e.Node.NodeType)
            {
                case SignalNode.NodeTypes.Signal:
                    break;
                case SignalNode.NodeTypes.Group:
                    return;
            }
            Target_Tree.RemoveNode(e.Node);
        }

        private void TargetListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (Target_Tree.SelectedItem != null)
                {
                    SignalNode selected = Target_Tree.SelectedItem;
                    // The next node is fetched before removal, while the selected node is still in
                    // the tree. Selecting it afterwards lets repeated Delete presses work down the
                    // list.
                    SignalNode next = Target_Tree.GetNextNode(selected);
                    Target_Tree.RemoveNode(selected);
                    if (next != null)
                        next.IsSelected = true;
                }
            }
        }

        private void TargetListNodeRightClick(object source, NodeRightClickEventArgs e)
        {
            // An event already handled elsewhere is ignored. Only top-level nodes (no Parent) are
            // removed, and Handled is then set.
            if (e.Handled) return;
            if (e.Node != null)
            {
                if (e.Node.Parent == null)
                {
                    Target_Tree.RemoveNode(e.Node);
                    e.Handled = true;
                }
            }
        }

        private void Export(List<MySignal> ToExport)
        {
            if (Layer.StructureType == Model.StructureTypes.ASCII_MultiRate || Layer.StructureType == Model.StructureTypes.CAN)
            {

            }
            else
            {

            }
        }
        #endregion
    }
}
