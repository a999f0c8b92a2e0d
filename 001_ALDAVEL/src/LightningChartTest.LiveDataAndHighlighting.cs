/*
 * Keeps a chart of signal clusters in step with live data and with the set of active layers, and
 * drives the legend's optional columns and the flashing of selected series. On each call for a CAN
 * layer, UpdateLiveData loads the layer's signal into its cluster slot if needed, then adds new
 * points to the matching chart series or plots the signal if no series exists yet.
 * ActiveLayerInfoCollectionChanged removes or replots series when a layer leaves or joins
 * model.ActiveLayerInfo. Every cluster's Signals array is indexed by position in
 * model.ActiveLayerInfo. A series is matched by its title (the signal name) and its Tag (the layer
 * number as text). GraphHighlighting runs on HighlightTimer and changes the alpha and width of
 * series chosen in the legend.
 */
using ALDAVEL.Custom_Windows;
using ALDAVEL.LIVE_Data.Live_Data_Models;
using ALDAVEL.Objects;
using Arction.Wpf.SemibindableCharting;
using HDF.PInvoke;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using Xceed.Wpf.AvalonDock.Controls;
using System.Linq.Expressions;
using ALDAVEL.custom_Controls;
using Arction.Wpf.SemibindableCharting.Annotations;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Drawing;
using System.Windows.Threading;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using Arction.Wpf.SemibindableCharting.Titles;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;
using Check_Box = System.Windows.Controls.CheckBox;
using Color = System.Windows.Media.Color;
using Process = System.Diagnostics.Process;
using Mouse = System.Windows.Input.Mouse;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;

namespace ALDAVEL
{
    /// <summary>
    /// Interaction logic for LightningChartTest.xaml
    /// </summary>
    public partial class LightningChartTest : UserControl
    {
        /// <summary>
        /// Method called on TimerTick to update the plotted data 
        /// </summary>
        public void UpdateLiveData(int LayerNumber)
        {
            // A hidden control skips the update entirely, so nothing is loaded or plotted while it
            // is not shown.
            if (!this.IsVisible) return;

            // LayerNumber is 1-based, so layer 3 reads LayerInfos[2]; this lookup sits outside the
            // try block below.
            LayerInfo LAYER = model.LayerInfos[LayerNumber - 1];
            if (LAYER == null) return;
            if (!LAYER.IsActive) return;
            // Only CAN layers get live plotting; any other structure type returns at once.
            switch (LAYER.StructureType)
            {
                case Model.StructureTypes.CAN:
                    try
                    {
                        foreach (var cluster in Signals)
                        {
                            // Clusters are skipped if they are virtual channels, are not defined
                            // by this layer, or have no per-layer signal array yet.
                            if (cluster.IsVirtualChannel) continue;
                            if (LAYER.SignalDefinitions.Where(x => x.ID == cluster.ID).Count() == 0) continue;
                            if (cluster.Signals == null) continue;

                            // The slot is the layer's position among active layers, not
                            // LayerNumber - 1; with active layers 2 and 5, layer 5 uses slot 1.
                            int index = model.ActiveLayerInfo.IndexOf(LAYER);

                            // The layer's signal is loaded only the first time; later ticks reuse
                            // it and only append new values.
                            if (cluster.Signals[index] == null)
                            {
                                cluster.Signals[index] = LAYER.LoadSignalFromLayer(cluster.ID);

                                if (cluster.Signals[index] != null)
                                {
                                    // With more than one active layer and KeepSignalColors off,
                                    // each layer gets its own colour so the same signal from
                                    // different layers can be told apart; otherwise the cluster's
                                    // display colour is used.
                                    if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                                    {
                                        cluster.Signals[index].Color = Controller.getLayerColor(LayerNumber);
                                        cluster.Signals[index].DisplayColor = cluster.Signals[index].Color;
                                    }
                                    else
                                    {
                                        cluster.Signals[index].Color = cluster.DisplayColor;
                                        cluster.Signals[index].DisplayColor = cluster.DisplayColor;
                                    }
                                }
                            }

                            // Loading can yield no signal, in which case there is nothing to plot
                            // for this cluster.
                            if (cluster.Signals[index] == null) continue;

                            // cursignal is the layer's live container, whose Values and TimeStamps
                            // grow between calls.
                            BasicSignalContainer cursignal = (BasicSignalContainer)LAYER.SignalDefinitions.Where(x => x.ID == cluster.ID).FirstOrDefault();

                            if (cursignal != null)
                            {
                                // A change in value count is the only trigger for redrawing, so a
                                // tick with no new samples does no chart work.
                                if (cluster.Signals[index].Values.Count() != cursignal.Values.Count)
                                {
                                    // osize is the last index of the values held before this
                                    // update, e.g. 100 old values give 99, and it is handed to the
                                    // point builders below.
                                    int osize = cluster.Signals[index].Values.Count() - 1;

                                    // The cluster slot gets a fresh array copy of the live values,
                                    // so later growth of the container does not change it until
                                    // the next update.
                                    cluster.Signals[index].Values = cursignal.Values.ToArray();
                                    LCon.SetSignals(Signals);
                                    // find the series
                                    PointLineSeries series = (from PointLineSeries x in xy.PointLineSeries where x.Title.Text == cluster.name && x.Tag.ToString() == (LAYER.Number.ToString() ?? "") select x).FirstOrDefault();
                                    // The series searched for is the one whose title equals the
                                    // cluster name and whose Tag equals this layer's number.
                                    if (cursignal != null && series != null)
                                    {
                                        // Stair-step drawing applies when the cluster asks for it,
                                        // or when the cluster uses DEFAULT and the model default
                                        // is stair-step.
                                        bool stairstep = cluster.SeriesType == SeriesTypes.StairStep ||
                                                         (cluster.SeriesType == SeriesTypes.DEFAULT &&
                                                          model.DefaultSeriesType == SeriesTypes.StairStep);

                                        // The chart update is wrapped in BeginUpdate and EndUpdate
                                        // so the added points are drawn in one batch.
                                        _chart.BeginUpdate();
                                        if (!stairstep)
                                        {
                                            SeriesPoint[] points = model.CreateStraightLine_PointArray(osize, cursignal.TimeStamps.ToArray(), cursignal.Values.ToArray(), LAYER);
                                            series.AddPoints(points, true);
                                        }
                                        else
                                        {
                                            SeriesPoint[] points = model.CreateStairStep_PointArray(osize, cursignal.TimeStamps.ToArray(), cursignal.Values.ToArray(), LAYER);
                                            series.AddPoints(points, true);
                                        }
                                        _chart.EndUpdate();
                                    }
                                    else if (cursignal != null && series == null)
                                    {
                                        // With no series yet for this cluster and layer, the whole
                                        // signal is plotted and the legend refreshed so the new
                                        // entry appears.
                                        PlotSignal(cluster.Signals[index], cluster.SeriesType);
                                        Legend.Items.Refresh();
                                    }
                                }
                            }
                            else
                            {
                                // This branch looks up the series by name alone, without checking
                                // the layer Tag, and clears its points.
                                PointLineSeries series = (from PointLineSeries x in xy.PointLineSeries where x.Title.Text == cluster.name select x).FirstOrDefault();
                                if (series != null)
                                {
                                    series.Points = null;
                                }
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception is written to the console and ends the loop, so clusters
                        // after the failing one are not updated on this tick.
                        Console.WriteLine("Exception in LC-Test UpdateLiveData :\n" + ex.Message);
                    }
                    break;
                // Non-CAN layers end here without touching the chart.
                default:
                    return;
            }
        }

        //collection changed
        void ActiveLayerInfoCollectionChanged(object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Removal is checked first and reads only the first removed item.
            if (e.OldItems != null)
            {
                LayerInfo REMOVING_LAYER = e.OldItems[0] as LayerInfo;
                // The loop runs backwards so that RemoveAt does not shift series that have not yet
                // been checked.
                for (int i = xy.PointLineSeries.Count - 1; i >= 0; i--)
                {
                    if (xy.PointLineSeries[i].Tag.ToString() == REMOVING_LAYER.Number.ToString())
                        xy.PointLineSeries.RemoveAt(i);
                }

                // Each cluster is replaced by its refitted version and its signal properties are
                // updated, to match the smaller layer list.
                for (int i = 0; i < Signals.Count; i++)
                {
                    Signals[i] = TransformLegendClusterToFit(Signals[i]);
                    UpdateMySignalProperties(Signals[i]);
                }

                // Once fewer than two layers remain, the per-layer colouring from UpdateLiveData
                // no longer applies, so every signal goes back to its cluster's display colour.
                if (model.ActiveLayerInfo.Count < 2)
                {
                    foreach (var cluster in Signals)
                    {
                        foreach (var signal in cluster.Signals)
                            if (signal != null)
                                signal.DisplayColor = cluster.DisplayColor;
                    }
                }
            }
            else if (e.NewItems != null)
            {
                // When a layer is added, each cluster is refitted, every loaded signal is plotted,
                // and the cluster's filter is reapplied.
                for (int j = 0; j < Signals.Count; j++)
                {
                    Signals[j] = TransformLegendClusterToFit(Signals[j]);
                    UpdateMySignalProperties(Signals[j]);

                    foreach (MySignal signal in Signals[j].Signals)
                    {
                        if (signal != null) PlotSignal(signal, Signals[j].SeriesType);
                    }

                    FilterChanged(Signals[j]);
                }
            }

            // Both the add and the remove paths finish by rechecking the X range, syncing graph
            // parameters and updating file boundaries.
            CheckXRange();
            SynchGraphParameter();
            ManageFileBoundaries();
        }

        //Button to select signals
        private void SelectSignals_Click(object sender, RoutedEventArgs e)
        {
            // tmp holds the IDs of the clusters shown now and is handed to the dialog.
            List<string> tmp = new List<string>();
            foreach (SignalCluster x in Signals)
                tmp.Add(x.ID);

            // clusterIds is a separate list, so the removal pass below works from the IDs captured
            // before the dialog opened, whatever the dialog does with tmp.
            List<string> clusterIds = new List<string>();
            clusterIds.AddRange(tmp);
                
            SignalSelectionWindow window = new SignalSelectionWindow
            {
                Owner = model.mainWindow,
            };
            List<SignalDefinition> clusters = window.ShowDialog(model, tmp);

            // Signals are added or removed only when the dialog is confirmed.
            if (window.DialogResult == true)
            {
                foreach (SignalDefinition x in clusters)
                {
                    // Virtual channels are added by name; other signals are added by looking up
                    // their cluster from the ID.
                    if (!x.IsVirtualChannel)
                        AddMySignal(model.controller.GetClusterFromID(x.ID));
                    else
                        AddVC(x.Name);
                }

                // Any earlier ID that is missing from the returned selection is removed; with A
                // and B shown and B and C chosen, C is added above and A is removed here.
                foreach (var id in clusterIds)
                {
                    if (Signals.Count > 0)
                    {
                        List<string> list = clusters.Select(x => x.ID).ToList();

                        if (!list.Contains(id))
                        {
                            var criteria = Signals.Where(y => y.ID == id).FirstOrDefault();
                            if (criteria != null)
                                this.removeCluster(criteria);
                        }
                    }
                }
            }
        }

        //include min column in the legend
        public void MinColumnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's IsChecked flag holds the column's state, so each click toggles the
            // column in or out.
            if (!(sender as MenuItem).IsChecked)
            {
                LegendAddHeader("Min.");
                (sender as MenuItem).IsChecked = true;
            }
            else
            {
                for (int i = 0; i < (Legend.View as GridView).Columns.Count; i++)
                {
                    // The header text must match the "Min." passed to LegendAddHeader exactly;
                    // only the first matching column is removed.
                    if ((Legend.View as GridView).Columns[i].Header.ToString() == "Min.")
                    {
                        (Legend.View as GridView).Columns.RemoveAt(i);
                        break;
                    }
                }
                (sender as MenuItem).IsChecked = false;
            }
            // The legend is resized after either change, because its width depends on the visible
            // columns.
            AutoSetLegendSize();
        }

        //include delta column in the legend
        public void DeltaColumnAdd_Click(object sender, RoutedEventArgs e)
        {
            // This toggles the "Delta" column in the same way as the Min. column.
            if (!(sender as MenuItem).IsChecked)
            {
                LegendAddHeader("Delta");
                (sender as MenuItem).IsChecked = true;
            }
            else
            {
                for (int i = 0; i < (Legend.View as GridView).Columns.Count; i++)
                {
                    // Only the first column headed "Delta" is removed.
                    if ((Legend.View as GridView).Columns[i].Header.ToString() == "Delta")
                    {
                        (Legend.View as GridView).Columns.RemoveAt(i);
                        break;
                    }
                }
                (sender as MenuItem).IsChecked = false;
            }
            AutoSetLegendSize();
        }

        //include max column in the legend
        public void MaxColumnAdd_Click(object sender, RoutedEventArgs e)
        {
            // This toggles the "Max." column in the same way.
            if (!(sender as MenuItem).IsChecked)
            {
                LegendAddHeader("Max.");
                (sender as MenuItem).IsChecked = true;
            }
            else
            {
                for (int i = 0; i < (Legend.View as GridView).Columns.Count; i++)
                {
                    if ((Legend.View as GridView).Columns[i].Header.ToString() == "Max.")
                    {
                        (Legend.View as GridView).Columns.RemoveAt(i);
                        break;
                    }
                }
                (sender as MenuItem).IsChecked = false;
            }
            AutoSetLegendSize();
        }

        //include average column on the Legend
        public void AverageColumnAdd_Click(object sender, RoutedEventArgs e)
        {
            // This toggles the "Average" column in the same way.
            if (!(sender as MenuItem).IsChecked)
            {
                LegendAddHeader("Average");
                (sender as MenuItem).IsChecked = true;
            }
            else
            {
                for (int i = 0; i < (Legend.View as GridView).Columns.Count; i++)
                {
                    if ((Legend.View as GridView).Columns[i].Header.ToString() == "Average")
                    {
                        (Legend.View as GridView).Columns.RemoveAt(i);
                        break;
                    }
                }
                (sender as MenuItem).IsChecked = false;
            }
            AutoSetLegendSize();
        }

        /// <summary>
        /// This is the tick handler for HighlightTimer, and each mode also sets the timer interval
        /// used for the following ticks.
        /// </summary>
        public void GraphHighlighting(Object sender, EventArgs e)
        {
            switch (model.HighlightType)
            {
                case "Blink":
                    {
                        // Blink ticks every 0.5 s.
                        this.HighlightTimer.Interval = TimeSpan.FromSeconds(((double)500 / 1000));
                        // For each active layer slot i and each selected cluster, the code looks
                        // for the series whose title is that cluster's slot-i signal name and
                        // whose Tag is that layer's number.
                        for (int i = 0; i < model.ActiveLayerInfo.Count; i++)
                        {
                            for (int j = 0; j < Legend.SelectedItems.Count; j++)
                            {
                                for (int x = 0; x < xy.PointLineSeries.Count; x++)
                                {
                                    if ((Legend.SelectedItems[j] as SignalCluster).Signals.Count() - 1 >= i)
                                        if ((Legend.SelectedItems[j] as SignalCluster).Signals[i] != null)
                                            if (((Legend.SelectedItems[j] as SignalCluster).Signals[i].Name.Equals(xy.PointLineSeries[x].Title.Text)) &&
                                                model.ActiveLayerInfo[i].Number.ToString().Equals(xy.PointLineSeries[x].Tag.ToString()))
                                            {
                                                // Alpha switches between fully opaque and
                                                // model.BrightnessMin; with a minimum of 60 it goes
                                                // 255, 60, 255 on successive ticks.
                                                if (xy.PointLineSeries[x].LineStyle.Color.A <= model.BrightnessMin)
                                                {
                                                    this.SetSeriesColor(xy.PointLineSeries[x], Color.FromArgb(255, xy.PointLineSeries[x].LineStyle.Color.R, xy.PointLineSeries[x].LineStyle.Color.G, xy.PointLineSeries[x].LineStyle.Color.B));
                                                }
                                                else
                                                {
                                                    this.SetSeriesColor(xy.PointLineSeries[x], Color.FromArgb((byte)model.BrightnessMin, xy.PointLineSeries[x].LineStyle.Color.R, xy.PointLineSeries[x].LineStyle.Color.G, xy.PointLineSeries[x].LineStyle.Color.B));
                                                }
                                            }
                                }
                            }
                        }
                        break;
                    }
                case "Pulse":
                    {
                        // Pulse ticks every 0.15 s, making a smoother animation than Blink.
                        this.HighlightTimer.Interval = TimeSpan.FromSeconds(((double)150 / 1000));
                        for (int i = 0; i < model.ActiveLayerInfo.Count; i++)
                        {
                            for (int j = 0; j < Legend.SelectedItems.Count; j++)
                            {
                                for (int x = 0; x < xy.PointLineSeries.Count; x++)
                                {
                                    if ((Legend.SelectedItems[j] as SignalCluster).Signals.Count() - 1 >= i)
                                        if ((Legend.SelectedItems[j] as SignalCluster).Signals[i] != null)
                                            if (((Legend.SelectedItems[j] as SignalCluster).Signals[i].Name.Equals(xy.PointLineSeries[x].Title.Text)) &&
                                                model.ActiveLayerInfo[i].Number.ToString().Equals(xy.PointLineSeries[x].Tag.ToString()))
                                            {
                                                // HighlightFlag sets the direction: full opacity
                                                // starts a fade, and reaching the minimum starts a
                                                // brighten. Between the two limits the flag keeps
                                                // its last value. It is a single field shared by all
                                                // highlighted series, so the direction can carry
                                                // over from the previously handled series.
                                                if (xy.PointLineSeries[x].LineStyle.Color.A == 255)
                                                {
                                                    HighlightFlag = false;
                                                }
                                                else if (xy.PointLineSeries[x].LineStyle.Color.A <= model.BrightnessMin)
                                                {
                                                    HighlightFlag = true;
                                                }

                                                if (HighlightFlag)
                                                {
                                                    // When brightening, width grows by 0.3 per tick
                                                    // while it is at most 2.7, so it stops at about 3.0.
                                                    if (xy.PointLineSeries[x].LineStyle.Width <= 2.7)
                                                        xy.PointLineSeries[x].LineStyle.Width += (float)0.3;


                                                    // Alpha rises by 20 per tick, capped at 255; from a
                                                    // minimum of 60 it reaches 240 after nine ticks and
                                                    // 255 on the tenth.
                                                    int alpha = xy.PointLineSeries[x].LineStyle.Color.A + 20;
                                                    if (alpha > 255)
                                                        alpha = 255;
                                                    this.SetSeriesColor(xy.PointLineSeries[x], Color.FromArgb((byte)alpha, xy.PointLineSeries[x].LineStyle.Color.R, xy.PointLineSeries[x].LineStyle.Color.G, xy.PointLineSeries[x].LineStyle.Color.B));
                                                }
                                                else
                                                {
                                                    // When fading, width shrinks by 0.3 per tick while
                                                    // it is at least 1.3, so it stops at about 1.0.
                                                    if (xy.PointLineSeries[x].LineStyle.Width >= 1.3)
                                                        xy.PointLineSeries[x].LineStyle.Width -= (float)0.3;


                                                    // Alpha falls by 20 per tick but never below
                                                    // model.BrightnessMin, which also sets the point
                                                    // where the flag turns back to brightening.
                                                    int alpha = xy.PointLineSeries[x].LineStyle.Color.A - 20;
                                                    if (alpha < model.BrightnessMin)
                                                        alpha = model.BrightnessMin;
                                                    this.SetSeriesColor(xy.PointLineSeries[x], Color.FromArgb((byte)alpha, xy.PointLineSeries[x].LineStyle.Color.R, xy.PointLineSeries[x].LineStyle.Color.G, xy.PointLineSeries[x].LineStyle.Color.B));
                                                }
                                            }
                                }
                            }
                        }
                        break;
                    }
                // Any other highlight type leaves series colours and widths as they are.
                default:
                    return;
            }
        }

        public void LegendBoxKeyDownEvent(object s, System.Windows.Input.KeyEventArgs e)
        {
        }
    }
}
