/*
 * Keeps a WPF panel of signal clusters in step with the model's active layers, the cluster legend
 * LCon, and the layout saved for the window. Each SignalCluster in Signals holds one MySignal per
 * active layer, and slot i belongs to model.ActiveLayerInfo[i]; the layer-change, add, refresh,
 * filter and sync methods all rely on that alignment. Clusters come in by drag and drop, the
 * selection dialog, legend events or a saved layout (setDataFromLayout, then CheckPlot), and each
 * one passes through AddMySignal. Signal colors follow one rule throughout: with more than one
 * active layer and KeepSignalColors off, a signal takes its layer color; otherwise it takes its
 * cluster's DisplayColor, and Transparent marks a color as not yet assigned. Model and legend
 * events are subscribed in the constructor and in initializeLegend, and Close removes the model
 * subscriptions.
 */
using ALDAVEL.Custom_Windows;
using ALDAVEL.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaction logic for ValueDisplay.xaml
    /// </summary>
    public partial class ValueDisplay : UserControl
    {
        /// <summary>
        /// Shared model that supplies the layers, the controller, cursor positions and the list of
        /// open value displays; its events are subscribed in the constructor and removed in Close.
        /// </summary>
        private Model model;
        /// <summary>
        /// Lower end of the range this display covers; the two cursor handlers set it either from
        /// the plot's visible range or from the two cursors.
        /// </summary>
        public float MinRange { get; set; } = 0;
        public float MaxRange { get; set; } = 0;
        private float m_MinRange { get; set; }
        private float m_MaxRange { get; set; }

        public string title { get; set; } = "Value Display";
        public bool DisplayMin { get { if (LCon != null) return LCon.ShowMin; return false; } }
        public bool DisplayMax { get { if (LCon != null) return LCon.ShowMax; return false; } }
        public bool DisplayDelta { get { if (LCon != null) return LCon.ShowDelta; return false; } }
        public bool DisplayAverage { get { if (LCon != null) return LCon.ShowAverage; return false; } }
        private Brush m_BackgroundBrush = null;
        /// <summary>
        /// Cluster list shared with LCon. Setting it tells LCon to refresh its "Signals" binding,
        /// but only while LCon is still attached.
        /// </summary>
        public ObservableCollection<SignalCluster> Signals
        {
            get { return m_signals; }
            set
            {
                m_signals = value;
                if (LCon != null)
                    LCon.NotifyPropertyChanged("Signals");
            }
        }
        private ObservableCollection<SignalCluster> m_signals;
        /// <summary>
        /// Clusters read from a saved layout that still have to be turned into displayed clusters;
        /// CheckPlot consumes it, and removeCluster deletes entries by name so a removed cluster
        /// does not return.
        /// </summary>
        public List<ClusterForXML> MemClusters;
        /// <summary>
        /// One Random instance is kept for the control's lifetime, so repeated getRandomColor calls
        /// draw from a single sequence instead of creating a new generator each time.
        /// </summary>
        private Random RandomNumber = new Random();
        private ListView Legend = null;
        /// <summary>
        /// Sets the width of the second column of PlotwindowGrid, the column at index 1.
        /// </summary>
        public void setLegendWidth(double width)
        {
            PlotwindowGrid.ColumnDefinitions[1].Width = new GridLength(width);
        }

        /// <summary>
        /// Read from the executable's config file on every access, so edits to the setting apply
        /// without a restart. The "KeepSignalColors" key must be present in appSettings; its value
        /// is upper-cased before the comparison, so "true" and "True" turn it on and any other text
        /// turns it off.
        /// </summary>
        private bool KeepSignalColors
        {
            get
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                bool result = config.AppSettings.Settings["KeepSignalColors"].Value.ToUpper() == "TRUE";
                return result;
            }
        }
        /// <summary>
        /// InitializeComponent must run first so that LCon exists before initializeLegend wires it
        /// up; the model subscriptions are added last, once Signals and the legend are ready for
        /// the handlers.
        /// </summary>
        public ValueDisplay(Model model)
        {
            InitializeComponent();
            // initializeLegend replaces this collection with a new one, which becomes the
            // collection actually handed to LCon.
            Signals = new ObservableCollection<SignalCluster>();
            MemClusters = new List<ClusterForXML>();
            this.model = model;
            initializeLegend();

            // These four subscriptions keep this control referenced by the model until Close
            // removes them.
            model.CursorPositionChanged += ModelCursorPositionChanged;
            model.RefCursorPositionChanged += ModelRefCursorPositionChanged;
            model.PropertyChanged += ModelPropertiesChanged;
            model.ActiveLayerInfo.CollectionChanged += ActiveLayerInfoCollectionChanged;
        }

        /// <summary>
        /// Keyboard shortcuts handled while the legend has focus.
        /// </summary>
        private void LegendKeyUp(object s, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Walks the selection from last to first because removeCluster takes items out of
                // Signals, which can shrink SelectedItems while the loop is still running.
                for (int i = Legend.SelectedItems.Count - 1; i >= 0; i--) removeCluster(Legend.SelectedItems[i] as SignalCluster);
            }
            if (e.Key.ToString() == "F1")
            {
                model.controller.OpenShortcutFile();
            }
            // The modifier check is an exact match, so Ctrl+S triggers the save but Ctrl+Shift+S
            // does not.
            if ((e.KeyboardDevice.Modifiers == ModifierKeys.Control) && (e.Key == Key.S))
            {
                model.controller.SaveLayoutShortcutTest();
            }
            // No modifier is checked here, so P opens the signal selection dialog whether or not
            // Ctrl or Shift is held.
            if (e.Key.ToString() == "P")
            {
                SelectSignals_Click(null, null);
            }
        }
        /// <summary>
        /// Teardown that runs when the host window closes. HostWindow must already be set, because
        /// its content is cleared through a cast to LayoutContent.
        /// </summary>
        public void Close()
        {
            this.IsVisibleChanged -= WindowVisibilityChanged;
            model.hasLayoutChanged = true;
            // Empties Signals before the model handlers are removed.
            Reset();
            //close events
            model.ActiveLayerInfo.CollectionChanged -= ActiveLayerInfoCollectionChanged;
            // Removing these handlers stops the model from raising events into a control that has
            // been closed.
            model.PropertyChanged -= ModelPropertiesChanged;
            model.CursorPositionChanged -= ModelCursorPositionChanged;
            model.RefCursorPositionChanged -= ModelRefCursorPositionChanged;
            // Clears the logical tree, the DataContext, this control's content and the host's
            // content, so nothing in the docking layout points back at this instance.
            this.RemoveLogicalChild(this);
            this.DataContext = null;
            Content = null;
            (HostWindow as LayoutContent).Content = null;
            GC.Collect();
        }

        /// <summary>
        /// Pushes the cluster's unit, auto-distribute flag, format and filter flag down to each
        /// non-null per-layer signal, and before that refreshes their colors.
        /// </summary>
        private void UpdateMySignalProperties(SignalCluster cluster)
        {
            if (cluster != null)
            {
                UpdateMySignalColors(cluster);
                foreach (MySignal signal in cluster.Signals)
                {
                    if (signal != null)
                    {
                        signal.Unit = cluster.Unit;
                        signal.AutoDistribute = cluster.AutoDistribute;
                        signal.Format = cluster.Format;
                        signal.Filter = cluster.Filter;
                    }
                }
            }
        }
        /// <summary>
        /// Colors every non-null signal in the cluster. With more than one active layer, Color and
        /// DisplayColor both come from the signal's layer color; otherwise both take the cluster's
        /// DisplayColor. Only the layer count decides here; KeepSignalColors is not read.
        /// </summary>
        private void UpdateMySignalColors(SignalCluster cluster)
        {
            if (cluster != null)
            {
                foreach (MySignal signal in cluster.Signals)
                {
                    if (signal != null)
                    {
                        // Count() here is the LINQ extension and gives the same number as
                        // ActiveLayerInfo.Count.
                        if (model.ActiveLayerInfo.Count() > 1)
                        {
                            signal.Color = Controller.getLayerColor(signal.Layer);
                            signal.DisplayColor = Controller.getLayerColor(signal.Layer);
                        }
                        else
                        {
                            signal.Color = cluster.DisplayColor;
                            signal.DisplayColor = cluster.DisplayColor;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Re-aligns every cluster's per-layer array after a layer is removed from or added to
        /// ActiveLayerInfo, so slot i still matches ActiveLayerInfo[i]. When OldItems is set, the
        /// removal branch runs and NewItems is not read. In both branches only the first changed
        /// item is used.
        /// </summary>
        private void ActiveLayerInfoCollectionChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                // Only the first removed layer is handled, even if the event reports several.
                LayerInfo oldLayer = e.OldItems[0] as LayerInfo;
                for (int i = 0; i < Signals.Count; i++)
                {
                    // The new array is sized to the active-layer count after the removal. When
                    // that count is zero, the cluster is left with an empty array.
                    MySignal[] signals = new MySignal[model.ActiveLayerInfo.Count];
                    if (signals.Count() > 0)
                    {
                        int index = 0;
                        foreach (MySignal signal in Signals[i].Signals)
                        {
                            // Layer numbers are compared through their string forms. Surviving
                            // signals are packed in their existing order; for example, signals for
                            // layers 1, 2 and 3 with layer 2 removed become [layer 1, layer 3].
                            if (signal != null && signal.Layer.ToString() != oldLayer.Number.ToString())
                            {
                                signals[index] = signal;
                                index++;
                            }
                        }
                    }
                    //rebuild the array without the old signal
                    Signals[i].Signals = signals;
                    // With one layer or none left, per-layer coloring no longer applies, so every
                    // signal's DisplayColor goes back to its cluster's color.
                    if (model.ActiveLayerInfo.Count < 2)
                    {
                        foreach (SignalCluster cluster in Signals)
                        {
                            foreach (MySignal mSignal in cluster.Signals) if (mSignal != null) mSignal.DisplayColor = cluster.DisplayColor;
                        }
                    }
                }
            }
            else if (e.NewItems != null)
            {
                // Addition branch. Existing signals keep their order around the new layer, and the
                // new layer's slot is filled at e.NewStartingIndex.
                LayerInfo newLayer = e.NewItems[0] as LayerInfo;
                // Example: active layers [1, 3] become [1, 2, 3] with layer 2 at index 1, and the
                // old array is [s1, s3]. Layer 1 takes s1 into slot 0, layer 2 loads a new signal
                // into slot 1 (newIndex), and layer 3 takes s3 into slot 2.
                int newIndex = e.NewStartingIndex;
                for (int i = 0; i < Signals.Count; i++)
                {
                    MySignal[] signals = Signals[i].Signals;
                    MySignal[] newSignals = new MySignal[model.ActiveLayerInfo.Count()];

                    int index = 0;
                    // The index walks the old array while the position in ActiveLayerInfo picks
                    // the target slot, so old signals move one slot to the right past the new
                    // layer.
                    foreach (LayerInfo layer in model.ActiveLayerInfo)
                    {
                        // A layer also reaches the load path when the old array has run out of
                        // entries, not only when it is the new layer; the loaded signal is still
                        // stored at newIndex.
                        if ((newLayer.Number).ToString() != layer.Number.ToString() && index < signals.Count())
                        {
                            newSignals[model.ActiveLayerInfo.IndexOf(layer)] = signals[index];
                            // Layer colors are applied to carried-over signals only when several
                            // layers are active and KeepSignalColors is off.
                            if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                                if (newSignals[model.ActiveLayerInfo.IndexOf(layer)] != null)
                                    newSignals[model.ActiveLayerInfo.IndexOf(layer)].DisplayColor = Controller.getLayerColor(layer.Number);
                            index++;
                        }
                        else
                        {
                            //create new signal and push it in the array at the same layer index as the new layer
                            if (Signals[i].IsVirtualChannel)
                            {
                                // For a virtual channel the signal is computed from the channel's
                                // name; Number - 1 turns the 1-based layer number into the
                                // controller's layer index. A result without values leaves the
                                // slot null.
                                MySignal VCsignal = model.controller.CreateVCSignal(Signals[i].name, newLayer.Number - 1);
                                if (VCsignal != null && VCsignal.Values != null)
                                    newSignals[newIndex] = VCsignal;
                                else
                                    newSignals[newIndex] = null;
                            }
                            else
                                newSignals[newIndex] = layer.LoadSignalFromLayer(Signals[i].ID);
                            // A newly loaded signal takes over the cluster's display settings and
                            // this window's ID, so it draws the same way as its siblings in other
                            // layers.
                            if (newSignals[newIndex] != null)
                            {
                                newSignals[newIndex].Format = Signals[i].Format;
                                newSignals[newIndex].Unit = Signals[i].Unit;
                                newSignals[newIndex].YAxisKey = Signals[i].YAxisKey;
                                newSignals[newIndex].DisplayName = Signals[i].DisplayName;
                                newSignals[newIndex].Filter = Signals[i].Filter;
                                newSignals[newIndex].CutOffValue = Signals[i].CutOffFrequency;
                                newSignals[newIndex].WindowID = ContentID;
                                // Transparent means the signal has no color yet, so it inherits
                                // the cluster color, and the layer color overrides it when
                                // per-layer coloring applies.
                                if (newSignals[newIndex].Color == Brushes.Transparent)
                                {
                                    newSignals[newIndex].Color = Signals[i].DisplayColor;
                                    newSignals[newIndex].DisplayColor = newSignals[newIndex].Color;
                                    if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                                    {
                                        newSignals[newIndex].DisplayColor = Controller.getLayerColor(newSignals[newIndex].Layer);
                                    }
                                }

                                // Applies the layer color again to every new signal, including
                                // ones that arrived with a color of their own.
                                if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                                    newSignals[newIndex].DisplayColor = Controller.getLayerColor(newSignals[newIndex].Layer);
                                newSignals[newIndex].Name = Signals[i].name;
                                newSignals[newIndex].DisplayName = Signals[i].DisplayName;
                            }
                        }
                    }
                    // Replaces the whole array at once, and FilterChanged then recomputes the
                    // values, because a newly loaded signal holds raw source values.
                    Signals[i].Signals = newSignals;
                    FilterChanged(Signals[i]);
                    int l = LCon.Clusters[i].Signals.Count();
                }
            }
            // Assumes LCon is still attached; both branches end by refreshing the legend and
            // re-syncing names and filters through SynchGraphParameter.
            LCon.NotifyPropertyChanged("Signals");
            SynchGraphParameter();
        }

        /// <summary>
        /// Recomputes a cluster's per-layer values from their source, either through a first-order
        /// low-pass filter or as a plain copy, and then clears FilterParamChanged.
        /// </summary>
        private void FilterChanged(SignalCluster cluster)
        {
            // Ordinary signals are reloaded from their layer; virtual channels take their source
            // values from the controller's current version of the channel.
            if (!cluster.IsVirtualChannel)
            {
                for (int i = 0; i < cluster.Signals.Count(); i++)
                {
                    // Relies on the alignment: slot i of the cluster is read against
                    // ActiveLayerInfo[i], so the cluster must not hold more slots than there are
                    // active layers.
                    LayerInfo layer = model.ActiveLayerInfo[i];
                    if (layer.SignalDefinitions.Where(x => x.ID == cluster.ID).Count() > 0)
                    {
                        // The source is reloaded from the layer rather than read from the
                        // displayed signal, so filtering always starts from raw values and is
                        // never applied on top of an earlier filter.
                        MySignal sourceSignal = layer.LoadSignalFromLayer(cluster.ID);
                        if (sourceSignal != null)
                        {
                            float[] sourceValues = sourceSignal.Values;
                            if (sourceValues != null)
                            {
                                // FilterParamChanged is only cleared when the cluster is defined
                                // in that layer and the source loaded; otherwise it stays set.
                                if (cluster.Filter)
                                {
                                    // Each layer's signal keeps its own cut-off value.
                                    float cutOff = cluster.Signals[i].CutOffValue;
                                    // j runs from 1 up to Count - 2. Element 0 keeps its current
                                    // value and serves as the filter's starting point.
                                    for (int j = 1; j < sourceValues.Count() - 1; j++)
                                    {
                                        float[] timeVector = model.controller.GetTimeVectorFromSignal(cluster.Signals[i]);
                                        float frequency = Math.Abs(timeVector[j] - timeVector[j - 1]);
                                        frequency = 1f / frequency;
                                        // Smoothing factor alpha = 1 - exp(-2π·fc/fs), with fs
                                        // taken from the local sample spacing. Example: a spacing
                                        // of 0.01 s gives fs = 100 Hz, and with fc = 1 Hz, alpha =
                                        // 1 - exp(-0.0628) ≈ 0.061, so each output moves about 6%
                                        // of the way from the previous output toward the new raw
                                        // sample.
                                        float alpha = Convert.ToSingle(1d - Math.Exp(-2 * Math.PI * cutOff / frequency));
                                        // Guards against a displayed array shorter than the
                                        // source; indexes beyond it are skipped.
                                        if (cluster.Signals[i].Values.Count() > j)
                                            cluster.Signals[i].Values[j] = cluster.Signals[i].Values[j - 1] + alpha * (sourceValues[j] - cluster.Signals[i].Values[j - 1]);
                                    }
                                }
                                else if (cluster.Signals[i] != null)
                                {
                                    // For this structure type the values are replaced by a
                                    // full-length copy of the source. For other types the source
                                    // is copied in place, trimmed to the current display array's
                                    // length, so the array keeps its size.
                                    if (model.ActiveLayerInfo[i].StructureType == Model.StructureTypes.Alkamel)
                                    {
                                        // A copy is taken so that writes to the displayed signal
                                        // do not change the array returned from the layer.
                                        float[] copiedValues = new float[sourceValues.Count()];
                                        sourceValues.CopyTo(copiedValues, 0);
                                        cluster.Signals[i].Values = copiedValues;
                                    }
                                    else
                                        sourceValues.Take(cluster.Signals[i].Values.Count()).ToArray().CopyTo(cluster.Signals[i].Values, 0);
                                }
                            }
                            // Marks the filter settings as applied, so SynchGraphParameter skips
                            // this cluster until the settings change again.
                            cluster.FilterParamChanged = false;
                        }
                    }
                }
            }
            else
            {
                // The controller's version of the channel is the unfiltered source. Slot i of both
                // clusters must refer to the same layer, and a slot that is null on either side is
                // skipped.
                SignalCluster sourceCluster = model.controller.GetVCFromName(cluster.name);
                for (int i = 0; i < cluster.Signals.Count(); i++)
                {
                    // Unlike the ordinary path, the time vector here is fetched once per layer,
                    // outside the sample loop.
                    if (cluster.Signals[i] == null || sourceCluster.Signals[i] == null) continue;
                    if (cluster.Filter)
                    {
                        float cutOff = cluster.Signals[i].CutOffValue;
                        float[] timeVector = model.controller.GetTimeVectorFromSignal(cluster.Signals[i]);
                        // Same range and formula as the ordinary path: index 0 is kept and j stops
                        // at Count - 2.
                        for (int j = 1; j < sourceCluster.Signals[i].Values.Count() - 1; j++)
                        {
                            float frequency = Math.Abs(timeVector[j] - timeVector[j - 1]);
                            frequency = 1f / frequency;
                            float alpha = Convert.ToSingle(1d - Math.Exp(-2 * Math.PI * cutOff / frequency));
                            cluster.Signals[i].Values[j] = cluster.Signals[i].Values[j - 1] + alpha * (sourceCluster.Signals[i].Values[j] - cluster.Signals[i].Values[j - 1]);
                        }
                    }
                    else if (cluster.Signals[i] != null)
                    {
                        // Unfiltered virtual channels copy the source values into the existing
                        // array, which therefore needs to be at least as long as the source.
                        sourceCluster.Signals[i].Values.CopyTo(cluster.Signals[i].Values, 0);
                    }
                }
                // For virtual channels the flag is cleared even when every slot was skipped.
                cluster.FilterParamChanged = false;
            }
        }

        /// <summary>
        /// Removes, one by one, each cluster the legend reports as removed.
        /// </summary>
        void LegendControlRemoveClusters(object sender, Legend_Control.ClusterRemovedEventArgs e)
        {
            foreach (SignalCluster cluster in e.RemovedClusters) removeCluster(cluster);
        }
        /// <summary>
        /// Applies a background chosen in the legend through the BackgroundBrush setter, which also
        /// switches the font and background resources.
        /// </summary>
        void LegendControlBackgroundChanged(object sender, Legend_Control.BackgroundBrushChangedEventArgs e)
        {
            BackgroundBrush = e.Background;
        }
        /// <summary>
        /// Copies edited settings from the legend's clusters onto the matching clusters here,
        /// matched by ID, then re-syncs so name or filter changes take effect.
        /// </summary>
        void LegendControlSignalParamsChanged(object sender, Legend_Control.SignalParamsChangedEventArgs e)
        {
            foreach (SignalCluster changedSignal in e.SelectedSignals)
            {
                // A changed cluster with no ID match in Signals is ignored.
                SignalCluster correspondingSignal = Signals.Where(x => x.ID == changedSignal.ID).FirstOrDefault();
                if (correspondingSignal != null)
                {
                    if (correspondingSignal == changedSignal) { }
                    if (correspondingSignal.Equals(changedSignal)) { }
                    // The cluster-level copy comes first; UpdateMySignalProperties then pushes
                    // unit, format, filter and colors down to the per-layer signals.
                    correspondingSignal.CopyPropertiesFrom(changedSignal);
                    UpdateMySignalProperties(correspondingSignal);
                }
            }
            SynchGraphParameter();
        }
        /// <summary>
        /// Removals are processed before additions, so a cluster that appears in both lists ends up
        /// present.
        /// </summary>
        void LegendControlSignalListChanged(object sender, Legend_Control.SignalListChangedEventArgs e)
        {
            foreach (SignalCluster signal in e.RemovedSignals)
            {
                removeCluster(signal);
            }
            foreach (SignalCluster signal in e.ActiveSignals)
            {
                AddMySignal(signal);
            }
        }
        /// <summary>
        /// Detaches the legend's handlers and the layer-change handler, then drops LCon. Afterwards
        /// the Display* properties return false, the SetDisplay* methods do nothing, and any method
        /// that uses LCon directly would fail.
        /// </summary>
        private void CloseLegend()
        {
            model.ActiveLayerInfo.CollectionChanged -= ActiveLayerInfoCollectionChanged;
            LCon.ClusterRemoved -= LegendControlRemoveClusters;
            LCon.BackgroundBrushChanged -= LegendControlBackgroundChanged;
            LCon.SignalParamsChanged -= LegendControlSignalParamsChanged;
            LCon.SignalListChanged -= LegendControlSignalListChanged;
            LCon.DragEnter -= GridViewRowPresenter_DragEnter;
            LCon = null;
        }
        /// <summary>
        /// Gives LCon a new, empty Signals collection and the model, then subscribes to its events.
        /// Calling it again discards all current clusters.
        /// </summary>
        public void initializeLegend()
        {
            Signals = new ObservableCollection<SignalCluster>();
            LCon.SetModel(model);
            // Hands LCon the new collection object that is now stored in Signals.
            LCon.SetSignals(Signals);
            Legend = LCon.Legend;
            LCon.ClusterRemoved += LegendControlRemoveClusters;
            LCon.BackgroundBrushChanged += LegendControlBackgroundChanged;
            LCon.SignalParamsChanged += LegendControlSignalParamsChanged;
            LCon.SignalListChanged += LegendControlSignalListChanged;
            LCon.DragEnter += GridViewRowPresenter_DragEnter;
            // Hands LCon the current ContentID; the ContentID setter keeps LCon up to date after
            // later changes.
            LCon.SetID(ContentID);
            LCon.ContextMenuFunctionClicked += ContextMenuFunctionClicked;
            LCon.KeyUp += LegendKeyUp;
            LCon.SetHostWindow(this);
            LCon.DesiredSizeChanged += ((s, e) => { });
            LCon.SetContextmenu_ResetLineColorItemVisibility(Visibility.Visible);
        }

        /// <summary>
        /// Runs legend context-menu actions by name; names other than the two listed are ignored.
        /// </summary>
        private void ContextMenuFunctionClicked(object sender, Legend_Control.ContextMenuFunctionClickedEventArgs e)
        {
            switch (e.FucntionName)
            {
                case "SelectSignals_Click":
                    SelectSignals_Click(null, null);
                    break;
                case "SetDefaultSignalColor_Click":
                    SetDefaultSignalColor();
                    break;
            }
        }
        /// <summary>
        /// Identifier of this display. The setter also forwards the value to LCon, which must
        /// already exist.
        /// </summary>
        public string ContentID
        {
            get { return m_contentID; }
            set
            {
                m_contentID = value;
                LCon.SetID(value);
            }
        }
        private string m_contentID = "LG-not-set-yet";
        /// <summary>
        /// Setting null falls back to the model's DefaultBackground: "White" gives white and
        /// anything else gives black. The field keeps the value as passed in, so the getter can
        /// return null.
        /// </summary>
        public Brush BackgroundBrush
        {
            get { return m_BackgroundBrush; }
            set
            {
                Brush brushToChange = value;
                if (value == null)
                {
                    if (model.DefaultBackground == "White")
                        brushToChange = Brushes.White;
                    else
                        brushToChange = Brushes.Black;
                }
                // Reference comparison with the shared white brush. Any other brush, including
                // non-white colors, takes the else branch and produces a black background
                // resource.
                if (brushToChange == Brushes.White)
                {
                    //Font Color
                    var converter = new BrushConverter();
                    Brush foreground = (Brush)converter.ConvertFromString("#0071EB");
                    Resources["FontColor"] = foreground;

                    //Background for Flag-label
                    Resources["BackgroundBrush"] = brushToChange;
                }
                else
                {
                    var converter = new BrushConverter();
                    Brush foreground = (Brush)converter.ConvertFromString("#FF4DCEFF");
                    Resources["FontColor"] = foreground;

                    Resources["BackgroundBrush"] = Brushes.Black;
                }
                // Stores the original value rather than the resolved brush, so setting null leaves
                // the getter returning null.
                m_BackgroundBrush = value;
            }
        }

        /// <summary>
        /// Docking container for this display. Setting a non-null value attaches a Hiding handler
        /// and a Closing handler; nothing detaches them.
        /// </summary>
        public LayoutAnchorable HostWindow
        {
            get { return m_HostWindow; }
            set
            {
                m_HostWindow = value;
                if (value != null)
                {
                    // Hiding is cancelled and turned into a real close, so a hidden display is
                    // torn down instead of being kept in the layout.
                    HostWindow.Hiding += ((object s, CancelEventArgs e) =>
                    {
                        e.Cancel = true;
                        HostWindow.Close();
                    });
                    // Removes the first entry in model.ValueDisplays whose ContentID matches this
                    // one, then runs Close to detach from the model.
                    HostWindow.Closing += ((object s, CancelEventArgs e) =>
                    {
                        for (int i = 0; i < model.ValueDisplays.Count; i++)
                        {
                            if (model.ValueDisplays[i].ContentID.Equals(this.ContentID))
                            {
                                model.ValueDisplays.RemoveAt(i);
                                break;
                            }
                        }
                        Close();
                    });
                }
            }
        }
        private LayoutAnchorable m_HostWindow = null;

        /// <summary>
        /// Empties Signals; MemClusters is left unchanged.
        /// </summary>
        internal void Reset()
        {
            Signals.Clear();
        }


        /// <summary>
        /// Accepts clusters dragged from a list and nodes dragged from a tree. Only data of exactly
        /// the DataObject type is processed.
        /// </summary>
        private void Grid_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetType() == typeof(DataObject))
            {
                // Get signals from Searchlist
                if (e.Data.GetDataPresent(typeof(List<SignalCluster>)))
                {
                    // The list must hold at least one item, because its first item's WindowID is
                    // read next.
                    var data = e.Data.GetData(typeof(List<SignalCluster>)) as List<SignalCluster>;

                    // A list whose first item came from this same window is ignored, so dragging
                    // the legend's own rows onto it adds nothing.
                    bool comesFromSelf = data.FirstOrDefault().WindowID == (HostWindow as LayoutContent).ContentId;
                    // The drop is only accepted when the sender grid lies inside this control.
                    bool droppedInWindow = IsAncestorOf(sender as Grid);

                    if (!comesFromSelf && droppedInWindow)
                    {
                        foreach (SignalCluster DraggedSignal in data)
                        {
                            // Each cluster is fetched from the controller by ID and then given the
                            // dragged cluster's settings, so the values come from the controller
                            // while display settings like color and axis carry over.
                            SignalCluster cluster = model.controller.GetClusterFromID(DraggedSignal.ID);
                            cluster.CopyPropertiesFrom(DraggedSignal);
                            AddMySignal(cluster);
                        }
                    }
                }
                else if (e.Data.GetDataPresent(typeof(SignalNode)))
                {
                    // Tree drops: a signal node adds one cluster, a channel node is resolved to a
                    // virtual-channel definition through its SignalID, and a group node adds each
                    // child by ID.
                    SignalNode droppedData = e.Data.GetData(typeof(SignalNode)) as SignalNode;

                    switch (droppedData.NodeType)
                    {
                        case SignalNode.NodeTypes.Signal:
                            AddMySignal(model.controller.GetClusterFromID(droppedData.ID));
                            break;
                        case SignalNode.NodeTypes.Channel:
                            // A channel with no matching definition is ignored.
                            VCDefinition vc = model.VirtualChannel_Definitions.Where(x => x.SignalID == droppedData.ID).FirstOrDefault();
                            if (vc != null)
                            {
                                AddVC(vc.Name);
                            }
                            break;
                        case SignalNode.NodeTypes.Group:
                            foreach (SignalNode node in droppedData.Children)
                            {
                                AddMySignal(model.controller.GetClusterFromID(node.ID));
                            }
                            break;
                    }
                }
            }
        }
        private void GridViewRowPresenter_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(List<SignalCluster>)))
            {
                Legend_Control LCon = sender as Legend_Control;
                var clusterCollection = LCon.DataContext;
                if (LCon != null)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Adds the virtual channel with the given name, or refreshes its per-layer signals if a
        /// cluster with that name is already shown. An unknown name does nothing.
        /// </summary>
        public void AddVC(string Name)
        {
            // When the channel is not yet shown, the object returned here is added to Signals as
            // it is, not a copy of it.
            SignalCluster cluster = model.controller.GetVCFromName(Name);
            if (cluster == null)
                return;
            int ClusterIndex = -1;
            // Clusters are matched by name, not ID, so two clusters sharing a name cannot both be
            // shown.
            for (int i = 0; i < Signals.Count; i++)
            {
                if (cluster.name == Signals[i].name)
                {
                    ClusterIndex = i;
                    break;
                }
            }
            // Nothing is added for an existing cluster; the loop below only replaces its per-layer
            // signals.
            if (ClusterIndex >= 0)
            {
            }
            else
            {
                cluster.WindowID = (HostWindow as LayoutContent).ContentId;
                Signals.Add(cluster);
                ClusterIndex = Signals.Count - 1;
            }
            // Each non-null source signal is copied and given this window's ID, so changes here do
            // not reach the controller's signal.
            for (int i = 0; i < cluster.Signals.Count(); i++)
            {
                if (cluster.Signals[i] != null)
                {
                    MySignal signal = cluster.Signals[i].SignalCopy();
                    signal.WindowID = ContentID;
                    // The cluster gets a palette color the first time a signal is placed into it.
                    if (Signals[ClusterIndex].DisplayColor == Brushes.Transparent)
                        Signals[ClusterIndex].DisplayColor = getColor(); ;
                    if (signal.Color == Brushes.Transparent)
                    {
                        signal.Color = Signals[ClusterIndex].DisplayColor;
                        signal.DisplayColor = signal.Color;

                        // Applies the layer color only to a copy that had no color of its own.
                        if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                        {
                            signal.DisplayColor = Controller.getLayerColor(signal.Layer);
                        }
                    }
                    Signals[ClusterIndex].name = Name;
                    Signals[ClusterIndex].Signals[i] = signal;
                }
                else
                {
                    // A null slot leaves the existing entry unchanged; only the fetched cluster's
                    // color is set, which matters when that cluster is the one just added to
                    // Signals.
                    if (cluster.DisplayColor == Brushes.Transparent)
                        cluster.DisplayColor = getColor(); ;
                }
            }
        }
        /// <summary>
        /// Applies a changed virtual-channel definition to the cluster shown here: a rename updates
        /// the names, and a change of sources or formula reloads the values.
        /// </summary>
        public void UpdateVC(VCDefinition Channel)
        {
            bool nameChanged = Channel.OldName != Channel.Name;
            if (nameChanged)
            {
                // The cluster is found by its old name, so the rename has to be applied before
                // anything else that looks the cluster up by its new name.
                SignalCluster cluster = Signals.Where(x => x.name == Channel.OldName && x.IsVirtualChannel).FirstOrDefault();
                if (cluster != null)
                {
                    cluster.name = Channel.Name;
                    cluster.DisplayName = Channel.Name;
                    foreach (MySignal signal in cluster.Signals)
                    {
                        if (signal != null)
                        {
                            signal.Name = Channel.Name;
                            signal.DisplayName = Channel.Name;
                        }
                    }
                }
            }
            // This step finds the cluster by ID, so it is independent of the rename above.
            if (Channel.HasSourcesChanged || Channel.HasFormulaChanged)
            {
                SignalCluster cluster = Signals.Where(x => x.ID == Channel.ID && x.IsVirtualChannel).FirstOrDefault();
                if (cluster != null)
                {
                    foreach (MySignal signal in cluster.Signals)
                    {
                        if (signal != null)
                        {
                            // Uses model.LayerInfos, all layers matched by Number, rather than the
                            // active list. The values array is reused from the loaded signal, not
                            // copied.
                            LayerInfo layer = model.LayerInfos.Where(x => x.Number == signal.Layer).FirstOrDefault();
                            MySignal actualSignal = layer.LoadSignalFromLayer(signal.ID);
                            if (actualSignal != null)
                            {
                                signal.Values = actualSignal.Values;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overload that finds the virtual channel by definition ID. The int parameter is not read;
        /// it only separates this overload from AddVC(string). After the lookup it behaves the same
        /// as AddVC(string).
        /// </summary>
        public void AddVC(string ID, int dummy)
        {
            // An unknown ID gives a null cluster and the method returns without changes.
            VCDefinition vc = model.VirtualChannel_Definitions.Where(x => x.ID == ID).FirstOrDefault();
            SignalCluster cluster = vc != null ? model.controller.GetVCFromName(vc.Name) : null;
            SignalCluster oldCluster = model.controller.GetClusterFromID(ID);
            if (cluster == null)
                return;
            int ClusterIndex = -1;
            for (int i = 0; i < Signals.Count; i++)
            {
                if (cluster.name == Signals[i].name)
                {
                    ClusterIndex = i;
                    break;
                }
            }
            if (ClusterIndex >= 0)
            {
            }
            else
            {
                cluster.WindowID = (HostWindow as LayoutContent).ContentId;
                Signals.Add(cluster);
                ClusterIndex = Signals.Count - 1;
            }
            for (int i = 0; i < cluster.Signals.Count(); i++)
            {
                if (cluster.Signals[i] != null)
                {
                    MySignal signal = cluster.Signals[i].SignalCopy();
                    signal.WindowID = ContentID;
                    if (Signals[ClusterIndex].DisplayColor == Brushes.Transparent)
                        Signals[ClusterIndex].DisplayColor = getColor(); ;
                    if (signal.Color == Brushes.Transparent)
                    {
                        signal.Color = Signals[ClusterIndex].DisplayColor;
                        signal.DisplayColor = signal.Color;

                        if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                        {
                            signal.DisplayColor = Controller.getLayerColor(signal.Layer);
                        }
                    }
                    Signals[ClusterIndex].name = cluster.name;
                    Signals[ClusterIndex].Signals[i] = signal;
                }
                else
                {
                    if (cluster.DisplayColor == Brushes.Transparent)
                        cluster.DisplayColor = getColor(); ;
                }
            }
        }

        /// <summary>
        /// Central entry point for showing a cluster. It works on a copy of the argument, loads
        /// fresh values for each active layer, and then either appends the copy or refreshes the
        /// per-layer signals of a shown cluster with the same name. Any exception is logged and the
        /// rest of the layers are skipped.
        /// </summary>
        public void AddMySignal(SignalCluster Cluster)
        {
            // The copy keeps the caller's cluster unchanged; only the copy gets this window's ID.
            SignalCluster cluster = Cluster.generateCopy();
            cluster.SetWindowID((HostWindow as LayoutContent).ContentId);
            try
            {
                int ClusterIndex = -1;
                // The lookup is by name; a match means the copy is not added and only its loaded
                // signals are written into the existing cluster.
                for (int i = 0; i < Signals.Count; i++)
                {
                    if (cluster.name == Signals[i].name)
                    {
                        ClusterIndex = i;
                        break;
                    }
                }
                if (ClusterIndex >= 0)
                {
                }
                else
                {
                    cluster.WindowID = (HostWindow as LayoutContent).ContentId;
                    Signals.Add(cluster);
                    ClusterIndex = Signals.Count - 1;
                }
                // Relies on the alignment: cluster slot i is loaded from ActiveLayerInfo[i], so
                // the cluster must not have more slots than there are active layers.
                for (int i = 0; i < cluster.Signals.Count(); i++)
                {
                    LayerInfo Layer = model.ActiveLayerInfo[i];
                    MySignal signal = null;
                    // Virtual channels are computed per layer, with Number - 1 as the controller's
                    // layer index; an empty slot is filled with the computed signal so its values
                    // have a target.
                    if (cluster.IsVirtualChannel)
                    {
                        signal = model.controller.CreateVCSignal(cluster.name, model.ActiveLayerInfo[i].Number - 1);
                        if (cluster.Signals[i] == null) cluster.Signals[i] = signal;
                    }
                    else
                        signal = Layer.LoadSignalFromLayer(cluster.ID);
                    // Loaded values replace the slot's values. A signal that cannot be loaded, or
                    // has no values, clears the slot, so that layer shows nothing for this
                    // cluster.
                    if (signal != null && signal.Values != null)
                        cluster.Signals[i].Values = signal.Values;
                    else
                        cluster.Signals[i] = null;
                    if (cluster.Signals[i] != null)
                    {
                        // The stored signal is a copy with the cluster's display settings and this
                        // window's ID, so each window has its own signal object.
                        MySignal TempSignal = cluster.Signals[i].SignalCopy();
                        TempSignal.Values = TempSignal.Values;
                        TempSignal.Format = cluster.Format;
                        TempSignal.Unit = cluster.Unit;
                        TempSignal.YAxisKey = cluster.YAxisKey;
                        TempSignal.DisplayName = cluster.DisplayName;
                        TempSignal.WindowID = ContentID;
                        // The first signal placed into a cluster without a color picks the next
                        // free palette color through getColor.
                        if (Signals[ClusterIndex].DisplayColor == Brushes.Transparent)
                            Signals[ClusterIndex].DisplayColor = getColor(); ;
                        if (TempSignal.Color == Brushes.Transparent)
                        {
                            TempSignal.Color = Signals[ClusterIndex].DisplayColor;
                            TempSignal.DisplayColor = TempSignal.Color;

                            if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                            {
                                TempSignal.DisplayColor = Controller.getLayerColor(TempSignal.Layer);
                            }
                        }

                        // Per-layer coloring is applied again here, overriding colors that the
                        // signal already had.
                        if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                            TempSignal.DisplayColor = Controller.getLayerColor(TempSignal.Layer);
                        // An existing cluster also takes the name, display name and unit of the
                        // incoming cluster.
                        Signals[ClusterIndex].name = cluster.name;
                        Signals[ClusterIndex].DisplayName = cluster.DisplayName;
                        Signals[ClusterIndex].Unit = cluster.Unit;
                        Signals[ClusterIndex].Signals[i] = TempSignal;

                        // Refreshes the legend once per stored signal.
                        LCon.NotifyPropertyChanged("Signals");
                    }
                }
                // Marks the layout as changed, so the window's cluster list is saved again.
                model.hasLayoutChanged = true;
            }
            catch (Exception e)
            {
                if (model.isBetaVersion)
                    Console.WriteLine("____________\nError occured in Plotwindow in AddMySignal(SignalCluster) :\n" + e.Message + "\n____________");
                Controller.LogError("Error Appeared in AddMySignal of Plotwindow :\n" + e.Message);
            }
        }

        /// <summary>
        /// Picks the first palette color that no shown cluster uses and that contrasts enough with
        /// the chart background, and falls back to a random named brush.
        /// </summary>
        public Brush getColor()
        {
            BrushConverter converter = new BrushConverter();
            Brush result = Brushes.Transparent;
            // Fixed palette, tried in this order.
            Brush[] brushes = new Brush[]
            { (Brush)converter.ConvertFromString("#FFFFFFFF"),
                    (Brush)converter.ConvertFromString("#FFFF3333"),
                    (Brush)converter.ConvertFromString("#FF00FF00"),
                    (Brush)converter.ConvertFromString("#FFFFFF00"),
                    (Brush)converter.ConvertFromString("#FF00FFFF"),
                    (Brush)converter.ConvertFromString("#FF9999FF"),
                    (Brush)converter.ConvertFromString("#FFFFFFCC"),
                    (Brush)converter.ConvertFromString("#FFCCFFFF"),
                    (Brush)converter.ConvertFromString("#FFFF8080"),
                    (Brush)converter.ConvertFromString("#FFCCCCFF"),
                    (Brush)converter.ConvertFromString("#FFFF00FF"),
                    (Brush)converter.ConvertFromString("#FFFFFF00"),
                    (Brush)converter.ConvertFromString("#FF00FFFF"),
                    (Brush)converter.ConvertFromString("#FF00CCFF"),
                    (Brush)converter.ConvertFromString("#FFCCFFFF"),
                    (Brush)converter.ConvertFromString("#FFCCFFCC"),
                    (Brush)converter.ConvertFromString("#FFFFFF99"),
                    (Brush)converter.ConvertFromString("#FF99CCFF"),
                    (Brush)converter.ConvertFromString("#FFFF99CC"),
                    (Brush)converter.ConvertFromString("#FFCC99FF"),
                    (Brush)converter.ConvertFromString("#FFFFCC99"),
                    (Brush)converter.ConvertFromString("#FF3366FF"),
                    (Brush)converter.ConvertFromString("#FF33CCCC"),
                    (Brush)converter.ConvertFromString("#FF99CC00"),
                    (Brush)converter.ConvertFromString("#FFFFCC00"),
                    (Brush)converter.ConvertFromString("#FFFF9900"),
                    (Brush)converter.ConvertFromString("#FFFF6600"),
                    (Brush)converter.ConvertFromString("#FF000000"),
                    (Brush)converter.ConvertFromString("#FF0000FF"),
                    (Brush)converter.ConvertFromString("#FF3A812C"),
                    (Brush)converter.ConvertFromString("#FFDB0000"),
                    (Brush)converter.ConvertFromString("#FF636363"),
                    (Brush)converter.ConvertFromString("#FFAD008E")
            };
            // For each palette entry, the loop checks whether any cluster's DisplayColor has the
            // same string form. If so, the entry is taken and the next one is tried.
            for (int i = 0; i < brushes.Count(); i++)
            {
                bool IsInNotFree = false;
                for (int j = 0; j < Signals.Count; j++)
                {
                    if (Signals[j] != null)
                        if (brushes[i].ToString() == Signals[j].DisplayColor.ToString())
                        {
                            IsInNotFree = true;
                            break;
                        }
                }
                // A free entry is kept only if its brightness differs from the chart background's
                // by more than 125 on a 0 to 255 scale; otherwise the search goes on.
                if (!IsInNotFree)
                {
                    // Needs the "Chart_GraphBackground_Color" application resource, and the
                    // palette entries must be SolidColorBrush for the cast to work.
                    Color GraphBackground_Color = (Color)Application.Current.FindResource("Chart_GraphBackground_Color");
                    result = brushes[i];
                    // Brightness is (299R + 587G + 114B) / 1000 in integer arithmetic. Example: a
                    // color with R = G = B = 255 scores 255 and a background with R = G = B = 0
                    // scores 0, so the difference is 255, which passes; two colors that score 200
                    // and 120 differ by 80 and fail.
                    double brightness3 = Math.Abs((299 * ((result as SolidColorBrush).Color.R) + 587 * ((result as SolidColorBrush).Color.G) + 114 * ((result as SolidColorBrush).Color.B)) / 1000 - (299 * GraphBackground_Color.R + 587 * GraphBackground_Color.G + 114 * GraphBackground_Color.B) / 1000);

                    if (brightness3 > 125)
                    {
                        break;
                    }
                    else
                    {
                        result = Brushes.Transparent;
                    }
                }
            }
            // When every entry is taken or too close to the background, a random named brush is
            // used instead.
            if (result == Brushes.Transparent)
                result = getRandomColor();
            return result;
        }
        /// <summary>
        /// Draws public static properties of System.Windows.Media.Brushes at random through
        /// reflection and returns the first brush that is neither Transparent nor Black.
        /// </summary>
        public Brush getRandomColor()
        {
            Brush brush = Brushes.Transparent;
            // Get a Type object representing the Brushes class.
            Type BrushesType = typeof(Brushes);

            // Get an array of PropertyInfo objects representing all the
            // properties of the Brushes class.
            PropertyInfo[] propInfos = BrushesType.GetProperties();
            // Transparent is the starting value, so the loop runs at least once.
            while (brush == Brushes.Transparent || brush == Brushes.Black)
            {
                // Select a random property.
                int index = RandomNumber.Next(propInfos.Length);

                // Get the value of a random property.
                brush = (Brush)propInfos[index].GetValue(null, null);
            }
            return brush;
        }


        /// <summary>
        /// Rebuilds every cluster from the legend's current items, in legend order, against the
        /// current active layers, then re-syncs names and filters.
        /// </summary>
        public void RefreshAll()
        {
            ObservableCollection<SignalCluster> signals = new ObservableCollection<SignalCluster>();
            // The clusters are captured from Legend.Items before Reset clears Signals, so they
            // still exist for the rebuild.
            for (int i = 0; i < Legend.Items.Count; i++)
            {
                signals.Add(TransformLegendClusterToFit(Legend.Items[i] as SignalCluster));
            }
            // Clearing first lets each AddMySignal call append a fresh cluster instead of matching
            // an existing one by name.
            Reset();
            for (int i = 0; i < signals.Count; i++)
            {
                AddMySignal(signals[i]);
            }
            SynchGraphParameter();
        }
        /// <summary>
        /// Builds a new cluster with one slot per active layer and carries the display settings
        /// over from the legend's cluster; existing signals are placed into the slot whose layer
        /// Number matches.
        /// </summary>
        private SignalCluster TransformLegendClusterToFit(SignalCluster cluster)
        {
            // Slots are created for the current active-layer count, which may differ from the
            // count the legend cluster had.
            SignalCluster ReturnCluster = new SignalCluster(model.ActiveLayerInfo.Count);
            ReturnCluster.name = cluster.name;
            ReturnCluster.SourceGroup = cluster.SourceGroup;
            ReturnCluster.DisplayColor = cluster.DisplayColor;
            ReturnCluster.YAxisKey = cluster.YAxisKey;
            ReturnCluster.YAxisTier = cluster.YAxisTier;
            ReturnCluster.ParallelMode = cluster.ParallelMode;
            ReturnCluster.ShowYAxis = cluster.ShowYAxis;
            ReturnCluster.AbsoluteMinimum = cluster.AbsoluteMinimum;
            ReturnCluster.AbsoluteMaximum = cluster.AbsoluteMaximum;
            ReturnCluster.AutoDistribute = cluster.AutoDistribute;
            ReturnCluster.Distribution = cluster.Distribution;
            ReturnCluster.DisplayName = cluster.DisplayName;
            ReturnCluster.Format = cluster.Format;
            ReturnCluster.WindowID = cluster.WindowID;
            ReturnCluster.Unit = cluster.Unit;
            ReturnCluster.Visibility = cluster.Visibility;
            ReturnCluster.SegmentHeight = cluster.SegmentHeight;
            ReturnCluster.SegmentKey = cluster.SegmentKey;
            ReturnCluster.MaxWarning = cluster.MaxWarning;
            ReturnCluster.MinWarning = cluster.MinWarning;
            ReturnCluster.ShowWarning = cluster.ShowWarning;
            ReturnCluster.Filter = cluster.Filter;
            ReturnCluster.FilterParamChanged = cluster.FilterParamChanged;
            ReturnCluster.CutOffFrequency = cluster.CutOffFrequency;
            ReturnCluster.IsVirtualChannel = cluster.IsVirtualChannel;
            ReturnCluster.ShowPoints = cluster.ShowPoints;
            ReturnCluster.SeriesType = cluster.SeriesType;
            ReturnCluster.Textdeco = cluster.Textdeco;
            ReturnCluster.AxisChanged = cluster.AxisChanged;

            // Example: active layers with numbers [2, 5], and a legend cluster holding a layer-5
            // signal and then a layer-2 signal. Slot 0 gets the layer-2 signal and slot 1 the
            // layer-5 signal.
            int SignalsCount = cluster.Signals.Count();
            int RetClusterSigCount = ReturnCluster.Signals.Count();
            if (SignalsCount > 0)
            {
                for (int ret = 0; ret < RetClusterSigCount; ret++)
                {
                    for (int i = 0; i < SignalsCount; i++)
                    {
                        // A reused signal is recolored in place, so the legend's signal object is
                        // also changed.
                        if (cluster.Signals[i] != null && cluster.Signals[i].Layer == model.ActiveLayerInfo[ret].Number)
                        {
                            if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                                cluster.Signals[i].DisplayColor = Controller.getLayerColor(cluster.Signals[i].Layer);
                            else
                                cluster.Signals[i].DisplayColor = cluster.DisplayColor;
                            ReturnCluster.Signals[ret] = cluster.Signals[i];
                            break;
                        }
                    }
                    // An active layer that had no signal in the legend cluster gets one loaded by
                    // the new cluster's ID.
                    if (ReturnCluster.Signals[ret] == null)
                        ReturnCluster.Signals[ret] = model.ActiveLayerInfo[ret].LoadSignalFromLayer(ReturnCluster.ID);
                }
            }
            else
            {
                // When the legend cluster has no signals at all, only slot 0 is loaded, from the
                // first active layer.
                ReturnCluster.Signals[0] = model.ActiveLayerInfo[0].LoadSignalFromLayer(ReturnCluster.ID);
            }
            // With auto-distribute on, the maximum and minimum are recalculated from the signals
            // placed.
            if (ReturnCluster.AutoDistribute)
            {
                ReturnCluster.CalculateMaxValue();
                ReturnCluster.CalculateMinValue();
            }

            return ReturnCluster;
        }

        /// <summary>
        /// After a yes in the confirmation dialog, the palette is assigned again from the start in
        /// cluster order.
        /// </summary>
        public void SetDefaultSignalColor()
        {
            string message = "Reset the signals colors to default?";
            WarningPopup MessageWindow = new WarningPopup(message, WarningPopup.PopupLayout.YES_NO)
            {
                Owner = model.mainWindow
            };
            // ShowDialog blocks until the dialog is closed; any answer other than YES leaves the
            // colors unchanged.
            MessageWindow.ShowDialog();
            var result = MessageWindow.DialogResult;
            if (result != WarningPopup.DialogResults.YES)
                return;
            // Every color is cleared first so that getColor sees the whole palette as free.
            // Without this pass, clusters would keep avoiding the colors they already have.
            foreach (SignalCluster cluster in Signals)
            {
                cluster.DisplayColor = Brushes.Transparent;
            }
            // Each color assigned here counts as taken for the clusters after it, so the clusters
            // receive successive free palette entries.
            foreach (SignalCluster cluster in Signals)
            {
                cluster.DisplayColor = getColor();
                foreach (MySignal signal in cluster.Signals)
                {
                    if (signal != null)
                    {
                        signal.Color = cluster.DisplayColor;
                        // Color always takes the cluster color, while DisplayColor takes the layer
                        // color when several layers are active and KeepSignalColors is off.
                        if (model.ActiveLayerInfo.Count <= 1 || KeepSignalColors)
                            signal.DisplayColor = cluster.DisplayColor;
                        else
                        {
                            signal.DisplayColor = Controller.getLayerColor(signal.Layer);
                        }
                    }
                }
            }
            // Refreshes the legend items so the new colors appear.
            Legend.Items.Refresh();
        }
        /// <summary>
        /// Renames the cluster to NewName and reloads each active layer's signal by that name,
        /// rebuilding its per-layer array in ActiveLayerInfo order. A name that a layer does not
        /// provide leaves that slot null.
        /// </summary>
        private void ChangeClusterSource(SignalCluster cluster, string NewName, string OldName)
        {
            string DisplayName = cluster.DisplayName;
            cluster.name = NewName;
            if (DisplayName != OldName)
                cluster.DisplayName = DisplayName;
            int index = 0;
            // The slot index counts positions in ActiveLayerInfo, which keeps the result aligned
            // with the active layers.
            foreach (LayerInfo layerInfo in model.ActiveLayerInfo)
            {
                int LayerIndex = layerInfo.Number - 1;
                // The controller is queried by layer index, which is the 1-based layer Number
                // minus one.
                MySignal signal = model.controller.GetSignalFromName(cluster.name, LayerIndex);
                if (signal != null)
                {
                    signal = signal.SignalCopy();
                    signal.YAxisKey = cluster.YAxisKey;
                    signal.YAxisTier = cluster.YAxisTier;
                    signal.Format = cluster.Format;
                    signal.Unit = cluster.Unit;
                    // The reloaded copy takes the cluster's axis, format, unit and color, and its
                    // display color follows the usual per-layer rule.
                    signal.Color = cluster.DisplayColor;
                    if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                        signal.DisplayColor = Controller.getLayerColor(signal.Layer);
                    else
                        signal.DisplayColor = cluster.DisplayColor;
                    cluster.Signals[index] = signal;
                    index++;
                }
                else
                {
                    cluster.Signals[index] = null;
                    index++;
                }
            }
            // Minimum and maximum are recalculated because the values may come from a different
            // source.
            cluster.CalculateMinValue();
            cluster.CalculateMaxValue();
        }
        /// <summary>
        /// Reconciles every cluster with its sources: a cluster whose signals carry another name,
        /// or that has no signals, is reloaded by its own name, and pending filter changes are
        /// applied.
        /// </summary>
        public void SynchGraphParameter()
        {
            //first loop for min, max and source adaption
            for (int j = 0; j < Signals.Count; j++)
            {
                // Reads each cluster's slots directly, so every cluster must have a non-null
                // Signals array.
                SignalCluster checkCluster = Signals[j];
                // Stays true only when every slot is null; the first non-null slot sets it false.
                bool Changed = true;
                for (int i = 0; i < checkCluster.Signals.Count(); i++)
                {
                    if (checkCluster.Signals[i] != null)
                    {
                        Changed = false;
                        // The first non-null signal whose name differs from the cluster's name
                        // triggers a reload of every slot under the cluster's name.
                        if (checkCluster.Signals[i].Name != checkCluster.name)
                        {
                            ChangeClusterSource(checkCluster, checkCluster.name, checkCluster.Signals[i].Name);
                            break;
                        }
                    }
                }
                // A cluster with no loaded signals gets a reload attempt, for example after layers
                // were switched.
                if (Changed)
                {
                    ChangeClusterSource(checkCluster, checkCluster.name, checkCluster.name);
                }

                if (!checkCluster.Visibility)
                {
                    checkCluster.Visibility = false;
                }
                // Filter settings changed from the legend are applied here, and FilterChanged then
                // clears the flag.
                if (checkCluster.FilterParamChanged)
                {
                    FilterChanged(checkCluster);
                }
            }
        }

        /// <summary>
        /// Turns the layout's memorized clusters into displayed clusters, skipping names already
        /// shown, then hides those saved as hidden. Any exception stops the whole pass; it is
        /// logged and shown in a message box in beta builds.
        /// </summary>
        public void CheckPlot()
        {
            try
            {
                IList clusterToHide = new List<SignalCluster>();
                foreach (SignalCluster cluster in Signals)
                {
                    for (int i = 0; i < cluster.Signals.Count(); i++)
                    {
                        if (model.ActiveLayerInfo.Count <= i)
                            continue;
                        LayerInfo currentLayer = model.ActiveLayerInfo[i];
                        MySignal mSignal = currentLayer.LoadSignalFromLayer(cluster.ID);

                    }
                }
                // Memorized clusters are matched to shown clusters by name.
                for (int i = 0; i < MemClusters.Count; i++)
                {
                    bool IsAlreadyIn = false;
                    if (Signals.Count > 0)
                    {
                        for (int j = 0; j < Signals.Count; j++)
                        {
                            if (MemClusters[i].Name.Equals(Signals[j].name))
                            {
                                IsAlreadyIn = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        IsAlreadyIn = false;
                    }
                    if (IsAlreadyIn)
                    {

                    }
                    else
                    {
                        ClusterForXML mClusterXML = MemClusters[i];
                        SignalCluster mCluster = null;
                        // The ID is SourceGroup + "#" + Name. With no virtual-channel definition
                        // for that ID, the ordinary cluster is fetched by ID; otherwise the
                        // virtual channel is fetched by name.
                        if (model.VirtualChannel_Definitions.Where(x => x.ID == MemClusters[i].SourceGroup + "#" + MemClusters[i].Name).Count() == 0)
                        {
                            string ID = MemClusters[i].SourceGroup + "#" + MemClusters[i].Name;
                            mCluster = model.controller.GetClusterFromID(ID);
                            mCluster.IsVirtualChannel = false;
                        }
                        else
                        {
                            mCluster = model.controller.GetVCFromName(MemClusters[i].Name);
                            mCluster.IsVirtualChannel = true;
                        }
                        mCluster.name = mClusterXML.Name;
                        mCluster.DisplayName = mClusterXML.DisplayName;
                        mCluster.WindowID = mClusterXML.WindowID;
                        mCluster.Textdeco = mClusterXML.TextDeco;
                        // The saved color string must be one that BrushConverter can parse into a
                        // SolidColorBrush; any other string ends the whole pass through the catch.
                        mCluster.DisplayColor = (SolidColorBrush)new BrushConverter().ConvertFromString(mClusterXML.Color);
                        mCluster.YAxisKey = mClusterXML.YAxisKey;
                        mCluster.YAxisTier = mClusterXML.YaxisTier;
                        mCluster.Distribution = mClusterXML.Distribution;
                        mCluster.AutoDistribute = mClusterXML.Autodistribute;
                        mCluster.AxisChanged = mClusterXML.AxisChanged;
                        mCluster.AbsoluteMinimum = mClusterXML.AbsoluteMin.ToString() ?? "";
                        mCluster.AbsoluteMaximum = mClusterXML.AbsoluteMax.ToString() ?? "";
                        mCluster.ShowYAxis = mClusterXML.ShowYAxis;
                        // Forces AxisChanged to true, replacing the value read from the layout two
                        // lines earlier.
                        mCluster.AxisChanged = true;
                        mCluster.Filter = mClusterXML.Filter;
                        mCluster.CutOffFrequency = mClusterXML.CutOffFrequency;
                        // Without the filter, FilterParamChanged is cleared so the sync does not
                        // reprocess the cluster.
                        if (!mCluster.Filter) mCluster.FilterParamChanged = false;
                        mCluster.ShowWarning = mClusterXML.ShowWarning;
                        mCluster.MinWarning = mClusterXML.MinWarning;
                        mCluster.MaxWarning = mClusterXML.MaxWarning;
                        mCluster.SegmentKey = mClusterXML.SegmentKey;
                        mCluster.SegmentHeight = mClusterXML.SegmentHeight;
                        mCluster.Unit = mClusterXML.Unit;
                        mCluster.Format = mClusterXML.Format;
                        mCluster.Visibility = true;
                        mCluster.ParallelMode = mClusterXML.ParallelMode;
                        // Replaces the IsVirtualChannel value set by the lookup above with the
                        // saved value.
                        mCluster.IsVirtualChannel = mClusterXML.IsVirtualChannel;
                        // ShowPoints accepts the exact strings "TRUE" and "FALSE"; anything else,
                        // including lower case, maps to DEFAULT. SeriesType works the same way
                        // below.
                        switch (mClusterXML.ShowPoints)
                        {
                            case "TRUE":
                                mCluster.ShowPoints = BoolState.TRUE;
                                break;
                            case "FALSE":
                                mCluster.ShowPoints = BoolState.FALSE;
                                break;
                            default:
                                mCluster.ShowPoints = BoolState.DEFAULT;
                                break;
                        }

                        switch (mClusterXML.SeriesType)
                        {
                            case "StraightLine":
                                mCluster.SeriesType = SeriesTypes.StraightLine;
                                break;
                            case "StairStep":
                                mCluster.SeriesType = SeriesTypes.StairStep;
                                break;
                            default:
                                mCluster.SeriesType = SeriesTypes.DEFAULT;
                                break;
                        }
                        // AddMySignal works on a copy, so the cluster to hide is looked up again
                        // by name in Signals, with mCluster as the fallback.
                        AddMySignal(mCluster);
                        if (!mClusterXML.Visibility) clusterToHide.Add(Signals.Where(x => x.name == mCluster.name).FirstOrDefault() ?? mCluster);
                    }
                }
                // The sync runs before hiding so that every cluster has been reloaded by name
                // first.
                SynchGraphParameter();
                triggerHide(clusterToHide);
            }
            catch (Exception e)
            {
                if(model.isBetaVersion)
                    MessageBox.Show("Error in Checkplot \n" + e.Message);
                Controller.LogError("Error Appeared in Checkplot of Plotwindow :\n" + e.Message);
            }
        }
        /// <summary>
        /// Toggles the visibility of each listed cluster: holding Shift always hides, otherwise a
        /// visible cluster is hidden and a hidden one is shown.
        /// </summary>
        public void triggerHide(IList clusterToHide)
        {
            for (int i = 0; i < clusterToHide.Count; i++)
            {
                SignalCluster mSignal = clusterToHide[i] as SignalCluster;
                // The Shift state is read at the moment of the call, not taken from an input
                // event.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    mSignal.Visibility = false;
                }
                else if (mSignal.Visibility)
                {
                    // Under this toggle, a cluster that is visible when passed in always ends up
                    // hidden.
                    mSignal.Visibility = false;
                }
                else
                {
                    // When shown again, a cluster with more than one slot has its signals
                    // recolored per layer unless KeepSignalColors is on.
                    mSignal.Visibility = true;
                    if (mSignal.Signals.Count() > 1 && !KeepSignalColors)
                    {
                        foreach (MySignal signal in mSignal.Signals)
                        {
                            if (signal != null)
                                signal.DisplayColor = Controller.getLayerColor(signal.Layer);
                        }
                    }
                }
            }
        }
        private void ModelRefCursorPositionChanged(Object s, EventArgs e)
        {
        }

        /// <summary>
        /// Updates MinRange and MaxRange when the cursor moves, but only while the control is
        /// visible.
        /// </summary>
        private void ModelCursorPositionChanged(Object s, EventArgs e)
        {
            if (this.IsVisible)
            {
                try
                {
                    // Without the reference flag, the range is the plot's visible range. With it,
                    // the range lies between the two cursors; for example, a reference at 12.5 and
                    // a cursor at 8 give Min 8 and Max 12.5.
                    if (!model.isRefFlagOn)
                    {
                        MinRange = model.PlotActualMin;
                        MaxRange = model.PlotActualMax;
                    }
                    else
                    {
                        MinRange = Math.Min(model.RefCursorPosition, model.cursorPosition);
                        MaxRange = Math.Max(model.RefCursorPosition, model.cursorPosition);
                    }

                    foreach (SignalCluster cluster in Signals)
                    {
                        foreach (MySignal signal in cluster.Signals)
                        {
                        }
                    }
                }
                catch (Exception exc)
                {
                    string s1 = exc.Source.ToString();
                    string s2 = exc.Message;
                    string s3 = exc.StackTrace.ToString();
                    string s4 = exc.TargetSite.ToString();
                    Controller.LogError("Error Appeared in ModelPropertiesChanged of ValueDisplay :" +
                        "\n" + exc.Message);
                }
            }
        }
        /// <summary>
        /// Reacts only to changes of "PlotActualMax" and then recomputes the range in the same way
        /// as the cursor handler; other property names are ignored.
        /// </summary>
        private void ModelPropertiesChanged(object s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("PlotActualMax"))
            {
                try
                {
                    if (this.IsVisible)
                    {
                        // The same two cases as the cursor handler: the plot's range, or the
                        // ordered pair of cursor positions.
                        if (!model.isRefFlagOn)
                        {
                            MinRange = model.PlotActualMin;
                            MaxRange = model.PlotActualMax;
                        }
                        else
                        {
                            MinRange = Math.Min(model.RefCursorPosition, model.cursorPosition);
                            MaxRange = Math.Max(model.RefCursorPosition, model.cursorPosition);
                        }

                        foreach (SignalCluster cluster in Signals)
                        {
                        }
                    }
                }
                catch (Exception exc)
                {
                    string s1 = exc.Source.ToString();
                    string s2 = exc.Message;
                    string s3 = exc.StackTrace.ToString();
                    string s4 = exc.TargetSite.ToString();
                    Controller.LogError("Error Appeared in ModelPropertiesChanged of ValueDisplay :" +
                        "\n" + exc.Message);
                }
            }
        }
        public void WindowVisibilityChanged(object s, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Stores clusters from a saved layout and empties the display; nothing is shown again
        /// until CheckPlot turns MemClusters into clusters.
        /// </summary>
        public void setDataFromLayout(List<ClusterForXML> data)
        {
            // The list is stored by reference, so later removals in removeCluster change the
            // caller's list as well.
            MemClusters = data;
            Signals.Clear();
        }

        /// <summary>
        /// Replaces MemClusters with a snapshot of the clusters shown now, one XML model per
        /// cluster in Signals order.
        /// </summary>
        public void setMemorizedClusters()
        {
            MemClusters = new List<ClusterForXML>();
            for (int i = 0; i < Signals.Count; i++)
            {
                MemClusters.Add(Signals[i].generateClusterForXML());
            }
        }

        /// <summary>
        /// Removes a cluster from the display and deletes every memorized entry with the same name,
        /// so CheckPlot does not bring it back.
        /// </summary>
        private void removeCluster(SignalCluster cluster)
        {
            int keyOfOffsetRemover = cluster.SegmentKey;

            // Iterates backwards so that deleting an entry does not skip the one after it.
            for (int j = MemClusters.Count - 1; j >= 0; j--)
                if (MemClusters[j].Name == cluster.name) MemClusters.Remove(MemClusters[j]);

            // Marks the layout as changed so the removal is saved.
            model.hasLayoutChanged = true;
            Signals.Remove(cluster);
            int count = Legend.SelectedItems.Count;
        }


        /// <summary>
        /// Opens the selection dialog with the IDs of the clusters currently shown. On OK it adds
        /// or refreshes every returned signal and removes shown clusters that were not returned.
        /// </summary>
        private void SelectSignals_Click(object sender, RoutedEventArgs e)
        {
            // IDs shown before the dialog opens; these are the only clusters that can be removed
            // afterwards.
            List<string> selectedIDs = Signals.Select(x => x.ID).ToList();
            List<string> selectedNames = new List<string>();
            List<string> previousSelectedIDs = new List<string>();
            foreach (SignalCluster cluster in Signals) selectedNames.Add(cluster.name);
            foreach (ClusterForXML mCluster in MemClusters) previousSelectedIDs.Add(mCluster.ID);
            List<string> removableIDs = new List<string>();
            removableIDs.AddRange(selectedIDs);
            var SignalSelectionWindow = new SignalSelectionWindow();
            // Example: A and B are shown and the dialog returns B and C. C is added, B is
            // refreshed in place because AddMySignal matches it by name, and A is removed.
            List<SignalDefinition> returnList = SignalSelectionWindow.ShowDialog(model, Signals.Select(X => X.ID).ToList());
            if (SignalSelectionWindow.DialogResult == true)
            {
                selectedIDs = returnList.Select(x => x.ID).ToList();
                // Virtual channels are added by name through AddVC, other signals by cluster ID
                // through AddMySignal.
                foreach (SignalDefinition definition in returnList)
                {
                    if (!definition.IsVirtualChannel)
                        AddMySignal(model.controller.GetClusterFromID(definition.ID));
                    else AddVC(definition.Name);
                }
                // Additions run first, so the removal pass only drops previously shown IDs that
                // are missing from the dialog result.
                foreach (string ID in removableIDs)
                {
                    if (Signals.Count > 0)
                    {
                        List<string> newIDs = returnList.Select(x => x.ID).ToList();

                        if (!newIDs.Contains(ID))
                        {
                            SignalCluster cluster = Signals.Where(x => x.ID == ID).FirstOrDefault();
                            if (cluster != null)
                                removeCluster(cluster);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the legend's optional columns and widths from a saved layout. The header texts
        /// "Delta", "Min.", "Max." and "Average" switch their columns on, and any other header only
        /// has its width restored.
        /// </summary>
        internal void SetHeaderLayout(List<XML_Window_Models.LegendHeaderModel> legendHeader)
        {
            foreach (XML_Window_Models.LegendHeaderModel header in legendHeader)
            {
                switch (header.Header)
                {
                    case "Delta":
                        SetDisplayDelta(true);
                        break;
                    case "Min.":
                        SetDisplayMinimum(true);
                        break;
                    case "Max.":
                        SetDisplayMaximum(true);
                        break;
                    case "Average":
                        SetDisplayAverage(true);
                        break;
                }
                // The saved width goes to the first legend column whose header text equals the
                // saved header; when no column matches, the width is dropped.
                GridViewColumn column = LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                if (column != null) column.Width = header.Width;
            }
        }
        /// <summary>
        /// Calls LCon's column handler only when the current flag differs from the requested value,
        /// so asking for the value already in effect does nothing. Does nothing at all once LCon
        /// has been detached.
        /// </summary>
        public void SetDisplayMinimum(bool value)
        {
            if (LCon != null)
            {
                if (DisplayMin != value)
                    LCon.MinColumnAdd_Click(LCon.DisplayMin, null);
            }
        }
        /// <summary>
        /// Same pattern as SetDisplayMinimum, for the maximum column.
        /// </summary>
        public void SetDisplayMaximum(bool value)
        {
            if (LCon != null)
            {
                if (DisplayMax != value)
                    LCon.MaxColumnAdd_Click(LCon.DisplayMax, null);
            }
        }
        /// <summary>
        /// Same pattern as SetDisplayMinimum, for the delta column.
        /// </summary>
        public void SetDisplayDelta(bool value)
        {
            if (LCon != null)
            {
                if (DisplayDelta != value)
                    LCon.DeltaColumnAdd_Click(LCon.DisplayDelta, null);
            }
        }
        /// <summary>
        /// Same pattern as SetDisplayMinimum, for the average column.
        /// </summary>
        public void SetDisplayAverage(bool value)
        {
            if (LCon != null)
            {
                if (DisplayAverage != value)
                    LCon.AverageColumnAdd_Click(LCon.DisplayAverage, null);
            }
        }

        /// <summary>
        /// Brings shown clusters up to date with live samples for one layer. It only acts while the
        /// control is visible and the layer is active, and only for layers of the CAN structure
        /// type.
        /// </summary>
        public void UpdateLiveData(int LayerNumber)
        {
            if (!this.IsVisible) return;
            // LayerNumber is 1-based, and LayerInfos is indexed from 0.
            LayerInfo LAYER = model.LayerInfos[LayerNumber - 1];
            if (LAYER == null) return;
            if (!LAYER.IsActive) return;
            switch (LAYER.StructureType)
            {
                case Model.StructureTypes.CAN:

                    try
                    {
                        // Virtual channels, and clusters not defined in this layer, are skipped.
                        foreach (SignalCluster cluster in Signals)
                        {
                            if (cluster.IsVirtualChannel)
                                continue;
                            if (LAYER.SignalDefinitions.Where(x => x.ID == cluster.ID).Count() == 0)
                            {
                                continue;
                            }
                            // The displayed signal is the slot whose Layer equals this layer's
                            // number.
                            MySignal currentGraphSignal = cluster.Signals.Where(x => x != null && x.Layer == LAYER.Number).FirstOrDefault();
                            // With no such slot, a signal is loaded and colored, but it stays
                            // local to this loop and is not stored in the cluster.
                            if (currentGraphSignal == null)
                            {
                                currentGraphSignal = LAYER.LoadSignalFromLayer(cluster.ID);
                                if (currentGraphSignal != null)
                                {
                                    if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                                    {
                                        currentGraphSignal.Color = Controller.getLayerColor(LayerNumber);
                                        currentGraphSignal.DisplayColor = currentGraphSignal.Color;
                                    }
                                    else
                                    {
                                        currentGraphSignal.Color = cluster.DisplayColor;
                                        currentGraphSignal.DisplayColor = cluster.DisplayColor;
                                    }
                                }
                            }
                            if (currentGraphSignal == null)
                            {
                                continue;
                            }
                            // The live samples come from the layer's signal definition with the
                            // cluster's ID, through a cast to the live container type; definitions
                            // of other types give null and are skipped.
                            ALDAVEL.LIVE_Data.Live_Data_Models.BasicSignalContainer currentLiveSignal =
                                LAYER.SignalDefinitions.Where(x => x.ID == cluster.ID).FirstOrDefault() as ALDAVEL.LIVE_Data.Live_Data_Models.BasicSignalContainer;
                            if (currentLiveSignal != null)
                            {
                                // Values are replaced only when the sample count has changed, so
                                // each call costs little when no new data has arrived.
                                if (currentGraphSignal.Values.Count() != currentLiveSignal.Values.Count())
                                {
                                    // Copies the live samples into a new array and hands Signals
                                    // to LCon again so the legend picks up the change.
                                    currentGraphSignal.Values = currentLiveSignal.Values.ToArray();
                                    LCon.SetSignals(Signals);
                                }
                            }
                        }
                        break;
                    }
                    catch (Exception e)
                    {
                        // Any exception ends the update for every remaining cluster and is only
                        // written to the console.
                        Console.WriteLine("Exception in LC-Test UpdateLiveData :\n" + e.Message);
                    }
                    break;
            }
        }
    }
}
