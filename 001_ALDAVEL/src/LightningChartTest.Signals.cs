/*
 * Plots signal clusters as point-line series on the chart's XY view and removes them again,
 * keeping the control's Signals list in step with the chart's series, Y axes and annotations.
 * AddMySignal and AddVC register a cluster in Signals, giving it a Y axis key through
 * Handle_Y_Indexes when it needs one. They then pass each per-layer signal to PlotSignal, which
 * builds or refreshes a series from the layer's stored time stamps and values, binds it to a Y
 * axis and re-runs the legend, X range and axis layout. RemoveCluster drops clusters by name along
 * with their annotations, and ChangeClusterSource points a cluster at another signal name and
 * replots every active layer. LegendAddHeader builds legend columns in which clicking a Min. or
 * Max. cell moves the model cursor to the time of that extreme.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ALDAVEL.Objects;
using Xceed.Wpf.AvalonDock.Layout;
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.Axes.TickStrategies;
using Arction.Wpf.SemibindableCharting.Annotations;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;
using ALDAVEL.Converter;
using ALDAVEL.LIVE_Data.Live_Data_Models;
using Xceed.Wpf.AvalonDock.Controls;
using System.Windows.Automation;
using Effects = Arction.Wpf.SemibindableCharting.Effects;
using static ALDAVEL.Model;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using Arction.Wpf.SemibindableCharting.SeriesXY.PointLineSeriesFormatters;


namespace ALDAVEL
{
    // Interaction logic for LightningChartTes.xaml
    /// <summary>
    /// Interaction logic for LightningChartTest.xaml
    /// </summary>
    public partial class LightningChartTest : UserControl
    {
        /// <summary>
        /// Adds and plots a signal to the chart. For this, the data first needs to be found.<br/>
        /// Next i.e. a <see cref="PointLineSeries"/> is created of the values determined previously <br/>
        /// The signal also gets associated with a YAxis. If said YAxis does not exist, it gets created
        /// and assigned to the series. As it was put from the Segments, after the YAxes are configured, 
        /// the segmentation of the chart gets redefined as well.
        /// <br/>Parameter is the signal that's supposed to be plotted.
        /// </summary>
        /// <param name="signal"></param>
        public void PlotSignal(MySignal signal, SeriesTypes SeriesType)
        {
            // A null signal returns before timing starts, so neither the series work nor the
            // legend, X range and axis layout steps at the end run.
            if (signal == null) return;
            try
            {
                // Timing is paired with SpeedTestEnd at the end of the method, and that call still
                // runs when the body throws, because the catch below swallows every exception.
                SpeedTestStart();

                // With no active layer nothing is plotted, but the X range, legend and axis layout
                // steps after the try still run.
                if (model.ActiveLayerInfo.Count > 0)
                {
                    // Every registered cluster whose name equals the signal's name produces a
                    // series for this signal, using that cluster's axis, series type and point
                    // settings.
                    for (int i = 0; i < Signals.Count; i++)
                    {
                        // A series counts as present when its Tag holds this signal's layer and
                        // its title is the signal name; the test does not depend on i, so it gives
                        // the same answer for every cluster in the loop and skips the whole
                        // iteration when true.
                        bool containsSeries = xy.PointLineSeries.Where(x => x.Tag.ToString() == signal.Layer.ToString() && x.Title.Text == signal.Name).Count() > 0;
                        if (containsSeries)
                            continue;
                        else
                        if (Signals[i].name == signal.Name)
                        {
                            // The cluster owns axis placement; copying its tier and key onto the
                            // signal is what getYAxisIndex and CreateYAxis read further down.
                            signal.YAxisTier = Signals[i].YAxisTier;
                            signal.YAxisKey = Signals[i].YAxisKey;

                            //CHANGES TO THE SIGNAL SHOULD ONLY BE CHANGED IN THE SIGNALCLUSTER
                            PointLineSeries line = null;
                            // Layers are numbered from 1, so layer 1 reads LayerInfos[0]; the
                            // layer's structure type decides where time stamps and values come
                            // from.
                            switch (model.LayerInfos[signal.Layer - 1].StructureType)
                            {
                                // For CAN layers the data comes from the container matched by ID
                                // in the layer's SignalDefinitions, and a virtual channel breaks
                                // out with line still null, so it is not drawn.
                                case StructureTypes.CAN:
                                    {
                                        //RENDERING VIRTUAL CHANNELS DIRECTLY IS CURRENTLY NOT POSSIBLE FOR CAN CHANNELS
                                        if (signal.IsVirtualChannel)
                                            break;

                                        LayerInfo LAYER = model.LayerInfos[signal.Layer - 1];
                                        SignalDefinition definition = LAYER.SignalDefinitions.Where(x => x.ID == signal.ID).FirstOrDefault();
                                        BasicSignalContainer container = definition as BasicSignalContainer;
                                        // If the definition is missing or is not a loaded
                                        // container, line stays null and the check after the
                                        // switch ends the loop.
                                        if (container != null)
                                        {
                                            // An existing series with the same title and layer tag
                                            // is refreshed in place; otherwise a new series is
                                            // built from the container's time stamps.
                                            line = xy.PointLineSeries.Where(x => x.Title.Text == signal.Name && x.Tag.ToString() == LAYER.Number.ToString()).FirstOrDefault();
                                            if (line == null)
                                            {
                                                // Values are copied from the container only when the
                                                // signal has none, so values already set on the
                                                // signal take precedence over the stored ones.
                                                if (signal.Values == null)
                                                    signal.Values = container.Values.ToArray();
                                                // Series type and point visibility come from the
                                                // matching cluster here, while the SeriesType
                                                // parameter is used only by the default branch.
                                                line = model.CreatePointLineSeries(signal, container.TimeStamps.ToArray(), Signals[i].SeriesType, Signals[i].ShowPoints);
                                            }
                                            else
                                            {
                                                if (signal.Values == null)
                                                    signal.Values = container.Values.ToArray();
                                                // Only the Points of a freshly built series are
                                                // kept, so the existing series object keeps its
                                                // handlers, colour and axis settings until they are
                                                // set again below.
                                                line.Points = model.CreatePointLineSeries(signal, container.TimeStamps.ToArray(), Signals[i].SeriesType, Signals[i].ShowPoints).Points;
                                            }
                                        }

                                        break;
                                    }
                                // ASCII multi-rate layers keep a time vector per signal, so the
                                // time stamps are taken from the signal's own container rather
                                // than from a vector shared by the layer.
                                case StructureTypes.ASCII_MultiRate:
                                    {
                                        LayerInfo layerinfo = model.LayerInfos[signal.Layer - 1];
                                        List<float> TimeStamps; 

                                        // For a virtual channel the time stamps come from the
                                        // container in SignalDefinitions matching both ID and the
                                        // virtual flag; when none matches, the list stays empty.
                                        if (signal.IsVirtualChannel)
                                        {
                                            var def = model.VirtualChannel_Definitions.Where(x => x.Name == signal.Name).FirstOrDefault();
                                            TimeStamps = new List<float>();

                                            var sig = layerinfo.SignalDefinitions.Where(x => x.ID == signal.ID && x.IsVirtualChannel == signal.IsVirtualChannel).FirstOrDefault() as BasicSignalContainer;

                                            if (sig is BasicSignalContainer)
                                                TimeStamps = (sig as BasicSignalContainer).TimeStamps;
                                        }
                                        else
                                        {
                                            // A normal channel's container is matched by name in
                                            // BasicSignals; if none exists, reading TimeStamps
                                            // throws and the catch below ends plotting for this
                                            // signal.
                                            BasicSignalContainer container = layerinfo.BasicSignals.Where(x => x.Name == signal.Name).FirstOrDefault();
                                            TimeStamps = container.TimeStamps;
                                        }

                                        // This lookup matches by title and by layer tag.
                                        line = xy.PointLineSeries.Where(x => x.Title.Text == signal.Name && x.Tag.ToString() == signal.Layer.ToString()).FirstOrDefault();
                                        // When no series exists yet, a new one is built from the
                                        // time stamps chosen above.
                                        if (line == null)
                                        {
                                            // Values are taken from BasicSignals by name in both
                                            // the virtual and normal cases, and only when the
                                            // signal has none.
                                            if (signal.Values == null)
                                                signal.Values = layerinfo.BasicSignals.Where(x => x.Name == signal.Name).FirstOrDefault().Values.ToArray();

                                            line = model.CreatePointLineSeries(signal, TimeStamps.ToArray(), Signals[i].SeriesType, Signals[i].ShowPoints);
                                        }
                                        else
                                        {
                                            if (signal.Values == null)
                                                signal.Values = layerinfo.BasicSignals.Where(x => x.Name == signal.Name).FirstOrDefault().Values.ToArray();
                                            // The refresh path reads the time stamps again from
                                            // the BasicSignals container by name, not from the
                                            // TimeStamps list gathered above.
                                            line.Points = model.CreatePointLineSeries(signal, layerinfo.BasicSignals.Where(x => x.Name == signal.Name).FirstOrDefault().TimeStamps.ToArray(), Signals[i].SeriesType, Signals[i].ShowPoints).Points;
                                        }

                                        break;
                                    }
                                // All other structure types look the definition up by ID and may
                                // load its data on demand before plotting.
                                default:
                                    {
                                        // Point visibility follows the model-wide default, not the
                                        // cluster's ShowPoints setting.
                                        BoolState showPoints = BoolState.FALSE; if (model.DefaultShowSeriesPoints) showPoints = BoolState.TRUE;
                                        LayerInfo LAYER = model.LayerInfos[signal.Layer - 1];
                                        SignalDefinition def = LAYER.SignalDefinitions.Where(x => x.ID == signal.ID).FirstOrDefault();
                                        BasicSignalContainer con = def as BasicSignalContainer;

                                        // A definition that exists but is not yet a container has
                                        // no data loaded; after loading, the definition is looked
                                        // up again by the same ID.
                                        if (def != null && con == null)
                                        {
                                            LAYER.LoadSignalFromLayer(def.ID);
                                            // The definition is looked up again after loading,
                                            // so con is set only if the layer now holds a
                                            // container for it.
                                            con = LAYER.SignalDefinitions.Where(x => x.ID == def.ID).FirstOrDefault() as BasicSignalContainer;
                                        }

                                        // If no definition matched, def is null, this access
                                        // throws and the catch below ends plotting for the signal.
                                        if (def.IsVirtualChannel)
                                        {
                                            // A virtual channel without a definition of the same
                                            // name, or whose definition has no formula, breaks out
                                            // with line null and is not drawn.
                                            VCDefinition VCdef = model.VirtualChannel_Definitions.Where(x => x.Name == def.Name).FirstOrDefault();
                                            if (VCdef == null)
                                                break;
                                            if (VCdef.HasFormula == false)
                                                break;
                                        }
                                        // This branch always builds a new series and uses the
                                        // SeriesType parameter passed in by the caller.
                                        if (con != null)
                                            line = model.CreatePointLineSeries(signal, con.TimeStamps.ToArray(), SeriesType, showPoints);

                                        break;
                                    }
                            }


                            // A null line leaves the for loop entirely, so clusters after this one
                            // in Signals are not checked for this signal.
                            if (line == null) break;

                            //LINE ON PLOT - ACTION
                            line.MouseDown += (sender, ea) =>
                            {
                                // Clicking a series on the plot is routed to SeriesSelectFromPlot
                                // with the series as sender.
                                SeriesSelectFromPlot(sender, ea);
                            };

                            //Here is the color of a signal being set

                            if (model.ActiveLayerInfo.Count == 1)
                                SetSeriesColor(line, (signal.Color as SolidColorBrush).Color);
                            else
                                SetSeriesColor(line, (signal.DisplayColor as SolidColorBrush).Color);

                            // Series visibility mirrors the signal's visibility flag.
                            line.Visible = signal.visibility;
                            // The Tag carries the layer number, which the title-and-layer lookups
                            // in this method compare as text.
                            line.Tag = signal.Layer;

                            // getYAxisIndex gives -1 when no axis carries the key; the axis is
                            // then created from the signal and looked up again, so
                            // AssignYAxisIndex gets the new axis's index.
                            int AxisIndex = getYAxisIndex(signal.YAxisKey);
                            if (AxisIndex == -1)
                            {
                                AddYAxis(CreateYAxis(signal));
                                AxisIndex = getYAxisIndex(signal.YAxisKey);
                            }

                            line.AssignYAxisIndex = AxisIndex;
                            // The series joins the chart's series collection only here.
                            if (!containsSeries)
                                xy.PointLineSeries.Add(line); //Adding of the series

                            // AxisChanged marks the signal as having had its axis assignment set.
                            signal.AxisChanged = true;
                        }
                    }
                }

            }
            catch (Exception e) { }
            // Only while the X axis still has its untouched revert limits and exactly one cluster
            // is registered is the range fitted to this signal; a time vector running from 0 to
            // 12.5 gives an X range of 0 to 12.5.
            if (XAxis.RangeRevertMinimum == float.MinValue && XAxis.RangeRevertMaximum == float.MaxValue && Signals.Count == 1)
            {
                float[] vector = model.controller.GetTimeVectorFromSignal(signal);

                // The range uses the first and last entries, so it assumes the time vector is in
                // ascending order.
                if (vector != null && vector.Length != 0)
                    XAxis.SetRange(vector.First(), vector.Last());
            }

            // Legend size, X range and axis layout are recomputed after every call, including
            // calls that plotted nothing.
            AutoSetLegendSize();
            CheckXRange();
            ApplyAxisLayout();

            SpeedTestEnd();
        }



        /// <summary>
        /// Helps to identify scales left or right of the chart. <br/>
        /// Takes the signalcluster and checks the Axis keys of the 
        /// clusters signals to get a list of which axis is taken and which is not
        /// </summary>
        /// <param name="cluster"></param>
        private void Handle_Y_Indexes(SignalCluster cluster)
        {
            // The search looks for the smallest number from 1 to 999 that no Y axis uses as its
            // Tag, comparing tags as text; axes from index 1 on are checked, so the axis at index
            // 0 is never compared.
            for (int i = 1; i < 1000; i++)
            {
                bool contained = false;
                for (int j = 1; j < xy.YAxes.Count; j++)
                {
                    // With axis tags "1" and "2" present, i = 1 and i = 2 are contained and i = 3
                    // is the first free key.
                    if ((xy.YAxes[j].Tag.ToString() ?? "") == i.ToString())
                    {
                        contained = true;
                    }
                }
                if (!contained)
                {
                    // Every cluster placed here goes to segment 1, and a segment is added only
                    // while fewer than two segment indexes exist.
                    cluster.SegmentKey = 1; 
                    if (SegmentIndexes.Count < 2)
                    {
                        AddYAxisSegment(cluster.SegmentKey, cluster.SegmentHeight);
                    }
                    // Key and tier are set to the same free number, so the cluster gets an axis of
                    // its own.
                    cluster.YAxisKey = i.ToString();
                    cluster.YAxisTier = i.ToString();
                    break;
                }
                else
                {
                    // This preset is overwritten on the next pass; if all of 1 to 999 are taken,
                    // the loop ends with key and tier "1000" and no segment is added.
                    cluster.YAxisKey = (i + 1).ToString();
                    cluster.YAxisTier = (i + 1).ToString();
                }
            }
        }


        //METHODS



        //TEMPLATE TO FORMAT THE TIME SPAN INTO A SUITAILBE PRESENTATION FORMAT

        private string FormatTimeSpan(TimeSpan time)
        {
            // The largest non-zero unit among hours, minutes and seconds picks the format: 1 min
            // 5.25 s gives "01:05.250 min" and 0.042 s gives "042 ms"; Days appears in none of the
            // formats.
            if (time.Hours != 0)
                return (time < TimeSpan.Zero ? "-" : "") + time.ToString("hh\\:mm\\:ss\\.fff") + " h";
            else
            if (time.Minutes != 0)
                return (time < TimeSpan.Zero ? "-" : "") + time.ToString("mm\\:ss\\.fff") + " min";
            else
            if (time.Seconds != 0)
                return (time < TimeSpan.Zero ? "-" : "") + time.ToString("ss\\.fff") + " sec";
            else
                return (time < TimeSpan.Zero ? "-" : "") + time.ToString("fff") + " ms";
        }
        /// <summary>
        /// The value gets one more decimal place than the given format: "0.0" becomes "0.00", so
        /// 1.234 prints as "1.23 V/sec"; "0" becomes "0.0"; an empty format falls back to two
        /// decimals, and every result ends in "/sec".
        /// </summary>
        private string FormatGradientValue(double value, string unit, string format)
        {
            string returnstring = "";
            if (format.Contains('.'))
                returnstring = value.ToString(format + "0") + " " + unit + "/sec";
            else
            if (format.Length > 0)
                returnstring = value.ToString(format + ".0") + " " + unit + "/sec";
            else
                returnstring = value.ToString(format + "0.00") + " " + unit + "/sec";
            return returnstring;
        }





        /// <summary>
        /// Plots a virtual channel, which has been selected by the user. For this, the VC needs to be found.<br/>
        /// Next i.e. a <see cref="PointLineSeries"/> is created of the values determined previously <br/>
        /// The VC also gets associated with a YAxis. If said YAxis does not exist, it gets created
        /// and assigned to the series. As it was put from the Segments, after the YAxes are configured, 
        /// the segmentation of the chart gets redefined as well.
        /// <br/>Parameter is the Virtual Channel that's supposed to be plotted.
        /// </summary>
        /// <param name="ID"></param>
        public void AddVC(string ID)
        {
            // The lookup is by ID first, and an ID without '#' is treated as a name and looked up
            // by name instead; if neither finds a cluster, nothing is plotted.
            SignalCluster cluster = model.controller.GetVCFromID(ID);
            if (!ID.Contains('#'))
                cluster = model.controller.GetVCFromName(ID);
            if (cluster == null) return;

            int index2 = -1;
            // An existing cluster is matched by name here, whereas AddMySignal matches by ID.
            for (int i = 0; i < Signals.Count; i++)
            {
                if (cluster.name == Signals[i].name)
                {
                    index2 = i;
                    break;
                }
            }
            if (index2 >= 0)
            {
            }
            else
            {
                // A cluster that is not yet registered gets a free Y axis key and the host
                // window's ID before it is appended to Signals.
                Handle_Y_Indexes(cluster);

                cluster.SetWindowID(HostWindow.ContentId);
                Signals.Add(cluster); //Add to the List of currently named Signals
                index2 = Signals.Count - 1;
            }
            // Transparent marks a colour as not yet assigned, and the test compares against the
            // shared Transparent brush by reference.
            if (Signals[index2].DisplayColor == System.Windows.Media.Brushes.Transparent)
                Signals[index2].DisplayColor = getColor();

            // Colours are updated before plotting because PlotSignal reads Color or DisplayColor
            // from each signal.
            UpdateMySignalColors(cluster);

            // Each non-null slot is one layer's signal, tagged with this window's ContentID and
            // plotted with the cluster's series type; a null slot only makes sure the cluster has
            // a display colour.
            for (int i = 0; i < cluster.Signals.Count(); i++)
            {
                if (cluster.Signals[i] != null)
                {
                    cluster.Signals[i].WindowID = this.ContentID;
                    PlotSignal(cluster.Signals[i], cluster.SeriesType);
                }
                else
                {
                    if (cluster.DisplayColor == System.Windows.Media.Brushes.Transparent)
                        cluster.DisplayColor = getColor();
                }
            }
        }




        /// <summary>
        /// Plots a signal cluster, which has been selected by the user or brought by drag and drop. 
        /// The cluster is matched to the model via ID. For this, a control has to be done first
        /// weather the ID is correct.
        /// <br/>
        /// Next i.e. a <see cref="PointLineSeries"/> is created of the values determined previously <br/>
        /// For the creation of the lineseries the signals from the cluster are used.
        /// The cluster, and therefore also the signals get associated with a YAxis. 
        /// If said YAxis indexes do not exist, they will be created
        /// and assigned to the series. As it was put from the Segments, after the YAxes are configured, 
        /// the segmentation of the chart gets redefined as well.
        /// <br/>Parameter is the cluster that is being added to the chart
        /// </summary>
        /// <param name="Cluster"></param>
        public void AddMySignal(SignalCluster Cluster)
        {
            try
            {
                // Work continues on the copy returned by generateCopy, and that copy, not the
                // argument, is stored in Signals and receives the loaded data.
                SignalCluster newCluster = Cluster.generateCopy();
                newCluster.SetWindowID(HostWindow.ContentId);

                // A cluster already registered with the same ID is reused, so adding it twice does
                // not create a second entry or a new axis.
                int index2 = -1;
                for (int i = 0; i < Signals.Count; i++)
                {
                    if (newCluster.ID == Signals[i].ID)
                    {
                        index2 = i;
                        break;
                    }
                }
                if (index2 >= 0)
                {
                }
                else
                {
                    // A negative tier means no axis has been assigned yet; a tier that is not an
                    // integer makes int.Parse throw, and the catch below ends the call before the
                    // cluster is added.
                    if (int.Parse(newCluster.YAxisTier) < 0)
                        Handle_Y_Indexes(newCluster);

                    newCluster.WindowID = HostWindow.ContentId;

                    Signals.Add(newCluster); //Add to the List of currently named Signals
                    index2 = Signals.Count - 1;
                }

                // Slot y of the cluster's Signals is paired with ActiveLayerInfo[y]; a slot count
                // above the number of active layers throws on the extra slot and stops the
                // remaining slots.
                for (int y = 0; y < newCluster.Signals.Count(); y++)
                {
                    MySignal s = null;
                    // Virtual channels are loaded as channels and fill an empty slot directly;
                    // other clusters are loaded as signals by the cluster ID.
                    if (newCluster.IsVirtualChannel)
                    {
                        s = model.ActiveLayerInfo[y].LoadChannelFromLayer(newCluster.ID);
                        if (newCluster.Signals[y] == null)
                            newCluster.Signals[y] = s;
                    }
                    else
                        s = model.ActiveLayerInfo[y].LoadSignalFromLayer(newCluster.ID);

                    // Freshly loaded values replace those in the slot, and a load that yields no
                    // values clears the slot, so that layer is not plotted.
                    if (s != null && s.Values != null)
                    {
                        if (newCluster.Signals[y] != null)
                            newCluster.Signals[y].Values = s.Values;
                        else
                            newCluster.Signals[y] = s;
                    }
                    else
                        newCluster.Signals[y] = null;

                    if (newCluster.Signals[y] != null)
                    {
                        // The plotted signal is a copy carrying the cluster's format, unit, axis
                        // key and display name, so cluster settings win over the layer's.
                        MySignal temp = newCluster.Signals[y].SignalCopy();
                        temp.Values = temp.Values;
                        temp.Format = newCluster.Format;
                        temp.Unit = newCluster.Unit;
                        temp.YAxisKey = newCluster.YAxisKey;
                        temp.DisplayName = newCluster.DisplayName;
                        temp.WindowID = ContentID;

                        // The cluster gets its colour first so that a signal without its own
                        // colour can inherit it below.
                        if (Signals[index2].DisplayColor == System.Windows.Media.Brushes.Transparent)
                            Signals[index2].DisplayColor = getColor();

                        // A signal without a colour takes the cluster's; with more than one active
                        // layer and KeepSignalColors off, the displayed colour becomes the layer's
                        // colour, so two layers of one channel are told apart by layer.
                        if (temp.Color == System.Windows.Media.Brushes.Transparent)
                        {
                            temp.Color = Signals[index2].DisplayColor;
                            temp.DisplayColor = temp.Color;
                            if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                            {
                                temp.DisplayColor = Controller.getLayerColor(temp.Layer);
                            }
                        }
                        else if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                            temp.DisplayColor = Controller.getLayerColor(temp.Layer);

                        // The cluster's name and display name follow the last signal plotted,
                        // which PlotSignal then uses to match the cluster by name.
                        Signals[index2].name = temp.Name;
                        Signals[index2].DisplayName = temp.DisplayName;

                        // The copy is stored in the registered cluster before PlotSignal runs, so
                        // the cluster already holds the signal that is drawn.
                        Signals[index2].Signals[y] = temp;
                        PlotSignal(temp, newCluster.SeriesType);
                        model.hasLayoutChanged = true;
                    }
                }
            }

            catch (Exception e)
            {
                // The console message appears only for beta builds, while the error log entry is
                // written every time; slots filled before the failure stay in place.
                if (model.isBetaVersion)
                    Console.WriteLine("____________\nError occured in Plotwindow in AddMySignal(SignalCluster) :\n" + e.Message + "\n____________");
                Controller.LogError("Error Appeared in AddMySignal of Plotwindow :\n" + e.Message);
            }

            // The change notification for Signals is raised even after an error, so bindings on
            // the Signals list refresh.
            LCon.NotifyPropertyChanged("Signals");
        }









        ///<summary>
        /// Removes all series whose title matches the signalname
        /// </summary>
        /// <param name="signalName"></param>
        private void RemoveSerie(string signalName)
        {
            // Walking backwards keeps RemoveAt from skipping the series that slides into the
            // removed position; only titles are compared, so the series of every layer is removed.
            for (int i = xy.PointLineSeries.Count - 1; i >= 0; i--)
            {
                // A null name matches no series, so nothing is removed.
                if (signalName != null)
                    if (xy.PointLineSeries[i].Title.Text == signalName)
                    {
                        xy.PointLineSeries.RemoveAt(i);
                    }
            }
        }

        /// <summary>
        /// Receives a signalname and removes the corresponding cluster and its annotations
        /// </summary>
        /// <param name="signalName"></param>
        public void RemoveCluster(string signalName)
        {
            int SegmentKey = -1;
            // The backward walk lets several clusters with the same name be removed in one call
            // without skipping entries.
            for (int i = Signals.Count() - 1; i >= 0; i--)
                if (signalName != null)
                    if (Signals[i].name != null)
                        if (Signals[i].name.Equals(signalName))
                        {
                            for (int j = xy.Annotations.Count - 1; j >= 0; j--)
                            {
                                // An annotation's Tag holds the signal name before a "###"
                                // separator; a Tag without the separator is compared as a whole.
                                if (xy.Annotations[j].Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[0] == signalName)
                                    xy.Annotations.RemoveAt(j);
                            }
                            // Only the segment key of the last matching cluster in the walk
                            // remains in SegmentKey.
                            SegmentKey = Signals[i].SegmentKey;
                            Signals.RemoveAt(i);
                        }
            // Axes are cleaned up first, then X range, legend size and axis layout are recomputed
            // from the remaining clusters.
            removeAxes();
            CheckXRange();
            AutoSetLegendSize();
            ApplyAxisLayout();
        }







        //ADD HEADERS TO THE CORRESPONDING COLUMNS IN THE LEGEND

        /// <summary>
        /// Adds a header to the legend controlling listView
        /// </summary>
        /// <param name="propertyToBind"></param>
        private void LegendAddHeader(string propertyToBind)
        {
            // Each legend cell is a ListView over the row item's Signals, with one TextBlock per
            // signal built from cellDataTemplate.
            GridViewColumn column = new GridViewColumn();

            DataTemplate CellTemplate = new DataTemplate();

            column.Header = propertyToBind;
            DataTemplate cellDataTemplate = new DataTemplate();
            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            FrameworkElementFactory listViewFactory0 = new FrameworkElementFactory(typeof(ListViewItem));
            FrameworkElementFactory listView = new FrameworkElementFactory(typeof(ListView));
            listView.SetValue(ListView.BackgroundProperty, Brushes.Black);
            listView.SetValue(ListView.BorderBrushProperty, Brushes.Transparent);
            listView.SetValue(ListView.ItemTemplateProperty, cellDataTemplate);
            listView.SetValue(ListView.ItemsSourceProperty, new Binding("Signals"));

            cellDataTemplate.VisualTree = textBlockFactory;


            // Delta and Average bind their text directly, Min. and Max. bind the actual extremes
            // and react to clicks, and any other header gets only the colour and decoration
            // bindings with no text.
            if (propertyToBind == "Delta" || propertyToBind == "Average")
            {
                textBlockFactory.SetValue(TextBlock.TextProperty, new Binding(propertyToBind));
            }
            else
            if (propertyToBind == "Min.")
            {
                // The Tag combines the signal's Name and Layer, and the click handler reads it as
                // an object array with the name at index 0 and the layer at index 1.
                MultiLayerAndNameCombiner converter = new MultiLayerAndNameCombiner();
                MultiBinding binding = new MultiBinding();
                binding.Bindings.Add(new Binding("Name"));
                binding.Bindings.Add(new Binding("Layer"));
                binding.Converter = converter;

                textBlockFactory.SetValue(TextBlock.TagProperty, binding);
                textBlockFactory.SetValue(TextBlock.CursorProperty, Cursors.Hand);
                textBlockFactory.SetValue(TextBlock.TextProperty, new Binding("ActualMinimum"));

                textBlockFactory.AddHandler(TextBlock.MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) =>
                {
                    var evt = e as EventArgs;
                    TextBlock source = (evt as MouseEventArgs).Source as TextBlock;
                    // Every cluster is searched for a signal with the clicked name and layer, and
                    // each match moves the cursor.
                    for (int i = 0; i < Signals.Count; i++)
                    {
                        int layer = int.Parse((source.Tag as object[])[1].ToString()) - 1;
                        int index = -1;
                        for (int j = 0; j < Signals[i].Signals.Count(); j++)
                        {
                            if (Signals[i].Signals[j] != null && Signals[i].Signals[j].Layer == layer + 1
                                && (Signals[i].Signals[j].Name) == (source.Tag as object[])[0].ToString())
                            {
                                index = j;
                                break;
                            }
                        }

                        if (index != -1)
                        {
                            MySignal signal = Signals[i].Signals[index];
                            float[] vector = model.controller.GetTimeVectorFromSignal(signal);
                            // Start and stop are indexes into the signal's time vector for the
                            // visible range MinRange to MaxRange, and both ends are included in
                            // the scans below.
                            int start = model.controller.getTimeIndex(MinRange, vector, true);
                            int stop = model.controller.getTimeIndex(MaxRange, vector, true);

                            float minTime = 0;
                            double minimum = double.PositiveInfinity;
                            // NaN samples are skipped, so the minimum is taken over real values
                            // only; if every sample in range is NaN, the minimum stays positive
                            // infinity.
                            for (int j = start; j <= stop; j++)
                            {
                                if (!float.IsNaN(Signals[i].Signals[index].Values[j]))
                                {
                                    if (Signals[i].Signals[index].Values.Count() > j)
                                        minimum = Math.Min(Signals[i].Signals[index].Values[j], minimum);
                                }
                            }

                            // Later matches overwrite earlier ones, so values 3, 1, 2, 1 at times
                            // 0 to 3 give minimum 1 and cursor time 3, the last occurrence.
                            for (int j = start; j <= stop; j++)
                            {
                                if (Signals[i].Signals[index].Values.Count() > j)
                                    if (Signals[i].Signals[index].Values[j] != float.NaN)
                                        if (minimum == Signals[i].Signals[index].Values[j])
                                            minTime = model.controller.GetTimeVectorFromSignal(signal)[j];
                            }
                            // If no sample equalled the minimum, for example when every sample is
                            // NaN, the cursor is set to time 0.
                            model.cursorPosition = minTime;
                        }


                    }
                }));
            }
            else
            if (propertyToBind == "Max.")
            {
                // The Max. column mirrors Min., with the same Name and Layer Tag and a hand
                // cursor, but binds ActualMaximum.
                MultiLayerAndNameCombiner converter = new MultiLayerAndNameCombiner();
                MultiBinding binding = new MultiBinding();

                binding.Bindings.Add(new Binding("Name"));
                binding.Bindings.Add(new Binding("Layer"));
                binding.Converter = converter;

                textBlockFactory.SetValue(TextBlock.TagProperty, binding);
                textBlockFactory.SetValue(TextBlock.CursorProperty, Cursors.Hand);
                textBlockFactory.SetValue(TextBlock.TextProperty, new Binding("ActualMaximum"));



                // The Max. handler passes false to getTimeIndex where the Min. handler passes
                // true, then scans the same inclusive index range.
                textBlockFactory.AddHandler(TextBlock.MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) =>
                {
                    EventArgs evt = e;
                    TextBlock source = (evt as MouseEventArgs).Source as TextBlock;
                    for (int i = 0; i < Signals.Count; i++)
                    {
                        int layer = int.Parse((source.Tag as object[])[1].ToString()) - 1;
                        int index = -1;

                        for (int j = 0; j < Signals[i].Signals.Count(); j++)
                        {
                            if (Signals[i].Signals[j] != null &&
                                Signals[i].Signals[j].Layer == layer + 1 &&
                                (Signals[i].Signals[j].Name) == (source.Tag as object[])[0].ToString())
                            {
                                index = j;
                                break;
                            }
                        }
                        if (index != -1)
                        {
                            MySignal signal = Signals[i].Signals[index];
                            float[] vector = model.controller.GetTimeVectorFromSignal(signal);
                            int start = model.controller.getTimeIndex(MinRange, vector, false);
                            int stop = model.controller.getTimeIndex(MaxRange, vector, false);

                            float minTime = 0;
                            float maximum = float.NegativeInfinity;
                            // NaN samples are skipped, so if every sample is NaN the maximum stays
                            // negative infinity and no time matches.
                            for (int j = start; j <= stop; j++)
                            {
                                if (!float.IsNaN(Signals[i].Signals[index].Values[j]))
                                {
                                    float newMax = Math.Max(Signals[i].Signals[index].Values[j], maximum);
                                    if (newMax != float.NaN)
                                        maximum = Math.Max(Signals[i].Signals[index].Values[j], maximum);
                                }
                            }

                            for (int j = start; j <= stop; j++)
                            {
                                // The last index holding the maximum wins; values 2, 5, 5 at times
                                // 0, 1, 2 move the cursor to time 2, and no match leaves it at 0.
                                if (maximum == Signals[i].Signals[index].Values[j])
                                    minTime = vector[j];
                            }
                            model.cursorPosition = minTime;
                        }
                    }
                }));
            }

            // Every column colours its text by the signal's DisplayColor and applies its Textdeco
            // decorations, whatever the header.
            textBlockFactory.SetValue(TextBlock.ForegroundProperty, new Binding("DisplayColor"));
            textBlockFactory.SetValue(TextBlock.TextDecorationsProperty, new Binding("Textdeco"));
            // The outer cell template is the ListView, so each legend row shows one entry per
            // signal in its cluster.
            CellTemplate.VisualTree = listView;
            column.CellTemplate = CellTemplate;

            (Legend.View as GridView).Columns.Add(column);
        }





        //SUPPORT METHODS

        private void ChangeClusterSource(SignalCluster cluster, string NewName, string OldName)
        {
            // The display name is saved first and restored after the rename unless it equalled the
            // old name, so a custom display name survives the change of source.
            string display = cluster.DisplayName;

            cluster.name = NewName;
            // Series with the old title are removed from every layer before the replot.
            RemoveSerie(OldName);

            if (display != OldName)
                cluster.DisplayName = display;
            int ind = 0;
            // ind counts every active layer, found or not, so slot ind stays aligned with
            // ActiveLayerInfo order; GetSignalFromName gets the layer's zero-based index.
            foreach (LayerInfo layer in model.ActiveLayerInfo)
            {
                int index = layer.Number - 1;
                MySignal temp = model.controller.GetSignalFromName(cluster.name, index);
                if (temp != null)
                {
                    // The cluster's axis, format, unit and colour are written onto the copy, not
                    // onto the signal the lookup returned.
                    temp = temp.SignalCopy();
                    temp.YAxisKey = cluster.YAxisKey;
                    temp.YAxisTier = cluster.YAxisTier;
                    temp.Format = cluster.Format;
                    temp.Unit = cluster.Unit;
                    temp.Color = cluster.DisplayColor;

                    // The same colour rule as AddMySignal: several active layers with
                    // KeepSignalColors off show layer colours, otherwise the cluster colour.
                    if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                        temp.DisplayColor = Controller.getLayerColor(temp.Layer);
                    else
                        temp.DisplayColor = cluster.DisplayColor;

                    cluster.Signals[ind] = temp;
                    PlotSignal(temp, cluster.SeriesType);
                    ind++;
                }
                else
                {
                    // A layer without a signal of the new name leaves a null slot, so it is
                    // skipped by plotting and legend handlers.
                    cluster.Signals[ind] = null;
                    ind++;
                }
            }
            // Min and max are recomputed after all slots are replaced, then the X range is checked
            // against the new data.
            cluster.CalculateMinValue();
            cluster.CalculateMaxValue();
            CheckXRange();
        }

    }
}
