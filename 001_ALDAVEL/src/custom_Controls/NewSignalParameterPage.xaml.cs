/*
 * A WPF dialog that edits the display settings of the signals shown in one of three plot controls,
 * and keeps its own window size, state and per-column widths in the executable's appSettings.
 * ShowDialog(Control) picks a mode from the control's runtime type name, hides the grid columns
 * that mode does not use, wraps each SignalCluster in a SignalListValueItem row, and stores a copy
 * of each cluster in List2. The grid's event handlers copy an edit to every row that shares the
 * edited row's Y-axis key. On OK, Submit_Button_Click rebuilds the chart's segment index list
 * (chart mode only) and calls ApplySettings on each row with the List2 entry at the same index,
 * and ShowDialog returns List2. Cancel or an exception returns null. LoadSettings runs before the
 * window is shown, and SaveSettings runs from the Closing handler on every close.
 */
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.Axes;
using Arction.Wpf.SemibindableCharting.EventMarkers;
using Arction.Wpf.SemibindableCharting.LegendBoxBuilders;
using Arction.Wpf.SemibindableCharting.SeriesOptions;
using Arction.Wpf.SemibindableCharting.X3DModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Xceed.Wpf.AvalonDock.Layout;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace ALDAVEL.custom_Controls
{
    public partial class NewSignalParameterPage : Window
    {
        /// <summary>
        /// Rows of the Segments tab, built from the chart's SegmentIndexes with key 0 left out. The
        /// same list instance is handed to every SegmentListValueItem and SignalListValueItem and
        /// is the ItemsSource of Segments, so all of them see additions and removals.
        /// Segments_Add_Click searches for a free key on the assumption that the keys are in
        /// ascending order starting at 1.
        /// </summary>
        List<SegmentListValueItem> SegmentList = new List<SegmentListValueItem>();
        /// <summary>
        /// One grid row per signal, in the same order as the signal collection. Submit_Button_Click
        /// pairs SignalViewList[i] with List2[i] by index, so the two lists must keep the same
        /// length and order.
        /// </summary>
        List<SignalListValueItem> SignalViewList = new List<SignalListValueItem>();
        /// <summary>
        /// Copies of the source clusters, made with CopyPropertiesFrom. This collection, not the
        /// control's own one, is the ApplySettings target and the value ShowDialog returns on OK.
        /// </summary>
        ObservableCollection<SignalCluster> List2 = new ObservableCollection<SignalCluster>();

        /// <summary>
        /// Set once in ShowDialog. SaveSettings reads it to skip storing the widths of columns that
        /// this mode forced to zero, so that a hidden column does not overwrite the width another
        /// mode stored.
        /// </summary>
        private PlotTypes PlotType = PlotTypes.None;

        /// <summary>
        /// Modes of the dialog, chosen from the type name of the control passed to ShowDialog. None
        /// means the type was not recognised.
        /// </summary>
        private enum PlotTypes
        {
            None = 0,
            Plotwindow = 1,
            Scatterplot = 2,
            LegendWindow = 3,
        }

        /// <summary>
        /// Dialog width. Each get and each set opens the executable's configuration anew. The key
        /// must already exist in appSettings, because the indexer gives null for a missing key and
        /// reading .Value would then throw. A value that exists but does not parse falls back to
        /// 1342.
        /// </summary>
        private double PlotPropertyPageWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // TryParse and the setter's ToString both use the current culture, so a stored
                // value reads back correctly as long as the culture does not change between runs.
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageWidth"].Value, out value))
                {
                    return value;
                }
                return 1342;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Dialog height, stored the same way as the width. An unparsable stored value gives 350.
        /// </summary>
        private double PlotPropertyPageHeight
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageHeight"].Value, out value))
                {
                    return value;
                }
                return 350;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageHeight"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageHeight"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Display Name column, stored under its own key. An unparsable stored value
        /// gives 100, the same fallback every column-width property below uses.
        /// </summary>
        private double PlotPropertyPageDisplayNameColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageDisplayNameColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageDisplayNameColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageDisplayNameColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Source Name column. The stored value is applied by LoadSettings and written
        /// back by SaveSettings in every mode.
        /// </summary>
        private double PlotPropertyPageSourceNameColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageSourceNameColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageSourceNameColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageSourceNameColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Format column. LoadSettings applies it when the header text is exactly
        /// "Format".
        /// </summary>
        private double PlotPropertyPageFormatColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageFormatColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageFormatColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageFormatColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Units column. It is saved in every mode because no mode hides this column.
        /// </summary>
        private double PlotPropertyPageUnitsColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageUnitsColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageUnitsColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageUnitsColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the YAxis-Lock column. Unlike its siblings, this setter has a guard before
        /// writing.
        /// </summary>
        private double PlotPropertyPageYAxisLockColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageYAxisLockColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // The guard reads the width currently stored, through the getter, not the incoming
                // value. The write is skipped only when the stored text parses to NaN, and the new
                // value itself is not tested.
                if (!double.IsNaN(PlotPropertyPageYAxisLockColumnWidth))
                {
                    // Open App.Config of executable
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    var setting = config.AppSettings.Settings["PlotPropertyPageYAxisLockColumnWidth"].Value;
                    // Update
                    config.AppSettings.Settings["PlotPropertyPageYAxisLockColumnWidth"].Value = value.ToString() ?? "";
                    // Save
                    config.Save(ConfigurationSaveMode.Modified);
                }
            }
        }
        /// <summary>
        /// Width of the Min column. SaveSettings skips it in legend mode, where the column is
        /// forced to zero width.
        /// </summary>
        private double PlotPropertyPageMinColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageMinColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageMinColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageMinColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Max column. It follows the same legend-mode rule as Min.
        /// </summary>
        private double PlotPropertyPageMaxColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageMaxColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageMaxColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageMaxColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Distribution column. It is also skipped on save in legend mode.
        /// </summary>
        private double PlotPropertyPageDistributionColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageDistributionColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageDistributionColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageDistributionColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Color column. It is stored only in chart mode, because scatter mode hides
        /// the column.
        /// </summary>
        private double PlotPropertyPageColorColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageColorColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageColorColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageColorColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Show Y-Axis column. It is saved only in chart mode.
        /// </summary>
        private double PlotPropertyPageShowYAxisColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageShowYAxisColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageShowYAxisColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageShowYAxisColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Y-Axis key column. It is saved only in chart mode.
        /// </summary>
        private double PlotPropertyPageYAxisColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageYAxisColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageYAxisColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageYAxisColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Segment column. It is saved only in chart mode, matching the Segments tab,
        /// which only chart mode keeps visible.
        /// </summary>
        private double PlotPropertyPageSegmentColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageSegmentColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageSegmentColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageSegmentColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Filter column. No mode hides it, so it is saved in every mode.
        /// </summary>
        private double PlotPropertyPageFilterColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageFilterColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageFilterColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageFilterColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Cut-Off Frequency column. It is saved in every mode.
        /// </summary>
        private double PlotPropertyPageCutOffFrequencyColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageCutOffFrequencyColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageCutOffFrequencyColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageCutOffFrequencyColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the column whose header text is "Warning_Column". It is saved only in chart
        /// mode.
        /// </summary>
        private double PlotPropertyPageShowWarningColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageShowWarningColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageShowWarningColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageShowWarningColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Min.Warning column. It is saved only in chart mode.
        /// </summary>
        private double PlotPropertyPageMinWarningColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageMinWarningColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageMinWarningColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageMinWarningColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Max.Warning column. It is saved only in chart mode.
        /// </summary>
        private double PlotPropertyPageMaxWarningColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageMaxWarningColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageMaxWarningColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageMaxWarningColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the ShowPoints column. It is saved only in chart mode.
        /// </summary>
        private double PlotPropertyPageShowPointsColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageShowPointsColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageShowPointsColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageShowPointsColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Width of the Series Type column. It is saved only in chart mode.
        /// </summary>
        private double PlotPropertyPageSeriesTypeColumnWidth
        {
            get
            {
                double value = 0;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (double.TryParse(config.AppSettings.Settings["PlotPropertyPageSeriesTypeColumnWidth"].Value, out value))
                {
                    return value;
                }
                return 100;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyPageSeriesTypeColumnWidth"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyPageSeriesTypeColumnWidth"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }
        /// <summary>
        /// Window state, stored as the enum's name, for example "Maximized". Enum.TryParse also
        /// accepts numeric text. Anything it rejects gives Normal.
        /// </summary>
        private WindowState PlotPropertyWindowState
        {
            get
            {
                WindowState value = WindowState.Normal;
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (Enum.TryParse(config.AppSettings.Settings["PlotPropertyWindowState"].Value, out value))
                {
                    return value;
                }
                return WindowState.Normal;
            }
            set
            {
                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var setting = config.AppSettings.Settings["PlotPropertyWindowState"].Value;
                // Update
                config.AppSettings.Settings["PlotPropertyWindowState"].Value = value.ToString() ?? "";
                // Save
                config.Save(ConfigurationSaveMode.Modified);
            }
        }

        /// <summary>
        /// The control whose signals are being edited. It is kept so that Submit_Button_Click can
        /// tell the modes apart by type and reach the chart's SegmentIndexes.
        /// </summary>
        private Control usercontrol;
        /// <summary>
        /// Set only in chart mode and null otherwise, which is why each segment handler checks it
        /// before setting hasLayoutChanged.
        /// </summary>
        private Model model;

        /// <summary>
        /// Builds, shows and runs the dialog modally in a single call. It returns List2 when OK was
        /// pressed, and null on cancel, when closed any other way, or after an exception.
        /// </summary>
        public ObservableCollection<SignalCluster> ShowDialog(Control UserControl)
        {
            // The named elements used below (Signals, Segments, the column objects) exist only
            // after InitializeComponent, so it has to run before anything else here.
            InitializeComponent();
            usercontrol = UserControl;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // The stored window state is applied before LoadSettings sets Width and Height.
            WindowState = PlotPropertyWindowState;

            // Column widths are loaded before the mode switch below. The columns a mode hides
            // therefore end at width 0 whatever value was stored.
            LoadSettings();
            // SaveSettings runs on every close, whether by OK, Close or the title bar, so resized
            // columns are kept even when the edits are discarded.
            Closing += (s, e) =>
            {
                SaveSettings();
            };

            // The mode is matched on exact full type names. A subclass, or a control in another
            // namespace, falls to the default branch.
            string name = usercontrol.GetType().ToString();
            // This collection stays empty in None mode, and in scatter mode when either slot is
            // null. List2 and the grid then end up with no rows.
            ObservableCollection<SignalCluster> SignalList = new ObservableCollection<SignalCluster>();
            switch (name)
            {
                case "ALDAVEL.LightningChartTest":
                    PlotType = PlotTypes.Plotwindow;
                    break;
                case "ALDAVEL.custom_Controls.ScatterPlot":
                    PlotType = PlotTypes.Scatterplot;
                    break;
                case "ALDAVEL.custom_Controls.ValueDisplay":
                    PlotType = PlotTypes.LegendWindow;
                    break;
                default:
                    PlotType = PlotTypes.None;
                    break;
            }

            switch (PlotType)
            {
                case PlotTypes.Plotwindow:
                    // Only the chart mode supplies a model. The segment handlers mark its layout
                    // as changed.
                    model = (usercontrol as LightningChartTest).model;
                    // SignalList now refers to the chart's own Signals collection. It is read
                    // below to build the copies in List2.
                    SignalList = (UserControl as LightningChartTest).Signals;
                    // Key 0 is left out of the editable list, and Submit_Button_Click puts a (0,
                    // 0) entry back at the front. For example, SegmentIndexes {(0,0),(1,3),(2,1)}
                    // gives rows for keys 1 and 2.
                    foreach (KeyValuePair<int, int> pair in (UserControl as LightningChartTest).SegmentIndexes)
                        if (pair.Key != 0)
                            SegmentList.Add(new SegmentListValueItem(pair, SegmentList));
                    // One row per chart signal, in collection order. The copy loop below walks the
                    // same collection, which keeps List2 indices aligned with these rows.
                    foreach (SignalCluster s in (usercontrol as LightningChartTest).Signals)
                    {                        
                        SignalViewList.Add(new SignalListValueItem(s, SegmentList));
                    }
                    break;
                case PlotTypes.Scatterplot:
                    PlotType = PlotTypes.Scatterplot;

                    // Scatter mode has no segments. It collapses the tab and zeroes nine columns,
                    // disabling their headers. Min, Max, Distribution, YAxis-Lock and the source
                    // columns stay visible.
                    Segments_Tab.Visibility = Visibility.Collapsed;

                    Color_Column.Width=0;
                    (Color_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    MaxWarning_Column.Width=0;
                    (MaxWarning_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    MinWarning_Column.Width=0;
                    (MinWarning_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    Warning_Column.Width=0;
                    (Warning_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    ShowYAxis_Column.Width=0;
                    (ShowYAxis_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    YAxisKey_Column.Width=0;
                    (YAxisKey_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    Segment_Column.Width=0;
                    (Segment_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    ShowPoints_Column.Width=0;
                    (ShowPoints_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    SeriesType_Column.Width=0;
                    (SeriesType_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    // A scatter plot lists only its two slot signals, and only when both are set.
                    ScatterPlot scatter1 = UserControl as ScatterPlot;
                    if (scatter1.XSlot != null && scatter1.YSlot != null)
                    {
                        // The X and Y slots get different axis keys, "1" and "2". The handlers
                        // that copy edits between rows with equal keys therefore never couple the
                        // two slots.
                        scatter1.XSlot.YAxisKey = 1.ToString() ?? "";
                        scatter1.YSlot.YAxisKey = 2.ToString() ?? "";
                        // X is added before Y to both collections, so SignalViewList[0] pairs with
                        // List2[0] for X and index 1 for Y.
                        SignalList.Add(scatter1.XSlot);
                        SignalList.Add(scatter1.YSlot);
                        SignalViewList.Add(new SignalListValueItem(scatter1.XSlot, SegmentList));
                        SignalViewList.Add(new SignalListValueItem(scatter1.YSlot, SegmentList));
                    }
                    break;
                case PlotTypes.LegendWindow:
                    // Legend mode hides twelve columns, including Min, Max, Distribution and
                    // YAxis-Lock, but keeps Color visible, which scatter mode hides.
                    Segments_Tab.Visibility = Visibility.Collapsed;

                    MaxWarning_Column.Width=0;
                    (MaxWarning_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    MinWarning_Column.Width=0;
                    (MinWarning_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    Warning_Column.Width=0;
                    (Warning_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    ShowYAxis_Column.Width=0;
                    (ShowYAxis_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    YAxisKey_Column.Width=0;
                    (YAxisKey_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    Segment_Column.Width=0;
                    (Segment_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    ShowPoints_Column.Width=0;
                    (ShowPoints_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    SeriesType_Column.Width=0;
                    (SeriesType_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    YAxis_Lock_Column.Width = 0;
                    (YAxis_Lock_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    Min_Column.Width = 0;
                    (Min_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    Max_Column.Width = 0;
                    (Max_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    Distribution_Column.Width = 0;
                    (Distribution_Column.Header as GridViewColumnHeader).IsEnabled = false;

                    // The legend mode edits the signals of the ValueDisplay control, one row each.
                    SignalList = (UserControl as ValueDisplay).Signals;
                    foreach (SignalCluster s in SignalList)
                    {
                        SignalViewList.Add(new SignalListValueItem(s, SegmentList));
                    }
                    break;
                default:
                    // An unrecognised control only produces this message. The dialog still opens
                    // with empty grids.
                    MessageBox.Show("Warning, not recognized Window Type!");
                    break;
            }

            // The grid's bindings resolve against this window.
            Signals.DataContext = this;
            Signals.PreviewMouseWheel += (s, e) =>
            {
                try
                {
                }
                catch (Exception err)
                {
                    string Message = err.Message;
                }
            };

            // Segments is bound to a plain List, which raises no change notifications. That is why
            // the add and remove handlers call Items.Refresh.
            Segments.ItemsSource = SegmentList;

            List<MySignal> signalbackup = new List<MySignal>();
            for (int i = 0; i < SignalList.Count; i++)
            {
                // Each source cluster is copied into a new SignalCluster. On OK, ApplySettings
                // writes into these copies rather than into SignalList.
                SignalCluster temp = new SignalCluster();
                temp.CopyPropertiesFrom(SignalList[i]);
                List2.Add(temp);
                // The flag is cleared on every copy, so it reads true afterwards only if something
                // sets it during the edit.
                List2[i].MinMaxChanged = false;
                // Null entries in a cluster's inner signal array are skipped.
                for (int j = 0; j < SignalList[i].Signals.Count(); j++)
                    if (SignalList[i].Signals[j] != null)
                    {
                        signalbackup.Add(SignalList[i].Signals[j].SignalCopy());
                    }
            }

            // The rows are bound only after the copies exist.
            Signals.ItemsSource = SignalViewList;

            IEnumerable<SignalListValueItem> selection;
            try
            {
                // In chart mode, the row whose name matches the first item selected in the chart
                // legend is preselected. If no row matches, FirstOrDefault gives null and that
                // null is what gets added.
                if (usercontrol is LightningChartTest && (usercontrol as LightningChartTest).LCon.Legend.SelectedItems.Count > 0)
                {
                    selection = SignalViewList.Where(x => x.name == ((usercontrol as LightningChartTest).LCon.Legend.SelectedItems[0] as SignalCluster).name);
                    Signals.SelectedItems.Add(SignalViewList.Where(x => x.name == ((usercontrol as LightningChartTest).LCon.Legend.SelectedItems[0] as SignalCluster).name).FirstOrDefault());
                }

                // The base Window.ShowDialog blocks here until the window closes.
                ShowDialog();
                // DialogResult is true only when Submit_Button_Click set it. Then List2, holding
                // the applied edits, is returned.
                if (DialogResult.Value)
                {
                    return List2;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception err)
            {
                int test1 = Segments.Items.Count;
                int test2 = List2.Count;
                string Message = err.Message;
                // An exception during preselection or while the dialog ran closes the window and
                // gives the caller null, the same result as a cancel.
                Close();
                return null;
            }
        }

        /// <summary>
        /// Handler of the Close button.
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is overwritten only when it already holds a value. Either way the
            // window closes, and ShowDialog returns null unless DialogResult is true.
            if (this.DialogResult != null) this.DialogResult = false;
            Close();
        }

        private void Submit_Button_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set before the changes are applied, so ShowDialog takes its OK
            // branch and returns List2 once the window has closed.
            this.DialogResult = true;

            if (usercontrol is LightningChartTest)
            {
                //Clear SegmentIndexes for global Segment List
                SegmentList.Insert(0, new SegmentListValueItem(new KeyValuePair<int, int>(0, 0)));

                (usercontrol as LightningChartTest).SegmentIndexes.Clear();
                // The chart's list is rebuilt in SegmentList order. For example, rows keys 1
                // (height 3) and 3 (height 1) give [(0,0),(1,3),(3,1)].
                foreach (SegmentListValueItem item in SegmentList)
                {
                    (usercontrol as LightningChartTest).SegmentIndexes.Add(new KeyValuePair<int, int>(item.SegmentKey, item.SegmentHeight));

                }
                // Each row's edits go into the List2 copy at the same index. The three branches
                // differ only in the segment rebuild above.
                for (int i = 0; i < SignalViewList.Count; i++)
                {
                    SignalViewList[i].ApplySettings(List2[i]);
                }
            }
            else if (usercontrol is ScatterPlot)
            {
                for (int i = 0; i < SignalViewList.Count; i++)
                {
                    SignalViewList[i].ApplySettings(List2[i]);
                }
            }
            else
            {
                for (int i = 0; i < SignalViewList.Count; i++)
                {
                    SignalViewList[i].ApplySettings(List2[i]);
                }
            }

            Close();
        }

        /// <summary>
        /// Checking Show Y-Axis on one row sets the same flag on every other row with the same
        /// YAxisKey, so an axis group shares one visibility. For example, with rows A and B on key
        /// "1" and C on "2", checking A changes B only.
        /// </summary>
        private void ShowY_Checked(object sender, RoutedEventArgs e)
        {
            SignalListValueItem temp = (sender as CheckBox).DataContext as SignalListValueItem;
            for (int i = 0; i < Signals.Items.Count; i++)
                if (Signals.Items[i] != (object)temp && (Signals.Items[i] as SignalListValueItem).YAxisKey == temp.YAxisKey)
                {
                    (Signals.Items[i] as SignalListValueItem).ShowYAxis = true;
                }
        }

        /// <summary>
        /// Clears Show Y-Axis on every other row with the same YAxisKey as the unchecked row.
        /// </summary>
        private void ShowY_Unchecked(object sender, RoutedEventArgs e)
        {
            SignalListValueItem temp = (sender as CheckBox).DataContext as SignalListValueItem;
            for (int i = 0; i < Signals.Items.Count; i++)
                if (Signals.Items[i] != (object)temp && (Signals.Items[i] as SignalListValueItem).YAxisKey == temp.YAxisKey)
                {
                    (Signals.Items[i] as SignalListValueItem).ShowYAxis = false;
                }
        }        

        /// <summary>
        /// Runs on every keystroke. Whenever the text parses as a double, the value as a float and
        /// the raw text are written to every row with the edited row's YAxisKey, the edited row
        /// included. Text that does not parse, such as "-" partway through typing, changes nothing.
        /// The float cast rounds, so "0.1" is kept as the nearest float.
        /// </summary>
        private void Min_TextChanged(object sender, TextChangedEventArgs e)
        {
            double Result = Double.NaN;
            bool Parse = Double.TryParse((sender as TextBox).Text, out Result);

            if (Parse)
            {
                SignalListValueItem temp = (sender as TextBox).DataContext as SignalListValueItem;
                foreach (SignalListValueItem s in SignalViewList)
                    if (s.YAxisKey == temp.YAxisKey)
                    {
                        s.AbsoluteMinValue = (float)Result;
                        s.AbsoluteMinimum = (sender as TextBox).Text;
                    }
            }
        }

        /// <summary>
        /// Return stores the text on the edited row and redraws the grid, so the values that
        /// Min_TextChanged copied to the other rows of the axis group become visible.
        /// </summary>
        private void Min_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {                
                SignalListValueItem temp = (sender as TextBox).DataContext as SignalListValueItem;
                temp.AbsoluteMinimum = (sender as TextBox).Text;
                Signals.Items.Refresh();
            }
        }

        /// <summary>
        /// Mirrors Min_TextChanged for the upper bound. Each parseable keystroke updates
        /// AbsoluteMaxValue and AbsoluteMaximum on every row that shares the YAxisKey.
        /// </summary>
        private void Max_TextChanged(object sender, TextChangedEventArgs e)
        {
            double Result = Double.NaN;
            bool Parse = Double.TryParse((sender as TextBox).Text, out Result);

            if (Parse)
            {
                SignalListValueItem temp = (sender as TextBox).DataContext as SignalListValueItem;
                foreach (SignalListValueItem s in SignalViewList)
                    if (s.YAxisKey == temp.YAxisKey)
                    {
                        s.AbsoluteMaxValue = (float)Result;
                        s.AbsoluteMaximum = (sender as TextBox).Text;
                    }
            }
        }

        /// <summary>
        /// Return stores the maximum text on the edited row and refreshes the grid to show the
        /// propagated values.
        /// </summary>
        private void Max_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SignalListValueItem temp = (sender as TextBox).DataContext as SignalListValueItem;
                temp.AbsoluteMaximum = (sender as TextBox).Text;
                Signals.Items.Refresh();
            }
        }

        /// <summary>
        /// Any key press marks the chart layout as changed. On Return, a height parsed as a
        /// non-negative integer is set on the edited item and on every Signals item with the same
        /// SegmentKey, so all signals of one segment share a height.
        /// </summary>
        private void SegmentHeight_KeyDown(object sender, KeyEventArgs e)
        {
            if (model != null)
                model.hasLayoutChanged = true;

            if (e.Key == Key.Return)
            {
                SignalCluster temp = (sender as TextBox).DataContext as SignalCluster;

                int Result = (-1);
                if (Int32.TryParse((sender as TextBox).Text, out Result))
                    if (Result >= 0)
                    {
                        temp.SegmentHeight = Result;
                        for (int i = 0; i < Signals.Items.Count; i++)
                            if ((Signals.Items[i] as SignalCluster).SegmentKey == temp.SegmentKey)
                            {
                                (Signals.Items[i] as SignalCluster).SegmentHeight = Result;
                            }
                    }

                Signals.Items.Refresh();
            }
        }

        private void SegmentHeight_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Only updates the real segment list, not the ui
            //Handle this during OK press

            if (model != null)
                model.hasLayoutChanged = true;

            // Any integer, negative included, is accepted here. Only the Return path checks for
            // values of zero or more.
            SignalCluster temp = (sender as TextBox).DataContext as SignalCluster;

            int Result = (-1);
            if (Int32.TryParse((sender as TextBox).Text, out Result))
            {
                for (int i = 0; i < Signals.Items.Count; i++)
                    if ((Signals.Items[i] as SignalCluster).SegmentKey == temp.SegmentKey)
                    {
                        (Signals.Items[i] as SignalCluster).SegmentHeight = Result;
                    }
            }
        }

        /// <summary>
        /// On Return, a segment key greater than zero is set on the edited item and on every item
        /// sharing its YAxisKey, which keeps an axis group in a single segment. Zero and negative
        /// keys are rejected.
        /// </summary>
        private void Segment_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SignalCluster temp = (sender as TextBox).DataContext as SignalCluster;

                int Result = (-1);
                if (Int32.TryParse((sender as TextBox).Text, out Result))
                    if (Result > 0)
                    {
                        temp.SegmentKey = Result;
                        for (int i = 0; i < Signals.Items.Count; i++)
                            if ((Signals.Items[i] as SignalCluster).YAxisKey == temp.YAxisKey)
                            {
                                (Signals.Items[i] as SignalCluster).SegmentKey = Result;
                            }
                    }

                Signals.Items.Refresh();
            }
        }

        /// <summary>
        /// Copies every parseable integer, with no range check, to the SegmentKey of all items that
        /// share the edited item's YAxisKey.
        /// </summary>
        private void Segment_TextChanged(object sender, TextChangedEventArgs e)
        {
            SignalCluster temp = (sender as TextBox).DataContext as SignalCluster;

            int Result = (-1);
            if (Int32.TryParse((sender as TextBox).Text, out Result))
            {
                for (int i = 0; i < Signals.Items.Count; i++)
                    if ((Signals.Items[i] as SignalCluster).YAxisKey == temp.YAxisKey)
                    {
                        (Signals.Items[i] as SignalCluster).SegmentKey = Result;
                    }
            }
        }

        private void Format_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void Format_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Opens the Windows Forms colour picker. On OK, it builds a WPF brush from the chosen ARGB
        /// channels, assigns the same brush instance to the button and to the row's DisplayColor,
        /// and sets AxisChanged. Cancelling leaves the row unchanged.
        /// </summary>
        private void Color_Click(object sender, RoutedEventArgs e)
        {            
            System.Windows.Forms.ColorDialog MyDialog = new System.Windows.Forms.ColorDialog();
            if (MyDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SignalListValueItem temp = (sender as Button).DataContext as SignalListValueItem;
                (sender as Button).Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(MyDialog.Color.A, MyDialog.Color.R, MyDialog.Color.G, MyDialog.Color.B));
                temp.DisplayColor = (sender as Button).Background;
                temp.AxisChanged = true;
            }
        }

        #region Column Header Click Event
        private void Signals_Header_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region SettingsFile
        /// <summary>
        /// Columns are matched to their stored widths by header text. Renaming a header in XAML
        /// detaches it from its key, and an unmatched header keeps its XAML width. Every column
        /// header must be a GridViewColumnHeader with content. Width and Height are applied after
        /// the columns.
        /// </summary>
        private void LoadSettings()
        {
            foreach (var column in PropertiesList.Columns)
            {
                var header = (column.Header as GridViewColumnHeader).Content.ToString();

                switch (header)
                {
                    case "Display Name":
                        column.Width = PlotPropertyPageDisplayNameColumnWidth;
                        break;
                    case "Source Name":
                        column.Width = PlotPropertyPageSourceNameColumnWidth;
                        break;
                    case "Format":
                        column.Width = PlotPropertyPageFormatColumnWidth;
                        break;
                    case "Units":
                        column.Width = PlotPropertyPageUnitsColumnWidth;
                        break;
                    case "YAxis-Lock":
                        column.Width = PlotPropertyPageYAxisLockColumnWidth;
                        break;
                    case "Min":
                        column.Width = PlotPropertyPageMinColumnWidth;
                        break;
                    case "Max":
                        column.Width = PlotPropertyPageMaxColumnWidth;
                        break;
                    case "Distribution":
                        column.Width = PlotPropertyPageDistributionColumnWidth;
                        break;
                    case "Color":
                        column.Width = PlotPropertyPageColorColumnWidth;
                        break;
                    case "Show Y-Axis":
                        column.Width = PlotPropertyPageShowYAxisColumnWidth;
                        break;
                    case "Y-Axis":
                        column.Width = PlotPropertyPageYAxisColumnWidth;
                        break;
                    case "Segment":
                        column.Width = PlotPropertyPageSegmentColumnWidth;
                        break;
                    case "Filter":
                        column.Width = PlotPropertyPageFilterColumnWidth;
                        break;
                    case "Cut-Off Frequency":
                        column.Width = PlotPropertyPageCutOffFrequencyColumnWidth;
                        break;
                    // This column's header text is the literal "Warning_Column", so that is the
                    // string the switch must match.
                    case "Warning_Column":
                        column.Width = PlotPropertyPageShowWarningColumnWidth;
                        break;
                    case "Min.Warning":
                        column.Width = PlotPropertyPageMinWarningColumnWidth;
                        break;
                    case "Max.Warning":
                        column.Width = PlotPropertyPageMaxWarningColumnWidth;
                        break;
                    case "ShowPoints":
                        column.Width = PlotPropertyPageShowPointsColumnWidth;
                        break;
                    case "Series Type":
                        column.Width = PlotPropertyPageSeriesTypeColumnWidth;
                        break;
                    default:
                        break;
                }
            }
            Width = PlotPropertyPageWidth;
            Height = PlotPropertyPageHeight;
        }

        /// <summary>
        /// Called from the Closing handler. It stores the window size and state, then each column's
        /// rendered ActualWidth, under the same header-to-key mapping that LoadSettings uses.
        /// </summary>
        private void SaveSettings()
        {
            PlotPropertyPageWidth = Width;
            PlotPropertyPageHeight = Height;

            // The stored state is applied at the next ShowDialog before LoadSettings sets the
            // size.
            PlotPropertyWindowState = WindowState;

            foreach (var column in PropertiesList.Columns)
            {
                var header = (column.Header as GridViewColumnHeader).Content.ToString();

                switch (header)
                {
                    case "Display Name":
                        PlotPropertyPageDisplayNameColumnWidth = column.ActualWidth;
                        break;
                    case "Source Name":                        
                        PlotPropertyPageSourceNameColumnWidth = column.ActualWidth;
                        break;
                    case "Units":
                        PlotPropertyPageUnitsColumnWidth = column.ActualWidth;
                        break;
                    case "YAxis-Lock":
                        PlotPropertyPageYAxisLockColumnWidth = column.ActualWidth;
                        break;
                    case "Min":

                        // The Min, Max and Distribution widths are zero in legend mode, so they
                        // are stored only for the other modes.
                        if (PlotType != PlotTypes.LegendWindow)
                            PlotPropertyPageMinColumnWidth = column.ActualWidth;
                        break;
                    case "Max":
                        if (PlotType != PlotTypes.LegendWindow)
                            PlotPropertyPageMaxColumnWidth = column.ActualWidth;
                        break;
                    case "Distribution":
                        if (PlotType != PlotTypes.LegendWindow)
                            PlotPropertyPageDistributionColumnWidth = column.ActualWidth;
                        break;
                    case "Color":
                        // The columns below are zeroed in scatter or legend mode, so their widths
                        // are stored only in chart mode. In None mode they are shown but not saved
                        // either.
                        if (PlotType == PlotTypes.Plotwindow)
                            PlotPropertyPageColorColumnWidth = column.ActualWidth;
                        break;
                    case "Show Y-Axis":
                        if (PlotType == PlotTypes.Plotwindow)
                            PlotPropertyPageShowYAxisColumnWidth = column.ActualWidth;
                        break;
                    case "Y-Axis":
                        if (PlotType == PlotTypes.Plotwindow)
                            PlotPropertyPageYAxisColumnWidth = column.ActualWidth;
                        break;
                    case "Segment":
                        if (PlotType == PlotTypes.Plotwindow)
                            PlotPropertyPageSegmentColumnWidth = column.ActualWidth;
                        break;
                    case "Filter":
                        PlotPropertyPageFilterColumnWidth = column.ActualWidth;
                        break;
                    case "Cut-Off Frequency":
                        PlotPropertyPageCutOffFrequencyColumnWidth = column.ActualWidth;
                        break;
                    case "Warning_Column":
                        if (PlotType == PlotTypes.Plotwindow)
                            PlotPropertyPageShowWarningColumnWidth = column.ActualWidth;
                        break;
                    case "Min.Warning":
                        if (PlotType == PlotTypes.Plotwindow)
                            PlotPropertyPageMinWarningColumnWidth = column.ActualWidth;
                        break;
                    case "Max.Warning":
                        if (PlotType == PlotTypes.Plotwindow)
                            PlotPropertyPageMaxWarningColumnWidth = column.ActualWidth;
                        break;
                    case "ShowPoints":
                        if (PlotType == PlotTypes.Plotwindow)
                            PlotPropertyPageShowPointsColumnWidth = column.ActualWidth;
                        break;
                    case "Series Type":
                        if (PlotType == PlotTypes.Plotwindow)
                            PlotPropertyPageSeriesTypeColumnWidth = column.ActualWidth;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        private void LostFocus_Refresh(object sender, RoutedEventArgs e)
        {
        }

        #region SegmentsUI
        /// <summary>
        /// Adds a segment with height 1 under the lowest key not yet used, assuming the keys are
        /// ascending from 1. For keys [1,2,4]: at i=0 and i=1 the keys match the counter, which
        /// rises to 3; at i=2 key 4 &gt; 3, so key 3 is inserted at index 2, giving [1,2,3,4]. With
        /// keys [1,2] the loop ends with the counter at 3 and appends. An empty list gets key 1.
        /// </summary>
        private void Segments_Add_Click(object sender, RoutedEventArgs e)
        {
            if (model != null)
                model.hasLayoutChanged = true;

            int SegmentKey = 1;
            int Index = 0;
            bool FreeKey = false;
            for (int i = 0; i < SegmentList.Count; i++)
            {
                if (SegmentList[i].SegmentKey > SegmentKey)
                {
                    Index = i;
                    FreeKey = true;
                    break;
                }
                SegmentKey++;
                Index = i;
            }
             if (!FreeKey)
                SegmentList.Add(new SegmentListValueItem(new KeyValuePair<int, int>(SegmentKey, 1), SegmentList));
             else
                SegmentList.Insert(Index, new SegmentListValueItem(new KeyValuePair<int, int>(SegmentKey, 1), SegmentList));

            // Both grids are redrawn because SegmentList raises no notifications and the signal
            // rows offer choices from that list.
            Segments.Items.Refresh();
            Signals.Items.Refresh();
        }

        /// <summary>
        /// Removes the selected segments, walking the selection from last to first. At least one
        /// segment always remains: once only one is left, the remaining selections are skipped. For
        /// example, with three segments all selected, two are removed.
        /// </summary>
        private void Segments_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (model != null)
                model.hasLayoutChanged = true;
            
            for (int i = Segments.SelectedItems.Count - 1; i >= 0; i--)
            {
                if (SegmentList.Count > 1)
                    SegmentList.Remove(Segments.SelectedItems[i] as SegmentListValueItem);
            }
            foreach (SignalListValueItem signalitem in SignalViewList)
            {
                int SelectedSegment = signalitem.SelectedSegment;
            }

            Segments.Items.Refresh();
            Signals.Items.Refresh();
        }
        #endregion
        /// <summary>
        /// When a row's segment combo box changes, every row sharing that row's YAxisKey gets the
        /// index of the newly chosen item. Only exact ComboBox and SignalListValueItem types pass
        /// the checks. If the selection is cleared, AddedItems is empty, the index access throws
        /// and the catch ends the handler with no rows changed.
        /// </summary>
        private void Segment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (model != null)
                    model.hasLayoutChanged = true;

                if (sender.GetType() == typeof(ComboBox))
                {
                    if ((sender as ComboBox).DataContext.GetType() == typeof(SignalListValueItem))
                    {
                        Type test = (sender as ComboBox).DataContext.GetType();
                        foreach (SignalListValueItem item in SignalViewList)
                        {
                            if (item.YAxisKey == ((sender as ComboBox).DataContext as SignalListValueItem).YAxisKey)
                                item.SelectedSegment = (e.Source as ComboBox).Items.IndexOf(e.AddedItems[0]);
                        }

                        Signals.Items.Refresh();
                    }
                }
            }
            catch(Exception Ex)
            {
                string Message = Ex.Message;
            }
        }

        /// <summary>
        /// Despite its name, this sets YAxisLock to true on every other row with the same YAxisKey
        /// as the checked row.
        /// </summary>
        private void AutoDistribution_Checked(object sender, RoutedEventArgs e)
        {
            SignalListValueItem temp = (sender as CheckBox).DataContext as SignalListValueItem;
            for (int i = 0; i < Signals.Items.Count; i++)
                if (temp != Signals.Items[i] && (Signals.Items[i] as SignalListValueItem).YAxisKey == temp.YAxisKey)
                {
                    (Signals.Items[i] as SignalListValueItem).YAxisLock = true;
                }
        }

        /// <summary>
        /// Sets YAxisLock to false on the other rows of the unchecked row's axis group.
        /// </summary>
        private void AutoDistribution_UnChecked(object sender, RoutedEventArgs e)
        {
            SignalListValueItem temp = (sender as CheckBox).DataContext as SignalListValueItem;
            for (int i = 0; i < Signals.Items.Count; i++)
                if (temp != Signals.Items[i] && (Signals.Items[i] as SignalListValueItem).YAxisKey == temp.YAxisKey)
                {
                    (Signals.Items[i] as SignalListValueItem).YAxisLock = false;
                }
        }

        /// <summary>
        /// Accepts non-negative integers only and stores them in canonical form, so "07" becomes
        /// "7". The row then adopts the range, lock, axis visibility and distribution of the first
        /// other row that already has this key, so it joins that axis group's settings. For
        /// example, typing "1" where row A has key "1" with min 0 and max 10 gives this row 0 and
        /// 10. If no other row has the key, the row keeps its own settings.
        /// </summary>
        private void AxisBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int result = -1;
            if (Int32.TryParse((sender as TextBox).Text, out result) && result > -1)
            {
                SignalListValueItem temp = (sender as TextBox).DataContext as SignalListValueItem;
                temp.YAxisKey = result.ToString() ?? "";
                foreach (SignalListValueItem s in SignalViewList)
                    if (s.YAxisKey == (result.ToString() ?? "") && ((object)s != (object)temp))
                    {
                        temp.AbsoluteMinValue = s.AbsoluteMinValue;
                        temp.AbsoluteMinimum = s.AbsoluteMinimum;
                        temp.AbsoluteMaxValue = s.AbsoluteMaxValue;
                        temp.AbsoluteMaximum = s.AbsoluteMaximum;
                        temp.YAxisLock = s.YAxisLock;
                        temp.ShowYAxis = s.ShowYAxis;
                        temp.DistMin = s.DistMin;
                        temp.DistMax = s.DistMax;
                        break;
                    }
            }
        }

        /// <summary>
        /// A non-negative integer is copied to DistMin on every other row of the same axis group.
        /// Negative or non-numeric text, such as "-3", changes nothing.
        /// </summary>
        private void DistributionMin_TextChanged(object sender, TextChangedEventArgs e)
        {
            int result = -1;
            if (Int32.TryParse((sender as TextBox).Text, out result) && result > -1)
            {
                SignalListValueItem temp = (sender as TextBox).DataContext as SignalListValueItem;
                foreach (SignalListValueItem s in SignalViewList)
                    if (temp != s && s.YAxisKey == temp.YAxisKey)
                    {
                        s.DistMin = result;
                    }
            }
        }

        /// <summary>
        /// Same rule for DistMax: non-negative integers only, copied to the other rows that share
        /// the edited row's YAxisKey.
        /// </summary>
        private void DistributionMax_TextChanged(object sender, TextChangedEventArgs e)
        {
            int result = -1;
            if (Int32.TryParse((sender as TextBox).Text, out result) && result > -1)
            {
                SignalListValueItem temp = (sender as TextBox).DataContext as SignalListValueItem;
                foreach (SignalListValueItem s in SignalViewList)
                    if (temp != s && s.YAxisKey == temp.YAxisKey)
                    {
                        s.DistMax = result;
                    }
            }
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            catch(Exception err)
            {
                string Message = err.Message;
            }
        }
    }
}
