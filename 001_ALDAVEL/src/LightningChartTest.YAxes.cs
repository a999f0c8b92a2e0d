/*
 * Builds and styles the chart's Y axes and restyles line series when the legend selection changes.
 * Both CreateYAxis overloads make a new axis, attach cursor and context-menu handlers through
 * SetYAxisMouseFunctions, attach range clamping through SetYAxisEvents, then set colour, tag and
 * ranges through SetYAxisParameters. The context menu edits the shared grid states
 * DefaultGridVisibility_Y and ShowCustomGrid and the clusters tied to the clicked axis by key.
 * LegendSelectionChanged dims or emphasises series by matching legend cluster signal names against
 * series titles. RefreshAll rebuilds every series by copying the legend clusters, calling Reset,
 * re-adding the copies and then calling SynchGraphParameter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Arction.Wpf.SemibindableCharting;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Controls;
using System.Collections.ObjectModel;
using Arction.Wpf.SemibindableCharting.Series3D;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using Arction.Wpf.SemibindableCharting.Axes;
using System.Windows.Media.Media3D;

namespace ALDAVEL
{
    /// <summary>
    /// Interaction logic for LightningChartTest.xaml
    /// </summary>
    /// 
    public partial class LightningChartTest : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Does nothing while LCon.IsReordering is true. Otherwise it applies axis visibility
        /// first, then restyles series by model.HighlightType, then reapplies grid visibility. In
        /// every mode each series goes to width 1 and keeps its RGB. Alpha becomes 150 when any
        /// legend item is selected and 255 when none is. If HighlightType matches no case, only the
        /// two visibility calls run.
        /// </summary>
        private void LegendSelectionChanged()
        {
            if (LCon.IsReordering) return;
            int j;
            ApplyAxisVisibilityies();
            switch (model.HighlightType)
            {
                case "Highlight":
                    for (j = 0; j < xy.PointLineSeries.Count; ++j)
                    {
                        xy.PointLineSeries[j].LineStyle.Width = 1;
                        if (Legend.SelectedItems.Count > 0) SetSeriesColor(xy.PointLineSeries[j],
                            Color.FromArgb(150, xy.PointLineSeries[j].LineStyle.Color.R, xy.PointLineSeries[j].LineStyle.Color.G, xy.PointLineSeries[j].LineStyle.Color.B));
                        else SetSeriesColor(xy.PointLineSeries[j],
                            Color.FromArgb(255, xy.PointLineSeries[j].LineStyle.Color.R, xy.PointLineSeries[j].LineStyle.Color.G, xy.PointLineSeries[j].LineStyle.Color.B));
                    }
                    // Highlight mode: i is a position in the active layer list and indexes each
                    // selected cluster's Signals. The bounds and null checks skip clusters with
                    // fewer signals, e.g. a cluster with 2 signals under 3 active layers is
                    // skipped at i = 2. A series whose title equals that signal's name goes back
                    // to alpha 255 at width 3, so it stands out against the dimmed rest.
                    for (int i = 0; i < model.ActiveLayerInfo.Count; ++i)
                    {
                        for (int c = 0; c < Legend.SelectedItems.Count; ++c)
                        {
                            for (j = 0; j < xy.PointLineSeries.Count; ++j)
                            {
                                if (((Legend.SelectedItems[c] as SignalCluster).Signals.Count() - 1 >= i) && ((Legend.SelectedItems[c] as SignalCluster).Signals[i] != null) && (Legend.SelectedItems[c] as SignalCluster).Signals[i].Name.Equals(xy.PointLineSeries[j].Title.Text))
                                {
                                    SetSeriesColor(xy.PointLineSeries[j], Color.FromArgb(255, xy.PointLineSeries[j].LineStyle.Color.R, xy.PointLineSeries[j].LineStyle.Color.G, xy.PointLineSeries[j].LineStyle.Color.B));
                                    xy.PointLineSeries[j].LineStyle.Width = 3;
                                }
                            }
                        }
                    }
                    break;
                // Blink and Pulse run the same code here. They only dim the series and start or
                // stop HighlightTimer; the matching series are not given width 3 as in Highlight
                // mode.
                case "Blink":
                    for (j = 0; j < xy.PointLineSeries.Count; ++j)
                    {
                        xy.PointLineSeries[j].LineStyle.Width = 1;
                        if (Legend.SelectedItems.Count > 0) SetSeriesColor(xy.PointLineSeries[j], Color.FromArgb(150, xy.PointLineSeries[j].LineStyle.Color.R, xy.PointLineSeries[j].LineStyle.Color.G, xy.PointLineSeries[j].LineStyle.Color.B));
                        else SetSeriesColor(xy.PointLineSeries[j], Color.FromArgb(255, xy.PointLineSeries[j].LineStyle.Color.R, xy.PointLineSeries[j].LineStyle.Color.G, xy.PointLineSeries[j].LineStyle.Color.B));
                    }
                    // The timer runs only while something is selected, so clearing the selection
                    // stops it.
                    if (Legend.SelectedItems.Count > 0) HighlightTimer.Start();
                    else HighlightTimer.Stop();
                    break;
                case "Pulse":
                    for (j = 0; j < xy.PointLineSeries.Count; ++j)
                    {
                        xy.PointLineSeries[j].LineStyle.Width = 1;
                        if (Legend.SelectedItems.Count > 0) SetSeriesColor(xy.PointLineSeries[j], Color.FromArgb(150, xy.PointLineSeries[j].LineStyle.Color.R, xy.PointLineSeries[j].LineStyle.Color.G, xy.PointLineSeries[j].LineStyle.Color.B));
                        else SetSeriesColor(xy.PointLineSeries[j], Color.FromArgb(255, xy.PointLineSeries[j].LineStyle.Color.R, xy.PointLineSeries[j].LineStyle.Color.G, xy.PointLineSeries[j].LineStyle.Color.B));
                    }
                    if (Legend.SelectedItems.Count > 0) HighlightTimer.Start();
                    else HighlightTimer.Stop();
                    break;
            }
            ApplyDefaultGridVisibilities();
        }

        #region events

        /// <summary>
        /// Toggles OffsetMode. VDOffsetMode is set to true only when OffsetMode was false before
        /// the toggle; switching off leaves it as it was. The change is then flagged for the first
        /// active layer. Layer numbers are treated as 1-based, so layer 1 maps to
        /// isV2DOffsetChanged[0]. ActiveLayerInfo must not be empty.
        /// </summary>
        public void SetV2DOffsetByHand()
        {
            if (!OffsetMode) VDOffsetMode = true;
            if (!OffsetMode)
            {
                OffsetMode = true;
            }
            else
            {
                OffsetMode = false;
            }
            int layer = model.ActiveLayerInfo[0].Number;
            model.isV2DOffsetChanged[layer - 1] = true;

        }

        /// <summary>
        /// The legend clusters are copied through TransformLegendClusterToFit before Reset runs.
        /// The re-add loop then reads only OldCollection and does not depend on what Reset leaves
        /// in Legend.Items. SynchGraphParameter runs last, after every cluster has been added back.
        /// </summary>
        public void RefreshAll()
        {
            ObservableCollection<SignalCluster> OldCollection = new ObservableCollection<SignalCluster>();
            for (int i = 0; i < Legend.Items.Count; i++)
            {
                OldCollection.Add(TransformLegendClusterToFit(Legend.Items[i] as SignalCluster));
            }
            Reset();
            for (int i = 0; i < OldCollection.Count; i++)
            {
                AddMySignal(OldCollection[i]);
            }

            SynchGraphParameter();
        }

        /// <summary>
        /// Builds an axis for a single signal. The fallback colour is opaque ARGB (255, 77, 206,
        /// 255). Both the visible range and the revert range are set to the signal's absolute
        /// minimum and maximum. AutoDistribute becomes RangeRevertEnabled, which turns off the
        /// clamping in SetYAxisEvents.
        /// </summary>
        private Arction.Wpf.SemibindableCharting.Axes.AxisY CreateYAxis(MySignal signal)
        {
            Arction.Wpf.SemibindableCharting.Axes.AxisY yAxisR = new Arction.Wpf.SemibindableCharting.Axes.AxisY();
            SetYAxisMouseFunctions(yAxisR);
            SetYAxisEvents(yAxisR);

            Color color = Color.FromArgb(255, 77, 206, 255);
            // Any colour other than the Transparent brush is cast to SolidColorBrush, so other
            // brush types throw InvalidCastException here.
            if (!signal.Color.Equals(Brushes.Transparent)) color = ((SolidColorBrush)signal.Color).Color;
            double min = signal.AbsoluteMinimum;
            double max = signal.AbsoluteMaximum;
            double rMin = signal.AbsoluteMinimum;
            double rMax = signal.AbsoluteMaximum;
            SetYAxisParameters(yAxisR, signal.Name, signal.YAxisKey, color, signal.AutoDistribute, min, max, rMin, rMax);
            return yAxisR;
        }

        /// <summary>
        /// The handlers capture the axis, so each axis gets its own closures. Hovering shows a hand
        /// cursor and leaving restores the arrow. A right-button press builds a fresh context menu
        /// every time, so its check marks always show the current grid states.
        /// </summary>
        private void SetYAxisMouseFunctions(Arction.Wpf.SemibindableCharting.Axes.AxisY axis)
        {
            axis.MouseOverOn += delegate (object se, MouseEventArgs ev)
            {
                _chart.Cursor = System.Windows.Input.Cursors.Hand;
            };
            axis.MouseOverOff += delegate (object se, MouseEventArgs ev)
            {
                _chart.Cursor = System.Windows.Input.Cursors.Arrow;
            };
            axis.MouseDown += delegate (object s, MouseEventArgs e)
            {
                // Only Alt held on its own suppresses the menu; combinations such as Ctrl+Alt
                // still open it.
                if (e.RightButton == MouseButtonState.Pressed && Keyboard.Modifiers != ModifierKeys.Alt)
                {
                    ContextMenu contextMenu = new ContextMenu();
                    contextMenu.Style = this.FindResource(typeof(ContextMenu)) as System.Windows.Style;
                    contextMenu.Padding = new Thickness(0);

                    //MenuItems
                    MenuItem DistributionMenuItem = CreateDefaultContextMenuItem("Set Distribution");
                    // Saves the current visible range as the revert range. It then writes each
                    // cluster's absolute range on this axis as whole percentages of that range.
                    // Example: axis 0..200 and cluster 50..150 give 50/200*100 = 25 and
                    // 150/200*100 = 75, so "25-75". The int cast truncates, so 33.9 becomes 33.
                    DistributionMenuItem.Click += delegate (object sender, RoutedEventArgs eArgs)
                    {
                        double min = axis.Minimum;
                        double max = axis.Maximum;
                        double delta = max - min;
                        axis.RangeRevertMinimum = min;
                        axis.RangeRevertMaximum = max;
                        foreach (SignalCluster clust in Signals)
                        {
                            // A cluster belongs to this axis when the index that getYAxisIndex
                            // finds for its key equals this axis's position in xy.YAxes.
                            if (getYAxisIndex(clust.YAxisKey) == xy.YAxes.IndexOf(axis))
                            {
                                double SignalMin = clust.AbsoluteMinValue - min;
                                double SignalMax = clust.AbsoluteMaxValue - min;
                                string newDistribution = ((int)(SignalMin / delta * 100)).ToString() + "-" + ((int)(SignalMax / delta * 100)).ToString();
                                clust.Distribution = newDistribution;
                            }
                        }
                    };

                    MenuItem HideMenuItem = CreateDefaultContextMenuItem("Hide");
                    // Clusters are matched by comparing the axis Tag, set from the YAxisKey in
                    // SetYAxisParameters, with each cluster's YAxisKey. Matching clusters get
                    // ShowYAxis = false. The axis is hidden and stops taking mouse input, and
                    // margins are recomputed only when plot widths are linked.
                    HideMenuItem.Click += delegate (object sender, RoutedEventArgs eArgs)
                    {
                        foreach (SignalCluster clust in Signals)
                        {
                            if (axis.Tag.ToString() == clust.YAxisKey) clust.ShowYAxis = false;
                        }
                        axis.Visible = false;
                        axis.MouseInteraction = false;
                        if (IsPlotWidthLinked) SetMarginWidth();
                    };
                    MenuItem DefaultGridMenuItem = CreateDefaultContextMenuItem("DefaultGrid");
                    MenuItem DefaultGridVisibility_Default = CreateDefaultContextMenuItem("Default");
                    MenuItem DefaultGridVisibility_True = CreateDefaultContextMenuItem("Show");
                    MenuItem DefaultGridVisibility_False = CreateDefaultContextMenuItem("Hide");

                    // The three items act as a radio group for the three-state
                    // DefaultGridVisibility_Y. Each click handler sets the state, refreshes all
                    // three check marks, then applies it with ApplyDefaultGridVisibilities. The
                    // state is a field, not per axis, so one choice affects every Y axis this
                    // method is attached to.
                    DefaultGridVisibility_Default.IsChecked = DefaultGridVisibility_Y == BoolState.DEFAULT;
                    DefaultGridVisibility_True.IsChecked = DefaultGridVisibility_Y == BoolState.TRUE;
                    DefaultGridVisibility_False.IsChecked = DefaultGridVisibility_Y == BoolState.FALSE;

                    DefaultGridVisibility_Default.Click += delegate (object sender, RoutedEventArgs eArgs)
                    {
                        DefaultGridVisibility_Y = BoolState.DEFAULT;
                        DefaultGridVisibility_Default.IsChecked = DefaultGridVisibility_Y == BoolState.DEFAULT;
                        DefaultGridVisibility_True.IsChecked = DefaultGridVisibility_Y == BoolState.TRUE;
                        DefaultGridVisibility_False.IsChecked = DefaultGridVisibility_Y == BoolState.FALSE;
                        ApplyDefaultGridVisibilities();
                    };
                    DefaultGridVisibility_True.Click += delegate (object sender, RoutedEventArgs eArgs)
                    {
                        DefaultGridVisibility_Y = BoolState.TRUE;
                        DefaultGridVisibility_Default.IsChecked = DefaultGridVisibility_Y == BoolState.DEFAULT;
                        DefaultGridVisibility_True.IsChecked = DefaultGridVisibility_Y == BoolState.TRUE;
                        DefaultGridVisibility_False.IsChecked = DefaultGridVisibility_Y == BoolState.FALSE;
                        ApplyDefaultGridVisibilities();
                    };
                    DefaultGridVisibility_False.Click += delegate (object sender, RoutedEventArgs eArgs)
                    {
                        DefaultGridVisibility_Y = BoolState.FALSE;
                        DefaultGridVisibility_Default.IsChecked = DefaultGridVisibility_Y == BoolState.DEFAULT;
                        DefaultGridVisibility_True.IsChecked = DefaultGridVisibility_Y == BoolState.TRUE;
                        DefaultGridVisibility_False.IsChecked = DefaultGridVisibility_Y == BoolState.FALSE;
                        ApplyDefaultGridVisibilities();
                    };

                    DefaultGridMenuItem.Items.Add(DefaultGridVisibility_Default);
                    DefaultGridMenuItem.Items.Add(DefaultGridVisibility_True);
                    DefaultGridMenuItem.Items.Add(DefaultGridVisibility_False);

                    MenuItem CustomGridMenuItem = CreateDefaultContextMenuItem("Custom Grid");
                    MenuItem CustomGridVisibility_Default = CreateDefaultContextMenuItem("Default");
                    MenuItem CustomGridVisibility_True = CreateDefaultContextMenuItem("Show");
                    MenuItem CustomGridVisibility_False = CreateDefaultContextMenuItem("Hide");

                    // Same three-state pattern as the default grid items, applied to
                    // ShowCustomGrid and also pushed through ApplyDefaultGridVisibilities.
                    CustomGridVisibility_Default.IsChecked = ShowCustomGrid == BoolState.DEFAULT;
                    CustomGridVisibility_True.IsChecked = ShowCustomGrid == BoolState.TRUE;
                    CustomGridVisibility_False.IsChecked = ShowCustomGrid == BoolState.FALSE;

                    CustomGridVisibility_Default.Click += delegate (object sender, RoutedEventArgs eArgs)
                    {
                        ShowCustomGrid = BoolState.DEFAULT;
                        CustomGridVisibility_Default.IsChecked = ShowCustomGrid == BoolState.DEFAULT;
                        CustomGridVisibility_True.IsChecked = ShowCustomGrid == BoolState.TRUE;
                        CustomGridVisibility_False.IsChecked = ShowCustomGrid == BoolState.FALSE;
                        ApplyDefaultGridVisibilities();
                    };
                    CustomGridVisibility_True.Click += delegate (object sender, RoutedEventArgs eArgs)
                    {
                        ShowCustomGrid = BoolState.TRUE;
                        CustomGridVisibility_Default.IsChecked = ShowCustomGrid == BoolState.DEFAULT;
                        CustomGridVisibility_True.IsChecked = ShowCustomGrid == BoolState.TRUE;
                        CustomGridVisibility_False.IsChecked = ShowCustomGrid == BoolState.FALSE;
                        ApplyDefaultGridVisibilities();
                    };
                    CustomGridVisibility_False.Click += delegate (object sender, RoutedEventArgs eArgs)
                    {
                        ShowCustomGrid = BoolState.FALSE;
                        CustomGridVisibility_Default.IsChecked = ShowCustomGrid == BoolState.DEFAULT;
                        CustomGridVisibility_True.IsChecked = ShowCustomGrid == BoolState.TRUE;
                        CustomGridVisibility_False.IsChecked = ShowCustomGrid == BoolState.FALSE;
                        ApplyDefaultGridVisibilities();
                    };

                    CustomGridMenuItem.Items.Add(CustomGridVisibility_Default);
                    CustomGridMenuItem.Items.Add(CustomGridVisibility_True);
                    CustomGridMenuItem.Items.Add(CustomGridVisibility_False);

                    contextMenu.Items.Add(DistributionMenuItem);
                    contextMenu.Items.Add(HideMenuItem);
                    contextMenu.Items.Add(DefaultGridMenuItem);
                    contextMenu.Items.Add(CustomGridMenuItem);
                    // The menu opens at once, with no placement target set.
                    contextMenu.IsOpen = true;
                }
            };
        }

        /// <summary>
        /// When RangeRevertEnabled is false, a zoom or pan is clamped to the revert range. Both the
        /// event arguments and the axis properties are overwritten. Example: revert range 0..100
        /// and a requested range of -10..120 give 0..100. When it is true, the range passes
        /// unchanged. Either way, a visible axis recomputes margins when plot widths are linked.
        /// </summary>
        public void SetYAxisEvents(Arction.Wpf.SemibindableCharting.Axes.AxisY axis)
        {
            axis.RangeChanged += delegate (object s, RangeChangedEventArgs e)
            {
                if (!axis.RangeRevertEnabled)
                {
                    if (e.NewMax > axis.RangeRevertMaximum)
                    {
                        e.NewMax = axis.RangeRevertMaximum;
                        axis.Maximum = axis.RangeRevertMaximum;
                    }
                    if (e.NewMin < axis.RangeRevertMinimum)
                    {
                        e.NewMin = axis.RangeRevertMinimum;
                        axis.Minimum = axis.RangeRevertMinimum;
                    }
                }
                if (axis.Visible && IsPlotWidthLinked) SetMarginWidth();
            };
        }

        /// <summary>
        /// New axes start hidden, with no major grid, no visible title and no mouse interaction;
        /// the Hide menu item returns an axis to this state. The title text still stores the name.
        /// The Tag holds the axis key, which the Hide handler compares against cluster keys. One
        /// colour is used for the axis line, labels and both tick styles.
        /// </summary>
        public void SetYAxisParameters(Arction.Wpf.SemibindableCharting.Axes.AxisY axis, string Name, string YAxisTag, Color color, bool RangeRevertEnabled, double Min, double Max, double RevertMin, double RevertMax)
        {
            axis.MajorGrid.Visible = false;
            axis.Title.Visible = false;
            axis.Visible = false;
            axis.MouseInteraction = false;
            axis.AxisThickness = 1;
            axis.Alignment = Arction.Wpf.SemibindableCharting.AlignmentHorizontal.Left;
            axis.Title.Text = Name;
            axis.Tag = YAxisTag;
            axis.AxisColor = color;
            axis.LabelsColor = color;
            axis.MajorDivTickStyle.Color = color;
            axis.MinorDivTickStyle.Color = color;
            axis.RangeRevertEnabled = RangeRevertEnabled;
            axis.Minimum = Min;
            axis.Maximum = Max;
            axis.RangeRevertMinimum = RevertMin;
            axis.RangeRevertMaximum = RevertMax;
        }

        /// <summary>
        /// Builds an axis for a cluster. It defaults to a visible range of 0..100 with a revert
        /// range spanning all doubles, which makes the clamp in SetYAxisEvents ineffective. Only
        /// when AbsoluteMinValue is strictly below AbsoluteMaxValue do both ranges take the
        /// cluster's values. Example: min 5 and max 5 keep 0..100, while min 2 and max 8 give 2..8
        /// for both.
        /// </summary>
        private Arction.Wpf.SemibindableCharting.Axes.AxisY CreateYAxis(SignalCluster cluster)
        {
            Arction.Wpf.SemibindableCharting.Axes.AxisY yAxisR = new Arction.Wpf.SemibindableCharting.Axes.AxisY();
            SetYAxisMouseFunctions(yAxisR);
            SetYAxisEvents(yAxisR);

            Color color = Color.FromArgb(255, 77, 206, 255);
            // A reference comparison against the shared Transparent brush. Any other brush is cast
            // to SolidColorBrush and throws if it is a different brush type.
            if (cluster.DisplayColor != Brushes.Transparent)
                color = ((SolidColorBrush)cluster.DisplayColor).Color;

            double Distribution_min = 0;
            double Distribution_max = 100;

            double abs_min = double.MinValue;
            double abs_max = double.MaxValue;
            if (cluster.AbsoluteMinValue < cluster.AbsoluteMaxValue)
            {
                // Parses the string forms of the bounds, so text that is not a number throws
                // FormatException before any range is set.
                double Range = double.Parse(cluster.AbsoluteMaximum) - double.Parse(cluster.AbsoluteMinimum);
                abs_min = cluster.AbsoluteMinValue;
                abs_max = cluster.AbsoluteMaxValue;

                Distribution_min = cluster.AbsoluteMinValue;
                Distribution_max = cluster.AbsoluteMaxValue;
            }

            SetYAxisParameters(yAxisR, cluster.name, cluster.YAxisKey, color, cluster.AutoDistribute, Distribution_min, Distribution_max, abs_min, abs_max);
            return yAxisR;
        }
        #endregion
    }
}
