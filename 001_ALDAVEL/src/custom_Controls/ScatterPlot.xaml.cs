/*
 * Draws one signal cluster against another as an XY scatter chart, with one freeform point series
 * per active data layer and a legend that shares the two-entry Signals collection (X at index 0, Y
 * at index 1). Clusters come from a dialog, drag and drop, a saved layout or legend edits.
 * newCheckPlot reloads them per layer, rebuilds the series and calls RedrawPlot, which pairs X and
 * Y samples by time. Model events trigger redraws or a rebuild, mouse handlers drive a
 * nearest-point tracker, and zoom and pan handlers hold per-axis range limits. Signals must be
 * seeded and the view created before styling or zoom settings run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ALDAVEL.Custom_Windows;
using ALDAVEL.Objects;
using ALDAVEL.XML_Window_Models;
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.Annotations;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.EventMarkers;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;
using Button = System.Windows.Forms.Button;
using ContextMenu = System.Windows.Controls.ContextMenu;
using ContextMenuEventArgs = System.Windows.Controls.ContextMenuEventArgs;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using ListView = System.Windows.Controls.ListView;
using TabControl = System.Windows.Forms.TabControl;
using TabPage = System.Windows.Forms.TabPage;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    ///     Interaction logic for ScatterPlot.xaml
    /// </summary>
    public partial class ScatterPlot
    {
        /// <summary>
        /// Shared application model. createPlotmodel subscribes to its PropertyChanged,
        /// RefCursorPositionChanged and ActiveLayerInfo.CollectionChanged events, and Close removes
        /// those subscriptions again.
        /// </summary>
        private Model model;
        /// <summary>
        /// Created in createPlotmodel and added to the view as its only X axis, as YAxis is for Y.
        /// Both stay null until then, so nothing that touches either axis may run before that call.
        /// </summary>
        public AxisX XAxis;
        public AxisY YAxis;

        /// <summary>
        /// Holds exactly two entries once initializeLegend or ClearSignals has run: index 0 is the
        /// X cluster and index 1 the Y cluster, and either may be null. The same collection is
        /// handed to the legend control, so replacing an entry is what the legend shows. XSlot and
        /// YSlot read and write it only while the count is two.
        /// </summary>
        private readonly ObservableCollection<SignalCluster> Signals = new ObservableCollection<SignalCluster>();
        private string m_title = "Scatterplot";
        /// <summary>
        /// Clusters restored from a saved layout by setDataFromLayout. Entry 0 becomes the X slot
        /// and any later non-null entry becomes the Y slot.
        /// </summary>
        public List<ClusterForXML> MemClusters;
        /// <summary>
        /// Identifies this plot. The closing handler removes entries of model.ScatterPlots with the
        /// same ContentID, and loaded signals and dropped clusters are stamped with it as their
        /// WindowID. initializeLegend passes it to the legend during construction, while it still
        /// holds its initial value.
        /// </summary>
        public string ContentID = "SP-not-set-yet";
        private LineVisibilities m_LineVisibility = LineVisibilities.Default;
        /// <summary>
        /// DEFAULT makes ApplyDefaultGridVisibilities take the grid visibility from the application
        /// configuration instead of from this field; the Y field works the same way.
        /// </summary>
        private BoolState m_DefaultGridVisibility_X = BoolState.DEFAULT;
        private BoolState m_DefaultGridVisibility_Y = BoolState.DEFAULT;
        private Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable m_HostWindow;

        /// <summary>
        /// Read by BeforeZoom to decide which axes a rectangle zoom may change; the ZoomMode setter
        /// also remaps the right mouse button.
        /// </summary>
        private ZoomModes m_ZoomMode = ZoomModes.None;
        /// <summary>
        /// When true, RedrawPlot plots the whole overlapping time span of X and Y instead of
        /// narrowing it to the model's current plot range.
        /// </summary>
        private bool m_AlwaysFullRange = false;

        public double MinRange { get; set; } = 0;

        public double MaxRange { get; set; } = 0;

        /// <summary>
        /// Alias for _chart.ViewXY, set in createPlotmodel after the chart gets its new view; all
        /// series, zoom and pan calls go through it.
        /// </summary>
        private ViewXY xy = null;

        private readonly Random RandomNumber = new Random();
        /// <summary>
        /// Index into xy.FreeformPointLineSeries of the series the tracker follows. It is chosen on
        /// mouse down as the series with the nearest point and reused by every mouse move while the
        /// button stays down.
        /// </summary>
        private int ManualTrackerActiveLayer = 0;

        /// <summary>
        ///     constructor, initiates the scatter plot using the model
        /// </summary>
        public ScatterPlot(Model model)
        {
            this.model = model;
            DataContext = model;
            
            // InitializeComponent creates _chart and LCon. initializeLegend then seeds Signals
            // with two null slots, and createPlotmodel builds the view that RefreshPlotStyle, the
            // ZoomMode setter and the BeforeZooming subscription all depend on.
            InitializeComponent();
            initializeLegend();
            MemClusters = new List<ClusterForXML>();
            createPlotmodel();
            RefreshPlotStyle();
            IsVisibleChanged += WindowVisibilityChanged;
            // Passing through ZoomXY sets RectangleZoomDirection to Both and RightToLeftZoomAction
            // to DoNothing. The None branch leaves those untouched, so the pair of assignments
            // ends with right-drag panning, an empty title and those zoom options already in
            // place.
            ZoomMode = ZoomModes.ZoomXY;
            ZoomMode = ZoomModes.None;
            // BeforeZoom is attached to the view built by the createPlotmodel call above; it
            // filters rectangle zooms according to ZoomMode.
            xy.BeforeZooming += BeforeZoom;

        }
        
        public string title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        /// <summary>
        /// Rendered width of the legend as of the last layout pass.
        /// </summary>
        public double LegendWidth => LCon.Legend.ActualWidth;

        /// <summary>
        /// Column 1 of PlotwindowGrid holds the legend. A NaN width, such as an unset stored value,
        /// leaves the column as it is.
        /// </summary>
        public void setLegendWidth(double width)
        {
            if (!double.IsNaN(width))
                PlotwindowGrid.ColumnDefinitions[1].Width = new GridLength(width);
        }

        /// <summary>
        /// Passed to model.CreateScatterPointLineSeries whenever series are built; changing it does
        /// not rebuild series that already exist.
        /// </summary>
        public LineVisibilities LineVisibility
        {
            get { return m_LineVisibility; }
            set { m_LineVisibility = value; }
        }

        /// <summary>
        /// Requires Controller.getDefaultGridColor to return a SolidColorBrush. The as-cast yields
        /// null for any other brush, and reading Color then throws.
        /// </summary>
        private System.Windows.Media.Color DefaultGridColor => (Controller.getDefaultGridColor() as SolidColorBrush).Color;

        public BoolState DefaultGridVisibility_X
        {
            get { return m_DefaultGridVisibility_X; }
            set { m_DefaultGridVisibility_X = value; }
        }
        public BoolState DefaultGridVisibility_Y
        {
            get { return m_DefaultGridVisibility_Y; }
            set { m_DefaultGridVisibility_Y = value; }
        }

        public ZoomModes ZoomMode
        {
            get { return m_ZoomMode; }
            // Each mode maps onto the chart's right mouse button: None pans, and the zoom modes
            // draw a zoom rectangle whose allowed direction matches the mode. Right-to-left drags
            // do nothing in the zoom modes. The chart title shows the active mode and is cleared
            // for None. The left button stays free for the tracker.
            set
            {
                m_ZoomMode = value;
                switch (value)
                {
                    case ZoomModes.None:
                        xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.Pan;
                        _chart.Title.Text = "";
                        break;
                    case ZoomModes.ZoomXY:
                        xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.Zoom;
                        xy.ZoomPanOptions.RectangleZoomDirection = RectangleZoomDirection.Both;
                        xy.ZoomPanOptions.RightToLeftZoomAction = RightToLeftZoomActionXY.DoNothing;
                        _chart.Title.Text = "Zoom XY";
                        break;
                    case ZoomModes.ZoomX:
                        xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.Zoom;
                        xy.ZoomPanOptions.RectangleZoomDirection = RectangleZoomDirection.Horizontal;
                        xy.ZoomPanOptions.RightToLeftZoomAction = RightToLeftZoomActionXY.DoNothing;
                        _chart.Title.Text = "Zoom X";
                        break;
                    case ZoomModes.ZoomY:
                        xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.Zoom;
                        xy.ZoomPanOptions.RectangleZoomDirection = RectangleZoomDirection.Vertical;
                        xy.ZoomPanOptions.RightToLeftZoomAction = RightToLeftZoomActionXY.DoNothing;
                        _chart.Title.Text = "Zoom Y";
                        break;
                }
            }
        }

        /// <summary>
        /// Setting the property alone does not redraw. MenuItem_Checked and MenuItem_Unchecked call
        /// updateGraph afterwards; ContextMenuFunctionClicked does not.
        /// </summary>
        public bool AlwaysFullRange
        {
            get { return m_AlwaysFullRange; }
            set { m_AlwaysFullRange = value; }
        }

        public Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable HostWindow
        {
            get { return m_HostWindow; }
            // Each assignment adds new Hiding and Closing handlers to the given pane. Hiding is
            // cancelled and turned into Close, so hiding the pane closes it. Closing removes this
            // plot from model.ScatterPlots by ContentID and then releases the chart and model
            // events through Close.
            set
            {
                m_HostWindow = value;
                HostWindow.Hiding += ((s, e) =>
                {
                    e.Cancel = true;
                    HostWindow.Close();
                });
                HostWindow.Closing += (s, e) =>
                {
                    for (var i = 0; i < model.ScatterPlots.Count; i++)
                    {
                        if (!model.ScatterPlots[i].ContentID.Equals(ContentID)) continue;

                        model.ScatterPlots.RemoveAt(i);
                        GC.Collect();
                    }

                    Close();
                };
            }
        }

        /// <summary>
        /// X cluster shown on the horizontal axis. Reads return null and writes are ignored unless
        /// Signals holds exactly two entries, which initializeLegend and ClearSignals ensure.
        /// </summary>
        public SignalCluster XSlot
        {
            get
            {
                if (Signals.Count == 2)
                    return Signals[0];
                else
                    return null;
            }
            set { if (Signals.Count == 2) Signals[0] = value; }
        }

        /// <summary>
        /// Y cluster for the vertical axis, stored at index 1 of Signals under the same two-entry
        /// rule as XSlot.
        /// </summary>
        public SignalCluster YSlot
        {
            get
            {
                if (Signals.Count == 2)
                    return Signals[1];
                else
                    return null;
            }
            set { if (Signals.Count == 2) Signals[1] = value; }
        }

        /// <summary>
        /// Lets the user pick the X and Y channels in a modal dialog, resolves them through the
        /// controller and rebuilds the plot. It is reached from the P key and from the legend's
        /// SelectSignals_Click menu entry, so sender and e may be null.
        /// </summary>
        private void addTestSeries(object sender, RoutedEventArgs e)
        {
            var ScatterKlasse = new ScatterplotSelectionWindow
            {
                Owner = model.mainWindow
            };

            // Returns a pair of channel descriptions. A missing item or a cancelled dialog leaves
            // both slots as they were.
            var names = ScatterKlasse.ShowDialog(model);
            if (names.Item1 == null || names.Item2 == null)
                return;
            if (ScatterKlasse.DialogResult == false)
                return;
            
            // Virtual channels are resolved by ID with GetVCFromID and ordinary signals with
            // GetClusterFromID; the same split applies to the Y choice.
            if(names.Item1.IsVirtualChannel)
                XSlot = model.controller.GetVCFromID(names.Item1.ID);
            else
                XSlot = model.controller.GetClusterFromID(names.Item1.ID);

            if (names.Item2.IsVirtualChannel)
                YSlot = model.controller.GetVCFromID(names.Item2.ID);
            else
                YSlot = model.controller.GetClusterFromID(names.Item2.ID);

            // X is always drawn in blue and Y in red, the same colors Grid_Drop assigns.
            XSlot.DisplayColor = System.Windows.Media.Brushes.Blue;
            YSlot.DisplayColor = System.Windows.Media.Brushes.Red;

            if (XSlot == null || YSlot == null || names.Item1.Name == null || names.Item2.Name == null) return;

            XAxis.Title.Text = XSlot.name;
            YAxis.Title.Text = YSlot.name;
            if (XSlot != null && YSlot != null)
            {
                checkPlot();
            }
            // Raises the model's layout-changed flag once the plot has been rebuilt, as Grid_Drop
            // and Close also do.
            model.hasLayoutChanged = true;
        }

        /// <summary>
        /// Keyboard shortcuts, also wired to the legend's KeyDown. A resets both axes as
        /// ResetGraph(true) does, P opens the channel dialog, Ctrl+C copies the chart to the
        /// clipboard, and X, Y and Z toggle the zoom modes.
        /// </summary>
        private void Plot_KeyDown(object s, KeyEventArgs e)
        {
            if (e.Key == Key.A)
            {
                ResetGraph(true);
            }
            if(e.Key == Key.P)
            {
                addTestSeries(null, null);
            }
            if (e.Key == Key.T)
            {
            }
            // Only the left Ctrl key is checked, so Right Ctrl with C does not copy.
            if (e.Key.ToString() == "C" && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                _chart.CopyToClipboard();
            }
            // Pressing the key of the active zoom mode returns to None; in any other state the key
            // switches to its own mode. For example, with ZoomX active, Y gives ZoomY and a second
            // Y gives None. The Y and Z blocks follow the same rule.
            if (e.Key.ToString() == "X")
            {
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
            if (e.Key.ToString() == "Y")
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
            if (e.Key.ToString() == "Z")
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
        
        private void BackgroundToBlack_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BackgroundToWhite_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BackgroundToDefault_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on PreviewMouseDown and hides every series marker. On a left press it picks the
        /// data point nearest the mouse across all series, writes that point's X and Y values into
        /// the tracker annotation, places the annotation and moves that series' first event marker
        /// onto the point.
        /// </summary>
        private void _chart_MouseDown(object sender, MouseEventArgs e)
        {
            if (xy.FreeformPointLineSeries.Count == 0)
                return;
            foreach (var series in xy.FreeformPointLineSeries)
            {
                if (series.SeriesEventMarkers.Count > 0)
                    series.SeriesEventMarkers[0].Visible = false;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // handling der Tracker-Annotation

                var mousepoint =
                    e.GetPosition(_chart);

                // The tracker is always annotation 0. It is created on first use with no style and
                // with mouse interaction off, so it does not react to the mouse.
                if (_chart.ViewXY.Annotations.Count == 0)
                {
                    var tracker = new AnnotationXY();
                    tracker.Text = "";
                    tracker.Tag = "Tracker";
                    tracker.Style = AnnotationStyle.None;
                    tracker.MouseInteraction = false;
                    _chart.ViewXY.Annotations.Add(tracker);
                }
                var an = _chart.ViewXY.Annotations[0];
                // One entry per series, in series order: the nearest point's index, or -1 when the
                // chart finds no point for that series.
                var indexes = new List<int>();
                for (int i = 0; i < xy.FreeformPointLineSeries.Count; i++)
                {
                    SeriesPoint newpoint;
                    int currentindex;

                    if (xy.FreeformPointLineSeries[i].SolveNearestDataPointByCoord((int)mousepoint.X,
                        (int)mousepoint.Y, out newpoint.X, out newpoint.Y, out currentindex) == true)
                    {
                        indexes.Add(currentindex);
                    } else
                    {
                        indexes.Add(-1);
                    }
                }
                
                // Starts at float.MaxValue in both coordinates, a point far outside any normal
                // axis range, as the first value to beat.
                var closestPoint = new SeriesPoint(float.MaxValue, float.MaxValue);
                ManualTrackerActiveLayer = 0;
                // Candidates are ranked by screen distance |dx| + |dy| from the mouse. Example:
                // with the mouse at (300, 200), a series 0 point at (310, 205) scores 15 and a
                // series 1 point at (298, 190) scores 12, so series 1 wins and becomes
                // ManualTrackerActiveLayer.
                if (indexes.Count > 1)
                {
                    for(int i=0;i < indexes.Count; i++)
                    {
                        if (indexes[i] > -1)
                        {
                            var index_x_min = XAxis.ValueToCoord(closestPoint.X, true);
                            var index_x_new = XAxis.ValueToCoord(xy.FreeformPointLineSeries[i].Points[indexes[i]].X, true);
                            var index_y_min = YAxis.ValueToCoord(closestPoint.Y, true);
                            var index_y_new = YAxis.ValueToCoord(xy.FreeformPointLineSeries[i].Points[indexes[i]].Y, true);
                            var x_dif_min = Math.Abs(mousepoint.X - index_x_min);
                            var x_dif_new = Math.Abs(mousepoint.X - index_x_new);
                            var y_dif_min = Math.Abs(mousepoint.Y - index_y_min);
                            var y_dif_new = Math.Abs(mousepoint.Y - index_y_new);

                            if ((x_dif_min + y_dif_min) > (x_dif_new + y_dif_new))
                            {
                                closestPoint = xy.FreeformPointLineSeries[i].Points[indexes[i]];
                                ManualTrackerActiveLayer = i;
                            }
                        }
                    }

                } else if (indexes[0] > -1)
                {
                    // With a single series its nearest point is used directly, and a miss ends the
                    // handler without showing the tracker.
                    closestPoint = xy.FreeformPointLineSeries[0].Points[indexes[0]];
                    ManualTrackerActiveLayer = 0;
                } else if(indexes[0] == -1)   
                {
                    return;
                }

                // The fill uses the graph background color at alpha 180 of 255, so the label
                // covers the data behind it only partly.
                Color farbe = Color
                    .FromArgb(180, _chart.ViewXY.GraphBackground.Color.R, _chart.ViewXY.GraphBackground.Color.G,
                        _chart.ViewXY.GraphBackground.Color.B);
                an.Fill.Color = farbe; ;
                an.Shadow.Color = Colors.Transparent;
                an.Fill.GradientFill = GradientFill.Solid;
                // Text and border take the color of the layer at the same position in
                // ActiveLayerInfo as the chosen series. Without such a layer the previous text
                // color stays.
                if(model.ActiveLayerInfo.Count > ManualTrackerActiveLayer)
                    an.TextStyle.Color = ((SolidColorBrush)Controller.getLayerColor(model.ActiveLayerInfo[ManualTrackerActiveLayer].Number)).Color;
                an.BorderLineStyle.Color = an.TextStyle.Color;
                // Two lines with two decimals each, such as "Xname= 12.35" then "Yname= 3000.00".
                // Both slots' DisplayName is read, so both slots must be set whenever series
                // exist.
                _chart.ViewXY.Annotations[0].Text = XSlot.DisplayName + "= " + closestPoint.X.ToString("0.00") + "\n" +
                                                    YSlot.DisplayName + "= " + closestPoint.Y.ToString("0.00");

                // Converts the point and the axis ends to screen coordinates. The placement below
                // relies on an upright Y axis, where YMax has a smaller screen coordinate than
                // YMin.
                float[] coordinateX = XAxis.ValuesToCoords(new double[] { closestPoint.X }, true);
                float[] coordinateY = YAxis.ValuesToCoords(new double[] { closestPoint.Y }, true);
                float YMin = YAxis.ValueToCoord(YAxis.Minimum, true);
                float YMax = YAxis.ValueToCoord(YAxis.Maximum, true);
                float XMin = XAxis.ValueToCoord(XAxis.Minimum, true);
                float XMax = XAxis.ValueToCoord(XAxis.Maximum, true);

                // Keeps the label's X at least 82 pixels inside both axis ends. Example: with XMin
                // 100 and XMax 800, a point at 790 puts the label at 718, one at 120 puts it at
                // 182, and one at 400 leaves it at 400. A point exactly 82 pixels from an end
                // matches no branch and keeps the previous X.
                if (coordinateX[0] < XMax - 82 && coordinateX[0] > XMin + 82)
                    _chart.ViewXY.Annotations[0].LocationScreenCoords.X = (float) coordinateX[0];
                else if (coordinateX[0] > XMax - 82)
                    _chart.ViewXY.Annotations[0].LocationScreenCoords.X = XMax - 82;
                else if (coordinateX[0] < XMin + 82)
                    _chart.ViewXY.Annotations[0].LocationScreenCoords.X = XMin + 82;

                // A point more than 80 pixels from both the top and the bottom gets the label 55
                // pixels above it. Near the top, the label goes 55 pixels below the point, or 55
                // below the top edge when the point is beyond it. Near the bottom, it goes 55
                // above the point, or 55 above the bottom edge. Example: top 50, bottom 450 and a
                // point at 90 give 145.
                if (coordinateY[0] - 80 > YMax && coordinateY[0] + 80 < YMin)
                    _chart.ViewXY.Annotations[0].LocationScreenCoords.Y = (float) coordinateY[0] - 55;
                else if (coordinateY[0] - 80 < YMax)
                {
                    if (coordinateY[0] < YMax + 100 && coordinateY[0] > YMax)
                        _chart.ViewXY.Annotations[0].LocationScreenCoords.Y = (float) coordinateY[0] + 55;
                    else
                        _chart.ViewXY.Annotations[0].LocationScreenCoords.Y = YMax + 55;
                }
                else
                {
                    if (coordinateY[0] > YMin - 100 && coordinateY[0] < YMin)
                        _chart.ViewXY.Annotations[0].LocationScreenCoords.Y = (float) coordinateY[0] - 55;
                    else
                        _chart.ViewXY.Annotations[0].LocationScreenCoords.Y = YMin - 55;
                }

                // Assumes the chosen series has an event marker at index 0; that marker highlights
                // the tracked point.
                _chart.ViewXY.Annotations[0].Visible = true;
                xy.FreeformPointLineSeries[ManualTrackerActiveLayer].SeriesEventMarkers[0].XValue = closestPoint.X;
                xy.FreeformPointLineSeries[ManualTrackerActiveLayer].SeriesEventMarkers[0].YValue = closestPoint.Y;
                xy.FreeformPointLineSeries[ManualTrackerActiveLayer].SeriesEventMarkers[0].Visible = true;
            }
        }
        /// <summary>
        /// While the left button is held, only the series chosen on mouse down is followed, so a
        /// drag slides along one layer even when another layer's point is nearer. Label and marker
        /// use the same placement rules as _chart_MouseDown. Without the left button the tracker
        /// and all markers are hidden, so the tracker shows only during a press.
        /// </summary>
        private void _chart_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && xy.FreeformPointLineSeries.Count > 0)
            {
                var mousepoint = e.GetPosition(_chart);
                if (_chart.ViewXY.Annotations.Count == 0)
                {
                    var tracker = new AnnotationXY();
                    tracker.Text = "";
                    tracker.Tag = "Tracker";
                    tracker.Style = AnnotationStyle.None;
                    tracker.MouseInteraction = false;
                    _chart.ViewXY.Annotations.Add(tracker);
                }
                var an = _chart.ViewXY.Annotations[0];
                // Any exception from the nearest-point search or the marker access is written to
                // the console, and the next mouse move tries again.
                try
                {
                    if (xy.FreeformPointLineSeries[ManualTrackerActiveLayer].SolveNearestDataPointByCoord(
                            (int) mousepoint.X,
                            (int) mousepoint.Y, out double rx, out double ry, out int ind) == true)
                    {
                        _chart.ViewXY.Annotations[0].Text =
                            XSlot.DisplayName + "= " + rx.ToString("0.00") + "\n" + YSlot.DisplayName + "= " +
                            ry.ToString("0.00");

                        
                        float[] coordinateX = XAxis.ValuesToCoords(new double[] { rx }, true);
                        float[] coordinateY = YAxis.ValuesToCoords(new double[] { ry }, true);
                        float YMin = YAxis.ValueToCoord(YAxis.Minimum, true);
                        float YMax = YAxis.ValueToCoord(YAxis.Maximum, true);
                        float XMin = XAxis.ValueToCoord(XAxis.Minimum, true);
                        float XMax = XAxis.ValueToCoord(XAxis.Maximum, true);

                        if (coordinateX[0] < XMax - 82 && coordinateX[0] > XMin + 82)
                            _chart.ViewXY.Annotations[0].LocationScreenCoords.X = (float) coordinateX[0];
                        else if (coordinateX[0] > XMax - 82)
                            _chart.ViewXY.Annotations[0].LocationScreenCoords.X = XMax - 82;
                        else if (coordinateX[0] < XMin + 82)
                            _chart.ViewXY.Annotations[0].LocationScreenCoords.X = XMin + 82;

                        if (coordinateY[0] - 80 > YMax && coordinateY[0] + 80 < YMin)
                            _chart.ViewXY.Annotations[0].LocationScreenCoords.Y = (float) coordinateY[0] - 55;
                        else if (coordinateY[0] - 80 < YMax)
                        {
                            if (coordinateY[0] < YMax + 100 && coordinateY[0] > YMax)
                                _chart.ViewXY.Annotations[0].LocationScreenCoords.Y = (float) coordinateY[0] + 55;
                            else
                                _chart.ViewXY.Annotations[0].LocationScreenCoords.Y = YMax + 55;
                        }
                        else
                        {
                            if (coordinateY[0] > YMin - 100 && coordinateY[0] < YMin)
                                _chart.ViewXY.Annotations[0].LocationScreenCoords.Y = (float) coordinateY[0] - 55;
                            else
                                _chart.ViewXY.Annotations[0].LocationScreenCoords.Y = YMin - 55;
                        }

                        _chart.ViewXY.Annotations[0].Visible = true;
                        xy.FreeformPointLineSeries[ManualTrackerActiveLayer].SeriesEventMarkers[0].XValue = rx;
                        xy.FreeformPointLineSeries[ManualTrackerActiveLayer].SeriesEventMarkers[0].YValue = ry;
                        xy.FreeformPointLineSeries[ManualTrackerActiveLayer].SeriesEventMarkers[0].Visible = true;
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine("Error in ScatterPlot._chart_MouseMovemousemove solving nearest data :\n" +
                                      exc.Message);
                }
            }
            else
            {
                if (_chart.ViewXY.Annotations.Count > 0)
                {
                    if (_chart.ViewXY.Annotations[0].Visible)
                    {
                        {
                            _chart.ViewXY.Annotations[0].Visible = false;
                            foreach (var series in xy.FreeformPointLineSeries)
                            {
                                if (series.SeriesEventMarkers.Count > 0)
                                    series.SeriesEventMarkers[0].Visible = false;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Once the button is released and the tracker is showing, hides the tracker and every
        /// series' first marker.
        /// </summary>
        private void _chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (_chart.ViewXY.Annotations.Count > 0)
            {
                if (_chart.ViewXY.Annotations[0].Visible)
                {
                    _chart.ViewXY.Annotations[0].Visible = false;
                    foreach (var series in xy.FreeformPointLineSeries)
                    {
                        if (series.SeriesEventMarkers.Count > 0)
                            series.SeriesEventMarkers[0].Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// PlotActualMin and PlotActualMax are the model's plot range, which RedrawPlot uses to
        /// narrow the plotted time span. A LayerValueIndex change moves the per-layer cursor
        /// markers.
        /// </summary>
        private void ModelPropertiesChanged(object s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("PlotActualMin") || e.PropertyName.Equals("PlotActualMax"))
            {
                updateGraph();
            }

            if (e.PropertyName.Equals("LayerValueIndex"))
            {
                ModelCursorPositionChanged(s, e);
            }
        }
        
        /// <summary>
        /// Moves each series' first event marker to the X and Y values at the model's cursor sample
        /// for that series' layer. With the reference flag on it then redraws, because the segment
        /// RedrawPlot shows depends on the cursor.
        /// </summary>
        private void ModelCursorPositionChanged(object s, EventArgs e)
        {
            foreach (var series in xy.FreeformPointLineSeries)
            {
                if (series.PointCount > 0)
                {
                    if (series.SeriesEventMarkers.Count > 0)
                    {
                        var marker = series.SeriesEventMarkers[0];
                        // The series tag holds the position of the layer in ActiveLayerInfo.
                        var layer = model.ActiveLayerInfo.ElementAtOrDefault(int.Parse(series.Tag.ToString()));
                        // This position selects the per-layer signal in XSlot.Signals and
                        // YSlot.Signals.
                        var index = model.ActiveLayerInfo.IndexOf(layer);
                        // A tag with no matching active layer gives null here and the series is
                        // skipped.
                        if (layer != null && layer.IsActive)
                        {
                            try
                            {
                                var signalx = XSlot.Signals[index];
                                var signaly = YSlot.Signals[index];

                                // A layer that lacks either signal is skipped, and its marker
                                // keeps its previous state.
                                if (signalx == null || signaly == null) continue;

                                int indexTimeX = signalx.TimeVectorTag;
                                int indexTimeY = signaly.TimeVectorTag;

                                {
                                    // Live-data and ASCII_MultiRate layers look up the cursor
                                    // sample with GetLiveDataIndex; other layers use GetDataIndex.
                                    // When either index is -1 the marker is hidden. Otherwise, if
                                    // the indices pass the bound checks, the marker moves to the X
                                    // value and Y value at those indices and is shown.
                                    if (layer.IsLiveData || layer.StructureType == Model.StructureTypes.ASCII_MultiRate)
                                    {
                                        var liveIndexX = layer.GetLiveDataIndex(signalx);
                                        var liveIndexY = layer.GetLiveDataIndex(signaly);
                                        if (liveIndexX > -1 && liveIndexY > -1)
                                        {
                                            if (liveIndexX < XSlot.Signals[index].Values.Count())
                                            {
                                                marker.XValue = signalx.Values[liveIndexX];
                                                marker.YValue = signaly.Values[liveIndexY];
                                                marker.Visible = true;
                                            }
                                        }
                                        else
                                        {
                                            marker.Visible = false;
                                        }
                                    }
                                    else
                                    {
                                        int dataIndexX = layer.GetDataIndex(signalx);
                                        int dataIndexY = layer.GetDataIndex(signaly);
                                        if (dataIndexX > -1 && dataIndexY > -1)
                                        {
                                            if (dataIndexX < XSlot.Signals[index].Values.Count() &&
                                                (signalx.Values.Count() > dataIndexX &&
                                                 signaly.Values.Count() > dataIndexY))
                                            {
                                                marker.XValue = signalx.Values[dataIndexX];
                                                marker.YValue = signaly.Values[dataIndexY];
                                                marker.Visible = true;
                                            }
                                        }
                                        else
                                        {
                                            marker.Visible = false;
                                        }
                                    } 
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Error in Scatterplot, at ModelCursorPositionChanged :\n" + ex.Message);
                            }
                        }
                    }
                }
            }
            // With the reference flag on, RedrawPlot shows only the samples between the cursor and
            // the reference cursor, so a cursor move needs a redraw.
            if (model.isRefFlagOn)
                updateGraph();
        }

        #region Layout

        /// <summary>
        /// Restores legend columns from a saved layout. The headers "Delta", "Min.", "Max." and
        /// "Average" first switch on their statistic column. Any header whose text exactly equals a
        /// legend column header then gets its stored width.
        /// </summary>
        internal void SetHeaderLayout(List<LegendHeaderModel> legendHeader)
        {
            foreach (var header in legendHeader)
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
                var column = LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                if (column != null)
                    column.Width = header.Width;
            }
        }


        /// <summary>
        /// Applies an edited virtual channel definition to a virtual-channel slot. A rename is
        /// found by the old name and copied to the cluster and every per-layer signal; any
        /// exception in that part is ignored. A changed source or formula is found by ID, each
        /// per-layer signal reloads its values from its layer, and the plot is redrawn after each
        /// reload.
        /// </summary>
        public void UpdateVC(VCDefinition Channel)
        {
            bool s_changed = (Channel.OldName != Channel.Name);

            if (s_changed)
            {

                try
                {
                    var cluster = Signals.Where(x => x.name == Channel.OldName && x.IsVirtualChannel == true).FirstOrDefault();
                    if (cluster != null)
                    {
                        cluster.name = Channel.Name;
                        cluster.DisplayName = Channel.Name;
                        foreach (var sig in cluster.Signals)
                        {
                            if (sig != null)
                            {
                                sig.Name = Channel.Name;
                                sig.DisplayName = Channel.Name;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }

            if (Channel.HasSourcesChanged || Channel.HasFormulaChanged)
            {
                var cluster = Signals.Where(x => x.ID == Channel.ID && x.IsVirtualChannel).FirstOrDefault();
                if (cluster != null)
                {
                    foreach (var signal in cluster.Signals)
                    {
                        if (signal != null)
                        {
                            // The layer is matched on Number against signal.Layer, so each
                            // signal's Layer must name a loaded layer.
                            var layer = model.LayerInfos.Where(x => x.Number == signal.Layer).FirstOrDefault();
                            var s = layer.LoadSignalFromLayer(signal.ID);
                            if (s != null)
                            {
                                signal.Values = s.Values;
                                RedrawPlot();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the request straight to the controller. FilterChanged2 uses it to rebuild point
        /// series from a filtered signal.
        /// </summary>
        public float[] GetTimeVectorFromSignal(MySignal Signal)
        {
            return model.controller.GetTimeVectorFromSignal(Signal);
        }

        /// <summary>
        /// After the legend changes a cluster, colors its per-layer signals through
        /// UpdateMySignalColors. It then copies the cluster's unit, auto-distribution, format and
        /// filter flag onto each non-null signal.
        /// </summary>
        void UpdateMySignalProperties(SignalCluster cluster)
        {

            if (cluster != null)
            {
                UpdateMySignalColors(cluster);

                foreach (var signal in cluster.Signals)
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

        void UpdateMySignalColors(SignalCluster cluster)
        {


            if (cluster != null)
            {
                {
                    foreach (var signal in cluster.Signals)
                    {
                        if (signal != null)
                        {
                            // With more than one active layer each signal takes its layer's color,
                            // so the layers can be told apart. With a single layer it takes the
                            // cluster's own color.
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
        }

        /// <summary>
        /// Builds a fresh cluster whose signals line up with the current ActiveLayerInfo. Slot j
        /// holds the source channel loaded from layer j, stamped with this plot's ContentID and
        /// colored by layer. Display, axis and filter settings are copied from the given cluster,
        /// and a null cluster gives null. Errors are shown in a message box and logged, and the
        /// partly filled cluster is still returned. Min and max are recalculated only when loading
        /// finishes without error.
        /// </summary>
        private SignalCluster TransformLegendClusterToFit(SignalCluster cluster)
        {

            if (cluster == null) return null;

            var Temp_i_Cluster = new SignalCluster(model.ActiveLayerInfo.Count);
            Temp_i_Cluster.name = cluster.name;
            Temp_i_Cluster.DisplayColor = cluster.DisplayColor;
            Temp_i_Cluster.YAxisKey = cluster.YAxisKey;
            Temp_i_Cluster.YAxisTier = cluster.YAxisTier;
            Temp_i_Cluster.ParallelMode = cluster.ParallelMode;
            Temp_i_Cluster.ShowYAxis = cluster.ShowYAxis;
            Temp_i_Cluster.AbsoluteMinimum = cluster.AbsoluteMinimum;
            Temp_i_Cluster.AbsoluteMaximum = cluster.AbsoluteMaximum;
            Temp_i_Cluster.AutoDistribute = cluster.AutoDistribute;
            Temp_i_Cluster.Distribution = cluster.Distribution;
            Temp_i_Cluster.DisplayName = cluster.DisplayName;
            Temp_i_Cluster.Format = cluster.Format;
            Temp_i_Cluster.WindowID = ContentID;
            Temp_i_Cluster.IsVirtualChannel = cluster.IsVirtualChannel;
            Temp_i_Cluster.Filter = cluster.Filter;
            Temp_i_Cluster.CutOffFrequency = cluster.CutOffFrequency;
            Temp_i_Cluster.FilterParamChanged = cluster.FilterParamChanged;
            Temp_i_Cluster.SourceGroup = cluster.SourceGroup;
            Temp_i_Cluster.Group = cluster.Group;
            Temp_i_Cluster.Unit = cluster.Unit;


            // The loop below runs once per signal slot of the new cluster and reads
            // ActiveLayerInfo[j] for each, so the slot count must not exceed the number of active
            // layers.
            var CountSignals_Cluster = cluster.Signals.Count();
            var CountSignals_TempiCluster = Temp_i_Cluster.Signals.Count();
            try
            {

                if (CountSignals_Cluster > 0)
                {
                    for (var j = 0; j < CountSignals_TempiCluster; j++)
                    {
                        var c = model.ActiveLayerInfo[j];
                        // CAN layers always load the channel as a signal. Other layers load
                        // virtual channels with LoadChannelFromLayer and ordinary ones with
                        // LoadSignalFromLayer. A null result leaves that slot empty and uncolored.
                        switch (c.StructureType)
                        {
                            case Model.StructureTypes.CAN:
                                Temp_i_Cluster.Signals[j] = c.LoadSignalFromLayer(cluster.ID);
                                if (Temp_i_Cluster.Signals[j] != null)
                                    Temp_i_Cluster.Signals[j].WindowID = ContentID;
                                break;
                            default:
                                if (cluster.IsVirtualChannel)
                                    Temp_i_Cluster.Signals[j] = c.LoadChannelFromLayer(cluster.ID);
                                else
                                    Temp_i_Cluster.Signals[j] = c.LoadSignalFromLayer(cluster.ID);
                                if (Temp_i_Cluster.Signals[j] != null)
                                    Temp_i_Cluster.Signals[j].WindowID = ContentID;
                                break;
                        }

                        if (Temp_i_Cluster.Signals[j] != null)
                        {
                            Temp_i_Cluster.Signals[j].DisplayColor = Controller.getLayerColor(model.ActiveLayerInfo[j].Number);
                            Temp_i_Cluster.Signals[j].Color = Temp_i_Cluster.Signals[j].DisplayColor;
                        }
                    }
                }
                else
                {
                    // When the source cluster has no signals, every active layer is tried with
                    // LoadSignalFromLayer. Signals that are found get their layer color but no
                    // WindowID stamp.
                    if (model.ActiveLayerInfo.Count > 0)
                    {
                        for (int i = 0; i < model.ActiveLayerInfo.Count; i++)
                        {
                            Temp_i_Cluster.Signals[i] = model.ActiveLayerInfo[i].LoadSignalFromLayer(cluster.ID);
                            if (Temp_i_Cluster.Signals[i] != null)
                                Temp_i_Cluster.Signals[i].DisplayColor = Controller.getLayerColor(model.ActiveLayerInfo[i].Number);
                        }
                    }
                }
                Temp_i_Cluster.CalculateMaxValue();
                Temp_i_Cluster.CalculateMinValue();
            }
            catch (Exception e)
            {
                CustomMessageBox messageBox = new CustomMessageBox("Error in: \nScatterplot.TransformLegendClusterToFit\n" + e.Message, MessageBoxImage.Error)
                {
                    Owner = model.mainWindow
                };
                messageBox.ShowDialog();
                Controller.LogError("Error in Scatterplot.TransformLegendClusterToFit\n" + e.Message);
            }

            return Temp_i_Cluster;
        }

        #endregion

        /// <summary>
        /// Replaces the chart's view with a new one holding one X and one Y axis, sets mouse zoom
        /// and pan behaviour, and subscribes to chart, model and layer events. Each call adds the
        /// model handlers again, while Close removes one subscription of each.
        /// </summary>
        public void createPlotmodel()
        {
            _chart.Title.Text = "";
            _chart.Title.Shadow.Style = TextShadowStyle.None;
            _chart.ViewXY = new ViewXY();
            XAxis = new AxisX();
            _chart.ChartRenderOptions.UpdateType = ChartUpdateTypes.SyncRender;
            XAxis.Title.Shadow.Style = TextShadowStyle.None;
            YAxis = new AxisY();
            YAxis.Title.Shadow.Style = TextShadowStyle.None;
            XAxis.Title.Text = "";
            YAxis.Title.Text = "";
            XAxis.Title.MouseInteraction = false;
            YAxis.Title.MouseInteraction = false;
            // Range limits start at the full float range. RangeRevertEnabled true means the axes
            // move freely: both RangeChanged handlers return at once and the pan handler skips
            // clamping. SetAxisSettings sets it to false for clusters without auto-distribution,
            // which turns on clamping to the limits.
            XAxis.RangeRevertMaximum = float.MaxValue;
            XAxis.RangeRevertMinimum = float.MinValue;
            YAxis.RangeRevertMaximum = float.MaxValue;
            YAxis.RangeRevertMinimum = float.MinValue;
            XAxis.RangeRevertEnabled = true;
            XAxis.MouseScaling = false;
            YAxis.RangeRevertEnabled = true;
            YAxis.MouseScaling = false;
            // With clamping on, a new range past a limit is cut back to it. Example: with limits 0
            // to 100, a zoom to -10..120 becomes 0..100, both on the event arguments and on the
            // axis.
            XAxis.RangeChanged +=
                (object s, RangeChangedEventArgs e) =>
                {
                    var axis = XAxis;
                    if (axis.RangeRevertEnabled)
                        return;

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
                };
            YAxis.RangeChanged +=
                (object s, RangeChangedEventArgs e) =>
                {
                    var axis = YAxis;
                    if (axis.RangeRevertEnabled)
                        return;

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
                };
            _chart.ChartRenderOptions.AntiAliasLevel = 0;
            xy = _chart.ViewXY;
            // The wheel zooms in both directions and the middle button zooms. The right button
            // starts as pan and is remapped by ZoomMode. The left button is left to the tracker
            // handlers.
            xy.ZoomPanOptions.MouseWheelZooming = MouseWheelZooming.HorizontalAndVertical;
            xy.ZoomPanOptions.MiddleMouseButtonAction = MouseButtonAction.Zoom;
            xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.Pan;
            xy.ZoomPanOptions.AxisMouseWheelAction = AxisMouseWheelAction.Zoom;
            xy.ZoomPanOptions.PanDirection = PanDirection.Both;
            xy.ZoomPanOptions.LeftMouseButtonAction = MouseButtonAction.None;
            
            xy.XAxes.Add(XAxis);
            xy.YAxes.Add(YAxis);

            _chart.ViewXY.GraphBackground.GradientFill = GradientFill.Solid;

            _chart.MouseMove += _chart_MouseMove;
            // PreviewMouseDown tunnels, so _chart_MouseDown runs before the chart itself handles
            // the press.
            _chart.PreviewMouseDown += _chart_MouseDown;
            _chart.MouseUp += _chart_MouseUp;

            model.PropertyChanged += ModelPropertiesChanged;
            model.RefCursorPositionChanged += ModelRefCursorPositionChanged;
            model.ActiveLayerInfo.CollectionChanged += ModelActiveLayerInfoCollectionChanged;
            _chart.KeyDown += Plot_KeyDown;
            xy.BeforePanning += MyAxisBeforePanChanged;
        }

        /// <summary>
        /// Removes all scatter series; axes, annotations and subscriptions stay. Callers rebuild
        /// the series afterwards, one per active layer.
        /// </summary>
        internal void Reset()
        {
            xy.FreeformPointLineSeries.Clear();
        }

        /// <summary>
        /// Redraws only when both slots are set. Exceptions from RedrawPlot are caught here and go
        /// no further.
        /// </summary>
        public void updateGraph()
        {
            try
            {
                if (this.XSlot != null && this.YSlot != null)
                {
                    RedrawPlot();
                }
            }
            catch (Exception e)
            {
                var f = e.Message;
            }

        }
        /// <summary>
        /// Refills the existing series with X/Y pairs, one series per active layer. It acts only
        /// while the series count equals the active layer count, as newCheckPlot and
        /// ModelActiveLayerInfoCollectionChanged leave it. For each layer, X and Y samples are
        /// paired by time: the longer time vector drives the loop, and each of its samples looks up
        /// the matching index in the other vector.
        /// </summary>
        private void RedrawPlot()
        {
            for (int j = 0; j < model.ActiveLayerInfo.Count; j++)
            {
                if (xy.FreeformPointLineSeries.Count == model.ActiveLayerInfo.Count)
                {
                    var series = xy.FreeformPointLineSeries[j];
                    series.Clear();

                    // If either slot holds fewer signals than there are active layers, the method
                    // stops for all layers after clearing the current one.
                    if (model.ActiveLayerInfo.Count() > this.XSlot.Signals.Count() ||
                        model.ActiveLayerInfo.Count() > this.YSlot.Signals.Count())
                        return;
                    if (this.XSlot.Signals[j] != null && this.YSlot.Signals[j] != null)
                    {
                        // A layer with an empty X or Y signal keeps its series empty, and the loop
                        // moves on.
                        if (this.XSlot.Signals[j].Values.Count() == 0) continue;
                        if (this.YSlot.Signals[j].Values.Count() == 0) continue;

                        var indexTag = series.Tag.ToString();

                        // The series tag is the layer's position in ActiveLayerInfo. It selects
                        // the layer whose TimeVectorOffset and color apply.
                        var layerDataInfo = model.ActiveLayerInfo[int.Parse(indexTag)];
                        series.IndividualPointColoring = PointColoringTarget.Color1;

                        int startIndex = 0;
                        int endIndex = 0;
                        int markerStartIndex = 0;
                        int markerEndIndex = 0;
                        string lessNumOfPoints = "X";

                        var Xvector = model.controller.GetTimeVectorFromSignal(this.XSlot.Signals[j]);
                        var Yvector = model.controller.GetTimeVectorFromSignal(this.YSlot.Signals[j]);

                        // An empty time vector stops the whole redraw, not just this layer.
                        if (Xvector.Length == 0 || Yvector.Length == 0) return;

                        // lessNumOfPoints becomes "Y" when the Y time vector has more samples, so
                        // the longer vector drives the loop; equal lengths leave X driving.
                        // Example: 1000 X samples and 5000 Y samples give 5000 lookups into the X
                        // times.
                        if (Yvector.Length > Xvector.Length)
                            lessNumOfPoints = "Y";

                        // The plotted span is where both signals have data, from the later start
                        // to the earlier end. Example: X times 0..10 and Y times 2..12 give 2..10.
                        var min = Math.Max(Xvector[0], Yvector[0]);
                        var max = Math.Min(Xvector.Last(), Yvector.Last());

                        // Unless AlwaysFullRange is set, and only while model.LCPlotWindows is not
                        // empty, the span is narrowed to the model's plot range. That range is
                        // shifted into this layer's time base by subtracting TimeVectorOffset.
                        // Example: PlotActualMin 5 with offset 1 moves a start of 2 up to 4.
                        if (!AlwaysFullRange && model.LCPlotWindows.Count > 0)
                        {
                            if ((model.PlotActualMin - layerDataInfo.TimeVectorOffset) > min)
                                min = model.PlotActualMin - layerDataInfo.TimeVectorOffset;
                            if ((model.PlotActualMax - layerDataInfo.TimeVectorOffset) < max)
                                max = model.PlotActualMax - layerDataInfo.TimeVectorOffset;
                        }

                        // Start and end become sample indices in the driving vector. With the
                        // reference flag on, the cursor and reference cursor positions, shifted by
                        // the same offset, give a marked index range whichever of the two is
                        // larger.
                        if (lessNumOfPoints == "X")
                        {
                            startIndex = model.controller.getTimeIndex(min, Xvector, false);
                            endIndex = model.controller.getTimeIndex(max, Xvector, false);
                            if (model.isRefFlagOn)
                            {
                                markerStartIndex = model.controller.getTimeIndex(Math.Min(model.cursorPosition - layerDataInfo.TimeVectorOffset, model.RefCursorPosition - layerDataInfo.TimeVectorOffset), Xvector, false);
                                markerEndIndex = model.controller.getTimeIndex(Math.Max(model.cursorPosition - layerDataInfo.TimeVectorOffset, model.RefCursorPosition - layerDataInfo.TimeVectorOffset), Xvector, false);
                            }
                        }
                        else
                        {
                            startIndex = model.controller.getTimeIndex(min, Yvector, false);
                            endIndex = model.controller.getTimeIndex(max, Yvector, false);
                            if (model.isRefFlagOn)
                            {
                                markerStartIndex = model.controller.getTimeIndex(Math.Min(model.cursorPosition - layerDataInfo.TimeVectorOffset, model.RefCursorPosition - layerDataInfo.TimeVectorOffset), Yvector, false);
                                markerEndIndex = model.controller.getTimeIndex(Math.Max(model.cursorPosition - layerDataInfo.TimeVectorOffset, model.RefCursorPosition - layerDataInfo.TimeVectorOffset), Yvector, false);
                            }
                        }

                        // An inverted or negative range, or an end index below 1, ends the whole
                        // redraw, so later layers are not refilled in this call.
                        if (startIndex > endIndex)
                            return;
                        if (startIndex < 0 || endIndex < 1) return;

                        var seriesColor = ((SolidColorBrush)Controller.getLayerColor(layerDataInfo.Number)).Color;

                        try
                        {
                            // One point per driving sample from startIndex to endIndex inclusive,
                            // stored at i - startIndex; indices 10..14, for example, give five
                            // points.
                            var points = new SeriesPoint[endIndex - startIndex + 1];
                            for (int i = startIndex; i <= endIndex; i++)
                            {
                                var pointColor = seriesColor;
                                // With the reference flag on, points outside the
                                // cursor-to-reference range stay in the series but are
                                // transparent, so only that segment is visible.
                                if (model.isRefFlagOn && (i < markerStartIndex || i > markerEndIndex))
                                {
                                    pointColor = Colors.Transparent;
                                }
                                if (lessNumOfPoints == "X")
                                {
                                    try
                                    {
                                        // X drives here: X value i is paired with the Y value at
                                        // the index whose time matches Xvector[i]. A pair without
                                        // a valid Y index or X value becomes a NaN, transparent
                                        // point, which keeps the array positions aligned.
                                        if (this.XSlot.Signals[j].Values.Count() >= i)
                                        {
                                            var Yindex = model.controller.getTimeIndex(Xvector[i], Yvector, false);
                                            if (Yindex >= 0 && Yindex < this.YSlot.Signals[j].Values.Count() &&
                                                i < this.XSlot.Signals[j].Values.Count())
                                            {
                                                float xAxisValue = this.XSlot.Signals[j].Values[i];
                                                float yAxisValue = this.YSlot.Signals[j].Values[Yindex];
                                                points[i - startIndex] =
                                                    new SeriesPoint(xAxisValue, yAxisValue, pointColor);
                                            }
                                            else
                                            {
                                                points[i - startIndex] = new SeriesPoint(double.NaN, double.NaN,
                                                    Colors.Transparent);
                                            }
                                        }
                                        else
                                        {
                                            points[i - startIndex] = new SeriesPoint(double.NaN, double.NaN,
                                                Colors.Transparent);
                                            continue;
                                        }
                                    }
                                    catch (Exception e) { }
                                }
                                else if (lessNumOfPoints == "Y")
                                {
                                    // Y drives here: Y value i is paired with the X value at the
                                    // index matching Yvector[i]. The same NaN placeholder is used
                                    // when either side is out of range.
                                    var Xindex = model.controller.getTimeIndex(Yvector[i], Xvector, false);
                                    if (Xindex >= this.XSlot.Signals[j].Values.Count() ||
                                        !(this.YSlot.Signals[j].Values.Count() > i))
                                    {
                                        points[i - startIndex] =
                                            new SeriesPoint(double.NaN, double.NaN, Colors.Transparent);
                                    }
                                    else
                                    {
                                        var xAxisValue = this.XSlot.Signals[j]
                                            .Values[model.controller.getTimeIndex(Yvector[i], Xvector, false)];
                                        _ = model.controller.getTimeIndex(Yvector[i], Xvector, false);
                                        if (Xindex >= 0 && i < this.YSlot.Signals[j].Values.Count())
                                        {
                                            float yAxisValue = this.YSlot.Signals[j].Values[i];
                                            points[i - startIndex] =
                                                new SeriesPoint(xAxisValue, yAxisValue, pointColor);
                                        }
                                        else points[i - startIndex] =
                                            new SeriesPoint(double.NaN, double.NaN, Colors.Transparent);
                                    }
                                }
                            }

                            // The whole array replaces the series points in one assignment.
                            series.Points = points;
                        }
                        catch (Exception e)
                        {
                            // Errors while building points are logged, and the series stays
                            // cleared.
                            Controller.LogError("ERROR in RedrawPlot : \n" + e.Message);
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the two slots from layout records, with settings only and no signal data. Entry
        /// 0 goes to the X slot and each later non-null entry to the Y slot, so with more than two
        /// entries the last one wins. The stored color string goes through BrushConverter and must
        /// produce a SolidColorBrush.
        /// </summary>
        internal void setDataFromLayout(List<ClusterForXML> list)
        {
            MemClusters = list;
            for (int i = 0; i < MemClusters.Count; i++)
            {
                if (MemClusters[i] != null)
                {
                    var s = new SignalCluster(model.ActiveLayerInfo.Count);
                    s.AbsoluteMaximum = MemClusters[i].AbsoluteMax.ToString() ?? "";
                    s.AbsoluteMinimum = MemClusters[i].AbsoluteMin.ToString() ?? "";
                    s.IsVirtualChannel = MemClusters[i].IsVirtualChannel;
                    s.AutoDistribute = MemClusters[i].Autodistribute;
                    s.AxisChanged = MemClusters[i].AxisChanged;
                    s.SourceGroup = MemClusters[i].SourceGroup;
                    s.DisplayColor =
                        (SolidColorBrush)new BrushConverter().ConvertFromString(MemClusters[i].Color);
                    s.DisplayName = MemClusters[i].DisplayName;
                    s.Distribution = MemClusters[i].Distribution;
                    s.Format = MemClusters[i].Format;
                    s.name = MemClusters[i].Name;
                    s.ParallelMode = MemClusters[i].ParallelMode;
                    s.ShowYAxis = MemClusters[i].ShowYAxis;
                    s.Unit = MemClusters[i].Unit;
                    s.Visibility = MemClusters[i].Visibility;
                    s.WindowID = MemClusters[i].WindowID;
                    s.YAxisKey = MemClusters[i].YAxisKey;
                    s.YAxisTier = MemClusters[i].YaxisTier;

                    if (i == 0)
                        XSlot = s;
                    else
                        YSlot = s;
                }
            }
        }

        /// <summary>
        /// Full rebuild. Both slots are reloaded for the current layers and the series cleared.
        /// Axis limits and filters flagged on the slots are applied, and one series is created per
        /// active layer. The plot is then redrawn and the axis titles, legend width and grid
        /// visibility set. Any exception stops the rebuild and is dropped.
        /// </summary>
        internal void newCheckPlot()
        {
            try
            {
                // Both slots are replaced by freshly loaded copies; a null slot stays null.
                var plotXSlot = TransformLegendClusterToFit(XSlot);
                var plotYSlot = TransformLegendClusterToFit(YSlot);
                
                this.XSlot = plotXSlot;
                this.YSlot = plotYSlot;
                
                Reset();
                if (this.XSlot != null)
                {
                    if (this.XSlot.AxisChanged) SetAxisSettings(XAxis);
                    if (this.XSlot.Filter) FilterChanged(XSlot);
                }
                if (this.YSlot != null)
                {
                    if (this.YSlot.AxisChanged) SetAxisSettings(YAxis);
                    if (this.YSlot.Filter) FilterChanged(YSlot);
                }


                // RedrawPlot needs the series count to equal the active layer count, so a series
                // is added for every layer even when it is empty, and the zoom-to-fit on that path
                // has its own try. model.CreateScatterPointLineSeries takes the Y cluster before
                // the X cluster.
                if (XSlot != null && YSlot != null)
                {
                    for (int i = 0; i < model.ActiveLayerInfo.Count; i++)
                    {

                        var series =
                            model.CreateScatterPointLineSeries(YSlot, XSlot, i, this.LineVisibility);

                        if (series != null && series.PointCount > 0)
                        {
                            xy.FreeformPointLineSeries.Add(series);
                            this._chart.ViewXY.ZoomToFit();
                        }
                        else
                        {
                            xy.FreeformPointLineSeries.Add(series);
                            try
                            {
                                this._chart.ViewXY.ZoomToFit();
                            }
                            catch (Exception c)
                            {
                            }
                        }
                    }
                }
                updateGraph();
                if (XSlot != null)
                    XAxis.Title.Text = XSlot.name;
                else
                    XAxis.Title.Text = "";
                if (YSlot != null)
                    YAxis.Title.Text = YSlot.name;
                else
                    YAxis.Title.Text = "";
                AutoSetLegendSize();
                ApplyDefaultGridVisibilities();
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Used by the selection dialog and by drag and drop; it only forwards to newCheckPlot.
        /// </summary>
        internal void checkPlot()
        {
            newCheckPlot();
        }

        /// <summary>
        /// Detaches this plot from the model and tears down the chart, leaving _chart null and the
        /// control with no content. It removes one subscription of each model handler and of
        /// IsVisibleChanged, clears the series, removes and disposes the chart, and forces a
        /// garbage collection.
        /// </summary>
        public void Close()
        {
            IsVisibleChanged -= WindowVisibilityChanged;

            model.hasLayoutChanged = true;
            Reset();
            model.ActiveLayerInfo.CollectionChanged -= ModelActiveLayerInfoCollectionChanged;
            model.PropertyChanged -= ModelPropertiesChanged;
            model.RefCursorPositionChanged -= ModelRefCursorPositionChanged;
            this.RemoveLogicalChild(this);
            DataContext = null;
            // Content must be a Grid for the removal below, since the as-cast gives null
            // otherwise.
            if (_chart != null)
            {
                (Content as Grid).Children.Remove(_chart);
                _chart.Dispose();
                _chart = null;
            }
            var pN = Parent;
            Content = null;
            GC.Collect();
        }

        #region Setup Sets and Clusters

        /// <summary>
        /// Estimates legend column widths from text length at 6.5 pixels per character plus 32
        /// pixels of padding. It then sizes the legend's grid column to the sum of the column
        /// widths.
        /// </summary>
        public void AutoSetLegendSize()
        {

            double letterWidth = 6.5;
            int ColumnPadding = 32;
            // The name column's floor is "Name  ", 6 characters: 6 × 6.5 + 32 = 71. Longer display
            // names widen it to length × 6.5 without padding, so 20 characters give 130. The value
            // column starts from "Value": 5 × 6.5 + 32 = 64.5.
            var NameSize = "Name  ".Length * letterWidth + ColumnPadding;
            var ValueSize = "Value".Length * letterWidth + ColumnPadding;
            foreach (var cluster in LCon.Clusters)
            {
                // A null entry in LCon.Clusters ends the method before any width is set.
                if (cluster == null) return;
                NameSize = Math.Max(NameSize, cluster.DisplayName.Length * letterWidth);
            }
            LCon.LegendHeader.Columns[0].Width = NameSize;

            var filter = false;
            for (var i = 0; i < LCon.Clusters.Count; i++)
            {
                for (var j = 0; j < LCon.Clusters[i].Signals.Count(); j++)
                {
                    if (LCon.Clusters[i].Signals[j] != null)
                    {
                        var signal = LCon.Clusters[i].Signals[j];
                        // Each non-null signal's formatted absolute maximum and minimum, with the
                        // unit appended, can widen the value column. An 11-character text, for
                        // example, gives 11 × 6.5 + 32 = 103.5.
                        if ((signal.AbsoluteMaximum.ToString(signal.Format) + signal.Unit).Length * letterWidth +
                            ColumnPadding > ValueSize)
                        {
                            var text = signal.AbsoluteMaximum.ToString(signal.Format) + signal.Unit;
                            ValueSize = (signal.AbsoluteMaximum.ToString(signal.Format) + signal.Unit).Length *
                                        letterWidth + ColumnPadding;
                        }

                        if ((signal.AbsoluteMinimum.ToString(signal.Format) + signal.Unit).Length * letterWidth +
                            ColumnPadding > ValueSize)
                        {
                            var text = signal.AbsoluteMinimum.ToString(signal.Format) + signal.Unit;
                            ValueSize = (signal.AbsoluteMinimum.ToString(signal.Format) + signal.Unit).Length *
                                        letterWidth + ColumnPadding;
                        }

                        if (signal.Filter) filter = true;
                    }
                }
            }

            // Any filtered signal adds two characters, 13 pixels, to the value width.
            if (filter) ValueSize += 2 * letterWidth;

            LCon.LegendHeader.Columns[1].Width = ValueSize;

            // The statistic columns after the first two take the value width.
            if (LCon.LegendHeader.Columns.Count > 2)
            {
                for (var i = 2; i < LCon.LegendHeader.Columns.Count; i++)
                {
                    LCon.LegendHeader.Columns[i].Width = ValueSize;
                }
            }

            // ActualWidth comes from layout, so this sum reflects the widths as last rendered
            // rather than the assignments just made.
            var width = 0.0;
            foreach (var column in LCon.LegendHeader.Columns)
                width += column.ActualWidth;
            PlotwindowGrid.ColumnDefinitions[1].Width = new GridLength(width);
        }

        private void TestTimeConcatenation()
        {
            var vector1 = new float[100000];
            var vector2 = new float[50000];
            var vector3 = new float[25000];

            var values1 = new float[vector1.Count()];
            var values2 = new float[vector2.Count()];
            var values3 = new float[vector3.Count()];

            var random = new Random();

            for (var i = 0; i < 100; i++)
            {
                vector1[i] = (float)random.NextDouble() + i;
                values1[i] = random.Next(0, 300);

                if (i % 2 == 0)
                {
                    values2[i / 2] = random.Next();
                    vector2[i / 2] = (float)random.NextDouble() + i / 2;
                }

                if (i % 4 == 0)
                {
                    vector3[i / 4] = (float)random.NextDouble() + i / 4;
                    values3[i / 4] = random.Next(1, 7);
                }
            }

            var vectors = new List<float[]>();
            vectors.Add(vector1);
            vectors.Add(vector2);
            vectors.Add(vector3);

            ResampleSignal(values1, vector1, CalculateFileTime1(vectors));
            MessageBox.Show("calculation done");
        }

        /// <summary>
        /// Merges several time vectors into one sorted list of distinct times. Example: {0, 1, 2}
        /// and {0, 2, 4} give {0, 1, 2, 4}. Every element of each array counts, including entries
        /// never assigned, which are zero.
        /// </summary>
        private float[] CalculateFileTime1(List<float[]> vectors)
        {
            var file_time = new float[1];

            var all_vectors = new List<float>();

            for (var i = 0; i < vectors.Count; i++)
            {
                all_vectors.AddRange(vectors[i]);
            }

            all_vectors = all_vectors.Distinct().ToList();

            all_vectors.Sort();

            file_time = all_vectors.ToArray();
            return file_time;
        }

        /// <summary>
        /// Walks the merged times with one index into the signal's own times, comparing times for
        /// exact float equality. A matching time emits the signal value and advances. A merged time
        /// before the next own sample repeats the last value, which is NaN before the first match.
        /// An own time earlier than the merged time is skipped, and that merged time emits nothing.
        /// Example: own times {1, 3} with merged {1, 2, 3} give {v0, v0, v1}; own {0.5, 1} with
        /// merged {1} give an empty result.
        /// </summary>
        private float[] ResampleSignal(float[] signal, float[] time, float[] fileTime)
        {
            var newSignal_list = new List<float>();

            var tIndex = 0;
            float lastValue = float.NaN;
            for (var i = 0; i < fileTime.Length; i++)
            {
                if ((tIndex <= (time.Length - 1)))
                {
                    if (time[tIndex] > fileTime[i])
                    {
                        newSignal_list.Add(lastValue);
                    }
                    else if (time[tIndex] == fileTime[i])
                    {
                        newSignal_list.Add(signal[tIndex]);
                        lastValue = signal[tIndex];
                        tIndex++;
                    }
                    else if (time[tIndex] < fileTime[i])
                    {
                        tIndex++;
                    }
                }
            }

            return newSignal_list.ToArray();
        }

        /// <summary>
        /// function to apply a lowpass filter to a X-Y-Plot
        /// </summary>
        /// <param name="cluster">y-values too be filtered</param>
        private void FilterChanged(SignalCluster cluster)
        {
            FilterChanged2(cluster);
        }

        /// <summary>
        /// Re-filters or restores a cluster's per-layer values in place. Ordinary channels are
        /// processed only while FilterParamChanged is set: each layer whose definitions contain the
        /// channel ID reloads the raw values, then either low-pass filters them into the cluster's
        /// values or copies them back. Virtual channels take their raw values from the controller's
        /// virtual channel of the same name.
        /// </summary>
        private void FilterChanged2(SignalCluster cluster)
        {
            if (!cluster.IsVirtualChannel)
            {
                if (cluster.FilterParamChanged)
                {
                    {
                        for (int i = 0; i < cluster.Signals.Count(); i++)
                        {
                            LayerInfo vL = model.ActiveLayerInfo[i];
                            if (vL.SignalDefinitions.Where(x => x.ID == cluster.ID).Count() > 0)
                            {
                                var s = vL.LoadSignalFromLayer(cluster.ID);
                                if (s == null) continue;
                                var sVal = s.Values;

                                if (sVal == null)
                                {
                                }
                                else
                                {
                                    // First-order low-pass y[t] = y[t-1] + a·(x[t] - y[t-1]), with
                                    // a = 1 - exp(-2π·fc/fs), fc the signal's CutOffValue and fs =
                                    // 1/Δt from its time vector. Example: Δt 0.01 s gives fs 100
                                    // Hz, and fc 5 Hz then gives a ≈ 0.27. Sample 0 and the last
                                    // sample are not rewritten, so the output starts from the
                                    // value already stored at index 0.
                                    if (cluster.Filter)
                                    {
                                        var n = model.ActiveLayerInfo[i].Number;
                                        var indexTag = s.TimeVectorTag;
                                        var d = cluster.Signals[i].CutOffValue;

                                        for (var t = 1; t < sVal.Count() - 1; t++)
                                        {
                                            float[] temptime = model.controller.GetTimeVectorFromSignal(cluster.Signals[i]);
                                            var deltaTime = Math.Abs(temptime[t] - temptime[t - 1]);
                                            deltaTime = 1.0f / deltaTime; // sample frequency
                                            var RCfilter = Convert
                                                .ToSingle(1 - Math.Exp(-6.283185307179586 * d / deltaTime)); // RC-factor
                                            if (cluster.Signals[i].Values.Count() > t)
                                                cluster.Signals[i].Values[t] = cluster.Signals[i].Values[t - 1] +
                                                                               RCfilter * (sVal[t] -
                                                                                           cluster.Signals[i]
                                                                                               .Values[t - 1]);
                                        }
                                    }
                                    else if (cluster.Signals[i] != null)
                                    {
                                        // With the filter off the raw values are restored. Layers
                                        // of the structure type tested here get a new copy of the
                                        // whole raw array; other layers have the raw values copied
                                        // over the existing array, cut to its length. Every
                                        // PointLineSeries whose title is the cluster name and
                                        // whose tag is the layer number then gets fresh points.
                                        if (model.ActiveLayerInfo[i].StructureType == Model.StructureTypes.Alkamel)
                                        {
                                            var array = new float[sVal.Count()];
                                            sVal.CopyTo(array, 0);
                                            cluster.Signals[i].Values = array;
                                        }
                                        else sVal.Take(cluster.Signals[i].Values.Count()).ToArray()
                                                .CopyTo(cluster.Signals[i].Values, 0);
                                        foreach (var PLSeries in _chart.ViewXY.PointLineSeries)
                                        {
                                            if (PLSeries.Title.Text == cluster.name)
                                                if (PLSeries.Tag.ToString() == model.ActiveLayerInfo[i].Number
                                                    .ToString())
                                                    PLSeries.Points = model.CreatePointLineSeries(cluster.Signals[i],
                                                        GetTimeVectorFromSignal(cluster.Signals[i]), cluster.SeriesType, cluster.ShowPoints).Points;
                                        }
                                    }
                                }

                                // Cleared for each layer that holds the channel. The flag is
                                // checked once before the loop, so later layers are still
                                // processed.
                                cluster.FilterParamChanged = false;
                            }



                        }
                    }
                }

            }
            else
            {
                // The controller's virtual channel serves as the raw source, and its signals are
                // indexed by layer position like the cluster's.
                var vclUpdate = model.controller.GetVCFromName(cluster.name);

                for (var i = 0; i < cluster.Signals.Count(); i++)
                {
                    if (cluster.Filter)
                    {
                        LayerInfo vL = model.ActiveLayerInfo[i];
                        if (cluster.Signals[i] != null)
                        {
                            var cDef = model.VirtualChannel_Definitions.Where(x => x.ID == cluster.ID).FirstOrDefault();
                            var tempTimeVektor = vL.GetVCTimeVector(cDef);
                            if (tempTimeVektor == null) continue;
                            var indexTag = cluster.Signals[i].TimeVectorTag;
                            var d = cluster.Signals[i].CutOffValue;

                            // Same filter formula as for ordinary channels, using the time vector
                            // the layer builds from the channel definition; a layer without one is
                            // skipped.
                            for (var t = 1; t < vclUpdate.Signals[i].Values.Count() - 1; t++)
                            {
                                var timeDistance = Math.Abs(tempTimeVektor[t] - tempTimeVektor[t - 1]);
                                timeDistance = 1.0f / timeDistance; // sample frequency
                                var RCfilter = Convert.ToSingle(1 - Math.Exp(-6.283185307179586 * d / timeDistance)); // RC-factor
                                cluster.Signals[i].Values[t] = cluster.Signals[i].Values[t - 1] +
                                                               RCfilter * (vclUpdate.Signals[i].Values[t] -
                                                                           cluster.Signals[i].Values[t - 1]);
                            }
                        }
                    }
                    else if (cluster.Signals[i] != null)
                    {
                        // When the source lacks a signal for a layer, the method returns and later
                        // layers keep their current values.
                        if (vclUpdate.Signals[i] == null) return;
                        vclUpdate.Signals[i].Values.CopyTo(cluster.Signals[i].Values, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a slot's axis settings to the X or Y axis, chosen by the argument's runtime
        /// type. Auto-distributed clusters leave the axis free (RangeRevertEnabled true); otherwise
        /// clamping turns on. Limits come from CalculateDistributedRange over the cluster's
        /// absolute minimum and maximum. When those do not form a rising pair, clamping is switched
        /// off and the limits return to the full float range. MinMaxChanged applies the limits at
        /// once.
        /// </summary>
        public void SetAxisSettings(object Axis)
        {
            SignalCluster cluster = null;
            if (Axis.GetType() == typeof(AxisX))
            {
                cluster = XSlot;

                if (cluster.AutoDistribute)
                {
                    XAxis.RangeRevertEnabled = true;
                }
                else
                {
                    XAxis.RangeRevertEnabled = false;
                    var diff = cluster.AbsoluteMaxValue - cluster.AbsoluteMinValue;
                }

                // Distribution must be two integers joined by '-', such as "10-90"; anything else
                // throws from int.Parse or from the index.
                var distribution = Array.ConvertAll(cluster.Distribution.Split('-'), x => int.Parse(x)).ToArray();

                if (cluster.AbsoluteMinValue < cluster.AbsoluteMaxValue)
                {
                    var distributedRange = CalculateDistributedRange(cluster.AbsoluteMinValue, cluster.AbsoluteMaxValue, distribution[0] + "-" + distribution[1]);
                    if ((distributedRange[0] != float.NaN) || (distributedRange[1] != float.NaN))
                    {
                        XAxis.RangeRevertMinimum = distributedRange[0];
                        XAxis.RangeRevertMaximum = distributedRange[1];
                    }
                    else
                    {
                        XAxis.RangeRevertMinimum = cluster.AbsoluteMinValue;
                        XAxis.RangeRevertMaximum = cluster.AbsoluteMaxValue;
                    }
                }
                else
                {
                    XAxis.RangeRevertEnabled = false;
                    XAxis.RangeRevertMinimum = float.MinValue;
                    XAxis.RangeRevertMaximum = float.MaxValue;
                }
                if (cluster.MinMaxChanged) XAxis.SetRange(XAxis.RangeRevertMinimum, XAxis.RangeRevertMaximum);
            }
            else if (Axis.GetType() == typeof(AxisY))
            {
                // The same steps for the Y slot and the Y axis.
                cluster = YSlot;

                if (cluster.AutoDistribute)
                {
                    YAxis.RangeRevertEnabled = true;
                }
                else
                {
                    YAxis.RangeRevertEnabled = false;
                    var diff = cluster.AbsoluteMaxValue - cluster.AbsoluteMinValue;
                }

                var distribution = Array.ConvertAll(cluster.Distribution.Split('-'), x => int.Parse(x)).ToArray();

                if (cluster.AbsoluteMinValue < cluster.AbsoluteMaxValue)
                {
                    var distributedRange = CalculateDistributedRange(cluster.AbsoluteMinValue, cluster.AbsoluteMaxValue, distribution[0] + "-" + distribution[1]);
                    if ((distributedRange[0] != float.NaN) || (distributedRange[1] != float.NaN))
                    {
                        YAxis.RangeRevertMinimum = distributedRange[0];
                        YAxis.RangeRevertMaximum = distributedRange[1];
                    }
                    else
                    {
                        YAxis.RangeRevertMinimum = cluster.AbsoluteMinValue;
                        YAxis.RangeRevertMaximum = cluster.AbsoluteMaxValue;
                    }
                }
                else
                {
                    YAxis.RangeRevertEnabled = false;
                    YAxis.RangeRevertMinimum = float.MinValue;
                    YAxis.RangeRevertMaximum = float.MaxValue;
                }
                if (cluster.MinMaxChanged) YAxis.SetRange(YAxis.RangeRevertMinimum, YAxis.RangeRevertMaximum);
            }
        }

        /// <summary>
        /// Points a slot at a different channel name. For each active layer the controller looks up
        /// the named signal; a copy takes the cluster's axis key, tier, format, unit and colors and
        /// fills the slot position matching the layer's order. Layers without the signal get null.
        /// Min and max are then recalculated, and the slot is written back into Signals so the
        /// legend sees it.
        /// </summary>
        public void SetClusterSource(object Axis, string Name, string OldName)
        {
            SignalCluster cluster = null;
            if (Axis.GetType() == typeof(AxisX))
            {
                cluster = XSlot;
            }
            else if (Axis.GetType() == typeof(AxisY))
            {
                cluster = YSlot;
            }

            var displayName = cluster.DisplayName;
            cluster.name = Name;
            if (displayName != OldName)
                cluster.DisplayName = displayName;
            var ind = 0;
            foreach (var layer in model.ActiveLayerInfo)
            {
                var s = layer.Number - 1;
                var signal1 = model.controller.GetSignalFromName(cluster.name, s);
                if (signal1 != null)
                {
                    signal1 = signal1.SignalCopy();
                    signal1.YAxisKey = cluster.YAxisKey;
                    signal1.YAxisTier = cluster.YAxisTier;
                    signal1.Format = cluster.Format;
                    signal1.Unit = cluster.Unit;
                    signal1.Color = cluster.DisplayColor;
                    // As in UpdateMySignalColors, several active layers give the layer color and a
                    // single layer gives the cluster color.
                    if (model.ActiveLayerInfo.Count > 1)
                        signal1.DisplayColor = Controller.getLayerColor(signal1.Layer);
                    else
                        signal1.DisplayColor = cluster.DisplayColor;
                    cluster.Signals[ind] = signal1;
                    ind++;
                }
                else
                {
                    cluster.Signals[ind] = null;
                    ind++;
                }
            }

            cluster.CalculateMinValue();
            cluster.CalculateMaxValue();

            if (Axis.GetType() == typeof(AxisX))
            {
                Signals[0] = XSlot;
            }
            else if (Axis.GetType() == typeof(AxisY))
            {
                Signals[1] = YSlot;
            }
        }

        /// <summary>
        /// Widens a data range so the data fill a chosen band of the axis. Distribution "a-b" puts
        /// the minimum at a percent and the maximum at b percent of the axis span. Example: 0..100
        /// with "10-90" gives upperRegion 10 and Threshhold0100 = 100·100/80 = 125, so the result
        /// is -12.5..112.5, where 0 sits at 10 % and 100 at 90 %. When a + (100 - b) equals 100 the
        /// divisor is zero and float division gives infinite bounds.
        /// </summary>
        private float[] CalculateDistributedRange(float Minimum, float Maximum, string Distribution)
        {
            float[] rs = new float[2];
            //Berechnung vom wahren absoluten Wert
            float AbsoluteValue = Maximum - Minimum;
            //berechnet Abweichungen vom absoluten Wert im 0-100 Bereich
            string[] splitDistribution = Distribution.Split('-');
            int lowerRegion = int.Parse(splitDistribution[0]);
            int upperRegion = 100 - int.Parse(splitDistribution[1]);
            //Berechnung des 0-100 Bereichs
            float Threshhold0100 = 100 * (AbsoluteValue / (100 - lowerRegion - upperRegion));
            //Anwendung vom aktuellen difference zu den fakten
            var resultMinimum = Minimum - ((Threshhold0100 / 100f) * lowerRegion);
            var resultMaximum = Maximum + ((Threshhold0100 / 100f) * upperRegion);
            rs[0] = resultMinimum;
            rs[1] = resultMaximum;
            return rs;
        }

        public void SetDefaultGridVisibilityX(BoolState X)
        {
            DefaultGridVisibility_X = X;
            ApplyDefaultGridVisibilities();
        }
        public void SetDefaultGridVisibilityY(BoolState Y)
        {
            DefaultGridVisibility_Y = Y;
            ApplyDefaultGridVisibilities();
        }

        /// <summary>
        /// Sets both major grids to the default pattern and color, then sets their visibility. TRUE
        /// and FALSE force it. DEFAULT reads DefaultGridVisibility_X or DefaultGridVisibility_Y
        /// from the executable's appSettings and compares with "true" regardless of case. The key
        /// must exist: a missing setting gives null, and reading Value then throws.
        /// </summary>
        public void ApplyDefaultGridVisibilities()
        {
            LinePattern defPat = Controller.getDefaultGridPattern();
            System.Windows.Media.Color defCol = DefaultGridColor;

            XAxis.MajorGrid.Pattern = defPat;
            XAxis.MajorGrid.Color = defCol;
            YAxis.MajorGrid.Pattern = defPat;
            YAxis.MajorGrid.Color = defCol;

            switch (DefaultGridVisibility_X)
            {
                case BoolState.TRUE:
                    XAxis.MajorGrid.Visible = true;
                    break;

                case BoolState.FALSE:
                    XAxis.MajorGrid.Visible = false;
                    break;

                default:
                    var config = ConfigurationManager
                        .OpenExeConfiguration(ConfigurationUserLevel.None);
                    var StringBool = config.AppSettings.Settings["DefaultGridVisibility_X"].Value.ToUpper() == "TRUE";
                    XAxis.MajorGrid.Visible = StringBool;
                    break;
            }
            switch (DefaultGridVisibility_Y)
            {
                case BoolState.TRUE:
                    var constLine1 = xy.ConstantLines.Where(x => x.Title.Text == "Y-Grid").ToList();
                    YAxis.MajorGrid.Visible = true;
                    break;

                case BoolState.FALSE:
                    var constLine2 = xy.ConstantLines.Where(x => x.Title.Text == "Y-Grid").ToList();
                    YAxis.MajorGrid.Visible = false;
                    break;

                default:
                    var constLines = xy.ConstantLines.Where(x => x.Title.Text == "Y-Grid").ToList();
                    var config = ConfigurationManager
                        .OpenExeConfiguration(ConfigurationUserLevel.None);
                    var StringBool = config.AppSettings.Settings["DefaultGridVisibility_Y"].Value.ToUpper() == "TRUE";
                    YAxis.MajorGrid.Visible = StringBool;
                    break;
            }
        }

        /// <summary>
        /// A reference cursor move changes the highlighted segment, so the points are recomputed.
        /// </summary>
        private void ModelRefCursorPositionChanged(object s, EventArgs e)
        {
            updateGraph();
        }

        /// <summary>
        /// Rebuilds everything when the active layer list changes. Each slot is reloaded for the
        /// new layers, keeps its settings from the old slot, and gets layer colors and filtering
        /// again. A new series is created per layer with Tag set to its position, the tag
        /// RedrawPlot and ModelCursorPositionChanged read. Errors are shown in a message box.
        /// </summary>
        private void ModelActiveLayerInfoCollectionChanged(object sender, EventArgs e)
        {
            try
            {
                if (XSlot != null && YSlot != null)
                {
                    var TempSignals = new ObservableCollection<SignalCluster>();
                    for (int i = 0; i < this.Signals.Count(); i++)
                    {
                        // Slots are reloaded before the old ones are replaced, and
                        // CopyPropertiesFrom then carries the old settings onto the reloaded
                        // clusters.
                        TempSignals.Add(TransformLegendClusterToFit(this.Signals[i]));
                    }
                    Reset();

                    if (TempSignals.Count == 2)
                    {
                        if (XSlot != null) TempSignals[0].CopyPropertiesFrom(XSlot);
                        if (YSlot != null) TempSignals[1].CopyPropertiesFrom(YSlot);
                        XSlot = TempSignals[0];
                        YSlot = TempSignals[1];
                    }

                    for (int i = 0; i < model.ActiveLayerInfo.Count; i++)
                    {
                        // A layer gets a series only while XSlot has a signal position for it.
                        if (XSlot.Signals.Count() > i)
                        {
                            var series = new FreeformPointLineSeries();
                            if (XSlot.Signals[i] != null)
                            {
                                XSlot.Signals[i].Color = Controller.getLayerColor(model.ActiveLayerInfo[i].Number);
                                XSlot.Signals[i].DisplayColor =
                                    Controller.getLayerColor(model.ActiveLayerInfo[i].Number);
                                FilterChanged(XSlot);
                                // FilterParamChanged is set after the FilterChanged call, so for
                                // ordinary channels it takes effect on the next call for that
                                // slot, not this one.
                                XSlot.FilterParamChanged = true;
                            }

                            if (YSlot.Signals[i] != null)
                            {
                                YSlot.Signals[i].Color = Controller.getLayerColor(model.ActiveLayerInfo[i].Number);
                                YSlot.Signals[i].DisplayColor =
                                    Controller.getLayerColor(model.ActiveLayerInfo[i].Number);
                                FilterChanged(YSlot);
                                YSlot.FilterParamChanged = true;
                            }

                            series =
                                model.CreateScatterPointLineSeries(YSlot, XSlot, i, this.LineVisibility);
                            series.Title.Text = XSlot.name + "-" + YSlot.name;
                            series.Tag = i;
                            _chart.ViewXY.FreeformPointLineSeries.Add(series);
                        }
                    }

                    updateGraph();
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox messageBox =
                    new CustomMessageBox("Error in \nScatterplot-ActiveLayerChanged :" + ex.Message,
                        MessageBoxImage.Error)
                    {
                        Owner = model.mainWindow
                    };
                messageBox.ShowDialog();
            }
        }

        #region Content Events

        /// <summary>
        /// Menu toggle for AlwaysFullRange; the redraw applies the new span at once, as the
        /// Unchecked handler below does for the opposite state.
        /// </summary>
        private void MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            AlwaysFullRange = true;

            updateGraph();
        }

        private void MenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            AlwaysFullRange = false;

            updateGraph();
        }

        /// <summary>
        /// Suspends chart rendering while the host pane is hidden and resumes it when the pane is
        /// shown. EndUpdate runs only when a BeginUpdate is pending, so showing a pane that was
        /// never hidden does not unbalance the count. HostWindow must be set before the visibility
        /// changes.
        /// </summary>
        public void WindowVisibilityChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            if (_chart != null)
                if (!HostWindow.IsVisible)
                {
                    _chart.BeginUpdate();
                }
                else
                {
                    if (_chart.GetBeginUpdateCount() > 0)
                        _chart.EndUpdate();
                }

        }

        #endregion

        #region Plot Window Events

        /// <summary>
        ///     opens a new window for more signal parameters if leftmousebutton or right mouse button
        ///     is used to doubleclick an entry in the legend
        /// </summary>
        private void LegendMouseDoubleClick(object s, MouseButtonEventArgs e)
        {
            // A double-click on the legend opens the parameter dialog for both slots, which
            // returns the edited X and Y clusters at positions 0 and 1, or null when cancelled. A
            // renamed slot reloads its signals through SetClusterSource. Flagged axis and filter
            // changes are applied before the slots go back into Signals and the plot redraws. A
            // Border counts only when it belongs to a ListViewItem template; both branches do the
            // same work.
            if (e.OriginalSource.GetType() != typeof(Border))
            {
                var clusters = new NewSignalParameterPage().ShowDialog(this);
                if (clusters != null)
                {
                    var XName = XSlot.name;
                    var YName = YSlot.name;
                    XSlot = clusters[0];
                    YSlot = clusters[1];
                    if (XSlot.name != XName) SetClusterSource(XAxis, XSlot.name, XName);
                    if (YSlot.name != YName) SetClusterSource(YAxis, YSlot.name, YName);
                    if (XSlot.AxisChanged) SetAxisSettings(XAxis);
                    if (YSlot.AxisChanged) SetAxisSettings(YAxis);
                    if (XSlot.FilterParamChanged) FilterChanged(XSlot);
                    if (YSlot.FilterParamChanged) FilterChanged(YSlot);
                    Signals[0] = XSlot;
                    Signals[1] = YSlot;
                    updateGraph();
                    AutoSetLegendSize();
                }
            }
            else if (e.OriginalSource.GetType() == typeof(Border) &&
                     (e.OriginalSource as Border).TemplatedParent.GetType() == typeof(ListViewItem))
            {
                var clusters = new NewSignalParameterPage().ShowDialog(this);
                if (clusters != null)
                {
                    var XName = XSlot.name;
                    var YName = YSlot.name;
                    XSlot = clusters[0];
                    YSlot = clusters[1];
                    if (XSlot.name != XName) SetClusterSource(XAxis, XSlot.name, XName);
                    if (YSlot.name != YName) SetClusterSource(YAxis, YSlot.name, YName);
                    if (XSlot.AxisChanged) SetAxisSettings(XAxis);
                    if (YSlot.AxisChanged) SetAxisSettings(YAxis);
                    if (XSlot.FilterParamChanged) FilterChanged(XSlot);
                    if (YSlot.FilterParamChanged) FilterChanged(YSlot);

                    Signals[0] = XSlot;
                    Signals[1] = YSlot;
                    updateGraph();
                    AutoSetLegendSize();
                }
            }
        }

        #endregion
        /// <summary>
        /// Filters rectangle zooms by ZoomMode. Mouse wheel zooms pass unchanged, and ZoomXY lets
        /// the chart zoom both axes. ZoomX cancels the chart's zoom and applies only the first X
        /// range, so Y keeps its range. ZoomY cancels and applies every Y range inside one
        /// BeginUpdate/EndUpdate pair. In None the event is left as it is.
        /// </summary>
        public void BeforeZoom(object sender, EventArgs e)
        {
            if (((BeforeZoomingXYEventArgs)e).ByWheel) return;

            var newe = (e as BeforeZoomingXYEventArgs);
            if (this.ZoomMode == ZoomModes.ZoomXY)
            {
                return;
            }
            else if (this.ZoomMode == ZoomModes.ZoomX)
            {
                newe.Cancel = true;
                if (newe.XRanges.Count > 0)
                    XAxis.SetRange(newe.XRanges[0].NewMin, newe.XRanges[0].NewMax);
            }
            else if (this.ZoomMode == ZoomModes.ZoomY)
            {
                newe.Cancel = true;
                _chart.BeginUpdate();
                foreach(var newX in newe.YRanges)
                    newX.Axis.SetRange(newX.NewMin, newX.NewMax);
                _chart.EndUpdate();
            }
        }

        /// <summary>
        /// Keeps a pan inside an axis's limits while that axis has clamping on (RangeRevertEnabled
        /// false), sliding the window back while keeping its width. Example: with limits 0..100 and
        /// an old range of 60..80, a pan to 90..110 becomes 80..100. If either axis needs this, the
        /// chart's pan is cancelled and both axes are set, the other one to its proposed range.
        /// Only the first X and Y ranges are read, so both must be present.
        /// </summary>
        private void MyAxisBeforePanChanged(object s, BeforePanningXYEventArgs pan)
        {
            if (pan != null)
            {
                var x_newMax = pan.XRanges[0].NewMax;
                var x_newMin = pan.XRanges[0].NewMin;
                var x_oldMax = pan.XRanges[0].OldMax;
                var x_oldMin = pan.XRanges[0].OldMin;
                var xDiff = Math.Abs(x_oldMax - x_oldMin);

                var y_newMax = pan.YRanges[0].NewMax;
                var y_newMin = pan.YRanges[0].NewMin;
                var y_oldMax = pan.YRanges[0].OldMax;
                var y_oldMin = pan.YRanges[0].OldMin;
                var yDiff = Math.Abs(y_oldMax - y_oldMin);

                if (XAxis.RangeRevertEnabled)
                {
                }
                else
                {
                    if (x_newMax > XAxis.RangeRevertMaximum)
                    {
                        pan.Cancel = true;
                        x_newMax = XAxis.RangeRevertMaximum;
                        x_newMin = XAxis.RangeRevertMaximum - xDiff;
                    }
                    if (x_newMin < XAxis.RangeRevertMinimum)
                    {
                        pan.Cancel = true;
                        x_newMin = XAxis.RangeRevertMinimum;
                        x_newMax = XAxis.RangeRevertMinimum + xDiff;
                    }
                }

                if (YAxis.RangeRevertEnabled)
                {
                }
                else
                {
                    if (y_newMax > YAxis.RangeRevertMaximum)
                    {
                        pan.Cancel = true;
                        y_newMax = YAxis.RangeRevertMaximum;
                        y_newMin = YAxis.RangeRevertMaximum - yDiff;
                    }
                    if (y_newMin < YAxis.RangeRevertMinimum)
                    {
                        pan.Cancel = true;
                        y_newMin = YAxis.RangeRevertMinimum;
                        y_newMax = YAxis.RangeRevertMinimum + yDiff;
                    }
                }

                if (pan.Cancel)
                {
                    XAxis.SetRange(x_newMin, x_newMax);
                    YAxis.SetRange(y_newMin, y_newMax);
                }
            }
        }

        private void MyAxisBeforeZoomChanged(object s, BeforeZoomingXYEventArgs pan)
        {
            var x_newMax = pan.XRanges[0].NewMax;
            var x_newMin = pan.XRanges[0].NewMin;

            var y_newMax = pan.YRanges[0].NewMax;
            var y_newMin = pan.YRanges[0].NewMin;

            if (XAxis.RangeRevertEnabled)
            {
            }
            else
            {
                if (x_newMax > XAxis.RangeRevertMaximum)
                {
                    pan.Cancel = true;
                    x_newMax = XAxis.RangeRevertMaximum;
                }
                if (x_newMin < XAxis.RangeRevertMinimum)
                {
                    pan.Cancel = true;
                    x_newMin = XAxis.RangeRevertMinimum;
                }
            }

            if (YAxis.RangeRevertEnabled)
            {
            }
            else
            {
                if (y_newMax > YAxis.RangeRevertMaximum)
                {
                    pan.Cancel = true;
                    y_newMax = YAxis.RangeRevertMaximum;
                }
                if (y_newMin < YAxis.RangeRevertMinimum)
                {
                    pan.Cancel = true;
                    y_newMin = YAxis.RangeRevertMinimum;
                }
            }

            if (pan.Cancel)
            {
                XAxis.SetRange(x_newMin, x_newMax);
                YAxis.SetRange(y_newMin, y_newMax);
            }
        }

        /// <summary>
        /// With shiftPressed, each axis goes to its limits when both differ from the float
        /// extremes, and otherwise fits the data. Without it only the X axis changes, to its limits
        /// or to 0..100.
        /// </summary>
        public void ResetGraph(bool shiftPressed)
        {
            if(shiftPressed)
            {
                if (float.MaxValue != XAxis.RangeRevertMaximum && (float.MinValue != XAxis.RangeRevertMinimum))
                    XAxis.SetRange(XAxis.RangeRevertMinimum, XAxis.RangeRevertMaximum);
                else
                    XAxis.Fit(out var xex, true);

                if (float.MaxValue != YAxis.RangeRevertMaximum && (float.MinValue != YAxis.RangeRevertMinimum))
                    YAxis.SetRange(YAxis.RangeRevertMinimum, YAxis.RangeRevertMaximum);
                else
                    YAxis.Fit(0, out var yex, true, true);
            }
            else
            {
                if (float.MaxValue != XAxis.RangeRevertMaximum && (float.MinValue != XAxis.RangeRevertMinimum))
                    XAxis.SetRange(XAxis.RangeRevertMinimum, XAxis.RangeRevertMaximum);
                else
                    XAxis.SetRange(0, 100);
            }
        }

        /// <summary>
        /// Assigns a dropped channel to the axis under the drop point; a drop elsewhere on the
        /// chart does nothing. Two payloads are accepted. A SignalNode of type Signal is resolved
        /// through the controller, as a virtual channel by name or an ordinary cluster by ID. For a
        /// list of SignalCluster, the first entry is fetched again from the controller by ID.
        /// </summary>
        private void Grid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetType() == typeof(DataObject))
            {
                var legs = e.Data;
                var t = legs.GetType();
                if (e.Data.GetDataPresent(typeof(SignalNode)))
                {
                    var tn = e.Data.GetData(typeof(SignalNode)) as SignalNode;
                    switch (tn.NodeType)
                    {
                        case SignalNode.NodeTypes.Signal:
                            break;
                        default:
                            return;
                    }

                    SignalCluster cluster = null;
                    if (tn.Definition.IsVirtualChannel)
                    {
                        cluster = model.controller.GetVCFromName(tn.Definition.Name);
                    }
                    else
                        cluster = model.controller.GetClusterFromID(tn.ID);

                    // An X axis hit wins over Y. The X slot turns blue and the Y slot red, as in
                    // addTestSeries.
                    if (XAxis.IsMouseOver((int)e.GetPosition(_chart).X, (int)e.GetPosition(_chart).Y, true))
                    {
                        XSlot = cluster;
                        XSlot.DisplayColor = System.Windows.Media.Brushes.Blue;
                        XAxis.Title.Text = cluster.name;
                        model.hasLayoutChanged = true;
                        checkPlot();
                    }
                    else if (YAxis.IsMouseOver((int)e.GetPosition(_chart).X, (int)e.GetPosition(_chart).Y, true))
                    {
                        YSlot = cluster;
                        YSlot.DisplayColor = System.Windows.Media.Brushes.Red;
                        YAxis.Title.Text = cluster.name;
                        model.hasLayoutChanged = true;
                        checkPlot();
                    }
                }

                else if (e.Data.GetDataPresent(typeof(List<SignalCluster>)))
                {
                    var clusters = e.Data.GetData(typeof(List<SignalCluster>)) as List<SignalCluster>;

                    // A list is used only when its first cluster's WindowID differs from the host
                    // pane's ContentId and the sender grid lies inside this control.
                    bool scatterTab = clusters.FirstOrDefault().WindowID == this.HostWindow.ContentId;
                    bool activePlot = this.IsAncestorOf((sender as Grid));

                    if (clusters.Count == 0) return;
                    var tempCluster = clusters.First();
                    var original = model.controller.GetClusterFromID(tempCluster.ID);
                    original.CopyPropertiesFrom(original);

                    if (!scatterTab & activePlot)
                    {
                        if (XAxis.IsMouseOver((int)e.GetPosition(_chart).X, (int)e.GetPosition(_chart).Y, true))
                        {
                            // The cluster is stamped with this plot's ContentID before it fills
                            // the slot.
                            original.SetWindowID(ContentID);
                            XSlot = original;
                            XSlot.DisplayColor = System.Windows.Media.Brushes.Blue;
                            XAxis.Title.Text = original.name;
                            checkPlot();
                        }
                        else if (YAxis.IsMouseOver((int)e.GetPosition(_chart).X, (int)e.GetPosition(_chart).Y, true))
                        {
                            original.SetWindowID(ContentID);
                            YSlot = original;
                            YSlot.DisplayColor = System.Windows.Media.Brushes.Red;
                            YAxis.Title.Text = original.name;
                            checkPlot();
                        }
                    }
                }
            }
        }
        #endregion

        private void LegendControlRemoveClusters(object sender, Legend_Control.ClusterRemovedEventArgs e)
        {
        }

        private void LegendControlBackgroundChanged(object sender, Legend_Control.BackgroundBrushChangedEventArgs e)
        {
        }

        /// <summary>
        /// Applies legend edits. Each edited cluster's settings are copied into the slot with the
        /// same ID and pushed down to its per-layer signals. Flagged axis and filter changes are
        /// then applied, the plot is redrawn and the legend resized.
        /// </summary>
        private void LegendControlSignalParamsChanged(object sender, Legend_Control.SignalParamsChangedEventArgs e)
        {
            foreach (var cluster in e.SelectedSignals)
            {
                var c = Signals.Where(x => x.ID == cluster.ID).FirstOrDefault();
                if (c != null)
                {
                    c.CopyPropertiesFrom(cluster);
                    UpdateMySignalProperties(c);

                }
            }

            string XName, YName;
            XName = XSlot.name;
            YName = YSlot.name;
            if (XSlot.name != XName) SetClusterSource(XAxis, XSlot.name, XName);
            if (YSlot.name != YName) SetClusterSource(YAxis, YSlot.name, YName);
            if (XSlot.AxisChanged) SetAxisSettings(XAxis);
            if (YSlot.AxisChanged) SetAxisSettings(YAxis);
            if (XSlot.FilterParamChanged) FilterChanged(XSlot);
            if (YSlot.FilterParamChanged) FilterChanged(YSlot);
            updateGraph();
            AutoSetLegendSize();
        }

        private void GridViewRowPresenter_DragEnter(object sender, DragEventArgs e)
        {
        }

        private void LegendControlSignalListChanged(object sender, Legend_Control.SignalListChangedEventArgs e)
        {
        }

        /// <summary>
        /// Seeds Signals with the two null slots that XSlot and YSlot require. It then connects the
        /// legend to the model and to this collection and subscribes to the legend's events. The
        /// legend's DesiredSizeChanged sets the legend column to its total width.
        /// </summary>
        public void initializeLegend()
        {
            Signals.Add(null);
            Signals.Add(null);

            LCon.SetModel(model);

            LCon.SetSignals(Signals);
            LCon.ClusterRemoved += LegendControlRemoveClusters;
            LCon.BackgroundBrushChanged += LegendControlBackgroundChanged;
            LCon.KeyDown += Plot_KeyDown;
            LCon.SignalParamsChanged += LegendControlSignalParamsChanged;
            LCon.SignalListChanged += LegendControlSignalListChanged;
            LCon.DragEnter += GridViewRowPresenter_DragEnter;
            LCon.DataContext = this;
            // The ID passed here is ContentID as it stands during construction.
            LCon.SetID(ContentID);
            LCon.ContextMenuFunctionClicked += ContextMenuFunctionClicked;
            LCon.DesiredSizeChanged +=
                (s, e) =>
                {
                    PlotwindowGrid.ColumnDefinitions[1].Width = new GridLength(e.TotalWidth);
                };
            LCon.SetContextmenu_AlwaysFullRangeItemVisibility(Visibility.Visible);
            LCon.SetHostWindow(this);
        }

        /// <summary>
        /// Mirrors whether the legend shows the minimum column, and is false without a legend.
        /// DisplayMax, DisplayDelta and DisplayAverage work the same way for their columns.
        /// </summary>
        public bool DisplayMin
        {
            get
            {
                if (LCon != null)
                    return LCon.ShowMin;
                else
                    return false;
            }
        }
        public bool DisplayMax
        {
            get
            {
                if (LCon != null)
                    return LCon.ShowMax;
                else
                    return false;
            }
        }
        public bool DisplayDelta
        {
            get
            {
                if (LCon != null)
                    return LCon.ShowDelta;
                else
                    return false;
            }
        }
        public bool DisplayAverage
        {
            get
            {
                if (LCon != null)
                    return LCon.ShowAverage;
                else
                    return false;
            }
        }

        /// <summary>
        /// The legend's click handler runs only when the current state differs from the requested
        /// one, so passing the current state changes nothing. The three setters below follow the
        /// same rule.
        /// </summary>
        public void SetDisplayMinimum(bool value)
        {
            if (LCon != null)
            {
                if (DisplayMin != value)
                    LCon.MinColumnAdd_Click(LCon.DisplayMin, null);
            }
        }
        public void SetDisplayMaximum(bool value)
        {
            if (LCon != null)
            {
                if (DisplayMax != value)
                    LCon.MaxColumnAdd_Click(LCon.DisplayMax, null);
            }
        }
        public void SetDisplayDelta(bool value)
        {
            if (LCon != null)
            {
                if (DisplayDelta != value)
                    LCon.DeltaColumnAdd_Click(LCon.DisplayDelta, null);
            }
        }
        public void SetDisplayAverage(bool value)
        {
            if (LCon != null)
            {
                if (DisplayAverage != value)
                    LCon.AverageColumnAdd_Click(LCon.DisplayAverage, null);
            }
        }

        /// <summary>
        /// Calls the legend's always-full-range handler only when the requested value differs from
        /// AlwaysFullRange.
        /// </summary>
        public void SetAlwaysFullRange(bool value)
        {
            if (LCon != null)
            {
                if (AlwaysFullRange != value)
                    LCon.ContextMenu_AlwaysFullRange_Button_Click(LCon.ContextMenu_AlwaysFullRange_Button, null);
            }
        }

        /// <summary>
        /// Dispatches legend context-menu commands by handler name. SelectSignals_Click opens the
        /// channel dialog. ContextMenu_AlwaysFullRange_Button_Click flips AlwaysFullRange without
        /// redrawing. Other names are ignored.
        /// </summary>
        public void ContextMenuFunctionClicked(object sender, Legend_Control.ContextMenuFunctionClickedEventArgs e)
        {
            switch (e.FucntionName)
            {
                case "SelectSignals_Click":
                    addTestSeries(null, null);
                    break;

                case "ContextMenu_AlwaysFullRange_Button_Click":
                    if (this.AlwaysFullRange)
                        this.AlwaysFullRange = false;
                    else
                        this.AlwaysFullRange = true;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Empties the slots but keeps two null entries, so the two-entry rule of XSlot and YSlot
        /// still holds.
        /// </summary>
        public void ClearSignals()
        {
            Signals.Clear();
            Signals.Add(null);
            Signals.Add(null);
        }

        /// <summary>
        /// Applies theme colors from application resources to the zoom rectangles, the chart and
        /// graph backgrounds and both axes; FindResource throws when a key is missing. Axes already
        /// set to transparent are skipped and stay hidden. Otherwise the X title takes layer 1's
        /// color and the Y title layer 2's.
        /// </summary>
        public void RefreshPlotStyle()
        {
            xy.ZoomPanOptions.ZoomRectFill.Color = (System.Windows.Media.Color)Application.Current.FindResource("ZoomRectangle_Fill_Color");
            xy.ZoomPanOptions.ZoomOutRectFill.Color = (System.Windows.Media.Color)Application.Current.FindResource("ZoomRectangle_Fill_Color");

            xy.ZoomPanOptions.ZoomRectFill.GradientColor = System.Windows.Media.Color.FromArgb(96, 80, 80, 80);
            xy.ZoomPanOptions.ZoomOutRectFill.GradientColor = System.Windows.Media.Color.FromArgb(96, 80, 80, 80);

            xy.ZoomPanOptions.ZoomRectLine.Pattern = LinePattern.Solid;
            xy.ZoomPanOptions.ZoomRectLine.Width = 1;
            xy.ZoomPanOptions.ZoomRectLine.Color = (System.Windows.Media.Color)Application.Current.FindResource("ZoomRectangle_ZoomOutLine_Color");

            xy.ZoomPanOptions.ZoomRectFill.GradientFill = GradientFill.Linear;

            xy.ZoomPanOptions.ZoomOutRectLine.Pattern = LinePattern.Solid;
            xy.ZoomPanOptions.ZoomOutRectLine.Width = 1;
            xy.ZoomPanOptions.ZoomOutRectLine.Color = (System.Windows.Media.Color)Application.Current.FindResource("ZoomRectangle_ZoomOutLine_Color");

            xy.ZoomPanOptions.ZoomOutRectFill.GradientFill = GradientFill.Linear;


            _chart.ChartBackground.GradientColor = (System.Windows.Media.Color)Application.Current.FindResource("Chart_BackgroundGradient_Color");
            _chart.ChartBackground.Color = (System.Windows.Media.Color)Application.Current.FindResource("Chart_Background_Color");
            _chart.ChartBackground.GradientFill = (GradientFill)Enum.Parse(typeof(GradientFill), Application.Current.FindResource("ChartGradientFill").ToString());


            _chart.ViewXY.GraphBackground.GradientFill = GradientFill.Solid;
            _chart.ViewXY.GraphBackground.Color = (System.Windows.Media.Color)Application.Current.FindResource("Chart_GraphBackground_Color");
            _chart.ViewXY.GraphBorderColor = Colors.Transparent;

            if (XAxis.AxisColor != Colors.Transparent)
            {
                XAxis.AxisColor = (System.Windows.Media.Color)Application.Current.FindResource("XAxis_Axis_Color");
                XAxis.Title.Color = ((SolidColorBrush)Controller.getLayerColor(1)).Color;
                XAxis.LabelsColor = XAxis.AxisColor;
                XAxis.MajorDivTickStyle.Color = XAxis.AxisColor;
                XAxis.MinorDivTickStyle.Color = XAxis.AxisColor;
            }
            if (YAxis.AxisColor != Colors.Transparent)
            {
                // The Y axis uses the same XAxis_Axis_Color resource, and its labels and ticks
                // copy the X axis color.
                YAxis.AxisColor = (System.Windows.Media.Color)Application.Current.FindResource("XAxis_Axis_Color");
                YAxis.Title.Color = ((SolidColorBrush)Controller.getLayerColor(2)).Color;
                YAxis.LabelsColor = XAxis.AxisColor;
                YAxis.MajorDivTickStyle.Color = XAxis.AxisColor;
                YAxis.MinorDivTickStyle.Color = XAxis.AxisColor;
            }
        }

        /// <summary>
        /// Passed to model.CreateScatterPointLineSeries for every series built.
        /// </summary>
        public enum LineVisibilities
        {
            Default,
            Visible,
            Invisible
        }

        /// <summary>
        /// None keeps right-drag panning; the zoom modes make right-drag a rectangle zoom limited
        /// to the named axes.
        /// </summary>
        public enum ZoomModes
        {
            None,
            ZoomXY,
            ZoomX,
            ZoomY
        }
    }
}
