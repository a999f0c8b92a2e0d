/*
 * Synchronizes the chart with the current list of signal clusters, and also handles series colors
 * and the control's teardown. SynchGraphParameter walks every cluster inside one chart update
 * batch. For each cluster it fixes the source name, creates or recolors the Y axis, and gathers
 * low and high bounds per axis key, then applies a combined range to each keyed axis before
 * pruning with removeAxes. removeAxes and setDataFromLayout share one rule: an axis after index 0
 * survives only while some cluster's YAxisKey matches its Tag or its title is MarginAxis. getColor
 * picks an unused palette brush that contrasts with the chart background, falling back to
 * getRandomColor, and Close unhooks model events, stops timers and disposes the chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using System.Data;
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Controls;
using Arction.Wpf.SemibindableCharting.RectangleFigures;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;
using HDF.PInvoke;
using System.Resources;
using Arction.Wpf.SemibindableCharting.LinearGauges;
using System.IO.Ports;
using System.Windows.Threading;
using Arction.Wpf.SemibindableCharting.XYWave3D;
using Arction.Wpf.SemibindableCharting.Titles;
using Arction.Wpf.SemibindableCharting.IndicatorsNonGeneric;
using System.Xml.Serialization;
using Arction.Wpf.SemibindableCharting.Axes.Elements;
using QuadaDor;

namespace ALDAVEL
{
    /// <summary>
    /// Interaction logic for LightningChartTest.xaml
    /// </summary>
    public partial class LightningChartTest : UserControl
    {
        /// <summary>
        /// Works in two passes: one pass per cluster sets axis assignment, colors and visibility
        /// and fills the dictionaries below, then a pass over the axes applies the per-key ranges.
        /// Everything sits between BeginUpdate and EndUpdate so the chart changes are batched.
        /// </summary>
        public void SynchGraphParameter()
        {
            _chart.BeginUpdate();
            Random R = new Random();
            // Keyed by YAxisKey: maxima_per_tier collects the lowest AbsoluteMinValue of the
            // clusters on that key and minima_per_tier the highest AbsoluteMaxValue; the second
            // pass reads them as the low and high end of the range.
            Dictionary<string, float> maxima_per_tier = new Dictionary<string, float>();
            Dictionary<string, float> minima_per_tier = new Dictionary<string, float>();
            // is_tier_autodistribution records whether any cluster on a key had MinMaxChanged, and
            // distribution_per_tier holds the merged lower and upper numbers of the clusters'
            // Distribution strings.
            Dictionary<string, bool> is_tier_autodistribution = new Dictionary<string, bool>();
            Dictionary<string, int[]> distribution_per_tier = new Dictionary<string, int[]>();
            for (int yx = 0; yx < Signals.Count; yx++)
            {
                SignalCluster cx = Signals[yx];
                bool allSignalsNull = true;
                // The cluster's source is renamed after the first non-null signal whose Name
                // differs from the cluster name; the break stops at that first mismatch, so later
                // signals are not compared.
                for (int t = 0; t < cx.Signals.Count(); t++)
                {
                    if (cx.Signals[t] != null)
                    {
                        allSignalsNull = false;
                        if (cx.Signals[t].Name != cx.name)
                        {
                            ChangeClusterSource(cx, cx.name, cx.Signals[t].Name);
                            break;
                        }
                    }
                }
                // With no non-null signals, ChangeClusterSource is still called, with the
                // cluster's own name as both old and new source.
                if (allSignalsNull)
                {
                    ChangeClusterSource(cx, cx.name, cx.name);
                }
                if (!cx.Visibility)
                {
                    cx.Visibility = false;
                }

                int yAxisInt = getYAxisIndex(cx.YAxisKey);

                // Axis work runs only for clusters flagged AxisChanged; the flag is cleared after
                // the series loop, so each change is applied once.
                if (cx.AxisChanged)
                {
                    // Once any cluster on a key has MinMaxChanged the key's flag is true and stays
                    // true, because the else branch only adds false for a key not seen yet.
                    if (cx.MinMaxChanged)
                    {
                        if (!is_tier_autodistribution.ContainsKey(cx.YAxisKey))
                        {
                            is_tier_autodistribution.Add(cx.YAxisKey, true);
                        }
                        else
                            if (is_tier_autodistribution.ContainsKey(cx.YAxisKey))
                                is_tier_autodistribution[cx.YAxisKey] = true;
                    }
                    else
                        if (!is_tier_autodistribution.ContainsKey(cx.YAxisKey))
                            is_tier_autodistribution.Add(cx.YAxisKey, false);

                    // Distribution must be two integers joined by '-', otherwise int.Parse throws.
                    // Clusters sharing a key widen the pair: "10-50" and "30-90" merge to [10,
                    // 90].
                    if (distribution_per_tier.ContainsKey(cx.YAxisKey))
                    {
                        int[] temp = cx.Distribution.Split(new char[] { '-' }).Select(x => int.Parse(x)).ToArray();
                        distribution_per_tier[cx.YAxisKey][0] = Math.Min(distribution_per_tier[cx.YAxisKey][0], temp[0]);
                        distribution_per_tier[cx.YAxisKey][1] = Math.Max(distribution_per_tier[cx.YAxisKey][1], temp[1]);
                    }
                    else
                        distribution_per_tier.Add(cx.YAxisKey, (cx.Distribution.Split(new char[] { '-' }).Select(x => int.Parse(x)).ToArray()));


                    // A positive index means the key already has an axis in YAxes, which is
                    // updated in place; otherwise a new axis is built from the cluster and its
                    // revert range seeds the key's bounds.
                    if (yAxisInt > 0)
                    {
                        // When the key differs from the tier the cluster was on before, the
                        // cluster has moved axes, and that axis keeps its colors instead of taking
                        // this cluster's DisplayColor.
                        var IsTierSwitch = false;
                        if (cx.YAxisKey != cx.YAxisTier)
                            IsTierSwitch = true;

                        cx.YAxisTier = cx.YAxisKey;

                        AxisY axis = YAxes[yAxisInt];
                        // DisplayColor must be a SolidColorBrush here, since the explicit cast
                        // throws for any other brush.
                        if (!IsTierSwitch)
                        {
                            //update Axis color of existing axis
                            axis.AxisColor = ((SolidColorBrush)cx.DisplayColor).Color;
                            axis.LabelsColor = ((SolidColorBrush)cx.DisplayColor).Color;
                            axis.MajorDivTickStyle.Color = ((SolidColorBrush)cx.DisplayColor).Color;
                            axis.MinorDivTickStyle.Color = ((SolidColorBrush)cx.DisplayColor).Color;
                        }
                        // Both branches widen the key's bounds the same way, so clusters [0, 10]
                        // and [-5, 4] leave the key with low -5 and high 10; they differ only in
                        // whether the axis may revert to that range.
                        if (cx.AutoDistribute)
                        {
                            axis.RangeRevertEnabled = true;

                            if (!maxima_per_tier.ContainsKey(cx.YAxisKey))
                                maxima_per_tier.Add(cx.YAxisKey, cx.AbsoluteMinValue);
                            else
                                maxima_per_tier[cx.YAxisKey] = Math.Min(maxima_per_tier[cx.YAxisKey], cx.AbsoluteMinValue);

                            if (!minima_per_tier.ContainsKey(cx.YAxisKey))
                                minima_per_tier.Add(cx.YAxisKey, cx.AbsoluteMaxValue);
                            else
                                minima_per_tier[cx.YAxisKey] = Math.Max(minima_per_tier[cx.YAxisKey], cx.AbsoluteMaxValue);
                        }
                        else
                        {
                            axis.RangeRevertEnabled = false;
                            var diff = cx.AbsoluteMaxValue - cx.AbsoluteMinValue;
                            if (!maxima_per_tier.ContainsKey(cx.YAxisKey))
                            {
                                maxima_per_tier.Add(cx.YAxisKey, cx.AbsoluteMinValue);
                                minima_per_tier.Add(cx.YAxisKey, cx.AbsoluteMaxValue);
                            }
                            else
                            {
                                if (maxima_per_tier[cx.YAxisKey] > cx.AbsoluteMinValue)
                                    maxima_per_tier[cx.YAxisKey] = (float)cx.AbsoluteMinValue;
                                if (minima_per_tier[cx.YAxisKey] < cx.AbsoluteMaxValue)
                                    minima_per_tier[cx.YAxisKey] = (float)cx.AbsoluteMaxValue;
                            }
                        }
                    }
                    else
                    {
                        cx.YAxisTier = cx.YAxisKey;
                        AxisY newaxis = CreateYAxis(cx);
                        // The bounds are keyed by the new axis's Tag, the same key the second pass
                        // looks up on each axis.
                        maxima_per_tier.Add(newaxis.Tag.ToString(), (float)newaxis.RangeRevertMinimum);
                        minima_per_tier.Add(newaxis.Tag.ToString(), (float)newaxis.RangeRevertMaximum);

                        newaxis.RangeRevertEnabled = cx.AutoDistribute;
                        AddYAxis(newaxis);
                    }
                }

                //Check if the PointLine Series really exist.
                for (int i = 0; i < xy.PointLineSeries.Count; i++)
                {
                    // Series are matched to the cluster by title text, so every series titled with
                    // the cluster name gets the same axis, point and visibility settings.
                    if (xy.PointLineSeries[i].Title.Text.Equals(cx.name))
                    {
                        PointLineSeries pls = xy.PointLineSeries[i];
                        pls.AssignYAxisIndex = getYAxisIndex(cx.YAxisKey);
                        var ShowSeriesPoints = false;
                        // ShowPoints is tri-state: TRUE shows points, DEFAULT defers to the
                        // model's DefaultShowSeriesPoints, and FALSE leaves them hidden.
                        if (cx.ShowPoints == BoolState.TRUE)
                            ShowSeriesPoints = true;
                        else if (cx.ShowPoints == BoolState.DEFAULT)
                            ShowSeriesPoints = model.DefaultShowSeriesPoints;
                        pls.PointsVisible = ShowSeriesPoints;
                        pls.Visible = cx.Visibility;

                        // With a single active layer or KeepSignalColors the cluster color is
                        // used; otherwise the series Tag must parse as an int layer number, whose
                        // layer color is used instead.
                        if (model.ActiveLayerInfo.Count == 1 || KeepSignalColors)
                        {
                            SetSeriesColor(pls, ((SolidColorBrush)cx.DisplayColor).Color);
                        }
                        else
                        {
                            SetSeriesColor(pls, ((SolidColorBrush)Controller.getLayerColor(int.Parse(pls.Tag.ToString()))).Color);
                        }

                        //disable axes which are not used
                        if (xy.YAxes.Count > pls.AssignYAxisIndex && xy.YAxes[pls.AssignYAxisIndex] != null)
                        {
                            xy.YAxes[pls.AssignYAxisIndex].Visible = cx.ShowYAxis;
                            if (!cx.ShowYAxis)
                            {
                                xy.YAxes[pls.AssignYAxisIndex].Visible = false;
                                xy.YAxes[pls.AssignYAxisIndex].MouseInteraction = false;
                            }
                            else if (pls.Visible)
                            {
                                xy.YAxes[pls.AssignYAxisIndex].Visible = true;
                                xy.YAxes[pls.AssignYAxisIndex].MouseInteraction = true;
                            }
                            else
                            {
                                xy.YAxes[pls.AssignYAxisIndex].Visible = false;
                                xy.YAxes[pls.AssignYAxisIndex].MouseInteraction = false;
                            }
                        }
                    }
                }
                cx.AxisChanged = false;

                if (cx.FilterParamChanged)
                {
                    FilterChanged(cx);
                }
            }

            // Second pass: index 0 is skipped, and only axes whose Tag matches a key collected
            // above are changed, so axes of clusters without AxisChanged keep their ranges.
            for (int i = 1; i < xy.YAxes.Count; i++)
            {
                AxisY axis = xy.YAxes[i];
                if (axis.Tag != null && maxima_per_tier.ContainsKey(axis.Tag.ToString()))
                {
                    // A usable range needs low below high. Continuing the example, low -5, high 10
                    // and the merged "10-90" go to CalculateDistributedRange; if either result is
                    // NaN, -5 and 10 become the revert range.
                    if (maxima_per_tier[axis.Tag.ToString()] < minima_per_tier[axis.Tag.ToString()])
                    {
                        float[] values = CalculateDistributedRange(maxima_per_tier[axis.Tag.ToString()], minima_per_tier[axis.Tag.ToString()], distribution_per_tier[axis.Tag.ToString()][0] + "-" + distribution_per_tier[axis.Tag.ToString()][1]);
                        if (!float.IsNaN(values[0]) && !float.IsNaN(values[1]))
                        {
                            axis.RangeRevertMinimum = values[0];
                            axis.RangeRevertMaximum = values[1];
                        }
                        //Fallback Range
                        else
                        {
                            axis.RangeRevertMinimum = maxima_per_tier[axis.Tag.ToString()];
                            axis.RangeRevertMaximum = minima_per_tier[axis.Tag.ToString()];
                        }
                    }
                    else
                    {
                        // Equal or inverted bounds, such as one cluster spanning 3 to 3, turn
                        // reverting off and open the revert range to the full float span.
                        axis.RangeRevertEnabled = false;
                        axis.RangeRevertMinimum = float.MinValue;
                        axis.RangeRevertMaximum = float.MaxValue;
                    }

                    // Only keys flagged by a MinMaxChanged cluster have their visible range set to
                    // the revert range at once; other axes keep their current view.
                    if (is_tier_autodistribution[axis.Tag.ToString()])
                    {
                        axis.SetRange(axis.RangeRevertMinimum, axis.RangeRevertMaximum);
                    }
                }
            }

            // Warning lines, axis pruning, legend size and axis layout run inside the same update
            // batch, after all ranges are set.
            CheckWarningLines();
            removeAxes();
            AutoSetLegendSize();
            ApplyAxisLayout();
            _chart.EndUpdate();

            // Linked plot widths get a separate update batch that only flags the margin for
            // recalculation.
            if (IsPlotWidthLinked)
            {
                _chart.BeginUpdate();
                MarginNeedsUpdate = true;
                _chart.EndUpdate();
            }

        }

        /// <summary>
        /// Detaches this control from the model and tears down its timers and chart. The timers are
        /// stopped before being set to null, so Close relies on them still existing when it runs.
        /// </summary>
        public void Close()
        {
            this.IsVisibleChanged -= WindowVisibilityChanged;

            // hasLayoutChanged is set and Reset runs while the model handlers are still attached;
            // the handlers are removed only afterwards.
            model.hasLayoutChanged = true;
            Reset();
            model.ActiveLayerInfo.CollectionChanged -= ActiveLayerInfoCollectionChanged;
            model.PropertyChanged -= ModelPropertiesChanged;
            model.CursorPositionChanged -= ModelCursorPositionChanged;
            model.RefCursorPositionChanged -= ModelRefCursorPositionChanged;
            model.Offsets.CollectionChanged -= ModelOffsetsCollectionChanged;
            AutoscrollTimer.Stop();
            HighlightTimer.Stop();
            ManualVideoUpdateTimer.Stop();
            AutoscrollTimer = null;
            HighlightTimer = null;
            ManualVideoUpdateTimer = null;
            this.RemoveLogicalChild(this);
            this.DataContext = null;
            // The chart is taken out of the Grid that is the control's Content, then disposed and
            // cleared, so later code sees _chart as null.
            if (_chart != null)
            {
                (Content as Grid).Children.Remove(_chart);
                _chart.Dispose();
                _chart = null;
            }
            var parent = Parent;
            // Clearing Content and the host window's Content drops the visual references before
            // GC.Collect forces a collection.
            Content = null;
            HostWindow.Content = null;
            GC.Collect();
        }


        /// <summary>
        /// Removes each Y axis after index 0 whose Tag matches no cluster's YAxisKey, keeping any
        /// axis titled MarginAxis; a null Tag never matches. The loop runs backwards so RemoveAt
        /// does not shift axes still to be checked, and an exception is logged while the removals
        /// already made stay in place.
        /// </summary>
        public void removeAxes()
        {
            try
            {
                for (int j = xy.YAxes.Count - 1; j >= 1; j--)
                {
                    var found = false;
                    for (int n = 0; n < Signals.Count; n++)
                    {
                        if (xy.YAxes[j].Tag != null && xy.YAxes[j].Tag.ToString() == Signals[n].YAxisKey)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found == false && xy.YAxes[j].Title.Text != "MarginAxis")
                        xy.YAxes.RemoveAt(j);
                }
            }
            catch (Exception e) { Controller.LogError("Error in Plotwindow removeAxes :" + e.Message); }
        }

        /// <summary>
        /// Stores the layout clusters and empties Signals and the series first, so the following
        /// removeAxes finds no matching key and drops every axis after index 0 except MarginAxis.
        /// </summary>
        public void setDataFromLayout(List<ClusterForXML> data)
        {
            MemClusters = data;
            Signals.Clear();
            xy.PointLineSeries.Clear();
            removeAxes();
        }

        /// <summary>
        /// Picks a random public static property of Brushes through reflection and retries while
        /// the result equals Transparent or Black; the properties read are brushes, so the cast
        /// holds.
        /// </summary>
        public System.Windows.Media.Brush getRandomColor()
        {
            System.Windows.Media.Brush color = System.Windows.Media.Brushes.Transparent;
            Type brushesType = typeof(System.Windows.Media.Brushes);
            PropertyInfo[] properties = brushesType.GetProperties();
            while (color == System.Windows.Media.Brushes.Transparent || color == System.Windows.Media.Brushes.Black)
            {
                int random = RandomNumber.Next(properties.Length);
                color = (System.Windows.Media.Brush)properties[random].GetValue(null, null);
            }

            return color;
        }

        /// <summary>
        /// Returns the first palette brush that no cluster's DisplayColor uses and that stands out
        /// from the chart background; used and low-contrast brushes are both skipped, and if none
        /// qualifies getRandomColor supplies one.
        /// </summary>
        public System.Windows.Media.Brush getColor()
        {
            System.Windows.Media.BrushConverter myBrushConverter = new System.Windows.Media.BrushConverter();
            System.Windows.Media.Brush color = System.Windows.Media.Brushes.Transparent;

            System.Windows.Media.Brush[] brushes = new System.Windows.Media.Brush[]{((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFFFFFF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFF3333")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF00FF00")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFFFF00")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF00FFFF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF9999FF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFFFFCC")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFCCFFFF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFF8080")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFCCCCFF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFF00FF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFFFF00")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF00FFFF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF00CCFF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFCCFFFF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFCCFFCC")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFFFF99")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF99CCFF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFF99CC")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFCC99FF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFFCC99")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF3366FF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF33CCCC")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF99CC00")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFFCC00")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFF9900")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFFF6600")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF000000")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF0000FF")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF3A812C")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFDB0000")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FF636363")),
            ((System.Windows.Media.Brush)myBrushConverter.ConvertFromString("#FFAD008E"))

        };


            for (int i = 0; i < brushes.Count(); i++)
            {
                bool usedColor = false;
                for (int j = 0; j < Signals.Count; j++)
                {
                    if (Signals[j] == null) continue;
                    // Brushes are compared by their string form, so a cluster whose brush prints
                    // the same color text counts as using it, whatever the instance.
                    if (brushes[i].ToString() == Signals[j].DisplayColor.ToString())
                    {
                        usedColor = true;
                        break;
                    }
                }
                if (usedColor == false)
                {
                    //chack for visibility
                    var bgColor = (Color)Application.Current.FindResource("Chart_GraphBackground_Color");
                    color = brushes[i];
                    // Each brightness is (299 R + 587 G + 114 B) / 1000 in integer arithmetic on a
                    // 0 to 255 scale. A color of brightness 200 on a background of 30 differs by
                    // 170 and is accepted; 90 on 30 differs by 60 and is rejected.
                    var somethingItsAnyway = Math.Abs((((299 * ((color as SolidColorBrush).Color).R) + (587 * ((color as SolidColorBrush).Color).G) + (114 * ((color as SolidColorBrush).Color).B)) / 1000) - (((299 * bgColor.R) + (587 * bgColor.G) + (114 * bgColor.B))) / 1000);
                    if (somethingItsAnyway > 125)
                    {
                        break;
                    }
                    else
                    {
                        // A rejected brush resets color to Transparent so the fallback check below
                        // sees that nothing was chosen yet.
                        color = System.Windows.Media.Brushes.Transparent;
                    }
                }
            }

            if (color == System.Windows.Media.Brushes.Transparent)
                color = getRandomColor();

            return color;

        }

        /// <summary>
        /// Shows a Y axis when at least one visible cluster on its key has ShowYAxis set or is
        /// selected in the legend while selected-signal axes are enabled, and hides it otherwise.
        /// An axis without a Tag matches clusters whose YAxisKey is empty.
        /// </summary>
        public void ApplyAxisVisibilityies()
        {
            foreach (var yAxis in YAxes)
            {
                var hideAxis = false;
                foreach (var signal in Signals)
                {
                    if (signal.YAxisKey == (yAxis.Tag?.ToString() ?? ""))
                    {
                        if (signal.Visibility)
                        {
                            bool TierInPlotEnabled = false;
                            // ShowSelectedSignalsYAxes is tri-state; DEFAULT and any other value
                            // fall back to Default_ShowSelectedSignalsYAxes.
                            switch (ShowSelectedSignalsYAxes)
                            {
                                case BoolState.TRUE:
                                    TierInPlotEnabled = true;
                                    break;

                                case BoolState.FALSE:
                                    TierInPlotEnabled = false;
                                    break;

                                case BoolState.DEFAULT:
                                default:
                                    TierInPlotEnabled = Default_ShowSelectedSignalsYAxes;
                                    break;
                            }

                            // hideAxis set here means the axis will be shown; the first qualifying
                            // cluster ends the search over Signals.
                            if (signal.ShowYAxis || (Legend.SelectedItems.Contains(signal) & TierInPlotEnabled))
                                hideAxis = true;
                        }
                    }
                    if (hideAxis)
                    {
                        break;
                    }
                }

                if (hideAxis)
                {
                    // Visible and MouseInteraction are written only when the visibility actually
                    // changes.
                    if (!yAxis.Visible)
                    {
                        yAxis.Visible = true;
                        yAxis.MouseInteraction = true;
                    }
                }
                else
                {
                    if (yAxis.Visible)
                    {
                        yAxis.Visible = false;
                        yAxis.MouseInteraction = false;
                    }
                }
            }
            // The margin is flagged for recalculation on every call, and the default grid
            // visibilities are applied after the axes are settled.
            MarginNeedsUpdate = true;
            ApplyDefaultGridVisibilities();
        }
    }
}
