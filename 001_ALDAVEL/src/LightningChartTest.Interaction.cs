/*
 * Handles user interaction on a LightningChart XY view. It toggles slope-measuring arrow
 * annotations for the clusters selected in the legend, lets Shift+click on a series change the
 * legend selection, accepts dragged signals, channels and groups, finds the cluster nearest the
 * pointer, and keeps the axes and cursors in step with the shared model. An annotation is tied to
 * its cluster through its Tag, whose first "###"-separated field is the cluster name. The
 * MouseDown handler writes extra fields into that Tag and sets GradientSelection, and the
 * MovedByMouse handler reads both to decide how to move the arrow. Legend.SelectedItems, Signals,
 * xy.Annotations and the model are state that all of these handlers share.
 */
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Arction.Wpf.SemibindableCharting.LightningScrollbar;
using System.Windows.Threading;
using ALDAVEL.Objects;
using Xceed.Wpf.AvalonDock.Layout;
using Arction.Wpf.SemibindableCharting.Annotations;
using Arction.Wpf.SemibindableCharting.Tools;

namespace ALDAVEL
{
    /// <summary>
    /// Interaction logic for LightningChartTest.xaml
    /// </summary>
    public partial class LightningChartTest : UserControl
    {
        /// <summary>
        /// The key works as a toggle for each selected cluster. Annotations whose Tag name matches
        /// the cluster are removed, and a new arrow is created only when none matched. A final pass
        /// then drops every annotation whose name matches no cluster in Signals.
        /// </summary>
        private void TriggerGradientCursor(object s, KeyEventArgs e)
        {
            for (int i = 0; i < Legend.SelectedItems.Count; i++)
            {
                SignalCluster cluster = (Legend.SelectedItems[i] as SignalCluster);
                bool remove = false;
                // Runs backwards so that RemoveAt(j) does not shift annotations that have not been
                // checked yet.
                for (int j = xy.Annotations.Count - 1; j >= 0; j--)
                {
                    // Only field 0 of the split Tag is compared, because after a mouse-down the
                    // Tag also carries numeric fields behind the name.
                    if ((Legend.SelectedItems[i] as SignalCluster).name == (xy.Annotations[j].Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[0]))
                    {
                        xy.Annotations.RemoveAt(j);
                        remove = true;
                    }
                }
                if (!remove)
                {
                    // The arrow is bound to the first X axis and to the Y axis resolved from the
                    // cluster's YAxisKey, so its AxisValues coordinates are in that cluster's
                    // units.
                    AnnotationXY annotAxisValues = new AnnotationXY(xy, xy.XAxes[0], xy.YAxes[getYAxisIndex(cluster.YAxisKey)]);

                    annotAxisValues.Style = AnnotationStyle.ArrowLowerRight;
                    annotAxisValues.LocationCoordinateSystem = CoordinateSystem.AxisValues;
                    // Starts as the bare name. Fields 1 to 4, which the drag handler reads, exist
                    // only after MouseDown has rewritten the Tag.
                    annotAxisValues.Tag = cluster.name;
                    // "0.0" matches the slope of the initial arrow, which is horizontal because
                    // both endpoints get the same Y below.
                    annotAxisValues.Text = "0.0";
                    annotAxisValues.TextStyle.Color = ((SolidColorBrush)cluster.DisplayColor).Color;
                    annotAxisValues.TextStyle.MultiLineTextHorizontalAlign = AlignmentHorizontal.Right;
                    annotAxisValues.ResizeByMouse = false;
                    annotAxisValues.AnchorAdjustByMouse = false;

                    annotAxisValues.MouseOverOn += (object se, MouseEventArgs ev) =>
                    {
                        _chart.Cursor = Cursors.Hand;
                    };


                    annotAxisValues.MouseOverOff += (object se, MouseEventArgs ev) =>
                    {
                        _chart.Cursor = Cursors.Arrow;
                    };

                    annotAxisValues.RotateByMouse = false;
                    // Decides whether the grab is nearest the start (Location), the end (Target)
                    // or the midpoint, and stores in the Tag what MovedByMouse needs for that
                    // choice.
                    annotAxisValues.MouseDown += (object sender, MouseEventArgs eventargs) =>
                    {
                        object clickedSender = eventargs.OriginalSource;
                        if (eventargs.RightButton == MouseButtonState.Pressed)
                        {
                            _chart.Cursor = Cursors.Arrow;
                        }

                        // Nothing is recorded unless the pointer is actually over this annotation.
                        if ((sender as AnnotationXY).IsMouseOver((int)eventargs.GetPosition(_chart).X, (int)eventargs.GetPosition(_chart).Y, true))
                        {
                            AnnotationXY en = sender as AnnotationXY;
                            double mouseX = 0, mouseY = 0;
                            // Pixel position is converted to axis values so the mouse can be
                            // compared in the same units as LocationAxisValues and
                            // TargetAxisValues.
                            XAxis.CoordToValue((int)eventargs.GetPosition(_chart).X, out mouseX, true, true);
                            YAxes[en.AssignYAxisIndex].CoordToValue((int)eventargs.GetPosition(_chart).Y, out mouseY, true);

                            double xa = en.LocationAxisValues.X;
                            double ya = en.LocationAxisValues.Y;

                            double xb = en.TargetAxisValues.X;
                            double yb = en.TargetAxisValues.Y;

                            // rad_b and len_b are the X and Y spans from location to target. Half
                            // of each absolute span, added to the smaller coordinate, gives the
                            // midpoint. Example: location (2,10) and target (6,4) give spans 4 and
                            // -6, so cx = 2+2 = 4 and cy = 4+3 = 7.
                            double rad_b = en.TargetAxisValues.X - en.LocationAxisValues.X;
                            double len_b = en.TargetAxisValues.Y - en.LocationAxisValues.Y;

                            double cx = Math.Min(en.LocationAxisValues.X, en.TargetAxisValues.X) + (Math.Abs(rad_b) / 2);
                            double cy = Math.Min(en.LocationAxisValues.Y, en.TargetAxisValues.Y) + (Math.Abs(len_b) / 2);

                            //calculate distance between mouse and 3 base points on band
                            double dist_GrabStart = mouseX - xa;
                            // The pairs (GrabStart, GrabEnd), (StartEnd, EndStart) and
                            // (GrabCenter, CenterGrab) are the mouse offsets from the start, the
                            // end and the midpoint, in X then Y.
                            double dist_GrabEnd = mouseY - ya;
                            double dist_StartEnd = mouseX - xb;
                            double dist_EndStart = mouseY - yb;
                            double dist_GrabCenter = mouseX - cx;
                            double dist_CenterGrab = mouseY - cy;

                            // Tag layout is name, mouse minus location X, mouse minus target X,
                            // mouse minus location Y, mouse minus target Y. This is the order the
                            // center case reads as args[1] to args[4].
                            en.Tag = cluster.name + "###" + dist_GrabStart.ToString() + "###" + dist_StartEnd.ToString() + "###" + dist_GrabEnd.ToString() + "###" + dist_EndStart.ToString();

                            //use center to make sure we get closest option of only 2 as possible choices
                            if ((dist_GrabStart * dist_GrabStart) + (dist_GrabEnd * dist_GrabEnd) < (dist_StartEnd * dist_StartEnd) + (dist_EndStart * dist_EndStart))
                            {
                                //start has better hitbox match
                                if ((dist_GrabStart * dist_GrabStart) + (dist_GrabEnd * dist_GrabEnd) < (dist_GrabCenter * dist_GrabCenter) + (dist_CenterGrab * dist_CenterGrab))
                                {
                                    // Squared distances are compared, so no square root is needed.
                                    // The start wins only when it is closer than both the end and
                                    // the midpoint.
                                    GradientSelection = 0;
                                }
                                else
                                {
                                    // The midpoint is closer than the start, so the whole arrow
                                    // will be translated.
                                    GradientSelection = 1;
                                }
                            }
                            else
                            {
                                // The end is closer than the start, and here it is checked against
                                // the midpoint as well.
                                if ((dist_StartEnd * dist_StartEnd) + (dist_EndStart * dist_EndStart) < (dist_GrabCenter * dist_GrabCenter) + (dist_CenterGrab * dist_CenterGrab))
                                {
                                    // For an end grab the Tag is overwritten with absolute
                                    // coordinates: location X, target X, location Y, target Y.
                                    // This lets the drag keep the start fixed.
                                    en.Tag = cluster.name + "###" + xa.ToString() + "###" + xb.ToString() + "###" + ya.ToString() + "###" + yb.ToString();
                                    GradientSelection = 2;
                                }
                                else
                                {
                                    GradientSelection = 1;
                                }
                            }
                        }

                    };

                    // Repositions the arrow according to the GradientSelection chosen at
                    // mouse-down, then shows the new slope as its text.
                    annotAxisValues.MovedByMouse += (object sender, MouseEventArgs eventargs) =>
                    {
                        AnnotationXY en = sender as AnnotationXY;
                        double mouseX = 0, mouseY = 0;
                        XAxis.CoordToValue((int)eventargs.GetPosition(_chart).X, out mouseX, true, true);
                        YAxes[en.AssignYAxisIndex].CoordToValue((int)eventargs.GetPosition(_chart).Y, out mouseY, true);

                        switch (GradientSelection)
                        {
                            case 0://start
                                break;
                            case 1://center
                                // Subtracting the stored offsets from the current mouse keeps each
                                // endpoint at its grab-time distance from the pointer, so the
                                // arrow moves without changing shape. Example: mouse X 5 and
                                // location X 2 give offset 3; with the mouse at 8, location X
                                // becomes 5.
                                string[] args = en.Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None);
                                annotAxisValues.LocationAxisValues.X = mouseX - double.Parse(args[1]);
                                annotAxisValues.LocationAxisValues.Y = mouseY - double.Parse(args[3]);
                                annotAxisValues.TargetAxisValues.X = mouseX - double.Parse(args[2]);
                                annotAxisValues.TargetAxisValues.Y = mouseY - double.Parse(args[4]);
                                break;
                            case 2://end
                                string[] args2 = en.Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None);
                                // The start is restored from the stored absolute values (args2[1]
                                // and args2[3]) while the target follows the mouse.
                                annotAxisValues.LocationAxisValues.X = double.Parse(args2[1]);
                                annotAxisValues.LocationAxisValues.Y = double.Parse(args2[3]);
                                annotAxisValues.TargetAxisValues.X = mouseX;
                                annotAxisValues.TargetAxisValues.Y = mouseY;
                                break;
                        }
                        // Text is rise over run in axis units, formatted with the cluster's format
                        // string followed by "0". Example: location (2,4) and target (6,12) give
                        // 8/4 = 2. With equal X values, double division yields infinity or NaN.
                        annotAxisValues.Text = ((annotAxisValues.TargetAxisValues.Y - annotAxisValues.LocationAxisValues.Y) / (annotAxisValues.TargetAxisValues.X - annotAxisValues.LocationAxisValues.X)).ToString(cluster.Format + "0");
                    };
                    annotAxisValues.ArrowLineStyle.Color = ((SolidColorBrush)cluster.DisplayColor).Color;
                    // The initial arrow runs horizontally from one quarter to three quarters of
                    // the X range, at the vertical middle of its Y axis. Example: X range 0 to 100
                    // puts location X at 25 and target X at 75.
                    annotAxisValues.TargetAxisValues.X = XAxis.Maximum - ((XAxis.Maximum - XAxis.Minimum) / 4);
                    annotAxisValues.TargetAxisValues.Y = xy.YAxes[annotAxisValues.AssignYAxisIndex].Minimum + ((xy.YAxes[annotAxisValues.AssignYAxisIndex].Maximum - xy.YAxes[annotAxisValues.AssignYAxisIndex].Minimum) / 2);
                    annotAxisValues.LocationAxisValues.X = XAxis.Minimum + ((XAxis.Maximum - XAxis.Minimum) / 4);
                    annotAxisValues.LocationAxisValues.Y = annotAxisValues.TargetAxisValues.Y;
                    annotAxisValues.Anchor.X = 0;
                    annotAxisValues.Anchor.Y = .5f;
                    xy.Annotations.Add(annotAxisValues);
                }
            }
            //remove unused annotations
            for (int i = xy.Annotations.Count-1; i >= 0; i--)
            {
                bool remove = false;
                // The flag is set when any cluster's name matches the annotation, and the
                // annotation is removed only when none does.
                foreach (SignalCluster cluster in Signals)
                {
                    if (cluster.name == (xy.Annotations[i].Tag.ToString().Split(new string[] { "###" }, StringSplitOptions.None)[0]))
                    {
                        remove = true;
                    }
                }
                if (!remove)
                    xy.Annotations.RemoveAt(i);
            }
            
        }

        /// <summary>
        /// Shift plus the left button on a series toggles its cluster in the legend selection.
        /// Series and cluster are matched by series title text against cluster name.
        /// </summary>
        private void SeriesSelectFromPlot(object sender, MouseEventArgs ea)
        {
            if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                bool inSelection = false;
                int index = -1;
                // The index is found first and removal happens after the loop, so SelectedItems is
                // not changed while it is being searched.
                for (int i = 0; i < Legend.SelectedItems.Count; i++)
                {
                    if (((Legend.SelectedItems[i] as SignalCluster).name == (sender as PointLineSeries).Title.Text))
                    {
                        inSelection = true;
                        index = i;
                        break;
                    }
                }
                if (inSelection)
                {
                    Legend.SelectedItems.RemoveAt(index);
                }
                else
                {
                    //search through the Legend until we find an active item
                    for (int i = 0; i < Legend.Items.Count; i++)
                    {
                        // Every legend item with a matching name is added, so repeated names would
                        // all become selected.
                        if ((Legend.Items[i] as SignalCluster).name == (sender as PointLineSeries).Title.Text)
                        {
                            ListViewItem s = (Legend.Items[i] as ListViewItem);
                            Legend.SelectedItems.Add(Legend.Items[i] as SignalCluster);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts either a list of SignalCluster dragged from another chart, or a SignalNode that
        /// is a signal, a virtual channel or a group.
        /// </summary>
        private void Grid_Drop(object sender, DragEventArgs e)
        {
            // Only payloads whose concrete type is DataObject are handled; others are ignored.
            if (e.Data.GetType() == typeof(DataObject))
            {
                object data = e.Data;
                Type type = data.GetType();

                if (e.Data.GetDataPresent(typeof(List<SignalCluster>)))
                {
                    List<SignalCluster> sourceData = e.Data.GetData(typeof(List<SignalCluster>)) as List<SignalCluster>;
                    if (sourceData.Count == 0)
                        return;
                    //Sanity check --> don't allow dragging and dropping a signal from the same chart

                    bool srccheck = sourceData.FirstOrDefault().WindowID == HostWindow.ContentId;
                    bool dsccheck = this.IsAncestorOf(sender as Grid);
                    // Proceeds only if the first cluster's WindowID differs from this chart's host
                    // ContentId and the target grid lies inside this control. The window is judged
                    // from the first cluster alone.
                    if (!srccheck & dsccheck)
                    {
                        foreach (SignalCluster cluster in sourceData)
                        {
                            // Each dropped cluster is resolved to the controller's instance by ID
                            // and receives the dragged cluster's properties, so the chart adds the
                            // controller's object.
                            SignalCluster saferef = model.controller.GetClusterFromID(cluster.ID);
                            saferef.CopyPropertiesFrom(cluster);
                            AddMySignal(saferef);
                        }
                    }
                }
                else if (e.Data.GetDataPresent(typeof(SignalNode)))
                {
                    SignalNode droppedData = e.Data.GetData(typeof(SignalNode)) as SignalNode;
                    switch (droppedData.NodeType)
                    {
                        case SignalNode.NodeTypes.Signal:
                            AddMySignal(model.controller.GetClusterFromID(droppedData.ID));
                            break;
                        case SignalNode.NodeTypes.Channel:
                            // A channel node is mapped to a virtual channel definition through
                            // SignalID. Nothing is added when no definition matches.
                            VCDefinition def = model.VirtualChannel_Definitions.Where(x => x.SignalID == droppedData.ID).FirstOrDefault();
                            if (def != null)
                                AddVC(def.ID);
                            break;
                        case SignalNode.NodeTypes.Group:
                            // Only the group's direct children are added; deeper levels are not
                            // traversed.
                            foreach (SignalNode sub in droppedData.Children)
                            {
                                AddMySignal(model.controller.GetClusterFromID(sub.ID));
                            }
                            break;
                    }

                }
            }
        }

        private void GridViewRowPresenter_DragOver(object sender, DragEventArgs e)
        {
            // Every drag over a row reports Move, whatever the payload.
            e.Effects = DragDropEffects.Move;
        }

        private void GridViewRowPresenter_DragEnter(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(List<SignalCluster>)))
            {
                // ignoreUpdate is raised only for cluster-list payloads, not for tree nodes.
                ignoreUpdate = true;
            }
        }

        /// <summary>
        /// For each series that has a nearest data point under the pointer, the point is converted
        /// back to pixels. Among visible series, the point with the smallest Manhattan pixel
        /// distance wins, and the result is the Signals entry with the same name, or null.
        /// </summary>
        public SignalCluster NearestCluster(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SignalCluster nr = new SignalCluster();
            double xCoord, yCoord, minX = double.PositiveInfinity, minY = double.PositiveInfinity;
            int result = -1;
            int reti;
            Point p = e.GetPosition(_chart);
            List<int> rets = new List<int>();
            for (int i = 0; i < xy.PointLineSeries.Count; i++)
            {
                if (xy.PointLineSeries[i].SolveNearestDataPointByCoord((int)p.X, (int)p.Y, out xCoord, out yCoord, out reti))
                {
                    rets.Add(reti);
                    PointLineSeries series = xy.PointLineSeries[i];
                    // The current best starts at infinity, so the first visible hit always wins.
                    // Example: pointer (100,50) and a point at (104,47) give 7; a later point at
                    // (98,60) gives 12 and is not taken.
                    double resultNX = minX;
                    double nextX = XAxis.ValueToCoord(series.Points[reti].X, true);
                    double resultY = minY;

                    double nextY = YAxes[series.AssignYAxisIndex].ValueToCoord(series.Points[reti].Y, true);
                    float resultX = YAxes[series.AssignYAxisIndex].ValueToCoord(series.SolveYValueAtXValue(xCoord).NearestX, true);

                    double dx = System.Math.Abs(p.X - resultNX);
                    double nx = System.Math.Abs(p.X - nextX);
                    double dy = System.Math.Abs(p.Y - resultY);
                    double ny = System.Math.Abs(p.Y - nextY);

                    if (dx + dy > nx + ny && xy.PointLineSeries[i].Visible)
                    {
                        minX = nextX;
                        minY = nextY;
                        for (int j = 0; j < Signals.Count; j++)
                        {
                            // There is no break, so if names repeat, the last matching index in
                            // Signals is kept.
                            if (xy.PointLineSeries[i].Title.Text == Signals[j].name)
                                result = j;
                        }
                    }
                }
                else
                {
                    rets.Add(-1);
                }
            }
            // Null is returned when no visible series had a nearest point or no cluster name
            // matched.
            if (Signals.Count > 0 && !(result < 0))
                return Signals[result];
            else
                return null; // at the start all signals have not been plotted, so its sometimes points to no signal, therefore Signal[-1]
        }

        /// <summary>
        /// Chart updates are suspended while the control is hidden and resumed when it is shown.
        /// The GetBeginUpdateCount check keeps EndUpdate from running without an earlier
        /// BeginUpdate, for example when the control first becomes visible.
        /// </summary>
        public void WindowVisibilityChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            if (_chart != null)
            {
                if (!this.IsVisible) {
                    ManageYAxisGrid();
                    _chart.BeginUpdate();
                }
                else {
                    ManageYAxisGrid();
                    if (_chart.GetBeginUpdateCount()>0)
                        _chart.EndUpdate();
                }
            }

        }

        /// <summary>
        /// Releasing the right button over the Y axes replaces the chart's context menu with a new
        /// one holding a single item.
        /// </summary>
        private void YAxes_MouseUp1(object sender, MouseEventArgs e)
        {
            if (((MouseButtonEventArgs)(object)e).ChangedButton ==  MouseButton.Right)
            {
                //HANDLE MOUSE MENU OPENING
                _chart.ContextMenu = new ContextMenu();
                MenuItem item = new MenuItem();
                item.Header = "Menu item 1";
                _chart.ContextMenu.Items.Add(item);

            }

        }

        public void ModelOffsetsCollectionChanged(object sender, EventArgs e)
        {
            ManageFileBoundaries();
        }
        
        /// <summary>
        /// Works in two independent stages: a rename when the name differs from OldName, then a
        /// data reload when the sources or formula changed.
        /// </summary>
        public void UpdateVC(VCDefinition Channel)
        {
            bool nameChanged = Channel.OldName != Channel.Name;
            if (nameChanged)
            {
                // The cluster is found by its old name among virtual channels, and the new name
                // goes to the cluster and to each non-null signal in it.
                SignalCluster VCCluster_Renamed = Signals.Where(x => x.name == Channel.OldName && x.IsVirtualChannel == true).FirstOrDefault();
                if (VCCluster_Renamed != null)
                {
                    VCCluster_Renamed.name = Channel.Name;
                    VCCluster_Renamed.DisplayName = Channel.Name;

                    foreach (MySignal source in VCCluster_Renamed.Signals)
                    {
                        if (source != null)
                        {
                            source.Name = Channel.Name;
                            source.DisplayName = Channel.Name;
                        }
                    }
                }
            }

            {
                bool sourcesChanged = Channel.HasSourcesChanged;
                bool formulaChanged = Channel.HasFormulaChanged;
                if (sourcesChanged || formulaChanged)
                {
                    // This lookup is by ID, so it still finds the cluster after the rename stage
                    // above.
                    SignalCluster VCCluster = Signals.Where(x => x.ID == Channel.ID && x.IsVirtualChannel == true).FirstOrDefault();
                    if (VCCluster != null)
                    {
                        foreach (MySignal source in VCCluster.Signals)
                        {
                            if (source != null)
                            {
                                // Each signal is reloaded from the layer whose Number equals its
                                // Layer and is replotted with the cluster's series type. A null
                                // load leaves that signal unchanged.
                                LayerInfo layer_selected = model.LayerInfos.Where(x => x.Number == source.Layer).FirstOrDefault();
                                MySignal s = layer_selected.LoadChannelFromLayer(source.ID);
                                if (s != null)
                                {
                                    source.Values = s.Values;
                                    PlotSignal(source, VCCluster.SeriesType);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With more than one active layer, signals are colored by layer so layers can be told
        /// apart; otherwise they take the cluster's color.
        /// </summary>
        private void UpdateMySignalColors(SignalCluster cluster)
        {
            if (cluster != null)
            {
                foreach (MySignal signal in cluster.Signals)
                {
                    if (signal != null)
                    {
                        if (model.ActiveLayerInfo.Count()>1)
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
        /// Pushes cluster-level unit, distribution, format and filter down to each non-null signal,
        /// after setting the colors.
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
                        signal.AutoDistribute  = cluster.AutoDistribute ;
                        signal.Format = cluster.Format;
                        signal.Filter = cluster.Filter;
                    }
                }
            }
        }



        /// <summary>
        /// activeZoom is false only for the duration of SetRange, so code that reads it can tell
        /// this range change came from the model.
        /// </summary>
        public void CheckPlotRange()
        {
            activeZoom = false;
            XAxis.SetRange((double)model.PlotActualMin, (double)model.PlotActualMax);
            activeZoom = true;
        }

        /// <summary>
        /// Moves the main cursor to the model position. Without the reference flag, the X axis
        /// title shows the cursor time. With it, the reference band spans the two cursors in
        /// min/max order, MinRange and MaxRange copy the band as floats, and the title shows the
        /// signed difference. Example: cursor 5 and reference 8 give band 5 to 8 and a delta of -3
        /// s.
        /// </summary>
        public void CheckCursorPosition()
        {
            cursor.ValueAtXAxis = (double)model.cursorPosition;
            if (!model.isRefFlagOn)
                {
                try
                {
                    // TimeSpan.FromSeconds throws for NaN or out-of-range values; such errors are
                    // logged instead of being passed on.
                    XAxis.Title.Text = FormatTimeSpan(TimeSpan.FromSeconds(cursor.ValueAtXAxis));
                } catch(Exception e) { Controller.LogError("Error Appeared in CheckCursorPosition of Plotwindow :\n" + e.Message);};
                
            }
            if (model.isRefFlagOn)
            {
                ReferenceCursor.ValueBegin = (double)Math.Min(model.cursorPosition, model.RefCursorPosition);
                ReferenceCursor.ValueEnd = (double)Math.Max(model.cursorPosition, model.RefCursorPosition);
                MinRange = Convert.ToSingle(ReferenceCursor.ValueBegin);
                MaxRange = Convert.ToSingle(ReferenceCursor.ValueEnd);
                XAxis.Title.Text = "Delta Time: " + FormatTimeSpan(TimeSpan.FromSeconds((double)(model.cursorPosition - model.RefCursorPosition)));
            }
        }

        /// <summary>
        /// Toggles the selection of every legend item whose name equals the cluster's name.
        /// </summary>
        private void SelectClusterToggle(SignalCluster cluster)
        {
            if (cluster == null)
                return;//won't work otherwise, so don't compute
            for (int i = 0; i < Legend.Items.Count; i++)
            {
                if (cluster.name == (Legend.Items[i] as SignalCluster).name)
                {
                    if (Legend.SelectedItems.Contains(Legend.Items[i]))
                    {
                        Legend.SelectedItems.Remove(Legend.Items[i]);
                    }
                    else
                    {
                        Legend.SelectedItems.Add(Legend.Items[i]);
                    }
                }
            }
        }
        
        /// <summary>
        /// With Shift, the chart zooms to fit and Y axes from index 1 onward return to their revert
        /// ranges, inside BeginUpdate/EndUpdate so there is one redraw. finally runs EndUpdate even
        /// after an error. Without Shift, only the X axis is reset.
        /// </summary>
        public void ResetGraph(bool shiftPressed)
        {
            bool a = false;
            if (shiftPressed)
            {
                try
                {
                    _chart.BeginUpdate();
                    xy.ZoomToFit();
                    for (int i = 1; i < xy.YAxes.Count; i++)
                    {
                        xy.YAxes[i].SetRange(xy.YAxes[i].RangeRevertMinimum, xy.YAxes[i].RangeRevertMaximum);
                    }
                    ManageYAxisGrid();
                } catch(Exception e) { Controller.LogError("Error Appeared in ResetGraph of Plotwindow :\n" + e.Message); }//set y back
                finally { _chart.EndUpdate(); }
            }
            else
            {
                // && binds tighter than ||, so the revert range is used when either bound is a
                // real value rather than float.MaxValue or infinity. Example: maximum 10 and
                // minimum -float.MaxValue still use the revert range; otherwise the axis fits to
                // the data.
                if ((XAxis.RangeRevertMaximum != (double)float.MaxValue && XAxis.RangeRevertMaximum != double.PositiveInfinity) || XAxis.RangeRevertMinimum != -(double)float.MaxValue && XAxis.RangeRevertMinimum != double.NegativeInfinity)
                    XAxis.SetRange(XAxis.RangeRevertMinimum, XAxis.RangeRevertMaximum);
                else
                    XAxis.Fit(out a, true);
            }
        }

        /// <summary>
        /// Clears all series and clusters, then removes Y axes from the last down to index 2,
        /// keeping the first two and any titled "MarginAxis". Going backwards keeps the indices
        /// valid, and file boundaries are recomputed at the end.
        /// </summary>
        internal void Reset()
        {

            xy.PointLineSeries.Clear();
            Signals.Clear();
            for (int i = xy.YAxes.Count - 1; i > 1; i--)
            {
                if (xy.YAxes[i].Title.Text != "MarginAxis")
                    xy.YAxes.RemoveAt(i);
            }
            ManageFileBoundaries();
        }
    }

}
