/*
 * Builds the chart for this control and wires its mouse, keyboard and axis events. It sets up the
 * title, render options, one X axis, a hidden Y axis pinned to 0–100, a red line-series cursor, a
 * hidden reference band, and eleven constant lines drawn as a Y grid. A mouse press does one of
 * three things: it starts a zoom rectangle (middle button, or Alt+right), moves the model cursor
 * (left), or enters scroll mode (left and right together). Moves then update the cursor or the
 * rectangle, and release applies the rectangle's range. Handlers share the fields ZoomRectangle,
 * ZoomRectangleStart, scrollMode, ScrollModeMouse, LastMousePos and ignoreUpdate. The X axis range
 * handler mirrors the visible range into model.PlotActualMin/Max and MinRange/MaxRange.
 */
#region Usings

using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;
using System;
using System.Collections.Generic;
#endregion

#region Usings

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Arction.Wpf.SemibindableCharting.Annotations;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.Titles;
using Arction.Wpf.SemibindableCharting.Views;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

#endregion

#region Usings

using Microsoft.Win32;
using System.IO;
using System.Windows.Controls.Primitives;

using System.Xml.Serialization;
using Directory = System.IO.Directory;


#endregion

namespace ALDAVEL 
{
    /// <summary>
    /// Interaction logic for LightningChartTest.xaml
    /// </summary>
    public partial class LightningChartTest : UserControl
    {
        private void InitializePlot()
        {
            //Title.
            _chart.Title.Text = "";
            _chart.Title.Shadow.Style = TextShadowStyle.None;
            _chart.Title.MouseInteraction = false;

            //Set View Type.
            _chart.ViewXY = new ViewXY();
            // The xy field is an alias for the new view, and every handler below reads it.
            xy = _chart.ViewXY;


            //Set render options.
            _chart.ChartRenderOptions.UpdateType = ChartUpdateTypes.ForceFullRedraw;
            // Anti-aliasing is switched off (level 0).
            _chart.ChartRenderOptions.AntiAliasLevel = 0;

            //Set prefered mouse cursors.
            _chart.Options.AllowInternalMouseCursorChange = false;
           

            // Key handling goes to PlotKeyDown and PlotKeyUp; the chart must have keyboard focus
            // to raise these events.
            _chart.KeyDown += new KeyEventHandler(PlotKeyDown);
            _chart.KeyUp += new KeyEventHandler(PlotKeyUp);

            _chart.ChartError += _chart_ChartError;
            _chart.AfterRendering += ((s, eArgs) =>
            {
                // ignoreUpdate is a one-shot flag: when set, the next render skips the margin
                // update and clears the flag, so margins are updated again from the render after
                // that.
                if (ignoreUpdate)
                {
                    ignoreUpdate = false;
                    return;
                }
                UpdateMarginsAfterRendering();
            });

            _chart.PreviewMouseDown += (s, e) =>
            {
                if (ZoomMode == ZoomModes.None)
                {
                    // A zoom drag starts only when no ZoomMode is active and OffsetMode is off,
                    // with either the middle button down or Alt plus the right button. The
                    // built-in right-button action is switched to None so the context menu doesn't
                    // open mid-drag; MouseUp restores ContextMenu.
                    if ((e.MiddleButton == MouseButtonState.Pressed || ((Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && e.RightButton == MouseButtonState.Pressed)) && !OffsetMode)
                    {
                        xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.None;
                        if (Mouse.MiddleButton == MouseButtonState.Pressed)
                        {
                            // A double middle-click resets the graph before the zoom rectangle is
                            // still set up below.
                            if (e.ClickCount == 2)
                                ResetGraph(false);
                        }


                        // Local helper: it converts the pointer's pixel X into an X-axis value,
                        // keeps that as ZoomRectangleStart, and creates the rectangle bound to
                        // that axis.
                        void setAxisZoomRect(AxisX axis)
                        {
                            axis.CoordToValue((int)e.GetPosition(_chart).X, out ZoomRectangleStart);
                            SetZoomRectangle(axis);
                        }

                        if (XAxis.IsMouseOver((int)e.GetPosition(_chart).X, (int)e.GetPosition(_chart).Y))
                        {

                            setAxisZoomRect(XAxis);
                        }
                        else
                        {
                            bool foundAxis = false;

                            // The search starts at index 1, so YAxes[0] is never a zoom target. It
                            // checks only visible axes and stops at the first one under the
                            // pointer.
                            for (int axisIndex = 1; axisIndex <= xy.YAxes.Count - 1; axisIndex++)
                            {
                                if (xy.YAxes[axisIndex].Visible)
                                {
                                    AxisY axis = xy.YAxes[axisIndex];
                                    if (axis.IsMouseOver((int)e.GetPosition(_chart).X, (int)e.GetPosition(_chart).Y))
                                    {
                                        // A Y axis zoom uses the pointer's pixel Y rather than X
                                        // as its start value.
                                        axis.CoordToValue((int)e.GetPosition(_chart).Y, out ZoomRectangleStart);
                                        SetZoomRectangle(axis);
                                        foundAxis = true;
                                        break;
                                    }
                                }
                            }
                            // When the pointer is over no visible Y axis, for example a
                            // middle-press inside the plot area, the zoom falls back to a
                            // horizontal rectangle on the X axis.
                            if (!foundAxis)
                                setAxisZoomRect(XAxis);
                        }

                        // Starting a zoom always ends any scroll mode in progress.
                        if (scrollMode)
                            scrollMode = false;
                    }
                }
                
              
                if (e.LeftButton == MouseButtonState.Pressed )
                {
                    // Shift plus a left press also toggles selection of the nearest signal
                    // cluster. The cursor still moves afterwards.
                    if(Keyboard.PrimaryDevice.IsKeyDown(Key.LeftShift) || Keyboard.PrimaryDevice.IsKeyDown(Key.RightShift))
                    {
                        SignalCluster target = NearestCluster(s,e);
                        SelectClusterToggle(target);
                    }
                        

                    // SpeedTestStart and SpeedTestEnd bracket the cursor move.
                    SpeedTestStart();
                    //Set the position of the MODEL cursor.
                    double target_x = e.GetPosition(_chart).X;


                    double xAxisValue = 0;
                    // The pixel X is truncated to int before conversion, so the cursor lands on
                    // the axis value of a whole pixel column.
                    XAxis.CoordToValue((int)e.GetPosition(_chart).X, out xAxisValue);

                    SetModelCursorPos((float)xAxisValue, true);

                    if (scrollMode)
                        scrollMode = false;

                    SpeedTestEnd();
                }

                //Scroll mode activation
                if (Mouse.LeftButton == MouseButtonState.Pressed && Mouse.RightButton == MouseButtonState.Pressed)
                {
                    _chart.Cursor = Cursors.ScrollWE;
                    scrollmodePoint = Mouse.GetPosition(_chart);
                    MinRange = Convert.ToSingle(XAxis.Minimum);
                    MaxRange = Convert.ToSingle(XAxis.Maximum);
                    scrollMode = true;

                    //Set the position of the MODEL cursor.
                    double xAxisValue = 0;
                    // The cursor is placed from LastMousePos, the position recorded by the last
                    // MouseMove, not from this event's position.
                    XAxis.CoordToValue((int)LastMousePos.X, out xAxisValue);
                    SetModelCursorPos(Convert.ToSingle(xAxisValue), true);

                    ScrollModeMouse = true;
                }


            };


            _chart.MouseMove += (s, e) =>
            {
                double xAxisValue = 0;
                // LastMousePos is updated on every move; scroll-mode activation in
                // PreviewMouseDown depends on it.
                LastMousePos = e.GetPosition(_chart);
                XAxis.CoordToValue((int)LastMousePos.X, out xAxisValue);


                if (scrollMode)
                {
                    // Scroll mode ends when the right button is held, or when the left button is
                    // held and the mode was not entered by mouse.
                    if ((!ScrollModeMouse && Mouse.LeftButton == MouseButtonState.Pressed) || Mouse.RightButton == MouseButtonState.Pressed )
                    {
                        scrollMode = false;
                    }

                  

                    // The scroll cursor shows the drag direction relative to the chart cursor. For
                    // example, with the cursor at 5.0 and the pointer at 7.0, 5.0 − 7.0 = −2 < 0,
                    // which gives ScrollE. A positive difference gives ScrollW, and an equal value
                    // gives ScrollWE. Each branch re-checks scrollMode because it may have just
                    // been cleared above.
                    if (0 > cursor.ValueAtXAxis - xAxisValue && scrollMode)
                    {
                        if (_chart.Cursor != Cursors.ScrollE)
                            _chart.Cursor = Cursors.ScrollE;
                    }
                    else if (0 < cursor.ValueAtXAxis - xAxisValue && scrollMode)
                    {
                        
                        if (_chart.Cursor != Cursors.ScrollW)
                            _chart.Cursor = Cursors.ScrollW;
                    }
                    else if (scrollMode)
                    {
                        if (_chart.Cursor != Cursors.ScrollWE)
                            _chart.Cursor = Cursors.ScrollWE;
                    }


                }


                //change cursorposition of the current cursor
                if ( !scrollMode )
                {
                        // Dragging with the left button outside scroll mode moves the model cursor
                        // to the pointer's axis value.
                        if (Mouse.LeftButton == MouseButtonState.Pressed)
                        {
                            model.cursorPosition = (float)xAxisValue;
                            model.controller.AllowUIToUpdate();

                            // When a player exists, it seeks to the chart cursor's current
                            // ValueAtXAxis rather than to xAxisValue.
                            if (Model.Player != null )
                            {
                                model.controller.SeekToPosition(Convert.ToSingle(cursor.ValueAtXAxis));
                            }

                            // Marking the event handled stops further processing of this move by
                            // other handlers.
                            e.Handled = true;
                        }
                }

                if (ZoomRectangle != null)
                {
                    double v = 0;
                    // ValueBegin and ValueEnd are ordered with Min/Max, so dragging back past the
                    // start still gives Begin ≤ End. For example, start 40 and pointer 25 give
                    // Begin 25 and End 40.
                    if (ZoomRectangle.Binding == AxisBinding.XAxis)
                    {
                        XAxis.CoordToValue((int)e.GetPosition(_chart).X, out v);

                        ZoomRectangle.ValueBegin = Math.Min(ZoomRectangleStart, v);
                        ZoomRectangle.ValueEnd = Math.Max(ZoomRectangleStart, v);
                    }
                    else // yaxis
                    {
                        // A Y-bound rectangle converts pixel Y through the axis it was assigned
                        // to, which is the axis found in PreviewMouseDown.
                        xy.YAxes[ZoomRectangle.AssignYAxisIndex].CoordToValue((float)(int)e.GetPosition(_chart).Y, out v);

                        ZoomRectangle.ValueBegin = Math.Min(ZoomRectangleStart, v);
                        ZoomRectangle.ValueEnd = Math.Max(ZoomRectangleStart, v);
                    }
                }

            };


            _chart.MouseUp += (s, e) =>
            {
                if( ZoomRectangle != null )
                {
                    // A click without a drag leaves Begin equal to End; no range is applied then,
                    // which avoids setting a zero-width range.
                    if (ZoomRectangle.ValueBegin != ZoomRectangle.ValueEnd)
                    {
                        if (ZoomRectangle.Binding == AxisBinding.XAxis)
                        {
                            xy.XAxes[ZoomRectangle.AssignXAxisIndex].SetRange(ZoomRectangle.ValueBegin, ZoomRectangle.ValueEnd);
                        }
                        else
                        {
                            xy.YAxes[ZoomRectangle.AssignYAxisIndex].SetRange(ZoomRectangle.ValueBegin, ZoomRectangle.ValueEnd);
                        }
                    }
                    // Bands titled "ZoomRectangle" are removed by scanning downward, so RemoveAt
                    // doesn't shift indexes that are still to be visited.
                    for (int i = xy.Bands.Count - 1; i > 0; i--)
                        if( xy.Bands[i].Title.Text == "ZoomRectangle")
                            xy.Bands.RemoveAt(i);


                    // Clearing ZoomRectangle ends the drag tracking in MouseMove, and the right
                    // button goes back to opening the chart's context menu.
                    ZoomRectangle = null;
                    xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.ContextMenu;
                }
            };

            


            _chart.Title.Visible = true;

            //X Axis

            XAxis = new AxisX();
            XAxis.Title.Text = "DefaultXAxis";
            XAxis.Title.Shadow.Style = TextShadowStyle.None;
            XAxis.Title.MouseInteraction = false;
            XAxis.MajorGrid.Color = DefaultGridColor;
            XAxis.MajorGrid.Pattern = Controller.getDefaultGridPattern();
            // Right-clicking the X axis opens a custom menu unless Alt alone is the modifier.
            // Alt+right is the zoom gesture handled in PreviewMouseDown.
            XAxis.MouseDown += (s, e) =>
            {
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    if( Keyboard.Modifiers != ModifierKeys.Alt )
                    {
                        ContextMenu parent_menu = new ContextMenu();
                        // The menu takes the application's implicit ContextMenu style so it
                        // matches the other menus.
                        parent_menu.Style = this.FindResource(typeof(ContextMenu)) as Style;
                        parent_menu.Padding = new Thickness(0);

                        // Add child menu items.
                        MenuItem reset_contyrol_menu = CreateDefaultContextMenuItem("Reset (a)");
                        reset_contyrol_menu.Click += (sender, eArgs) =>
                        {
                            ResetGraph(false);
                        };


                        MenuItem toggle_visible_menu = CreateDefaultContextMenuItem("Un/Hide (Shift,X)");
                        toggle_visible_menu.Click += (sender, eArgs) =>
                        {
                            ToggleXVisibility();
                        }; 

                        //Grid stuff
                        MenuItem grid_chhange_menu = CreateDefaultContextMenuItem("DefaultGrid");

                        //visibilities
                        MenuItem gridVisibility_default = CreateDefaultContextMenuItem("Default");
                        MenuItem gridVisibility_true = CreateDefaultContextMenuItem("Show");
                        MenuItem gridVisibility_false = CreateDefaultContextMenuItem("Hide");

                        // The three grid items act as a radio group: each reflects
                        // DefaultGridVisibility_X when the menu opens.
                        gridVisibility_default.IsChecked = DefaultGridVisibility_X == BoolState.DEFAULT;
                        gridVisibility_true.IsChecked = DefaultGridVisibility_X == BoolState.TRUE;
                        gridVisibility_false.IsChecked = DefaultGridVisibility_X == BoolState.FALSE;

                        // Each click stores the new state, refreshes all three check marks so only
                        // one stays checked, and reapplies grid visibility through
                        // ApplyDefaultGridVisibilities.
                        gridVisibility_default.Click += (sender, eArgs) =>
                        {
                            DefaultGridVisibility_X = BoolState.DEFAULT;  
                            gridVisibility_default.IsChecked = DefaultGridVisibility_X == BoolState.DEFAULT;
                            gridVisibility_true.IsChecked = DefaultGridVisibility_X == BoolState.TRUE;
                            gridVisibility_false.IsChecked = DefaultGridVisibility_X == BoolState.FALSE;
                            ApplyDefaultGridVisibilities();
                        }; 
                        gridVisibility_true.Click += (sender, eArgs) =>
                        {
                            DefaultGridVisibility_X = BoolState.TRUE;
                            gridVisibility_default.IsChecked = DefaultGridVisibility_X == BoolState.DEFAULT;
                            gridVisibility_true.IsChecked = DefaultGridVisibility_X == BoolState.TRUE;
                            gridVisibility_false.IsChecked = DefaultGridVisibility_X == BoolState.FALSE;
                            ApplyDefaultGridVisibilities();
                        }; 
                        gridVisibility_false.Click += (sender, eArgs) =>
                        {
                            
                            DefaultGridVisibility_X = BoolState.FALSE;
                            gridVisibility_default.IsChecked = DefaultGridVisibility_X == BoolState.DEFAULT;
                            gridVisibility_true.IsChecked = DefaultGridVisibility_X == BoolState.TRUE;
                            gridVisibility_false.IsChecked = DefaultGridVisibility_X == BoolState.FALSE;
                            ApplyDefaultGridVisibilities();
                        };

                        grid_chhange_menu.Items.Add(gridVisibility_default);
                        grid_chhange_menu.Items.Add(gridVisibility_true);
                        grid_chhange_menu.Items.Add(gridVisibility_false);

                        parent_menu.Items.Add(reset_contyrol_menu);
                        parent_menu.Items.Add(toggle_visible_menu);
                        parent_menu.Items.Add(grid_chhange_menu);
                        // Setting IsOpen shows the menu right away; it is built anew on each
                        // right-click.
                        parent_menu.IsOpen = true;
                    }
                } 
            };



            XAxis.RangeChanged += ((s, e) =>
            {

                try
                {
                    // Range syncing runs only while the host window is selected, so unselected
                    // windows don't overwrite the shared model range.
                    if (HostWindow.IsSelected)
                    {
                        if( activeZoom )
                        {
                             
                            // Clamping runs only under activeZoom and when the new maximum differs
                            // from the model's stored maximum.
                            if (e.NewMax != model.PlotActualMax)
                            {
                                // Both ends moving the same way means a pan. In that case an
                                // overshooting edge is clamped with SetRange, keeping the model's
                                // other end, so the span isn't stretched.
                                if((e.NewMax < model.PlotActualMax) && (e.NewMin < model.PlotActualMin) || e.NewMax > model.PlotActualMax && e.NewMin > model.PlotActualMin )
                                {
                                    if( e.NewMax > XAxis.RangeRevertMaximum )
                                    {
                                        e.NewMax = XAxis.RangeRevertMaximum;
                                        XAxis.SetRange(model.PlotActualMin, XAxis.RangeRevertMaximum);
                                    }
                                        
                                    if (e.NewMin < XAxis.RangeRevertMinimum )
                                    {
                                        e.NewMin = XAxis.RangeRevertMinimum;
                                        XAxis.SetRange(XAxis.RangeRevertMinimum, model.PlotActualMax);
                                    }
                                        
                                }
                                else
                                {

                                    // Otherwise, as in a zoom, each edge is clamped to its revert
                                    // limit on its own.
                                    if (e.NewMax > XAxis.RangeRevertMaximum)
                                    {
                                        e.NewMax = XAxis.RangeRevertMaximum;
                                        XAxis.Maximum = XAxis.RangeRevertMaximum;
                                    }

                                    if (e.NewMin < XAxis.RangeRevertMinimum)
                                    {
                                        e.NewMin = XAxis.RangeRevertMinimum;
                                        XAxis.Minimum = XAxis.RangeRevertMinimum;
                                    }
                                       
                                }
                                // The model range is written back only when the axis range is
                                // non-empty and not inverted.
                                if (XAxis.Minimum < XAxis.Maximum)
                                {
                                    model.PlotActualMin = Convert.ToSingle(XAxis.Minimum);
                                    model.PlotActualMax = Convert.ToSingle(XAxis.Maximum);
                                }

                            }
                            
                        }

                        if(Signals.Count > 0)
                        {

                            // MinRange/MaxRange follow the visible plot range. With the reference
                            // flag on, they follow the span between the reference and main cursors
                            // instead, ordered low to high. For example, reference 8 and cursor 3
                            // give 3..8.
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
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // Every failure is logged; a message box is shown only in beta builds.
                    if (model.isBetaVersion)
                    {
                        System.Windows.MessageBox.Show("Error in XAxisRangeChanged in LightningChartTest:\n" + ex.Message);
                    }
                    Controller.LogError("Error Appeared in XAxisRangeChanged of Plotwindow :\n" + ex.Message);
                }
            });

            // The X axis starts on the model's stored plot range.
            XAxis.SetRange(model.PlotActualMin, model.PlotActualMax);
            // Float extremes are used as revert limits, so the clamping in RangeChanged only takes
            // effect after other code narrows them.
            XAxis.RangeRevertMaximum = float.MaxValue;
            XAxis.RangeRevertMinimum = float.MinValue;
            XAxis.RangeRevertEnabled = true;
            // Mouse scaling on the axis is switched off.
            XAxis.MouseScaling = false;

            // A hand cursor over the X axis signals the right-click menu and the zoom gestures;
            // leaving the axis restores the arrow.
            XAxis.MouseOverOn += ((s, e) =>
            {
                _chart.Cursor = System.Windows.Input.Cursors.Hand;
            });

            XAxis.MouseOverOff += ((s, e) =>
            {
                _chart.Cursor = System.Windows.Input.Cursors.Arrow;
            });

            _chart.ViewXY.XAxes.Add(XAxis);


            //Y Axis

            AxisY YAxis = new AxisY();
            YAxis.Title.Text = "DefaultYAxis";
            // This axis is fully non-interactive and invisible. It serves as a fixed 0–100 scale
            // for the grid lines added at the end.
            YAxis.ZoomingEnabled = false;
            YAxis.PanningEnabled = false;

            YAxis.Minimum = 0;
            YAxis.Maximum = 100;
            YAxis.RangeRevertEnabled = true;
            YAxis.RangeRevertMinimum = 0;
            YAxis.RangeRevertMaximum = 100;
            YAxis.MajorDiv = 10.0;
            YAxis.SegmentIndex = 0;

            YAxis.MajorGrid.Visible = false;
            YAxis.Title.Visible = false;
            YAxis.AxisThickness = 4;

            YAxis.LabelsVisible = false;
            YAxis.Visible = false;

            YAxis.ZoomingEnabled = false;
            YAxis.MouseScaling = false;
            YAxis.MouseInteraction = false;
            _chart.ViewXY.YAxes.Add(YAxis);


            // Any range change on this axis is reverted to 0–100. This keeps the constant grid
            // lines at 0, 10, … 100 spanning the axis exactly.
            YAxis.RangeChanged += ((s, e) =>
            {

                int bs = 100;
                if ( e.NewMax != bs || e.NewMin != 0)
                {
                    YAxis.SetRange(0, bs);
                }

            });

            _chart.SizeChanged += ((s, e) =>
            {
                // The Y grid layout is redone on every resize through ManageYAxisGrid.
                ManageYAxisGrid();
            });


            // Only wheel zoom (horizontal) and the right-click menu are left to the chart. Left-
            // and middle-button actions are None because PreviewMouseDown and MouseMove handle
            // them.
            xy.ZoomPanOptions.MouseWheelZooming = MouseWheelZooming.Horizontal;
            xy.ZoomPanOptions.MiddleMouseButtonAction = MouseButtonAction.None;
            xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.ContextMenu;
            xy.ZoomPanOptions.AxisMouseWheelAction = AxisMouseWheelAction.ScaleRange;
            xy.ZoomPanOptions.PanDirection = PanDirection.PanAllDirections;
            xy.ZoomPanOptions.LeftMouseButtonAction = MouseButtonAction.None;
            xy.ZoomPanOptions.AltEnabled = false;
            xy.ZoomPanOptions.CtrlEnabled = false;
            xy.ZoomPanOptions.ShiftEnabled = false;

            // With this off, a zoom rectangle is not confined to the graph area.
            xy.ZoomPanOptions.RectangleZoomLimitInsideGraph = false;


            // Y axes use Layout2, and the X axis is placed on the opposite side from the pivot Y
            // axis.
            xy.AxisLayout.YAxesLayout = YAxesLayout.Layout2;
            xy.AxisLayout.XAxisAutoPlacement = XAxisAutoPlacement.OppositePivotY;

            
            // TestZoomEvent gets to inspect each zoom before the chart applies it.
            xy.BeforeZooming += TestZoomEvent;
            //cursor

            cursor = new LineSeriesCursor();
            cursor.MouseInteraction = false;
            cursor.TrackPoint.Antialiasing = false;
            cursor.SnapToPoints = false;
            cursor.LineStyle.Width = 1.0f;
            // The track point is 1 when point tracking is enabled in the model, and 0 otherwise.
            if(model.PlotWindowPointTracking)
                TrackPointSize = 1;
            else
                TrackPointSize = 0;


            cursor.LineStyle.Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0);


            // The cursor is registered with the view, and its ValueAtXAxis is what the mouse
            // handlers compare and seek to.
            xy.LineSeriesCursors.Add(cursor);

            // The reference cursor is a translucent band that starts hidden; other code shows and
            // positions it.
            ReferenceCursor = new Band();
            ReferenceCursor.MouseInteraction = false;
            ReferenceCursor.Fill.GradientFill = GradientFill.Solid;
            ReferenceCursor.Fill.Color = System.Windows.Media.Color.FromArgb(50, 77, 206, 255);
            ReferenceCursor.Visible = false;
            ReferenceCursor.Tag = "ReferemceCursor";

            xy.Bands.Add(ReferenceCursor);

            YAxisSegment seg = new YAxisSegment();
            seg.Height = 0.0;
            // Segment 0 is created here, and SegmentIndexes is seeded with the pairs 0→0 and 1→1.
            addSegment(0);
            SegmentIndexes.Add(new KeyValuePair<int, int>(0, 0));
            SegmentIndexes.Add(new KeyValuePair<int, int>(1, 1));

            // The application config supplies the starting grid visibility whenever the stored
            // state is DEFAULT.
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);


            // An explicit TRUE or FALSE state wins. For DEFAULT, the config value is compared
            // case-insensitively to "TRUE", and any other text means hidden.
            this.XAxis.MajorGrid.Visible = DefaultGridVisibility_X switch 
            {
                BoolState.TRUE => true,
                BoolState.FALSE => false,
                _ => config.AppSettings.Settings["DefaultGridVisibility_X"].Value.ToUpper() == "TRUE"

            };

           bool StartingGridVisibility_Y = DefaultGridVisibility_Y switch
            {
                BoolState.TRUE => true,
                BoolState.FALSE => false,
                _ => config.AppSettings.Settings["DefaultGridVisibility_Y"].Value.ToUpper() == "TRUE"

            };

            Color THE_COLOR = DefaultGridColor;
            // Eleven lines at 0, 10, … 100 give ten grid bands on the pinned 0–100 axis. They are
            // drawn behind the series, ignore the mouse, use the default grid color and pattern,
            // and are titled "Y-Grid".
            for ( int i = 0; i <= 10; i++ ) //10 grids, 11 lines
            {
                ConstantLine line = new ConstantLine();
                line.Behind = true;
                line.Value = 10 * i;
                line.MouseInteraction = false;
                line.LineStyle.Color = THE_COLOR;
                line.LineStyle.Pattern = Controller.getDefaultGridPattern();
                
                line.Visible = StartingGridVisibility_Y;
                // Each line is bound to the hidden Y axis by its index in the view, so it tracks
                // that axis's fixed scale.
                line.AssignYAxisIndex = xy.YAxes.IndexOf(YAxis);
                line.Title.Text = "Y-Grid";
                xy.ConstantLines.Add(line);

            }
        }
    }
}
