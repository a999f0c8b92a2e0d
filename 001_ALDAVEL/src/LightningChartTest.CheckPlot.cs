/*
 * Keeps a chart's plotted contents in step with its list of signal clusters. It rebuilds series,
 * restores memorized clusters, sets visibility and the x-axis revert range, applies low-pass
 * filtering and manages warning lines. CheckPlot is the main rebuild path: clear series and axes,
 * replot current clusters, re-add memorized clusters not yet present, then sync parameters, hide,
 * recompute the x range and size the legend. Slot i of every cluster's Signals array pairs with
 * model.ActiveLayerInfo[i]. Series, annotations and warning lines are matched to a cluster by
 * title or by the tag text before "###", so cluster names act as keys across Signals, MemClusters
 * and the xy view.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.Annotations;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using ALDAVEL.Objects;
using System.Windows.Media.Animation;

namespace ALDAVEL
{
    public partial class LightningChartTest : UserControl
    {
        /// <summary>
        /// Builds a cluster with one signal slot per active layer, copies the display settings
        /// across and fills each slot with the signal for that layer's number. For example, with
        /// active layers numbered 3 and 5 and a source holding only a layer-5 signal, slot 1 gets
        /// that signal and slot 0 is loaded from layer 3 by the cluster ID. Limits are recomputed
        /// only for auto-distributed clusters.
        /// </summary>
        private SignalCluster TransformLegendClusterToFit(SignalCluster cluster)
        {
            SignalCluster newcluster = new SignalCluster(model.ActiveLayerInfo.Count);
            newcluster.name = cluster.name;
            newcluster.SourceGroup = cluster.SourceGroup;
            newcluster.DisplayColor = cluster.DisplayColor;
            newcluster.YAxisKey = cluster.YAxisKey;
            newcluster.YAxisTier = cluster.YAxisTier;
            newcluster.ParallelMode = cluster.ParallelMode;
            newcluster.ShowYAxis = cluster.ShowYAxis;
            newcluster.AbsoluteMinimum = cluster.AbsoluteMinimum;
            newcluster.AbsoluteMaximum = cluster.AbsoluteMaximum;
            newcluster.AutoDistribute = cluster.AutoDistribute;
            newcluster.Distribution = cluster.Distribution;
            newcluster.DisplayName = cluster.DisplayName;
            newcluster.Format = cluster.Format;
            newcluster.WindowID = cluster.WindowID;
            newcluster.Unit = cluster.Unit;
            newcluster.Visibility = cluster.Visibility;
            newcluster.ShowPoints = cluster.ShowPoints;
            newcluster.SeriesType = cluster.SeriesType;
            newcluster.IsVirtualChannel = cluster.IsVirtualChannel;
            newcluster.SegmentHeight = cluster.SegmentHeight;
            newcluster.SegmentKey = cluster.SegmentKey;
            newcluster.MaxWarning = cluster.MaxWarning;
            newcluster.MinWarning = cluster.MinWarning;
            newcluster.ShowWarning = cluster.ShowWarning;
            newcluster.Filter = cluster.Filter;
            newcluster.FilterParamChanged = cluster.FilterParamChanged;
            newcluster.CutOffFrequency = cluster.CutOffFrequency;
            int n = cluster.Signals.Count();
            // The new cluster's slot count drives the outer loop, and index i is used directly to
            // read model.ActiveLayerInfo[i], so the two must line up.
            int count = newcluster.Signals.Count();
            if (n > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    LayerInfo layerInfo = model.ActiveLayerInfo[i];

                    for (int j = 0; j < n; j++)
                    {
                        // Signals are matched by layer number, not by position, so a source whose
                        // signals are in another order still lands in the right slots; null
                        // entries are skipped.
                        if (cluster.Signals[j] != null && cluster.Signals[j].Layer == model.ActiveLayerInfo[i].Number)
                        {
                            // With more than one active layer, and KeepSignalColors off, each
                            // signal takes its layer's color so layers can be told apart.
                            // Otherwise it takes the cluster color. The color is written on the
                            // matched signal before it is placed.
                            if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                                cluster.Signals[j].DisplayColor = Controller.getLayerColor(cluster.Signals[j].Layer);
                            else cluster.Signals[j].DisplayColor = cluster.DisplayColor;
                            newcluster.Signals[i] = cluster.Signals[j];
                            // Only the first signal found for a layer is used; any later signal
                            // with the same layer number is ignored.
                            break;
                        }
                    }
                    // A layer with no matching signal in the source has its slot filled by loading
                    // the cluster ID from that layer.
                    if (newcluster.Signals[i] == null) newcluster.Signals[i] = newcluster.Signals[i] = layerInfo.LoadSignalFromLayer(cluster.ID);
                }
            }
            else
            {
                // A source with no signals fills only slot 0, from the first active layer; any
                // other slots keep what the constructor gave them.
                newcluster.Signals[0] = model.ActiveLayerInfo[0].LoadSignalFromLayer(cluster.ID);
            }

            // Min and max are recalculated only in auto-distribute mode; otherwise the copied
            // AbsoluteMinimum and AbsoluteMaximum stand.
            if (newcluster.AutoDistribute)
            {
                newcluster.CalculateMaxValue();
                newcluster.CalculateMinValue();
            }
            return newcluster;
        }
        /// <summary>
        /// For each listed cluster, finds the displayed cluster with the same ID and flips its
        /// visibility, together with every series titled with its name. Holding Shift forces a hide
        /// instead of a toggle. Margin width and axis visibility are reapplied once, after the
        /// whole list is handled.
        /// </summary>
        public void triggerHide(IList clusterToHide)
        {
            for (int i = 0; i < clusterToHide.Count; i++)
            {
                // Lookup is by ID, so the list may hold a different instance than the one in
                // Signals, such as a cluster just restored by CheckPlot.
                SignalCluster cluster = Signals.Where(x => x.ID == ((SignalCluster)clusterToHide[i]).ID).FirstOrDefault();
                // While either Shift key is down, the cluster is hidden whatever its current
                // state, so repeated calls never show it.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    cluster.Visibility = false;
                    foreach (PointLineSeries series in xy.PointLineSeries)
                    {
                        // Every layer's series for a cluster shares the cluster name as its title,
                        // so all of them change together.
                        if (series.Title.Text.Equals(cluster.name)) { series.Visible = false; };
                    }
                }
                else if (cluster.Visibility)
                {
                    cluster.Visibility = false;

                    foreach (PointLineSeries series in xy.PointLineSeries)
                    {
                        if (series.Title.Text.Equals(cluster.name))
                        {
                            series.Visible = false;
                        }
                    }
                }
                else
                {
                    cluster.Visibility = true;
                    foreach (PointLineSeries series in xy.PointLineSeries)
                    {
                        if (series.Title.Text.Equals(cluster.name))
                        {
                            series.Visible = true;
                        }
                    }
                    // Count() counts slots, null ones included. On showing, each non-null signal
                    // gets its layer color again unless KeepSignalColors is set.
                    if (cluster.Signals.Count() > 1 && !KeepSignalColors)
                    {
                        foreach (MySignal s in cluster.Signals)
                        {
                            if (s != null) s.DisplayColor = Controller.getLayerColor(s.Layer);
                        }
                    }
                }
            }
            if (IsPlotWidthLinked) SetMarginWidth();
            ApplyAxisVisibilityies();
        }

        /// <summary>
        /// Sets the x-axis revert range to span the first and last samples of every plotted signal,
        /// each shifted by its layer's TimeVectorOffset, plus 0.1% padding on each side. For
        /// example, layers spanning 0 to 10 and 2 to 20 with zero offsets give 0 to 20, padding
        /// 0.02, and a range of -0.02 to 20.02.
        /// </summary>
        public void CheckXRange()
        {
            // Starts inverted so that the first sample replaces both bounds.
            float xMin = float.MaxValue;
            float xMax = float.MinValue;
            if (Signals.Count > 0)
            {
                for (int j = 0; j < Signals.Count; j++)
                {
                    SignalCluster cluster = Signals[j];
                    for (int i = 0; i < cluster.Signals.Count(); i++)
                    {
                        if (cluster.Signals[i] != null)
                        {
                            // Slot index i doubles as the layer index for the CAN check and the
                            // offset below.
                            float[] timeVector = GetTimeVectorFromSignal(cluster.Signals[i]);

                            if (timeVector != null && timeVector.Count() > 0)
                            {
                                // A CAN layer with data widens the range to the full float span.
                                // The break leaves only this cluster's slot loop, but no later
                                // sample can narrow it again.
                                if (model.ActiveLayerInfo[i].StructureType == Model.StructureTypes.CAN)
                                {
                                    xMin = float.MinValue;
                                    xMax = float.MaxValue;
                                    break;
                                }
                                // Only the first and last elements are read, so each time vector
                                // is taken to be in ascending order.
                                if (timeVector[0] + model.ActiveLayerInfo[i].TimeVectorOffset < xMin) xMin = timeVector[0] + model.ActiveLayerInfo[i].TimeVectorOffset;
                                if (timeVector[timeVector.Count() - 1] + model.ActiveLayerInfo[i].TimeVectorOffset > xMax) xMax = timeVector[timeVector.Count() - 1] + model.ActiveLayerInfo[i].TimeVectorOffset;

                            }
                        }
                    }

                    // In the CAN case, float.MaxValue minus float.MinValue overflows to infinity.
                    // When no data has been found, the difference is negative infinity. Both cases
                    // reset the padding to zero.
                    float offset = (xMax - xMin) / 1000f;
                    if (offset < 0 || float.IsInfinity(offset)) offset = 0;
                    // The range is rewritten after each cluster from the running min and max, so
                    // the last pass covers all clusters. No data, or a single instant, falls back
                    // to the full float range.
                    if (xMin < xMax)
                    {
                        XAxis.RangeRevertMinimum = xMin - offset;
                        XAxis.RangeRevertMaximum = xMax + offset;
                    }
                    else
                    {
                        XAxis.RangeRevertMinimum = float.MinValue;
                        XAxis.RangeRevertMaximum = float.MaxValue;
                    }
                }

            }
            else
            {
                // With no clusters the axis may revert to any float value.
                XAxis.RangeRevertMinimum = float.MinValue;
                XAxis.RangeRevertMaximum = float.MaxValue;
            }
        }

        /// <summary>
        /// Replaces the memorized list with a fresh snapshot of every current cluster. CheckPlot
        /// later uses it to restore clusters that are no longer in Signals.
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
        /// Applies or removes a first-order low-pass filter on each layer's signal, then replaces
        /// the matching series' points. The unfiltered data comes from the layer for real channels
        /// and from a freshly computed virtual channel otherwise. The filter is y[j] = y[j-1] +
        /// alpha*(x[j] - y[j-1]), with alpha = 1 - exp(-2π·fc/fs). For example, samples 0.01 s
        /// apart give fs = 100, and fc = 5 gives alpha ≈ 0.27.
        /// </summary>
        private void FilterChanged(SignalCluster cluster)
        {
            try
            {
                if (!cluster.IsVirtualChannel)
                {
                    // Real channels are refiltered only when FilterParamChanged is set; it is
                    // cleared again after each loaded signal is handled.
                    if (cluster.FilterParamChanged)
                    {
                        for (int i = 0; i < cluster.Signals.Count(); i++)
                        {
                            LayerInfo layerInfo = model.ActiveLayerInfo[i];
                            // A layer that does not define this signal ID leaves its slot
                            // untouched.
                            if (layerInfo.SignalDefinitions.Where(x => x.ID == cluster.ID).Count() > 0)
                            {
                                MySignal signal = layerInfo.LoadSignalFromLayer(cluster.ID);
                                if (signal != null)
                                {
                                    float[] signalData = signal.Values;
                                    if (signalData != null)
                                        if (cluster.Filter)
                                        {
                                            // The layer number is kept to match series, whose Tag
                                            // holds the layer number as text.
                                            int Layer = model.ActiveLayerInfo[i].Number;
                                            // The cutoff comes from each signal's CutOffValue, not
                                            // from the cluster's CutOffFrequency.
                                            float cutOffFrequency = cluster.Signals[i].CutOffValue;

                                            // Indices 1 up to the second-to-last are filtered; the
                                            // first and last samples keep their current values.
                                            // After the reciprocal, dTime holds the sample rate,
                                            // not an interval.
                                            for (int j = 1; j < signalData.Count() - 1; j++)
                                            {
                                                float[] TimeVector = model.controller.GetTimeVectorFromSignal(cluster.Signals[i]);
                                                float dTime = Math.Abs(TimeVector[j] - TimeVector[j - 1]);
                                                dTime = 1 / dTime;
                                                float alpha = Convert.ToSingle(1 - Math.Exp(-2 * Math.PI * cutOffFrequency / dTime));
                                                // The guard skips indices past the displayed
                                                // signal's length when the reloaded raw data is
                                                // longer.
                                                if (cluster.Signals[i].Values.Count() > j) cluster.Signals[i].Values[j] = cluster.Signals[i].Values[j - 1] + alpha * (signalData[j] - cluster.Signals[i].Values[j - 1]);
                                            }
                                            foreach (PointLineSeries series in xy.PointLineSeries)
                                            {
                                                float[] timeVector = model.controller.GetTimeVectorFromSignal(cluster.Signals[i]);
                                                if (series.Title.Text == cluster.name)
                                                    if (series.Tag.ToString() == Layer.ToString()) series.Points = model.CreatePointLineSeries(cluster.Signals[i], timeVector, cluster.SeriesType, cluster.ShowPoints).Points;
                                            }
                                        }
                                        else
                                        {
                                            if (cluster.Signals[i] != null)
                                            {
                                                // Alkamel layers get a fresh copy of the raw data at
                                                // its full length. Other layers are overwritten in
                                                // place, truncated to the current array length, so
                                                // their length never changes.
                                                if (model.ActiveLayerInfo[i].StructureType == Model.StructureTypes.Alkamel)
                                                {
                                                    float[] numbers = new float[signalData.Count()];
                                                    signalData.CopyTo(numbers, 0);
                                                    cluster.Signals[i].Values = numbers;
                                                }
                                                else signalData.Take(cluster.Signals[i].Values.Count()).ToArray().CopyTo(cluster.Signals[i].Values, 0);
                                                foreach (PointLineSeries series in xy.PointLineSeries)
                                                {
                                                    if (series.Title.Text == cluster.name)
                                                        if (series.Tag.ToString() == model.ActiveLayerInfo[i].Number.ToString()) series.Points = model.CreatePointLineSeries(cluster.Signals[i], GetTimeVectorFromSignal(cluster.Signals[i]), cluster.SeriesType, cluster.ShowPoints).Points;
                                                }
                                            }
                                        }
                                    cluster.FilterParamChanged = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The recomputed virtual channel provides the unfiltered values for every
                    // slot.
                    SignalCluster filtered = model.controller.GetVCFromID(cluster.ID);
                    for (int i = 0; i < cluster.Signals.Count(); i++)
                    {
                        if (cluster.Filter)
                        {
                            LayerInfo layerInfo = model.ActiveLayerInfo[i];
                            if (cluster.Signals[i] != null)
                            {
                                VCDefinition def = model.VirtualChannel_Definitions.Where(x => x.ID == cluster.ID).FirstOrDefault();
                                // Virtual channels take their time base from the layer's VC time
                                // vector for this definition, not from the signal.
                                float[] timeVector = layerInfo.GetVCTimeVector(def);
                                float cutOffFrequency = cluster.Signals[i].CutOffValue;
                                for (int j = 1; j < filtered.Signals[i].Values.Count() - 1; j++)
                                {
                                    float dTime = Math.Abs(timeVector[j] - timeVector[j - 1]);
                                    dTime = 1 / dTime;
                                    float alpha = Convert.ToSingle(1 - Math.Exp(-2 * Math.PI * cutOffFrequency / dTime));
                                    cluster.Signals[i].Values[j] = cluster.Signals[i].Values[j - 1] + alpha * (filtered.Signals[i].Values[j] - cluster.Signals[i].Values[j - 1]);
                                }
                                foreach (PointLineSeries series in xy.PointLineSeries)
                                {
                                    if (series.Title.Text == cluster.name) 
                                        if (series.Tag.ToString() == layerInfo.Number.ToString())
                                            series.Points = model.CreatePointLineSeries(cluster.Signals[i], timeVector, cluster.SeriesType, cluster.ShowPoints).Points;
                                }
                            }
                        }
                        else
                        {
                            if (cluster.Signals[i] != null)
                            {
                                // A missing source slot ends the whole method, so later layers are
                                // left unchanged.
                                if (filtered.Signals[i] == null) return;

                                // CopyTo needs the destination to be at least as long as the
                                // source; otherwise it throws, and the catch below logs it.
                                filtered.Signals[i].Values.CopyTo(cluster.Signals[i].Values, 0);
                                float[] timeVector = model.controller.GetTimeVectorFromSignal(filtered.Signals[i]);
                                foreach (PointLineSeries series in xy.PointLineSeries)
                                {
                                    if (series.Title.Text == cluster.name)
                                        if (series.Tag.ToString() == model.ActiveLayerInfo[i].Number.ToString() && timeVector.Count() > 0)
                                            series.Points = model.CreatePointLineSeries(cluster.Signals[i], timeVector, cluster.SeriesType, cluster.ShowPoints).Points;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so any slots already updated stay updated.
                Controller.LogError("ERROR in Plotwindow FilterChanged :\n" + ex.Message);
            }
        }

        /// <summary>
        /// Removes every trace of a cluster by name: its series, annotations whose tag starts with
        /// the name, warning lines, and memorized entries. Then it relayouts axes and range. Loops
        /// run backwards so RemoveAt does not skip the element that slides into the freed index.
        /// </summary>
        private void removeCluster(SignalCluster cluster)
        {

            for (int i = xy.PointLineSeries.Count - 1; i >= 0; i--)
            {
                if (cluster.name != null)
                {
                    if (xy.PointLineSeries[i].Title.Text == cluster.name)
                    {
                        xy.PointLineSeries.RemoveAt(i);
                    }
                }
            }

            for (int i = xy.Annotations.Count - 1; i >= 0; i--)
            {
                if ((xy.Annotations[i].Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[0]) == cluster.name) xy.Annotations.RemoveAt(i);
            }

            RemoveWarning(cluster);
            for (int i = MemClusters.Count - 1; i >= 0; i--)
            {
                // Dropping memorized entries stops CheckPlot from restoring the cluster on its
                // next rebuild.
                if (MemClusters[i].Name == cluster.name) MemClusters.Remove(MemClusters[i]);
            }

            model.hasLayoutChanged = true;
            // The cluster leaves Signals before axes and range are recomputed, so they no longer
            // include it.
            Signals.Remove(cluster);
            removeAxes();
            CheckXRange();
            ApplyAxisLayout();
        }

        /// <summary>
        /// The column argument is ignored; the legend is resized as a whole.
        /// </summary>
        private void AutoLegendColumnWidth(int column)
        {
            AutoSetLegendSize();
        }

        /// <summary>
        /// Rebuilds the whole plot. Each stage has its own try, so a failure in one is logged and
        /// the later stages still run. BeginUpdate and EndUpdate both run only when the control is
        /// visible and are paired through the finally.
        /// </summary>
        public void CheckPlot()
        {
            try
            {
                if (this.IsVisible) _chart.BeginUpdate();

                // Restored clusters are first made visible and queued here; triggerHide then
                // toggles them off once everything is plotted.
                IList listEnd = new List<SignalCluster>(); // List of all signalclusters that need to hide after plot
                try
                {
                    xy.PointLineSeries.Clear(); // delete all signal visualisation in the graph
                    removeAxes();
                }
                catch (Exception ex)
                {
                    Controller.LogError("ERROR in Plotwindow CheckPlot - Visualization clear:\n" + ex.Message);
                }

                try
                {
                    foreach (SignalCluster cluster in Signals) // All signalClusters
                    {
                        for (int i = 0; i < cluster.Signals.Length; i++) // For all signals in SignalCluster (e.g. 2 in case of startup procedure)
                        {
                            // Each non-null slot is plotted as its own series.
                            if (cluster.Signals[i] != null) PlotSignal(cluster.Signals[i], cluster.SeriesType);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Controller.LogError("ERROR in Plotwindow CheckPlot - Replotting existing signals :" + ex.Message);
                }
                try
                { // Memorized Signalclusters

                    // Re-adds memorized clusters whose names are not already in Signals; names,
                    // not IDs, decide whether a cluster counts as already plotted.
                    for (int i = 0; i < MemClusters.Count; i++)
                    {

                        bool alreadyplotted = false;
                        if (Signals.Count > 0)
                        {
                            for (int j = 0; j < Signals.Count(); j++)
                            {
                                if (MemClusters[i].Name.Equals(Signals[j].name))
                                {
                                    alreadyplotted = true;
                                    break;
                                }

                            }
                        }
                        else
                        {
                            alreadyplotted = false;
                        }

                        if (alreadyplotted) // Skip if the Signal is already plotted
                        {

                            continue;
                        }

                        ClusterForXML tempCluster = MemClusters[i];
                        SignalCluster cluster = null;

                        // A fresh cluster is fetched by ID, virtual channel or not, and then
                        // overwritten with the stored settings.
                        if (MemClusters[i].IsVirtualChannel)
                        {
                            cluster = model.controller.GetVCFromID(MemClusters[i].ID);
                            cluster.IsVirtualChannel = true;
                        }
                        else
                        {
                            cluster = model.controller.GetClusterFromID(MemClusters[i].ID);
                        }
                        cluster.name = tempCluster.Name;
                        cluster.DisplayName = tempCluster.DisplayName;
                        cluster.WindowID = tempCluster.WindowID;
                        cluster.Textdeco = tempCluster.TextDeco;
                        // The stored color is a string parsed by BrushConverter, such as a hex
                        // "#AARRGGBB" value or a named color.
                        cluster.DisplayColor = (SolidColorBrush)new BrushConverter().ConvertFromString(tempCluster.Color);
                        cluster.SourceGroup = tempCluster.SourceGroup;
                        cluster.YAxisKey = tempCluster.YAxisKey;
                        cluster.YAxisTier = tempCluster.YaxisTier;
                        cluster.Distribution = tempCluster.Distribution;
                        cluster.AutoDistribute = tempCluster.Autodistribute;
                        cluster.AxisChanged = tempCluster.AxisChanged;
                        cluster.AbsoluteMinimum = tempCluster.AbsoluteMin.ToString() ?? "";
                        cluster.AbsoluteMaximum = tempCluster.AbsoluteMax.ToString() ?? "";
                        cluster.ShowYAxis = tempCluster.ShowYAxis;
                        // AxisChanged ends up true whatever was stored.
                        cluster.AxisChanged = true;
                        cluster.Filter = tempCluster.Filter;
                        cluster.CutOffFrequency = tempCluster.CutOffFrequency;
                        // With filtering off, the pending flag is cleared so FilterChanged does
                        // nothing for this cluster.
                        if (!cluster.Filter) cluster.FilterParamChanged = false;
                        cluster.ShowWarning = tempCluster.ShowWarning;
                        cluster.MinWarning = tempCluster.MinWarning;
                        cluster.MaxWarning = tempCluster.MaxWarning;
                        cluster.SegmentKey = tempCluster.SegmentKey;
                        cluster.SegmentHeight = tempCluster.SegmentHeight;
                        cluster.Unit = tempCluster.Unit;
                        cluster.Format = tempCluster.Format;
                        // Every restored cluster starts visible. Stored-hidden ones are queued so
                        // triggerHide's toggle turns them off.
                        cluster.Visibility = true;
                        if (!tempCluster.Visibility) listEnd.Add(cluster);
                        cluster.ParallelMode = tempCluster.ParallelMode;
                        cluster.IsVirtualChannel = tempCluster.IsVirtualChannel;
                        // Both string matches are exact and case-sensitive; any other value maps
                        // to DEFAULT.
                        switch (tempCluster.ShowPoints)
                        {
                            case "TRUE":
                                cluster.ShowPoints = BoolState.TRUE;
                                break;
                            case "FALSE":
                                cluster.ShowPoints = BoolState.FALSE;
                                break;
                            default:
                                cluster.ShowPoints = BoolState.DEFAULT;
                                break;
                        }
                        switch (tempCluster.SeriesType)
                        {
                            case "StraightLine":
                                cluster.SeriesType = SeriesTypes.StraightLine;
                                break;
                            case "StairStep":
                                cluster.SeriesType = SeriesTypes.StairStep;
                                break;

                            default:
                                cluster.SeriesType = SeriesTypes.DEFAULT;
                                break;
                        }




                        // AddMySignal receives the cluster with all restored settings in place.
                        AddMySignal(cluster);
                    }
                }
                catch (Exception ex)
                {
                    Controller.LogError("ERROR in Plotwindow CheckPlot - Managing Memorized Clusters :" + ex.Message);
                }

                try
                {
                    // Hiding runs after parameters are synced, and the x range and legend are
                    // computed after hiding.
                    SynchGraphParameter();
                    triggerHide(listEnd); // fade off Signals which needs to hide after plotting
                    CheckXRange();
                    AutoSetLegendSize();
                }
                finally
                {
                    if (this.IsVisible) _chart.EndUpdate();
                }
                // Grid visibilities are applied after EndUpdate, outside the batched update.
                ApplyDefaultGridVisibilities();

            }
            catch (Exception ex)
            {
                // Beta builds also show the error in a message box; all builds log it.
                if (model.isBetaVersion) System.Windows.MessageBox.Show("Error in Checkplot \n" + ex.Message);
                Controller.LogError("Error Appeared in Checkplot of Plotwindow :\n" + ex.Message);
            }
        }
        public void OLD_CheckPlot()
        {
            try
            { }
            catch (Exception ex)
            {
                if (model.isBetaVersion) System.Windows.MessageBox.Show("Error in Checkplot \n" + ex.Message);
                Controller.LogError("Error Appeared in Checkplot of Plotwindow :\n" + ex.Message);
            }
        }

        /// <summary>
        /// Keeps two constant lines per cluster whose tag starts with the cluster name while
        /// warnings are shown. If the count is not exactly two, AddWarning is called. Each line is
        /// then tied to the cluster's y-axis and given a value: tags containing "###UpperWarning"
        /// get MaxWarning, any other gets MinWarning. With warnings off, RemoveWarning is called.
        /// </summary>
        private void CheckWarningLines()
        {
            foreach (SignalCluster cluster in Signals) // All signalClusters
            {
                List<ConstantLine> warnings = xy.ConstantLines.Where(x => x.Title.Tag != null && (x.Title.Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[0]) == cluster.name).ToList();



                if (cluster.ShowWarning)
                {
                    if (xy.ConstantLines.Where(x => x.Title.Tag != null && (x.Title.Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[0]) == cluster.name).Count() != 2) AddWarning(cluster);
                    foreach (ConstantLine warning in xy.ConstantLines.Where(x => x.Title.Tag != null && (x.Title.Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[0]) == cluster.name))
                    {
                        // getYAxisIndex returns -1 when no axis carries the cluster's key.
                        warning.AssignYAxisIndex = getYAxisIndex(cluster.YAxisKey);
                        if (warning.Title.Tag.ToString().Contains("###UpperWarning")) warning.Value = cluster.MaxWarning;
                        else warning.Value = cluster.MinWarning;
                    }
                }
                else
                {
                    RemoveWarning(cluster);
                }
            }
        }

        /// <summary>
        /// Returns the index of the first y-axis whose Tag text equals the key, or -1 if none does.
        /// The search starts at 1, so axis 0 is never returned.
        /// </summary>
        private int getYAxisIndex(string YAxisTag)
        {

            for (int i = 1; i < xy.YAxes.Count; i++)
            {
                if (xy.YAxes[i].Tag != null && xy.YAxes[i].Tag.ToString() == YAxisTag)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
