/*
 * Manages how the Y axes of a LightningChart XY view are stacked into segments, plus the related
 * zoom bands, grid lines, file boundary lines, legend column widths and signal colors of a WPF
 * plot window. Signal clusters in Signals are tied to chart axes by matching their YAxisKey
 * against the axis Tag, and to series and axes by matching their name against a title.
 * ApplyAxisLayout picks one of two layouts by YAxisPlotMode. The manual layout builds one segment
 * per SegmentIndexes entry and places each tagged axis in its cluster's segment. The automatic
 * layout gives every tagged axis its own equal-height segment behind an empty leading one.
 */
namespace ALDAVEL
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class LightningChartTest : UserControl
    {
        /// <summary>
        /// Creates a fresh band spanning a range of X values on the given axis and stores it in
        /// ZoomRectangle; the band previously referenced by the field is not removed from xy.Bands
        /// here. Begin and end both start at ZoomRectangleStart, so the band has zero width until
        /// ValueEnd is moved. MouseInteraction is off so the band itself does not respond to the
        /// mouse.
        /// </summary>
        private void SetZoomRectangle(Arction.Wpf.SemibindableCharting.Axes.AxisX X)
        {
            ZoomRectangle = new Arction.Wpf.SemibindableCharting.SeriesXY.Band();
            ZoomRectangle.Binding = Arction.Wpf.SemibindableCharting.AxisBinding.XAxis;
            ZoomRectangle.Fill.Color = (System.Windows.Media.Color)Application.Current.FindResource("ZoomRectangle_Fill_Color");
            // IndexOf returns -1 when the axis is not in xy.XAxes.
            ZoomRectangle.AssignXAxisIndex = xy.XAxes.IndexOf(X);
            ZoomRectangle.ValueBegin = ZoomRectangleStart;
            ZoomRectangle.ValueEnd = ZoomRectangleStart;
            ZoomRectangle.Title.Text = "ZoomRectangle";
            ZoomRectangle.MouseInteraction = false;
            ZoomRectangle.BorderWidth = 1;
            ZoomRectangle.BorderColor = (System.Windows.Media.Color)Application.Current.FindResource("ZoomRectangle_ZoomOutLine_Color");
            xy.Bands.Add(ZoomRectangle);
        }
        /// <summary>
        /// Y-axis counterpart of the overload above: the band spans a range of values on the given
        /// Y axis, with the same zero-width start, colors, border and title.
        /// </summary>
        private void SetZoomRectangle(Arction.Wpf.SemibindableCharting.Axes.AxisY y)
        {
            ZoomRectangle = new Arction.Wpf.SemibindableCharting.SeriesXY.Band();
            ZoomRectangle.Binding = Arction.Wpf.SemibindableCharting.AxisBinding.YAxis;
            ZoomRectangle.Fill.Color = (System.Windows.Media.Color)Application.Current.FindResource("ZoomRectangle_Fill_Color");
            Color s = Color.FromArgb(100, 0, 200, 50);
            ZoomRectangle.AssignYAxisIndex = xy.YAxes.IndexOf(y);
            ZoomRectangle.ValueBegin = ZoomRectangleStart;
            ZoomRectangle.ValueEnd = ZoomRectangleStart;
            ZoomRectangle.Title.Text = "ZoomRectangle";
            ZoomRectangle.MouseInteraction = false;
            ZoomRectangle.BorderWidth = 1;
            ZoomRectangle.BorderColor = (System.Windows.Media.Color)Application.Current.FindResource("ZoomRectangle_ZoomOutLine_Color");
            xy.Bands.Add(ZoomRectangle);
        }

        /// <summary>
        /// Toggles the axis of each cluster selected in the legend. The new state is the opposite
        /// of that cluster's own ShowYAxis flag, and it is copied to every cluster sharing the same
        /// YAxisKey. sa records keys already handled, so two selected clusters on one axis toggle
        /// it once rather than switching it on and straight back off.
        /// </summary>
        private void ShowHideSelectedYAxes()
        {
            List<string> sa = new List<string>();
            for(int id = 0; id < Legend.SelectedItems.Count; id++)
            {
                var tot = Legend.SelectedItems[id] as SignalCluster;
                // Looks up the chart axis whose Tag text equals the cluster's YAxisKey, taking the
                // first match.
                var yaxis = YAxes.Where(x => x.Tag.ToString() == (Legend.SelectedItems[id] as SignalCluster).YAxisKey).FirstOrDefault();

                if (yaxis.Tag.ToString() == tot.YAxisKey && !sa.Contains(tot.YAxisKey))
                {
                    if (!tot.ShowYAxis)
                    {
                        for(int i = 0; i < Signals.Count; i++)
                        {
                            if(Signals[i].YAxisKey == yaxis.Tag.ToString())
                            {
                                Signals[i].ShowYAxis = true;
                            }
                        }
                        yaxis.Visible = true;
                        yaxis.MouseInteraction = true;
                    }
                    else
                    {
                        for (int i = 0; i < Signals.Count; i++)
                        {
                            if (Signals[i].YAxisKey == yaxis.Tag.ToString())
                            {
                                Signals[i].ShowYAxis = false;
                            }
                        }
                        yaxis.Visible = false;
                        yaxis.MouseInteraction = false;
                    }
                    sa.Add(tot.YAxisKey);
                }
                // AxisChanged is cleared for every selected cluster, including those whose axis
                // was already handled through sa.
                tot.AxisChanged = false;
            }
            // Grid visibilities are reapplied after the axis changes, and margin widths are
            // recomputed when IsPlotWidthLinked is set.
            ApplyDefaultGridVisibilities();
            if (IsPlotWidthLinked)
                SetMarginWidth();
        }

        private void SpeedTestStart()
        {
            if (SpeedTestMode)
                SpeedTestWatch.Restart();
        }

        /// <summary>
        /// AllowUIToUpdate runs before the watch stops, so its time is counted in the measurement
        /// shown in the message box.
        /// </summary>
        private void SpeedTestEnd()
        {
            if (SpeedTestMode)
            {
                model.controller.AllowUIToUpdate();
                SpeedTestWatch.Stop();
                string s = "Time : " + SpeedTestWatch.ElapsedMilliseconds.ToString() + " ms";
                MessageBox.Show(s);
            }
        }

        /// <summary>
        /// Switches to the manual layout. It rebuilds the segment list from SegmentIndexes in list
        /// order, one segment per entry with the entry's Value as height. It then assigns each
        /// tagged axis the position, in SegmentIndexes, of the SegmentKey belonging to the first
        /// cluster that maps to that axis.
        /// </summary>
        private void CustomLayout_Click(object sender, RoutedEventArgs e)
        {
            // Any exception stops the rebuild at the point reached and is discarded without a
            // message.
            try
            {
                YAxisPlotMode = YAxisPlotModes.Manual;
                List<Int32> Heights = new List<Int32>();
                xy.AxisLayout.YAxesLayout = Arction.Wpf.SemibindableCharting.YAxesLayout.ManualLayout;
                Arction.Wpf.SemibindableCharting.GraphSegmentInfo sInfo = xy.GetGraphSegmentInfo();
                xy.AxisLayout.Segments.Clear();
                foreach (KeyValuePair<int, int> item in SegmentIndexes)
                {
                    Arction.Wpf.SemibindableCharting.Views.ViewXY.YAxisSegment seg = new Arction.Wpf.SemibindableCharting.Views.ViewXY.YAxisSegment();
                    seg.Height = item.Value;
                    // addSegment puts a zero height at the front and appends any other height, so
                    // list order and segment order match except for zero heights.
                    addSegment(item.Value);
                }
                
                for (int i = 0; i < xy.YAxes.Count; i++)
                {
                    // Axes with no Tag or tagged "0" keep their current segment index.
                    if (xy.YAxes[i].Tag != null && xy.YAxes[i].Tag.ToString() != "0")
                    {
                        SignalCluster sc = null;
                        int x = -1;
                        foreach (SignalCluster tc in Signals)
                        {
                            // Clusters without a key are looked up with an empty string.
                            x = getYAxisIndex(tc.YAxisKey ?? "");
                            if (x == i)
                            {
                                sc = tc;
                                // Example: for SegmentIndexes [(0,0),(3,1),(5,2)] and a cluster
                                // with SegmentKey 5, j = 2 matches and the axis goes to segment 2.
                                // If the SegmentKey is not in the list, x keeps the axis index i
                                // and the axis gets segment i.
                                for (int j = 0; j < SegmentIndexes.Count; j++)
                                    if (SegmentIndexes[j].Key == tc.SegmentKey)
                                        x = j;
                                if (x > -1)
                                    break;
                            }
                        }
                        if (x != -1)
                            xy.YAxes[i].SegmentIndex = x;
                    }
                }
                // AxisChanged is saved and restored around ParallelMode so that leaving parallel
                // mode does not alter that flag.
                foreach (SignalCluster tc in Signals)
                {
                    bool before = tc.AxisChanged;
                    tc.ParallelMode = false;
                    tc.AxisChanged = before;
                }
                _chart.BeginUpdate();
                if (IsPlotWidthLinked)
                    MarginNeedsUpdate = true;
                _chart.EndUpdate();
            }
            catch
            {
            }


        }


        /// <summary>
        /// Switches to the automatic layout. It leaves one zero-height segment at index 0, then
        /// adds a height-1 segment for each axis whose Tag is set and not "0", so those axes share
        /// the plot height equally. Example: axes tagged "0", "A", "B" give segments [0,1,1], with
        /// axis 1 in segment 1 and axis 2 in segment 2.
        /// </summary>
        private void AutomaticLayout_Click(object sender, RoutedEventArgs e)
        {
            _chart.BeginUpdate();
            xy.AxisLayout.YAxesLayout = Arction.Wpf.SemibindableCharting.YAxesLayout.ManualLayout;
            Arction.Wpf.SemibindableCharting.GraphSegmentInfo sInfo = xy.GetGraphSegmentInfo();

            // Segments must hold at least one entry here, or the index throws.
            Arction.Wpf.SemibindableCharting.Views.ViewXY.YAxisSegment seg = xy.AxisLayout.Segments[0];
            seg.Height = 0;
            xy.AxisLayout.Segments.Clear();
            addSegment(0);
            int i = 1;
            foreach (SignalCluster tc in Signals)
                tc.ParallelMode = true;
            for (int x = 0; x < xy.YAxes.Count; x++)
            {
                if (xy.YAxes[x].Tag != null && xy.YAxes[x].Tag.ToString() != "0")
                {
                    Arction.Wpf.SemibindableCharting.Views.ViewXY.YAxisSegment seg2 = new Arction.Wpf.SemibindableCharting.Views.ViewXY.YAxisSegment();
                    seg2.Height = 1;
                    addSegment(1);
                    xy.YAxes[x].SegmentIndex = i;
                    i++;
                }
            }
            // With no gap, the stacked segments touch each other.
            xy.AxisLayout.SegmentsGap = 0;
            YAxisPlotMode = YAxisPlotModes.Parallel;
            MarginNeedsUpdate = true;
            ignoreUpdate = true;
            _chart.EndUpdate();
        }

        /// <summary>
        /// Both layout handlers ignore sender and event args, so nulls are passed.
        /// </summary>
        private void ApplyAxisLayout()
        {
            if(YAxisPlotMode == YAxisPlotModes.Manual)
            {
                CustomLayout_Click(null, null);
            }
            else AutomaticLayout_Click(null, null);
        }

        /// <summary>
        /// Keeps SegmentIndexes sorted by key from index 1 onward. A matching key has its height
        /// replaced, a new key is inserted before the first larger one, and otherwise it is
        /// appended. Keys below 1 are ignored, and index 0 is never compared or replaced. Example:
        /// keys [k0,2,5] plus key 3 give [k0,2,3,5]; key 9 is appended.
        /// </summary>
        private void AddYAxisSegment(int YAxisKey, int Height)
        {
            if (YAxisKey < 1)
                return;
            bool EndSearch = false;
            for(int i = 1; i< SegmentIndexes.Count;i++)
            {
                if (SegmentIndexes[i].Key == YAxisKey)
                {
                    SegmentIndexes[i] = new KeyValuePair<int, int>(YAxisKey, Height);
                    EndSearch = true;
                    break;
                }
                else if(SegmentIndexes[i].Key > YAxisKey)
                {
                    SegmentIndexes.Insert(i, new KeyValuePair<int, int>(YAxisKey, Height));
                    EndSearch = true;
                    break;
                }
            }
            if(!EndSearch)
                SegmentIndexes.Add(new KeyValuePair<int, int>(YAxisKey, Height));
        }

        /// <summary>
        /// Widens [Minimum, Maximum] so the data fills a chosen band of the axis. Distribution
        /// "a-b" places the data between a percent and b percent of the height. Example: 0..10 with
        /// "20-70" gives Down=20, Up=30 and RelativeDifference=100*10/50=20, so the range is -4..16
        /// and 0..10 sits at 20%..70%. Equal a and b divide by zero, which gives infinities or NaN.
        /// A text without '-' or with non-numeric parts throws.
        /// </summary>
        private Single[] CalculateDistributedRange(Single Minimum, Single Maximum, String Distribution)
        {
            Single[] Range = new Single[2];

            Single min, max;
            Single Difference = Maximum - Minimum;
            String[] Values = Distribution.Split('-');
            int DownPercentage = Int32.Parse(Values[0]);
            int UpPercentage = 100 - Int32.Parse(Values[1]);

            Single RelativeDifference = 100 * (Difference / (100 - DownPercentage - UpPercentage));
            min = Minimum - (RelativeDifference / 100) * DownPercentage;
            max = Maximum + (RelativeDifference / 100) * UpPercentage;
            Range[0] = min;
            Range[1] = max;

            return Range;
        }

        /// <summary>
        /// Returns a menu item with only its header set; no click handler is attached here.
        /// </summary>
        public MenuItem CreateDefaultContextMenuItem(String Name)
        {
            MenuItem mi = new MenuItem();
            mi.Header = Name;
            return mi;
        }

        /// <summary>
        /// Spreads the constant lines over the visible plot in tenths. It first converts the top
        /// and bottom pixel rows of the margins rectangle into values of the first Y axis. It
        /// returns early when the control is hidden or has no Y axes.
        /// </summary>
        public void ManageYAxisGrid()
        {
            bool b = IsVisible;
            double d = model.mainWindow.Height;
            if (!IsVisible)
                return;
            if (xy.YAxes.Count < 1)
                return;
            bool bMV1 = XAxis.Visible;
            bool bMT1 = XAxis.Title.Visible;
            double fontH1 = XAxis.Title.Font.Size;
            Arction.Wpf.SemibindableCharting.Axes.AxisY axisY = xy.YAxes[0];
            // The first axis maximum is set before the pixel rows are converted, so the
            // conversions use this range.
            axisY.Maximum = 0.0000000001;
            double yBottom, yTop;
            System.Windows.Rect mR = xy.GetMarginsRect();
            double y1 = mR.Top;
            double y2 = mR.Bottom;
            axisY.CoordToValue((int)y2, out yBottom, true);
            axisY.CoordToValue((int)y1, out yTop, true);
            bool b1 = axisY.CoordToValue((int)xy.GetMarginsRect().BottomLeft.Y, out yBottom, true);
            bool b2 = axisY.CoordToValue((int)xy.GetMarginsRect().TopLeft.Y, out yTop, true);
            // yDiv is the span between the bottom and top values.
            double yDiv = yBottom - yTop;
            for (int Num = 0; Num < xy.ConstantLines.Count(x => x.Title.Text == "Y-Grid"); Num++)
            {
                xy.ConstantLines[Num].Value = yTop + ((yBottom - yTop) / 10 * Num);
            }
        }

        /// <summary>
        /// Redraws the vertical markers between consecutive files of each active layer, in that
        /// layer's color. It first clears all line collections on the chart. A layer with no
        /// MaxTimeValues gets no collection.
        /// </summary>
        public void ManageFileBoundaries()
        {
            try
            {
                xy.LineCollections.Clear();
                foreach(LayerInfo layer in model.ActiveLayerInfo)
                {
                    Arction.Wpf.SemibindableCharting.SeriesXY.LineCollection line = new Arction.Wpf.SemibindableCharting.SeriesXY.LineCollection();
                    line.LineStyle.Pattern = Arction.Wpf.SemibindableCharting.LinePattern.Solid;
                    line.AssignXAxisIndex = 0;
                    line.AssignYAxisIndex = 0;
                    line.LineStyle.Color = ((SolidColorBrush)Controller.getLayerColor(layer.Number)).Color;
                    if (layer.MaxTimeValues.Count > 0)
                    {
                        // The inner check repeats the outer one. A layer with one file gets an
                        // empty array, because n files have n-1 boundaries.
                        int count = layer.MaxTimeValues.Count;
                        //Only draw lines between files
                        if (count > 0)
                        {
                            Arction.Wpf.SemibindableCharting.SegmentLine[] segmentLine = new Arction.Wpf.SemibindableCharting.SegmentLine[count - 1];
                            double previousSegmentSpace = 0f;
                            for (int i = 0; i < count-1; i++)
                            {
                                segmentLine[i] = new Arction.Wpf.SemibindableCharting.SegmentLine();
                                // Each file occupies its length plus one unit, and the marker sits
                                // in the middle of that extra unit. Example: [10,20,5] gives
                                // markers at 10.5 and 11+20+0.5=31.5.
                                double x = previousSegmentSpace + layer.MaxTimeValues[i] + 0.5f;
                                segmentLine[i].AX = x;
                                segmentLine[i].BX = x;
                                // Single min and max make each marker span the whole Y range.
                                segmentLine[i].AY = Single.MinValue;
                                segmentLine[i].BY = Single.MaxValue;
                                segmentLine[i].Tag = "Layer" + layer.Number;
                                previousSegmentSpace += layer.MaxTimeValues[i] + 1.0f;
                            }
                            line.Lines = segmentLine;
                            line.LimitYToStackSegment = false;
                            line.MouseInteraction = false;
                        }
                        xy.LineCollections.Add(line);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a dialog owned by the main window and also logged.
                Custom_Windows.CustomMessageBox CMB = new Custom_Windows.CustomMessageBox("Error in Manage FileBoundaries :\n" + ex.Message, MessageBoxImage.Error)
                {
                    Owner = model.mainWindow
                };
                CMB.ShowDialog();
                Controller.LogError("Error Appeared in ManageFileBoundaries of Plotwindow :\n" + ex.Message);
            }
        }


        /// <summary>
        /// Always stores the cursor position. The player seeks to it only when stopPlayer is true
        /// and a player exists.
        /// </summary>
        private void SetModelCursorPos(float value, bool stopPlayer)
        {
            model.cursorPosition = value;
            if (stopPlayer && Model.Player != null)
            {
                model.controller.SeekToPosition(value);

            }
        }

        /// <summary>
        /// Resets cluster, signal, series, axis and constant-line colors after a yes/no
        /// confirmation. Any answer other than YES leaves everything unchanged.
        /// </summary>
        public void SetDefaultSignalColor()
        {
            string s = "Reset the signals colors to default?";
            Custom_Windows.WarningPopup wp = new Custom_Windows.WarningPopup(s, Custom_Windows.WarningPopup.PopupLayout.YES_NO)
            {
                Owner = model.mainWindow
            };
            wp.ShowDialog();
            switch (wp.DialogResult)
            {
                case Custom_Windows.WarningPopup.DialogResults.YES:
                    // Every cluster is cleared first, so getColor is called while no cluster holds
                    // its old color.
                    foreach (SignalCluster tc in Signals)
                    {
                        tc.DisplayColor = Brushes.Transparent;
                    }
                    foreach (SignalCluster tc in Signals)
                    {
                        tc.DisplayColor = getColor();
                        foreach (MySignal sig in tc.Signals)
                        {
                            if (sig != null)
                            {
                                sig.Color = tc.DisplayColor;
                                // With more than one active layer and KeepSignalColors off, each
                                // signal shows its layer color; otherwise it shows its cluster
                                // color.
                                if (model.ActiveLayerInfo.Count > 1 && !KeepSignalColors)
                                {
                                    sig.DisplayColor = Controller.getLayerColor(sig.Layer);
                                }
                                else
                                    sig.DisplayColor = tc.DisplayColor;
                            }
                        }
                    }
                    // Series are matched to clusters by title. In layer-color mode the series Tag
                    // is parsed as the layer number.
                    foreach (Arction.Wpf.SemibindableCharting.SeriesXY.PointLineSeries serie in xy.PointLineSeries)
                    {
                        SignalCluster sc = Signals.Where(x => x.name == serie.Title.Text).FirstOrDefault();
                        if (sc != null)
                        {
                            if (model.ActiveLayerInfo.Count <= 1 || KeepSignalColors)
                                SetSeriesColor(serie, (sc.DisplayColor as SolidColorBrush).Color);
                            else
                                SetSeriesColor(serie, (Controller.getLayerColor(Int32.Parse(serie.Tag.ToString())) as SolidColorBrush).Color);
                        }
                        string s1 = serie.Title.Text;
                        string s2 = serie.Tag.ToString();
                    }

                    // An axis whose title equals a cluster name takes that cluster's color for its
                    // line, ticks and labels. The cast expects a SolidColorBrush.
                    foreach (Arction.Wpf.SemibindableCharting.Axes.AxisY axis in xy.YAxes)
                    {
                        if (Signals.Where(x => x.name == axis.Title.Text).Count() > 0)
                        {
                            axis.AxisColor = ((System.Windows.Media.SolidColorBrush)Signals.Where(x => x.name == axis.Title.Text).FirstOrDefault().DisplayColor).Color;
                            axis.MinorDivTickStyle.Color = axis.AxisColor;
                            axis.MajorDivTickStyle.Color = axis.AxisColor;
                            axis.LabelsColor = axis.AxisColor;
                        }
                    }

                    // Constant lines tagged "name###..." belong to the cluster named by the text
                    // before the first "###". For example, "Speed###limit" maps to cluster
                    // "Speed".
                    foreach (Arction.Wpf.SemibindableCharting.SeriesXY.ConstantLine cLine in xy.ConstantLines.Where(x => x.Title.Tag != null && x.Title.Tag.ToString().Contains("###")))
                    {
                        SignalCluster sig = Signals.Where(x => x.name == cLine.Title.Tag.ToString().Split(new String[] { "###" }, StringSplitOptions.None)[0]).FirstOrDefault();
                        if (sig != null)
                            cLine.LineStyle.Color = (sig.DisplayColor as System.Windows.Media.SolidColorBrush).Color;
                    }
                    // The legend items are refreshed so they show the new colors.
                    Legend.Items.Refresh();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Estimates legend column widths at 6.5 px per character plus 32 px padding, then sizes
        /// the legend grid column to their total. The name column is at least 6*6.5+32 = 71 px, or
        /// the longest display name times 6.5. The value column is at least "Value" at 64.5 px, or
        /// the widest formatted absolute max or min with its unit. For example, "123.45V" gives
        /// 7*6.5+32 = 77.5 px. A filtered signal adds two characters (13 px). Nothing changes while
        /// IsPlotWidthLinked is set.
        /// </summary>
        public void AutoSetLegendSize()
        {
            if (IsPlotWidthLinked)
                return;
            double charWidth = 6.5;
            int padding = 32;
            double width = 6 * charWidth + padding;
            double vWidth = "Value".Count() * charWidth + padding;
            foreach (SignalCluster sc in Signals)
            {
                width = Math.Max(width, sc.DisplayName.Count() * charWidth);
            }
            LCon.LegendHeader.Columns[0].Width = width;

            bool isFiltered = false;
            for (int i = 0; i < Signals.Count; i++)
            {
                for (int j = 0; j < Signals[i].Signals.Count(); j++)
                {
                    if (Signals[i].Signals[j] != null)
                    {
                        MySignal ms = Signals[i].Signals[j];
                        if ((ms.AbsoluteMaximum.ToString(ms.Format) + ms.Unit).Length * charWidth + padding > vWidth)
                        {
                            String s1 = ms.AbsoluteMaximum.ToString(ms.Format) + ms.Unit;
                            vWidth = (ms.AbsoluteMaximum.ToString(ms.Format) + ms.Unit).Length * charWidth + padding;

                        }
                        if ((ms.AbsoluteMinimum.ToString(ms.Format) + ms.Unit).Length * charWidth + padding > vWidth)
                        {
                            String s1 = ms.AbsoluteMinimum.ToString(ms.Format) + ms.Unit;
                            vWidth = (ms.AbsoluteMinimum.ToString(ms.Format) + ms.Unit).Length * charWidth + padding;
                        }
                        if (ms.Filter)
                            isFiltered = true;
                    }
                }
            }
            if (isFiltered)
                vWidth += 2 * charWidth;
            LCon.LegendHeader.Columns[1].Width = vWidth;
            // Every column after the second gets the value column width.
            if (LCon.LegendHeader.Columns.Count > 2)
            {
                for (int i = 2; i < LCon.LegendHeader.Columns.Count; i++)
                {
                    LCon.LegendHeader.Columns[i].Width = vWidth;
                }
            }
            double fw = 0;
            // The grid column width is the sum of the columns' ActualWidth values.
            foreach (GridViewColumn c in LCon.LegendHeader.Columns)
                fw += c.ActualWidth;
            if (!IsPlotWidthLinked)
                PlotwindowGrid.ColumnDefinitions[1].Width = new GridLength(fw);
        }

        /// <summary>
        /// After a splitter drag, this window's legend column width is copied to every visible plot
        /// window with IsPlotWidthLinked set, this one included.
        /// </summary>
        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (IsPlotWidthLinked)
            {

                foreach(LightningChartTest LC in model.LCPlotWindows)
                {
                    int i = Grid.GetColumn(Legend);
                    if (LC.IsPlotWidthLinked && LC.IsVisible)
                    {
                        LC.PlotwindowGrid.ColumnDefinitions[1].Width = this.PlotwindowGrid.ColumnDefinitions[1].Width;
                    }
                }
            }
        }

        /// <summary>
        /// NaN is skipped because GridLength rejects it.
        /// </summary>
        public void setLegendWidth(double width)
        {
            if(!Double.IsNaN(width))
            PlotwindowGrid.ColumnDefinitions[1].Width = new GridLength(width);
        }

        /// <summary>
        /// A zero height is inserted at index 0 and any other height is appended, so a zero-height
        /// segment stays first whatever the call order.
        /// </summary>
        private void addSegment(int height)
        {
            int i = height;
            if (height == 0)
            {
                i = 0;
                Arction.Wpf.SemibindableCharting.Views.ViewXY.YAxisSegment Segment = new Arction.Wpf.SemibindableCharting.Views.ViewXY.YAxisSegment() { Height = i };
                xy.AxisLayout.Segments.Insert(0, Segment);
            }
            else
            {
                Arction.Wpf.SemibindableCharting.Views.ViewXY.YAxisSegment Segment = new Arction.Wpf.SemibindableCharting.Views.ViewXY.YAxisSegment() { Height = i };
                xy.AxisLayout.Segments.Add(Segment);
            }
        }
       
        /// <summary>
        /// While an axis titled "MarginAxis" exists, a new axis goes just before the final axis, so
        /// the final axis stays last.
        /// </summary>
        private void AddYAxis(Arction.Wpf.SemibindableCharting.Axes.AxisY axis)
        {
            if(xy.YAxes.Where(x => x.Title.Text == "MarginAxis").Count() > 0)
            {
                xy.YAxes.Insert(xy.YAxes.Count - 1, axis);
            } else
                xy.YAxes.Add(axis);
        }

        /// <summary>
        /// Series bind to Y axes by position, so inserting or removing axes shifts those positions.
        /// Each series matched to a cluster by title is re-pointed at the index that getYAxisIndex
        /// gives for the cluster's YAxisKey.
        /// </summary>
        private void ManageYaxisIndexes()
        {
            foreach (Arction.Wpf.SemibindableCharting.SeriesXY.PointLineSeries serie in xy.PointLineSeries)
            {
                SignalCluster sc = Signals.Where(x => x.name == serie.Title.Text).FirstOrDefault();
                if (sc != null)
                {
                    serie.AssignYAxisIndex = getYAxisIndex(sc.YAxisKey);
                }
            }
        }
    }
}
