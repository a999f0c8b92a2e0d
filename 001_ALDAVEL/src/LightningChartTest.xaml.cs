/*
 * Hosts a LightningChart XY view and a legend of signal clusters for one plot window bound to a
 * shared Model, and turns mouse, keyboard and model events into chart changes. The constructor
 * builds the XAML parts, legend and plot, creates three dispatcher timers and subscribes to model
 * events; from then on the chart changes through property setters. ZoomMode, OffsetMode,
 * scrollMode and IsPlotWidthLinked each reconfigure the xy view, XAxis and timers as a side effect
 * of being set. Offset mode lays a second X axis over XAxis, and on exit turns the gap between
 * their minimums into a layer offset before every plot window in model.LCPlotWindows is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using ALDAVEL.Custom_Windows;
using ALDAVEL.custom_Controls;
using ALDAVEL.XML_Window_Models;
using Arction;
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.Views.ViewXY;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using Xceed.Wpf.AvalonDock.Layout;
using Arction.Wpf.SemibindableCharting.Titles;
using System.Windows.Media.Effects;
using System.ComponentModel.Design;

namespace ALDAVEL
{
    public partial class LightningChartTest : UserControl
    {

        #region Variables and Properties

        //Data
        public Model model;

        //Arction and WPF
        Arction.Wpf.SemibindableCharting.Views.ViewXY.ViewXY xy = null;
        /// <summary>
        /// Chart cursor that follows the model cursor position; scrolling moves it and
        /// TrackPointSize resizes its track point.
        /// </summary>
        LineSeriesCursor cursor;
        /// <summary>
        /// Cluster snapshots for XML; the constructor starts it empty and setMemorizedClusters is
        /// called on every plot window when offset mode ends.
        /// </summary>
        public List<ClusterForXML> MemClusters;
        public string title{ get; set; } = "Plotwindow";
        private ListView Legend = null;
        private Point scrollmodePoint;
        private Point LastMousePos;
       
        //Visual Variables
        private BoolState ShowCustomGrid = BoolState.DEFAULT;
        /// <summary>
        /// Opens the executable's configuration on every read, so a changed setting applies at the
        /// next access without restarting; "true" in any letter case counts as true.
        /// </summary>
        private bool KeepSignalColors
        {
            get
            {
                Configuration ApplicationSettings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                bool setting = ApplicationSettings.AppSettings.Settings["KeepSignalColors"].Value.ToUpper() == "TRUE" ? true : false;
                return setting;
            }
        }

        /// <summary>
        /// Same per-read config lookup as KeepSignalColors, for the key that gives the default
        /// visibility of selected signals' Y axes.
        /// </summary>
        private bool Default_ShowSelectedSignalsYAxes
        {
            get
            {
                Configuration ApplicationSettings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (ApplicationSettings.AppSettings.Settings["Plotwindow_Default_ShowSelectedSignalsYAxis"].Value.ToUpper() == "TRUE")
                    return true;
                else
                    return false;
            }

        }

        private BoolState m_ShowSelectedSignalsYAxes = BoolState.DEFAULT;
        /// <summary>
        /// Setting this reapplies axis visibility at once, so callers need no separate refresh.
        /// </summary>
        public BoolState ShowSelectedSignalsYAxes
        {
            get { return m_ShowSelectedSignalsYAxes; }
            set 
            {
                m_ShowSelectedSignalsYAxes = value;
                ApplyAxisVisibilityies();
            }
        }


        private BoolState m_DefaultGridVisibility_X = BoolState.DEFAULT;
        public BoolState DefaultGridVisibility_X
        {
            get { return m_DefaultGridVisibility_X; }
            set { m_DefaultGridVisibility_X = value; }
        }


        private BoolState m_DefaultGridVisibility_Y = BoolState.DEFAULT;
        public BoolState DefaultGridVisibility_Y
        {
            get { return m_DefaultGridVisibility_Y; }
            set { m_DefaultGridVisibility_Y = value; }
        }

        /// <summary>
        /// Replays a saved legend header layout: each known statistic header turns its column on,
        /// then any header, known or not, gets its saved width when a column with the same header
        /// text exists.
        /// </summary>
        internal void SetHeaderLayout(List<LegendHeaderModel> legendHeader)
        {
            foreach (LegendHeaderModel header in legendHeader)
            {
                // Only these four header texts enable a statistic; other headers skip the switch
                // and just have their width restored below.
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

                // Columns are matched by header text, so a saved header that no longer exists is
                // ignored rather than failing.
                GridViewColumn columnElements = LCon.LegendHeader.Columns.Where(x => x.Header.ToString() == header.Header).FirstOrDefault();
                if (columnElements != null) columnElements.Width = header.Width;
            }
        }

        /// <summary>
        /// Cast assumes the controller returns a SolidColorBrush; the grid color is its Color.
        /// </summary>
        private Color DefaultGridColor
        {
            get { return ((SolidColorBrush)Controller.getDefaultGridColor()).Color; }

        }

        public double LegendWidth { get { return Legend.ActualWidth; } }

        private bool MarginNeedsUpdate = false;
        private bool ignoreUpdate = false;
        private int RefreshRate = 100;

        /// <summary>
        /// Every Y axis except the two helper axes titled "DefaultYAxis" and "MarginAxis", built
        /// fresh on each read so it reflects the current xy.YAxes.
        /// </summary>
        private List<AxisY> YAxes { get { return xy.YAxes.Where(x => x.Title.Text != "DefaultYAxis" && x.Title.Text != "MarginAxis").ToList(); } }


        private ZoomModes m_ZoomMode = ZoomModes.None;
        /// <summary>
        /// Each mode sets what the right mouse button does and shows the mode name in the chart
        /// title; every zoom mode makes a right-to-left drag undo the zoom.
        /// </summary>
        public ZoomModes ZoomMode
        {
            get { return m_ZoomMode; }
            set
            {
                m_ZoomMode = value;

                switch (value)
                {
                    // With no zoom mode the right button pans and the title is cleared.
                    case ZoomModes.None:
                        xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.Pan;
                        _chart.Title.Text = "";
                        break;
                    case ZoomModes.ZoomXY:
                        xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.ZoomRectangle;
                        xy.ZoomPanOptions.RectangleZoomDirection = RectangleZoomDirection.X_and_Y_Axes;
                        xy.ZoomPanOptions.RightToLeftZoomAction = RightToLeftZoomActionXY.Undo;
                        _chart.Title.Text = "Zoom XY";
                        break;
                    case ZoomModes.ZoomX:
                        xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.ZoomRectangle;
                        xy.ZoomPanOptions.RectangleZoomDirection = RectangleZoomDirection.X_Axes_Only;
                        xy.ZoomPanOptions.RightToLeftZoomAction = RightToLeftZoomActionXY.Undo;
                        _chart.Title.Text = "Zoom X";
                        break;
                    case ZoomModes.ZoomY:
                        xy.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.ZoomRectangle;
                        xy.ZoomPanOptions.RectangleZoomDirection = RectangleZoomDirection.Y_Axes_Only;
                        xy.ZoomPanOptions.RightToLeftZoomAction = RightToLeftZoomActionXY.Undo;
                        _chart.Title.Text = "Zoom Y";
                        break;
                }
            }
        }

        /// <summary>
        /// Maps the Y axis plot mode to a string and back; the setter runs the same handlers as the
        /// menu items, and any string other than "Manual" or "Parallel" is ignored.
        /// </summary>
        public string YAxisLayout
        {
            get
            {
                if (YAxisPlotMode == YAxisPlotModes.Manual) return "Manual";
                else return "Parallel";
            }
            set
            {
                if (value == "Manual") CustomLayout_Click(null, null);
                else if (value == "Parallel") AutomaticLayout_Click(null, null);
            }
        }


        /// <summary>
        /// Pairs of indexes kept per segment.
        /// </summary>
        public List<KeyValuePair<int, int>> SegmentIndexes = new List<KeyValuePair<int, int>>();
        YAxisPlotModes YAxisPlotMode = YAxisPlotModes.Manual;
        private Stopwatch SpeedTestWatch = new Stopwatch();
        private bool SpeedTestMode = false;
        private Random RandomNumber = new Random();

        private int m_TrackPointSize = 0;
        /// <summary>
        /// The stored size is the given value times 15, so setting 2 gives the cursor's track point
        /// a width and height of 30.
        /// </summary>
        public int TrackPointSize { get { return m_TrackPointSize; } set { m_TrackPointSize = value * 15; cursor.TrackPoint.Width = m_TrackPointSize; cursor.TrackPoint.Height = m_TrackPointSize;  } }

        public ObservableCollection<SignalCluster> Signals { get; set; }

        #region Reference- And ZoomCursor 
        Band ReferenceCursor = null;
        Band ZoomRectangle = null;
        double ZoomRectangleStart = 0;
        #endregion

        bool HighlightFlag = true;
        bool activeZoom = true;
        bool ScrollModeMouse = false;
        private bool m_scrollMode = false;
        /// <summary>
        /// Starting scroll mode starts the autoscroll timer and shows a horizontal scroll cursor;
        /// stopping it also stops the manual video update timer, so no seek keeps firing once
        /// scrolling ends.
        /// </summary>
        private bool scrollMode
        {
            get { return m_scrollMode; }
            set
            {
                m_scrollMode = value;
                if (value)
                {
                    AutoscrollTimer.Start();
                    _chart.Cursor = Cursors.ScrollWE;
                }
                else
                {
                    AutoscrollTimer.Stop();
                    _chart.Cursor = Cursors.Arrow;
                    ManualVideoUpdateTimer.Stop();
                }
            }
        }

        int GradientSelection = 0;
        private bool m_OffsetMode = false;
        private bool VDOffsetMode = false;
        /// <summary>
        /// Entering offset mode freezes the main X axis and moves the selected layer's series onto
        /// a separate offset axis that the user drags; leaving it adds the distance between the two
        /// axes' minimums to that layer's offset. Example: XAxis minimum 10 and OffsetAxis minimum
        /// 7 on exit add an offset of 3.
        /// </summary>
        private bool OffsetMode
        {
            get { return m_OffsetMode; }
            set
            {
                int index = 0;
                // The layer is taken from the first selected layer info, whose Number is 1-based;
                // with none selected layer 1 (index 0) is used.
                if (model.SelectedLayerInfos.Count > 0) index = model.SelectedLayerInfos[0].Number - 1;
                if (value)
                {
                    // Zooming is switched off first so the right mouse button goes back to panning
                    // before the axes are locked.
                    if (ZoomMode != ZoomModes.None) ZoomMode = ZoomModes.None;
                    if (VDOffsetMode) model.VideoOffsetModeOn = true;
                    m_OffsetMode = value;
                    ((AxisXYBase)XAxis).PanningEnabled = false;
                    ((AxisXYBase)XAxis).ZoomingEnabled = false;
                    ((AxisXYBase)XAxis).RangeRevertEnabled = false;
                    ((MouseItemBase)XAxis).MouseInteraction = false;
                    // Panning by middle button is disabled here and stays disabled on exit as
                    // well.
                    xy.ZoomPanOptions.MiddleMouseButtonAction = MouseButtonAction.None; //<-- Don't allow panning in offset mode
                    // The offset axis is created only once and reused on later entries into offset
                    // mode.
                    if (OffsetAxis == null)
                    {
                        OffsetAxis = new AxisX();
                        OffsetAxis.Title.Text = "OffsetAxis";
                        ((MouseObject)OffsetAxis).Tag = "OffsetAxis";
                        ((AxisBase)OffsetAxis).SetRange(((AxisBase)XAxis).Minimum, ((AxisBase)XAxis).Maximum);
                        ((AxisXYBase)OffsetAxis).ZoomingEnabled = false;
                        OffsetAxis.MouseScaling = false;
                    }
                    // On every entry the offset axis starts exactly over the main X axis range, so
                    // a zero drag yields zero offset.
                    if (OffsetAxis != null)
                    {
                        ((AxisBase)OffsetAxis).SetRange(((AxisBase)XAxis).Minimum, ((AxisBase)XAxis).Maximum);
                        ((AxisXYBase)OffsetAxis).ZoomingEnabled = false;
                    }
                    // The offset axis takes the layer's color (1-based layer number) so it can be
                    // told apart from the main X axis.
                    Color LayerColor = ((SolidColorBrush)Controller.getLayerColor(index + 1)).Color;
                    ((AxisBase)OffsetAxis).AxisColor = LayerColor;
                    ((AxisBase)OffsetAxis).LabelsColor = LayerColor;
                    ((AxisBase)OffsetAxis).MajorDivTickStyle.Color = LayerColor;
                    ((AxisBase)OffsetAxis).MinorDivTickStyle.Color = LayerColor;
                    ((HighlightingItemBase)OffsetAxis).MouseHighlight = MouseOverHighlight.None;
                    ((MouseItemBase)OffsetAxis.Title).MouseInteraction = false;
                    ((FreezableCollection<AxisX>)xy.XAxes).Add(OffsetAxis);
                    //Recalculate bottom Margin in case IsPlotLinked is set and new Axes Title is longer than the existing one's
                    if (IsPlotWidthLinked)
                    {
                        // Adding an X axis can change the bottom space the axes need, so the
                        // margin is recomputed and the Y axis grid rebuilt.
                        Thickness margins = xy.Margins;
                        double newBottomMargin = calculateBottomMargin();
                        xy.Margins = new Thickness(margins.Left, margins.Top, margins.Right, newBottomMargin);
                        ManageYAxisGrid();
                    }

                    // Series are matched to the layer by their Tag text equal to the 1-based layer
                    // number; matches are drawn against X axis index 1, the offset axis just
                    // added.
                    for (int i = 0; i < ((FreezableCollection<PointLineSeries>)xy.PointLineSeries).Count; i++)
                    {
                        if (((MouseObject)((FreezableCollection<PointLineSeries>)xy.PointLineSeries)[i]).Tag.ToString() == (index + 1).ToString())
                        {
                            ((SeriesBaseXY)((FreezableCollection<PointLineSeries>)xy.PointLineSeries)[i]).AssignXAxisIndex = 1;
                        }
                    }

                }
                else
                {
                    // Leaving offset mode gives the main X axis back its panning, zooming, range
                    // revert and mouse interaction.
                    m_OffsetMode = value;
                    model.VideoOffsetModeOn = false;
                    ((AxisXYBase)XAxis).PanningEnabled = true;
                    ((AxisXYBase)XAxis).ZoomingEnabled = true;
                    ((AxisXYBase)XAxis).RangeRevertEnabled = true;
                    ((MouseItemBase)XAxis).MouseInteraction = true;
                    xy.ZoomPanOptions.MiddleMouseButtonAction = MouseButtonAction.None;

                    // Positive when the offset axis was dragged to a lower minimum than the main
                    // axis; the value is added to the layer's current offset, not set as a new
                    // one.
                    float offset = Convert.ToSingle(((AxisBase)XAxis).Minimum - ((AxisBase)OffsetAxis).Minimum);
                    // In video-data offset mode, and only for the first two layers, the shift goes
                    // to the video data offset; otherwise it goes to the time vector offset.
                    if (VDOffsetMode && index < 2 && model.LayerInfos.Count > index &&  model.LayerInfos[index] != null)
                    {
                        LayerInfo li = model.LayerInfos[index];
                        li.SetVideoDataOffset(li.VideoDataOffset + offset);
                    }
                    else if (model.LayerInfos.Count > index && model.LayerInfos[index] != null)
                    {
                        LayerInfo li = model.LayerInfos[index];
                        li.SetTimeVectorOffset(li.TimeVectorOffset + offset);
                    }

                    // Series of this layer go back to X axis index 0 before the offset axis is
                    // taken out of the collection.
                    for (int i = 0; i < ((FreezableCollection<PointLineSeries>)xy.PointLineSeries).Count; i++)
                    {
                        if (((MouseObject)((FreezableCollection<PointLineSeries>)xy.PointLineSeries)[i]).Tag.ToString() == (index + 1).ToString())
                        {
                            ((SeriesBaseXY)((FreezableCollection<PointLineSeries>)xy.PointLineSeries)[i]).AssignXAxisIndex = 0;

                        }
                    }

                    // Only the axis at index 1 is removed, and only when its title marks it as the
                    // offset axis.
                    if (((TitleBase)((FreezableCollection<AxisX>)xy.XAxes)[1].Title).Text == "OffsetAxis")
                    {
                        ((FreezableCollection<AxisX>)xy.XAxes).RemoveAt(1);
                    }
                    // The offset changes shared layer data, so every plot window restores its
                    // memorized clusters and rechecks its plot.
                    foreach (LightningChartTest plotwindow in model.LCPlotWindows)
                    {
                        plotwindow.setMemorizedClusters();
                        plotwindow.CheckPlot();
                    }

                    VDOffsetMode = false;

                    //Recalculate bottom Margin in case IsPlotLinked is set and new Axes Title is longer than the existing one's
                    if (IsPlotWidthLinked)
                    {
                        Thickness margins = xy.Margins;
                        double newBottomMargin = calculateBottomMargin();
                        xy.Margins = new Thickness(margins.Left, margins.Top, margins.Right, newBottomMargin);
                        ManageYAxisGrid();
                    }

                    // The X range is rechecked last, after the offsets and margins are in place.
                    CheckXRange();
                }
            }
        }

        /// <summary>
        /// When true, this window's legend width and margins are kept in step with other linked,
        /// visible plot windows.
        /// </summary>
        private bool m_IsPlotWidthLinked = false;

        public float MinRange { get; set; } = 0;
        public float MaxRange { get; set; } = 0;

        private float m_MinRange { get; set; }
        private float m_MaxRange { get; set; }
        /// <summary>
        /// Linking turns off automatic margins and finds the widest legend column among linked
        /// visible windows. If this window is the widest, every linked window takes its width; if
        /// not, only this window widens. Example: own width 200 with others at 150 and 250 sets 250
        /// here only.
        /// </summary>
        public bool IsPlotWidthLinked
        {
            get { return m_IsPlotWidthLinked; }
            internal set
            {
                m_IsPlotWidthLinked = value;
                if (value)
                {
                    xy.AxisLayout.AutoAdjustMargins = false;
                    double maxwidth = PlotwindowGrid.ColumnDefinitions[1].Width.Value;
                    foreach (LightningChartTest plotwindow in model.LCPlotWindows.Where(x => x.IsPlotWidthLinked && x.IsVisible))
                    {
                        maxwidth = Math.Max(maxwidth, plotwindow.PlotwindowGrid.ColumnDefinitions[1].Width.Value);
                    }
                    if (maxwidth == PlotwindowGrid.ColumnDefinitions[1].Width.Value)
                        foreach (LightningChartTest plotwindow in model.LCPlotWindows.Where(x => x.IsPlotWidthLinked && x.IsVisible))
                            plotwindow.setLegendWidth(maxwidth);
                    else
                        setLegendWidth(maxwidth);
                }
                else
                    xy.AxisLayout.AutoAdjustMargins = true;
                // Runs whether linking was switched on or off, so margins follow the new state.
                SetMarginWidth();
            }
        }

        public string m_ContentID = "PW-not-set-yet";
        /// <summary>
        /// Setting the ID also passes it to LCon when that exists; the Closing handler of
        /// HostWindow uses this ID to find the window in model.LCPlotWindows.
        /// </summary>
        public string ContentID
        {
            get { return m_ContentID; }
            set
            {
                m_ContentID = value;
                if (LCon != null) LCon.SetID(value);
            }
        }
        private double startx = double.NaN;

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first so the XAML parts exist before the legend and plot
        /// are set up and styled.
        /// </summary>
        public LightningChartTest(Model model)
        {
            this.model = model;
            InitializeComponent();
            InitializeLegend();
            InitializePlot();
            RefreshPlotStyle();
            MemClusters = new List<ClusterForXML>();
            // With 99, the integer division below gives both timers a 49 ms interval.
            RefreshRate = 99;

            AutoscrollTimer = new DispatcherTimer();
            AutoscrollTimer.Tick += scrolling;
            AutoscrollTimer.Interval = TimeSpan.FromMilliseconds(RefreshRate / 2);

            HighlightTimer = new DispatcherTimer();
            HighlightTimer.Tick += GraphHighlighting;
            HighlightTimer.Interval = TimeSpan.FromSeconds(0.2);

            ManualVideoUpdateTimer = new DispatcherTimer();
            ManualVideoUpdateTimer.Interval = TimeSpan.FromMilliseconds(RefreshRate / 2);
            // While the player is stopped, each tick seeks playback to the model cursor, so the
            // video follows the cursor during manual scrolling.
            ManualVideoUpdateTimer.Tick += delegate (object s, EventArgs e)
            {
                if (!model.PlayerRuns) model.controller.SeekToPosition(model.cursorPosition);
            };

            // Subscribes to model changes; these handlers keep a reference from the model to this
            // window.
            model.ActiveLayerInfo.CollectionChanged += ActiveLayerInfoCollectionChanged;
            model.PropertyChanged += ModelPropertiesChanged;
            model.CursorPositionChanged += ModelCursorPositionChanged;
            model.RefCursorPositionChanged += ModelRefCursorPositionChanged;
            model.Offsets.CollectionChanged += ModelOffsetsCollectionChanged;
            this.IsVisibleChanged += WindowVisibilityChanged;

            ApplyAxisLayout();
            ManageFileBoundaries();
        }

        #endregion
        
        #region getter and setter

        private Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable m_HostWindow;
        /// <summary>
        /// Hooks the docking host: hiding is cancelled and turned into a close, and closing removes
        /// the first window with the same ContentID from model.LCPlotWindows and then closes this
        /// control.
        /// </summary>
        public Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable HostWindow
        {
            get { return m_HostWindow; }
            set 
            {
                m_HostWindow = value;
                if (value != null)
                {
                    HostWindow.Hiding += delegate (object s, System.ComponentModel.CancelEventArgs e)
                    {
                        // Cancel stops the hide so the window is closed instead of only hidden.
                        e.Cancel = true;
                        HostWindow.Close();
                    };
                    HostWindow.Closing += delegate (object s, System.ComponentModel.CancelEventArgs e)
                    {
                        for (int i = 0; i < model.LCPlotWindows.Count; i++)
                        {
                            if (model.LCPlotWindows[i].ContentID.Equals(ContentID))
                            {
                                model.LCPlotWindows.RemoveAt(i);
                                break;
                            }
                        }
                        Close();
                    };
                }
            }
        }

        #endregion

        #region Zoom and Scrollmode + Events

        public Arction.Wpf.SemibindableCharting.Axes.AxisX XAxis;

        private AxisX OffsetAxis;

        /// <summary>
        /// Only zooms not made by the mouse wheel are handled. In X or Y zoom mode the chart's own
        /// zoom is cancelled and just the matching axes get the new ranges.
        /// </summary>
        public void TestZoomEvent(object sender, EventArgs e)
        {
            if (!(e as BeforeZoomingXYEventArgs).ByWheel)
            {
                if (ZoomMode == ZoomModes.ZoomXY)
                {
                   
                }
                else if (ZoomMode == ZoomModes.ZoomX)
                {
                    (e as BeforeZoomingXYEventArgs).Cancel = true;
                    // Only the first X range is applied, and only to XAxis.
                    if ((e as BeforeZoomingXYEventArgs).XRanges.Count > 0) XAxis.SetRange((e as BeforeZoomingXYEventArgs).XRanges[0].NewMin, (e as BeforeZoomingXYEventArgs).XRanges[0].NewMax);
                }
                else if (ZoomMode == ZoomModes.ZoomY)
                {
                    (e as BeforeZoomingXYEventArgs).Cancel = true;
                    // Wrapping the Y axis changes in BeginUpdate/EndUpdate groups them into one
                    // redraw instead of one per axis.
                    _chart.BeginUpdate();
                    foreach (RangeChangeInfo rci in (e as BeforeZoomingXYEventArgs).YRanges)
                        rci.Axis.SetRange(rci.NewMin, rci.NewMax);
                    _chart.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Every chart error is written to the debug output; only bitmap-size and print-page-size
        /// errors go on to show the engine init results to the user.
        /// </summary>
        private void _chart_ChartError(ErrorType errorType, string errorDescription, string details, LightningChartUltimate chart, object source, DateTime timeStamp)
        {
            Debug.WriteLine(string.Format("LightningChart Error [{0}][{1}][{2}] {3}: {4}", timeStamp, errorType, source?.GetType(), errorDescription, details));
            
            if (errorType == ErrorType.BitmapSizeOverRuntimeLimit || errorType == ErrorType.PrintPageSizeError)
            {
                CheckEngineResult();
            }
        }


        /// <summary>
        /// Shows one dialog per rendering engine with its device type, success flag and every
        /// exception message, and writes the same text to the debug output.
        /// </summary>
        private void CheckEngineResult()
        {
            var engineResultArray = _chart.GetLastEngineInitResults();
            foreach (var result in engineResultArray)
            {
                string sb = string.Format("Engine {0}. Success:{1}", result.DeviceType, result.Success);
                foreach (var exception in result.Exceptions)
                {
                    sb = string.Format("{0}\n Exception: {1}", sb, exception.Message);
                }
                var temp = new CustomMessageBox(sb);
                temp.ShowDialog();
                Debug.WriteLine(sb);
            }
        }

        #endregion

        #region Plotwindows Legend implementation



        private void BackgroundToBlack_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BackgroundToWhite_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BackgroundToDefault_Click(object sender, RoutedEventArgs e)
        {
        }

        #region Legend Key Events and Functions

        /// <summary>
        /// Key shortcuts for the legend; each check is separate, so one key press can match more
        /// than one block.
        /// </summary>
        private void LegendKeyUp(object s, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Walks the selection from the end so the indexes still to visit stay valid if
                // removing a cluster shrinks SelectedItems.
                for (int i = Legend.SelectedItems.Count - 1; i >= 0; i--)
                    removeCluster(Legend.SelectedItems[i] as SignalCluster);
            }
            if (e.Key.ToString() == "F1")
            {
                model.controller.OpenShortcutFile();
            }
            if (e.Key == Key.H)
            {
                triggerHide(Legend.SelectedItems);
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.S)
            {
                model.controller.SaveLayoutShortcutTest();
            }
            if (e.Key.ToString() == "Y")
            {
                ShowHideSelectedYAxes();
            }
            if (e.Key.ToString() == "G")
            {
                TriggerGradientCursor(s, e);

            }
            if (e.Key.ToString() == "P")
            {
                SelectSignals_Click(null, null);
            }
            if (e.Key.ToString() == "W")
            {
                // W flips the warning flag of each selected cluster, then redraws warning lines
                // once for all of them.
                foreach (SignalCluster SC in Legend.SelectedItems)
                {
                    if (SC.ShowWarning) SC.ShowWarning = false;
                    else SC.ShowWarning = true;
                }
                CheckWarningLines();
            }
        }
        #endregion
        #region Gridviewcolumns
        
        private void LegendKeyDown(object sender, KeyEventArgs e)
        {
        }
        #endregion
        #endregion
        #region scrollingmode
        /// <summary>
        /// Runs on each autoscroll tick and shifts the visible X range toward the mouse by half the
        /// distance between the cursor and the mouse, never past the range revert limits.
        /// </summary>
        public void scrolling(object sender, EventArgs e)
        {
            if (scrollMode)
            {
                //Use the distance to the mouse to determine how fast the Plotwindow should shift
                double step = 100;
                double newMouseLocationinXAxis;

                // Converts the last mouse X pixel into an X axis value, to compare with the cursor
                // value.
                XAxis.CoordToValue((int)LastMousePos.X, out newMouseLocationinXAxis, true, true);

                // Example: cursor at 50 and mouse at 70 give a step of 10, so scrolling slows down
                // as the mouse nears the cursor.
                step = Math.Abs(cursor.ValueAtXAxis - newMouseLocationinXAxis)/2;

                float change = model.cursorPosition;

                // A negative difference means the mouse is right of the cursor, so the view moves
                // toward larger values.
                if(cursor.ValueAtXAxis - newMouseLocationinXAxis < 0)
                {
                    if (XAxis.Maximum < XAxis.RangeRevertMaximum)
                    {
                        // Clamp: with Maximum 95, RangeRevertMaximum 100 and step 10, the step
                        // becomes 5 so the range ends exactly at the limit.
                        if (XAxis.Maximum + step >= XAxis.RangeRevertMaximum) step = XAxis.RangeRevertMaximum - XAxis.Maximum;
                        cursor.ValueAtXAxis += step;
                        change += (float)step;
                        XAxis.SetRange(XAxis.Minimum + step, XAxis.Maximum + step);
                    }
                }
                else if (cursor.ValueAtXAxis - newMouseLocationinXAxis > 0)
                {
                    if (XAxis.Minimum > XAxis.RangeRevertMinimum)
                    {
                        // Same clamp at the lower end, so Minimum stops exactly at
                        // RangeRevertMinimum.
                        if (XAxis.Minimum - step <= XAxis.RangeRevertMinimum) step = XAxis.Minimum - XAxis.RangeRevertMinimum;
                        cursor.ValueAtXAxis -= step;
                        change -= (float)step;
                        XAxis.SetRange(XAxis.Minimum - step, XAxis.Maximum - step);
                    }
                }

                // The model cursor is set to the shifted position; when the range is already at a
                // limit the change is zero and the cursor stays where it was.
                SetModelCursorPos(change, true);
            }
        }


        #endregion

        #region Timer


        /// <summary>
        /// Drives scrolling while scroll mode is on; started and stopped by the scrollMode setter.
        /// </summary>
        private DispatcherTimer AutoscrollTimer;
        /// <summary>
        /// Ticks seek the video to the model cursor; the scrollMode setter stops it when scroll
        /// mode ends.
        /// </summary>
        private DispatcherTimer ManualVideoUpdateTimer;
        /// <summary>
        /// Runs GraphHighlighting every 0.2 seconds while started.
        /// </summary>
        private DispatcherTimer HighlightTimer;


        #endregion
    }
}
