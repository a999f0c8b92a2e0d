/*
 * Keyboard and mouse handlers for a LightningChart plot control. PlotKeyDown and PlotKeyUp map
 * keys to panning, zooming, cursor stepping, the reference cursor, warning lines, zoom modes and
 * signal management, with SkipToNextValue moving the cursor to neighbouring samples. The model
 * handlers copy model state back into the chart: the cursor line, the reference band, the X axis
 * title and the X axis range. The handlers share state with the rest of the class through
 * model.cursorPosition, model.RefCursorPosition, model.isRefFlagOn, OffsetMode, ZoomMode,
 * scrollMode and MinRange/MaxRange, so a key handler that writes one of these affects what the
 * model handlers draw next.
 */
using ALDAVEL.custom_Controls;
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace ALDAVEL
{
    /// <summary>
    /// Interaktionslogik für LightningChartTest.xaml
    /// </summary>
    public partial class LightningChartTest : UserControl
    {
        /// <summary>
        /// Each key is tested in its own if block rather than an else chain, so a press falls
        /// through every test. Most keys are matched by the name from e.Key.ToString(), and some by
        /// the Key value itself. Several actions are blocked while OffsetMode is on.
        /// </summary>
        private void PlotKeyDown(object s, System.Windows.Input.KeyEventArgs e)
        {
            // Key presses are ignored unless the chart itself has keyboard focus, so typing in
            // other controls of the window does not pan or zoom the plot.
            if (!_chart.IsFocused) return;

            // A resets the graph; holding either Shift passes true to ResetGraph, a plain A passes
            // false.
            if (e.Key.ToString() == "A" && !OffsetMode)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    ResetGraph(true);
                else
                    ResetGraph(false);
            }

            // Ctrl+C copies the chart image, but only the left Ctrl key is checked here.
            if (e.Key.ToString() == "C" && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                _chart.CopyToClipboard();
            }


            // Left pans the X axis towards smaller values. Shift jumps to the previous sample of
            // the signals, Ctrl pans by 1% of the visible span and a plain press pans by 10%.
            if (e.Key.ToString() == "Left" && !OffsetMode)
            {
                SpeedTestStart();
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    SkipToNextValue(Key.Left);
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Example with a visible range of 0..50: Ctrl+Left gives an offset of 0.5, so
                    // the new range is -0.5..49.5; a plain Left gives 5, so the range becomes
                    // -5..45. The span stays the same and only the window moves.
                    double oRange = (XAxis.Maximum - XAxis.Minimum) / 100;


                    XAxis.SetRange(XAxis.Minimum - oRange, XAxis.Maximum - oRange);
                }
                else
                {
                    double oRange = (XAxis.Maximum - XAxis.Minimum) / 10;
                    XAxis.SetRange(XAxis.Minimum - oRange, XAxis.Maximum - oRange);
                }
                SpeedTestEnd();
            }



            SpeedTestStart();
            // Right mirrors Left with the offset added, so 0..50 becomes 5..55 on a plain press or
            // 0.5..50.5 with Ctrl.
            if (e.Key.ToString() == "Right" && !OffsetMode)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    SkipToNextValue(Key.Right);
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    double oRange = (XAxis.Maximum - XAxis.Minimum) / 100;


                    XAxis.SetRange(XAxis.Minimum + oRange, XAxis.Maximum + oRange);
                }
                else
                {
                    double oRange = (XAxis.Maximum - XAxis.Minimum) / 10;
                    XAxis.SetRange(XAxis.Minimum + oRange, XAxis.Maximum + oRange);
                }
                SpeedTestEnd();
            }

            // Up subtracts a fraction of each Y axis span from both ends, so the plotted curves
            // move upwards. The fraction is 1/10, or 1/100 with Ctrl.
            if (e.Key == Key.Up)
            {
                int v = 10;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) v = 100;
                else v = 10;

                // With nothing selected in the legend, every Y axis from index 1 onward is shifted
                // and index 0 is left alone. With a selection, only the axes used by the selected
                // clusters are shifted.
                if (Legend.SelectedItems.Count == 0)
                {
                    for (int index = 1; index < xy.YAxes.Count; index++)
                    {
                        double oRange = (xy.YAxes[index].Maximum - xy.YAxes[index].Minimum) / v;
                        xy.YAxes[index].SetRange(xy.YAxes[index].Minimum - oRange, xy.YAxes[index].Maximum - oRange);
                    }
                }
                else
                {
                    //Liste mit Anzuzeigenden YAchsen
                    HashSet<int> ShownAxis = new HashSet<int>();

                    for (int selectedIndex = 0; selectedIndex < Legend.SelectedItems.Count; selectedIndex++)
                    {
                        string oldYAxis = (Legend.SelectedItems[selectedIndex] as SignalCluster).YAxisKey;
                        ShownAxis.Add(getYAxisIndex(oldYAxis));
                    }

                    foreach (int item in ShownAxis)
                    {
                        // Indexes from getYAxisIndex are used one lower in YAxes than the xy.YAxes
                        // numbering of the branch above. Results of 0 or below are skipped.
                        if (item > 0)
                        {
                            var axis = YAxes[item - 1];
                            double oRange = (axis.Maximum - axis.Minimum) / v;
                            axis.SetRange(axis.Minimum - oRange, axis.Maximum - oRange);
                            continue;
                        }
                    }
                }
            }

            // Down mirrors Up: the same 1/10 or 1/100 offset is added instead of subtracted, and
            // the same rules for selection and shared axes apply.
            if (e.Key.ToString() == "Down")
            {
                int v = 10;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) v = 100;
                else v = 10;

                if (Legend.SelectedItems.Count == 0)
                {
                    for (int index = 1; index < xy.YAxes.Count; index++)
                    {
                        double oRange = (xy.YAxes[index].Maximum - xy.YAxes[index].Minimum) / v;
                        xy.YAxes[index].SetRange(xy.YAxes[index].Minimum + oRange, xy.YAxes[index].Maximum + oRange);
                    }
                }
                else
                {
                    //Liste mit Anzuzeigenden YAchsen
                    HashSet<int> ShownAxis = new HashSet<int>();

                    for (int selectedIndex = 0; selectedIndex < Legend.SelectedItems.Count; selectedIndex++)
                    {
                        string oldYAxis = (Legend.SelectedItems[selectedIndex] as SignalCluster).YAxisKey;
                        ShownAxis.Add(getYAxisIndex(oldYAxis));
                    }

                    foreach (int item in ShownAxis)
                    {
                        if (item > 0)
                        {
                            var axis = YAxes[item - 1];
                            double oRange = (axis.Maximum - axis.Minimum) / v;
                            axis.SetRange(axis.Minimum + oRange, axis.Maximum + oRange);
                            continue;
                        }
                    }
                }
            }

            // Zoom out. The first visible Y axis (from index 1) under the mouse pointer is widened
            // by 10% of its span on each side, or 1% with Ctrl. For example, 0..100 becomes
            // -10..110. If no Y axis is under the pointer, the X axis is widened the same way.
            if ((e.Key.ToString() == "Next" || e.Key == Key.Subtract || e.Key == Key.OemMinus) && !OffsetMode)
            {
                SpeedTestStart();
                bool found = false;
                for (int yAxisIndex = 1; yAxisIndex <= xy.YAxes.Count - 1; yAxisIndex++)
                {
                    var yAxis = xy.YAxes[yAxisIndex];
                    if (yAxis.Visible && yAxis.IsMouseOver((int)Mouse.GetPosition(_chart).X, (int)Mouse.GetPosition(_chart).Y, true))
                    {
                        // Besides zooming, this stores the Y value under the mouse in
                        // ZoomRectangleStart through the out parameter, so the zoom keys overwrite
                        // that field.
                        yAxis.CoordToValue((float)(int)Mouse.GetPosition(_chart).Y, out ZoomRectangleStart, true);
                        double oRange = (yAxis.Maximum - yAxis.Minimum) / 10;
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) oRange = oRange / 10;
                        yAxis.SetRange(yAxis.Minimum - oRange, yAxis.Maximum + oRange);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    double xrange = (XAxis.Maximum - XAxis.Minimum) / 10;
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) xrange = xrange / 10;
                    XAxis.SetRange(XAxis.Minimum - xrange, XAxis.Maximum + xrange);
                }
                SpeedTestEnd();
            }
            // Zoom in uses the same search but with a negated offset, so the range shrinks: 0..100
            // becomes 10..90, or 1..99 with Ctrl.
            if ((e.Key.ToString() == "PageUp" || e.Key == Key.Add || e.Key == Key.OemPlus) && !OffsetMode)
            {
                SpeedTestStart();
                bool found = false;
                for (int yAxisIndex = 1; yAxisIndex <= xy.YAxes.Count - 1; yAxisIndex++)
                {
                    var yAxis = xy.YAxes[yAxisIndex];
                    if (yAxis.Visible && yAxis.IsMouseOver((int)Mouse.GetPosition(_chart).X, (int)Mouse.GetPosition(_chart).Y, true))
                    {
                        yAxis.CoordToValue((float)(int)Mouse.GetPosition(_chart).Y, out ZoomRectangleStart, true);
                        double oRange = -(yAxis.Maximum - yAxis.Minimum) / 10;
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) oRange = oRange / 10;
                        yAxis.SetRange(yAxis.Minimum - oRange, yAxis.Maximum + oRange);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    double xrange = -(XAxis.Maximum - XAxis.Minimum) / 10;
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) xrange = xrange / 10;
                    XAxis.SetRange(XAxis.Minimum - xrange, XAxis.Maximum + xrange);
                }
                SpeedTestEnd();
            }

            // F toggles automatic Y fitting. Turning it on sets an update interval of 100 in the
            // library's units. TargetAllYAxes is set to false in both branches.
            if (e.Key == Key.F)
            {
                if (!xy.ZoomPanOptions.AutoYFit.Enabled)
                {
                    xy.ZoomPanOptions.AutoYFit.TargetAllYAxes = false;
                    xy.ZoomPanOptions.AutoYFit.Enabled = true;
                    xy.ZoomPanOptions.AutoYFit.UpdateInterval = 100;
                }
                else
                {
                    xy.ZoomPanOptions.AutoYFit.TargetAllYAxes = false;
                    xy.ZoomPanOptions.AutoYFit.Enabled = false;
                }
            }

            if (e.Key.ToString() == "G")
            {
                // G passes the original sender and key arguments straight on to the gradient
                // cursor handler.
                TriggerGradientCursor(s, e);
            }

            if (e.Key.ToString() == "H")
            {
                // H acts on the current legend selection, which may be empty.
                triggerHide(Legend.SelectedItems);
            }

            

            // Shift+O opens manual offset entry. A plain O toggles OffsetMode, which disables A,
            // the Left and Right pans, both zoom keys and Z.
            if (e.Key.ToString() == "O")
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    SetV2DOffsetByHand();
                else
                {
                    if (!OffsetMode)
                    {
                        OffsetMode = true;
                    }
                    else
                    {
                        OffsetMode = false;
                    }
                }
            }

            // R toggles the reference cursor. Switching it off zeroes RefCursorPosition, stores
            // the current X range in MinRange/MaxRange, and shows the absolute cursor time in the
            // axis title again.
            if (e.Key.ToString() == "R")
            {
                if (model.isRefFlagOn)
                {
                    model.isRefFlagOn = false;
                    model.RefCursorPosition = 0;
                    MinRange = Convert.ToSingle(XAxis.Minimum);
                    MaxRange = Convert.ToSingle(XAxis.Maximum);

                    XAxis.Title.Text = FormatTimeSpan(TimeSpan.FromSeconds(model.cursorPosition)) ?? "";
                }
                else
                {
                    // Switching it on anchors the reference at the current cursor, so the band
                    // starts with zero width and the title reads a delta of zero.
                    // ModelCursorPositionChanged widens the band as the cursor moves.
                    model.isRefFlagOn = true;
                    model.RefCursorPosition = model.cursorPosition;
                    ReferenceCursor.ValueEnd = Math.Max(model.cursorPosition, model.RefCursorPosition);
                    ReferenceCursor.ValueBegin = Math.Min(model.cursorPosition, model.RefCursorPosition);

                    XAxis.Title.Text = "Delta Time: " + FormatTimeSpan(TimeSpan.FromSeconds(model.cursorPosition - model.RefCursorPosition));
                }
            }

            if (e.Key.ToString() == "W")
            {

                // W flips ShowWarning on each selected cluster independently, so a mixed selection
                // stays mixed. CheckWarningLines then runs once after all the flags have changed.
                foreach (SignalCluster ClusterItem in Legend.SelectedItems)
                {
                    if (ClusterItem.ShowWarning)
                        ClusterItem.ShowWarning = false;
                    else
                        ClusterItem.ShowWarning = true;
                }

                CheckWarningLines();
            }

            if (e.Key.ToString() == "X")
            {
                // Shift+X needs Shift to be the only modifier held; with Ctrl or Alt also held, X
                // falls through to the zoom toggle.
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift && e.Key == Key.X)
                {
                    ToggleXVisibility();
                }
                else
                {
                    // X turns ZoomX on from None or from another zoom mode, and turns it off only
                    // when ZoomX is already active.
                    if (ZoomMode == ZoomModes.None)
                    {
                        ZoomMode = ZoomModes.ZoomX;
                    }
                    else
                    {
                        if (ZoomMode == ZoomModes.ZoomX)
                            ZoomMode = ZoomModes.None;
                        else
                            ZoomMode = ZoomModes.ZoomX;
                    }
                }
            }

            // Y follows the same pattern as X: Shift shows or hides the selected Y axes, otherwise
            // ZoomY is toggled.
            if (e.Key.ToString() == "Y")
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    ShowHideSelectedYAxes();
                else
                {
                    if (ZoomMode == ZoomModes.None)
                    {
                        ZoomMode = ZoomModes.ZoomY;
                    }
                    else
                    {
                        if (ZoomMode == ZoomModes.ZoomY)
                            ZoomMode = ZoomModes.None;
                        else
                            ZoomMode = ZoomModes.ZoomY;
                    }
                }
            }

            // Z toggles ZoomXY in the same way, but unlike X and Y it does nothing while
            // OffsetMode is on.
            if (e.Key.ToString() == "Z")
            {
                if (!OffsetMode)
                {
                    if (ZoomMode == ZoomModes.None)
                    {
                        ZoomMode = ZoomModes.ZoomXY;
                    }
                    else
                    {
                        if (ZoomMode == ZoomModes.ZoomXY)
                            ZoomMode = ZoomModes.None;
                        else
                            ZoomMode = ZoomModes.ZoomXY;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the model cursor to the neighbouring sample time of the selected legend clusters,
        /// or of all Signals when nothing is selected. Across all signals, Left keeps the latest
        /// earlier candidate and Right keeps the earliest later candidate. Any exception is
        /// swallowed, and the cursor then stays where it was unless the assignment had already run.
        /// </summary>
        private void SkipToNextValue(Key direction)
        {

            try
            {
                //Erzeuge die zu durchsuchende Signal-Liste
                List<SignalCluster> list = new List<SignalCluster>();
                if (Legend.SelectedItems.Count > 0)
                {
                    foreach (var item in Legend.SelectedItems)
                    {
                        list.Add(item as SignalCluster);
                    }
                }
                else
                {
                    list.AddRange(Signals);
                }



                switch (direction)
                {
                    case Key.Left:

                        double cursorTime = model.cursorPosition;
                        // PositiveInfinity marks that no candidate has been found yet. The first
                        // real candidate always replaces it, and after that only larger times
                        // replace it.
                        double potNewCursorTime = double.PositiveInfinity;

                        foreach (var cluster in list)
                        {
                            foreach (var signal in cluster.Signals)
                            {
                                // Signals with no time vector or an empty one add no candidate.
                                float[] TimeVector = model.controller.GetTimeVectorFromSignal(signal);
                                if (TimeVector == null || TimeVector.Length == 0) continue;                                
                                int index = model.controller.getTimeIndex(model.cursorPosition, TimeVector, false);
                                if (index < 0)
                                {
                                    continue;
                                }

                                // If the sample found lies exactly on the cursor and is not the
                                // first, the previous sample is the candidate. Otherwise the
                                // sample at index is used, so an exact hit at index 0 gives the
                                // cursor time itself.
                                if (TimeVector[index] == cursorTime && (TimeVector.Length > index - 1) && (index > 0))
                                {
                                    // Example: two signals give the candidates 1.0 and 1.5 for a
                                    // cursor at 2.0. The larger value, 1.5, wins, so the cursor
                                    // steps to the closest earlier sample over all the signals.
                                    if ((potNewCursorTime == double.PositiveInfinity) || (TimeVector[index - 1] > potNewCursorTime)) potNewCursorTime = TimeVector[index - 1];
                                }
                                else
                                {
                                    if ((potNewCursorTime == double.PositiveInfinity) || (TimeVector[index] > potNewCursorTime)) potNewCursorTime = TimeVector[index];
                                }

                            }
                        }

                        // The cursor moves only when at least one signal gave a candidate.
                        if (potNewCursorTime < double.PositiveInfinity)
                        {
                            model.cursorPosition = (float)potNewCursorTime;
                            // The seek uses the chart cursor's X value, which
                            // ModelCursorPositionChanged sets from model.cursorPosition only while
                            // the control is visible.
                            model.controller.SeekToPosition(Convert.ToSingle(cursor.ValueAtXAxis));
                        }

                        break;


                    case Key.Right:

                        double cursorTimeRight = model.cursorPosition;
                        // NegativeInfinity plays the same role here as the sentinel in the Left
                        // case, and smaller times win, so the closest later sample is chosen.
                        double potNewCursorTimeRight = double.NegativeInfinity;

                        foreach (var cluster in list)
                        {
                            foreach (var signal in cluster.Signals)
                            {
                                float[] TimeVector = model.controller.GetTimeVectorFromSignal(signal);
                                if (TimeVector == null || TimeVector.Length == 0) continue;                                
                                int index = model.controller.getTimeIndex(model.cursorPosition, TimeVector, false);

                                // Indexes at or past the end of the vector add no candidate for
                                // this signal.
                                if (index >= TimeVector.Length)
                                {
                                    continue;
                                }

                                // Stepping right mirrors the left case. An exact hit on the cursor
                                // time takes the next sample, and this needs index + 1 to be
                                // inside the vector. Otherwise the next sample after the cursor
                                // is the candidate; a signal that ends at the cursor gives none.
                                if (TimeVector[index] == cursorTimeRight && (TimeVector.Length > index + 1))
                                {
                                    if((potNewCursorTimeRight == double.NegativeInfinity) || TimeVector[index + 1] < potNewCursorTimeRight) potNewCursorTimeRight = TimeVector[index + 1];
                                }
                                else if (TimeVector[index] != cursorTimeRight)
                                {
                                    if ((potNewCursorTimeRight == double.NegativeInfinity) || TimeVector[index + 1] < potNewCursorTimeRight) potNewCursorTimeRight = TimeVector[index + 1];
                                }
                            }
                        }

                        // As with Left, the cursor and the seek are updated only when some signal
                        // produced a later sample.
                        if (potNewCursorTimeRight > double.NegativeInfinity)
                        {
                            model.cursorPosition = (float)potNewCursorTimeRight;

                            model.controller.SeekToPosition(Convert.ToSingle(cursor.ValueAtXAxis));
                        }
                        break;
                }



            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Releasing any key while scroll mode is active ends it. val records that, so releasing S
        /// does not re-enter scroll mode in the same event.
        /// </summary>
        private void PlotKeyUp(object s, System.Windows.Input.KeyEventArgs e)
        {
            bool val = false;
            if (scrollMode == true)
            {
                scrollMode = false;
                ScrollModeMouse = false;
                val = true;
            }

            // Ctrl+S needs Control to be the only modifier held, and it takes priority over the
            // plain S branch.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.S)
            {
                model.controller.SaveLayoutShortcutTest();
            
            }
            else if (e.Key.ToString() == "S" && val == false)
            {
                // S starts scroll mode. It stores the mouse point and the current X range as the
                // starting state and moves the model cursor to the time under LastMousePos.
                _chart.Cursor = Cursors.ScrollWE;
                scrollmodePoint = new System.Windows.Point(Mouse.GetPosition(_chart).X, Mouse.GetPosition(_chart).Y);
                MinRange = Convert.ToSingle(XAxis.Minimum);
                MaxRange = Convert.ToSingle(XAxis.Maximum);

                scrollMode = true;

                double ActualSelectedTime = 0;
                XAxis.CoordToValue((int)LastMousePos.X, out ActualSelectedTime, true, true);

                model.cursorPosition = (float)ActualSelectedTime;
            }

            if (e.Key == Key.Delete)
            {
                // Selected clusters are removed from the last one backwards, so each remaining
                // index still points at an item if removal drops entries from SelectedItems.
                for (int index = Legend.SelectedItems.Count - 1; index >= 0; index--)
                    removeCluster(Legend.SelectedItems[index] as SignalCluster);
            }

            //reload controller file
            if (e.Key == Key.F1)
            {
                model.controller.OpenShortcutFile();
            }

            if (e.Key.ToString() == "P")
            {
                // P opens the signal selection with null for both arguments.
                SelectSignals_Click(null, null);
            }
        }

        /// <summary>
        /// A double-click opens the signal parameter dialog unless it lands on a Border that is not
        /// part of a ListViewItem template. A non-null result replaces Signals, and
        /// SynchGraphParameter then applies it to the graph. A null result changes nothing.
        /// </summary>
        private void LegendMouseDoubleClick(object s, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.OriginalSource.GetType() != typeof(System.Windows.Controls.Border))
            {
                ObservableCollection<SignalCluster> newClusters = new NewSignalParameterPage().ShowDialog(this);

                if (newClusters != null)
                {
                    Signals = newClusters;
                    
                    SynchGraphParameter();
                }
            }
            else if (e.OriginalSource.GetType() == typeof(System.Windows.Controls.Border) && (e.OriginalSource as System.Windows.Controls.Border).TemplatedParent.GetType() == typeof(System.Windows.Controls.ListViewItem))
            {
                System.Collections.ObjectModel.ObservableCollection<SignalCluster> newClusters = new NewSignalParameterPage().ShowDialog(this);
                if (newClusters != null)
                {
                    Signals = newClusters;

                    SynchGraphParameter();
                }
            }

        }

        /// <summary>
        /// When the reference flag is on, the band is shown between the smaller and the larger of
        /// the cursor and reference times. When the flag is off, the band is hidden only if one of
        /// its ends is nonzero.
        /// </summary>
        private void ModelRefCursorPositionChanged(object s, EventArgs e)
        {
            if (model.isRefFlagOn)
            {

                ReferenceCursor.Visible = true;
                ReferenceCursor.ValueBegin = Math.Min(model.cursorPosition, model.RefCursorPosition);
                ReferenceCursor.ValueEnd = Math.Max(model.cursorPosition, model.RefCursorPosition);
            }
            else
            {
                if (ReferenceCursor.ValueBegin != 0 || ReferenceCursor.ValueEnd != 0)
                {
                    ReferenceCursor.Visible = false;
                }

            }
        }

        /// <summary>
        /// Copies model.cursorPosition to the chart cursor while the control is visible. The axis
        /// title shows the absolute cursor time, or the delta to the reference when the flag is on.
        /// </summary>
        private void ModelCursorPositionChanged(object s, EventArgs e)
        {
            if (this.IsVisible)
            {
                cursor.ValueAtXAxis = (double)model.cursorPosition;
                if (!model.isRefFlagOn)
                {
                    try
                    {
                        // TimeSpan.FromSeconds throws for NaN or out-of-range values; the error is
                        // logged and the title keeps its old text.
                        XAxis.Title.Text = FormatTimeSpan(TimeSpan.FromSeconds(cursor.ValueAtXAxis));
                    }
                    catch (Exception ex)
                    {
                        Controller.LogError("Error Appeared in ModelCursorPositionChanged of Plotwindow :\n" + ex.Message);
                    }                    
                }



                if (model.isRefFlagOn)
                {
                    // With the reference on, the band follows the cursor and MinRange/MaxRange
                    // track the band ends. Example: a reference at 2 and a cursor at 5 give the
                    // band 2..5 and a title delta of 3 seconds; with the cursor at 1, the band
                    // becomes 1..2 and the delta is -1.
                    ReferenceCursor.ValueBegin = Math.Min(model.cursorPosition, model.RefCursorPosition);
                    ReferenceCursor.ValueEnd = Math.Max(model.cursorPosition, model.RefCursorPosition);

                    MinRange = Convert.ToSingle(ReferenceCursor.ValueBegin);
                    MaxRange = Convert.ToSingle(ReferenceCursor.ValueEnd);

                    XAxis.Title.Text = "Delta Time: " + FormatTimeSpan(TimeSpan.FromSeconds(model.cursorPosition - model.RefCursorPosition));
                }
            }




            if (xy.PointLineSeries.Count > 0)
            {
                // The first point-line series is looked up by its title and Tag. The Tag is cast
                // to int and matched against ActiveLayerInfo numbers, and the cluster name is
                // matched against the Signals names.
                PointLineSeries serie = xy.PointLineSeries.FirstOrDefault();
                string clusterName = serie.Title.Text;

                LineSeriesValueSolveResult p = serie.SolveYValueAtXValue(model.cursorPosition);

                SeriesPoint[] serie2 = serie.Points.Where(x => x.Tag == null).ToArray();
                double[] yValues = serie.GetYValues();

                LayerInfo tempLayerInfo = model.ActiveLayerInfo.Where(x => x.Number == (int)serie.Tag).FirstOrDefault();

                MySignal sig = Signals.Where(x => x.name == serie.Title.Text).FirstOrDefault().Signals.FirstOrDefault();
                int signalIndex = tempLayerInfo.GetLiveDataIndex(sig);
            }
            if (HostWindow.IsActive == false)
            {

            }
            else
            {
                if (model.PlayTimer.IsEnabled == false || model.MoveCursorByCommand == true)
                {
                }
            }


        }

        /// <summary>
        /// Reacts only to the PlotActualMax property change; the X range is then set to
        /// PlotActualMin..PlotActualMax while the control is visible.
        /// </summary>
        private void ModelPropertiesChanged(object s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("PlotActualMax"))
            {
                try
                {
                    if (this.IsVisible)
                    {
                        // activeZoom reads false while SetRange runs and true afterwards, whatever
                        // its value was before.
                        activeZoom = false;
                        XAxis.SetRange(model.PlotActualMin, model.PlotActualMax);
                        activeZoom = true;
                    }
                }
                catch (Exception ex)
                {
                    var source = ex.Source.ToString();
                    var message = ex.Message;
                    var stackTrace = ex.StackTrace.ToString();
                    var targetSite = ex.TargetSite.ToString();

                    // Only the exception message is written to the log.
                    Controller.LogError("Error Appeared in ModelPropertiesChanged of Plotwindow :\n" + ex.Message);
                }
            }
        }
    }
}
