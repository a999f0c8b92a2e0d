/*
 * Edits application options in a dialog, with three sources: the shared Model passed to the
 * constructor, the exe's AppSettings configuration, and session info for the first two layers. The
 * constructor copies current values into the controls. Save_Button_Click writes the controls back
 * to the model, to the session files, and to AppSettings. If anything that affects plotting
 * changed, it then asks the model and controller to refresh. Signal buttons hold either a MySignal
 * or the string "off", and the constructor, Save, matching and signal selection all rely on that
 * convention. Import and Export move AppSettings key/value pairs to and from a .cfg file through
 * the controller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using Arction.Wpf.SemibindableCharting;
using ALDAVEL.Custom_Windows;
using static ALDAVEL.custom_Controls.ScatterPlot;
using ALDAVEL.Objects;
using Microsoft.Win32;

namespace ALDAVEL
{
    /// <summary>
    /// Interaction logic for Options.xaml
    /// </summary>
    public partial class Options : Window, INotifyPropertyChanged
    {
        #region Variables declaration
        //bool var to know if all inits are done
        bool isInitialized = false;
        /// <summary>
        /// Used only in the constructor, to turn the stored DefaultGrid_Color text into a brush.
        /// Import uses the separate BrushConverter field instead.
        /// </summary>
        private BrushConverter converter = new BrushConverter();

        //Main UI model
        private Model model = new Model();
        /// <summary>
        /// Raised through NotifyPropertyChanged. Because the constructor sets DataContext to this
        /// window, XAML bindings to BrightnessMin listen to this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. The name must match the property's name
        /// exactly, or bindings to that property will not update.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            // Nobody may be subscribed yet, for example before bindings attach, so the event is
            // raised only when it has at least one handler.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        //Publicly exposed variables
        public byte BrightnessMin
        {
            // Returns the private backing property. BrightnessMin has no other storage of its own.
            get { return m_BrightnessMin; }
            // Every assignment raises the change notification, even when the new value equals the
            // old one.
            set { m_BrightnessMin = value; NotifyPropertyChanged("BrightnessMin"); }
        }
        /// <summary>
        /// Backing store for BrightnessMin. It is a byte, so it holds 0 to 255, the same range Save
        /// checks before writing model.BrightnessMin.
        /// </summary>
        private byte m_BrightnessMin { get; set; }

        /// <summary>
        /// List order is significant. Index 0 is StairStep and index 1 is StraightLine. The
        /// constructor's switch selects by these indexes, and Save reads
        /// DefaultSeriesTypes[SelectedIndex], so reordering the Add calls would swap the saved
        /// choice.
        /// </summary>
        public List<SeriesTypes> DefaultSeriesTypes = new List<SeriesTypes>();
        /// <summary>
        /// Index 0 is Invisible and index 1 is Visible. DefaultScatterLineVisibility_Box is filled
        /// and read by index against this list, so the order of the Add calls must match the switch
        /// in the constructor.
        /// </summary>
        public List<LineVisibilities> DefaultScatterLineVisibilities = new List<LineVisibilities>();


        /// <summary>
        /// Used by Import to turn color strings from a .cfg file into brushes for the color
        /// buttons.
        /// </summary>
        private BrushConverter BrushConverter = new BrushConverter();
        #endregion

        #region Main Init/exit functions
        //Constructor
        public Options(Model model)
        {
            // Must run first: it creates every named control that the rest of the constructor
            // assigns to. The passed model then replaces the field's initial new Model(), so all
            // later reads and Save use the caller's instance.
            InitializeComponent();
            // Makes this window the binding source for the XAML, which is how BrightnessMin
            // reaches the view.
            this.DataContext = this;

            //Filling model stuff
            this.model = model;

            //Initializing Layer colors
            Layer_1_Color_Button.Background = Controller.getLayerColor(1);
            // Each layer button shows the current color for layer numbers 1 to 6, as returned by
            // the static Controller.getLayerColor. Save writes these backgrounds back both to
            // AppSettings and to model.LayerInfos[0..5].
            Layer_2_Color_Button.Background = Controller.getLayerColor(2);
            Layer_3_Color_Button.Background = Controller.getLayerColor(3);
            Layer_4_Color_Button.Background = Controller.getLayerColor(4);
            Layer_5_Color_Button.Background = Controller.getLayerColor(5);
            Layer_6_Color_Button.Background = Controller.getLayerColor(6);


            //Getting the 5 offered Linepatterns
            List<LinePattern> linePatterns = new List<LinePattern>();
            // The order of these five patterns defines the combo box indexes. Index 0 (Solid) is
            // the fallback selection whenever a stored value is missing from the list or fails to
            // parse.
            linePatterns.Add(LinePattern.Solid);
            linePatterns.Add(LinePattern.Dashed1);
            linePatterns.Add(LinePattern.Dotted2);
            linePatterns.Add(LinePattern.DashDot1);
            linePatterns.Add(LinePattern.Dotted1);

            //Getting last registered Linepatterns
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // One variable is reused for every pattern box below. Enum.TryParse overwrites it on
            // each call, so no stale value carries over between boxes.
            LinePattern pattern = LinePattern.Solid;

            //Applying itemsource
            Layer1LinePatternBox.ItemsSource = linePatterns;
            // The stored name is parsed into a LinePattern and then looked up in the offered list.
            // For example, "Dashed1" gives index 1. A name that parses but is not among the five,
            // or text that does not parse, selects index 0. The key must exist in AppSettings,
            // because .Value is read straight from the indexer's result.
            if (Enum.TryParse(configuration.AppSettings.Settings["Layer_1_LinePattern"].Value, out pattern))
            { if (linePatterns.IndexOf(pattern) >= 0) Layer1LinePatternBox.SelectedIndex = linePatterns.IndexOf(pattern); else Layer1LinePatternBox.SelectedIndex = 0; }
            else
            { Layer1LinePatternBox.SelectedIndex = 0; }

            Layer2LinePatternBox.ItemsSource = linePatterns;
            // Same parse-then-locate rule as layer 1, applied to the "Layer_2_LinePattern" key.
            if (Enum.TryParse(configuration.AppSettings.Settings["Layer_2_LinePattern"].Value, out pattern))
            { if (linePatterns.IndexOf(pattern) >= 0) Layer2LinePatternBox.SelectedIndex = linePatterns.IndexOf(pattern); else Layer2LinePatternBox.SelectedIndex = 0; }
            else
            { Layer2LinePatternBox.SelectedIndex = 0; }

            Layer3LinePatternBox.ItemsSource = linePatterns;
            // Same rule for layer 3. Any failure selects Solid at index 0.
            if (Enum.TryParse(configuration.AppSettings.Settings["Layer_3_LinePattern"].Value,out pattern))
            { if (linePatterns.IndexOf(pattern) >= 0) Layer3LinePatternBox.SelectedIndex = linePatterns.IndexOf(pattern); else Layer3LinePatternBox.SelectedIndex = 0; }
            else
            { Layer3LinePatternBox.SelectedIndex = 0; }

            Layer4LinePatternBox.ItemsSource = linePatterns;
            // Same rule for layer 4.
            if (Enum.TryParse(configuration.AppSettings.Settings["Layer_4_LinePattern"].Value, out pattern))
            { if (linePatterns.IndexOf(pattern) >= 0) Layer4LinePatternBox.SelectedIndex = linePatterns.IndexOf(pattern); else Layer4LinePatternBox.SelectedIndex = 0; }
            else
            { Layer4LinePatternBox.SelectedIndex = 0; }

            Layer5LinePatternBox.ItemsSource = linePatterns;
            // Same rule for layer 5.
            if (Enum.TryParse(configuration.AppSettings.Settings["Layer_5_LinePattern"].Value, out pattern))
            { if (linePatterns.IndexOf(pattern) >= 0) Layer5LinePatternBox.SelectedIndex = linePatterns.IndexOf(pattern); else Layer5LinePatternBox.SelectedIndex = 0; }
            else
            { Layer5LinePatternBox.SelectedIndex = 0; }

            Layer6LinePatternBox.ItemsSource = linePatterns;
            // Same rule for layer 6.
            if (Enum.TryParse(configuration.AppSettings.Settings["Layer_6_LinePattern"].Value, out pattern))
            { if (linePatterns.IndexOf(pattern) >= 0) Layer6LinePatternBox.SelectedIndex = linePatterns.IndexOf(pattern); else Layer6LinePatternBox.SelectedIndex = 0; }
            else
            { Layer6LinePatternBox.SelectedIndex = 0; }

            WarningLinePattern_Box.ItemsSource = linePatterns;
            // The warning line uses the same five-pattern list and the same fallback to index 0.
            if (Enum.TryParse(configuration.AppSettings.Settings["WarningLinePattern"].Value, out pattern))
            { if (linePatterns.IndexOf(pattern) >= 0) WarningLinePattern_Box.SelectedIndex = linePatterns.IndexOf(pattern); else WarningLinePattern_Box.SelectedIndex = 0; }
            else
            { WarningLinePattern_Box.SelectedIndex = 0; }


            DefaultGrid_LinePattern_Box.ItemsSource = linePatterns;
            // The default grid pattern follows the same rule. Save writes the selection back only
            // when its enum name differs from the stored text.
            if (Enum.TryParse(configuration.AppSettings.Settings["DefaultGrid_LinePattern"].Value, out pattern))
            { if (linePatterns.IndexOf(pattern) >= 0) DefaultGrid_LinePattern_Box.SelectedIndex = linePatterns.IndexOf(pattern); else DefaultGrid_LinePattern_Box.SelectedIndex = 0; }
            else
            { DefaultGrid_LinePattern_Box.SelectedIndex = 0; }


            // The stored text is converted by BrushConverter. For example, "#808080" becomes an
            // opaque gray SolidColorBrush. Text the converter cannot read throws here. Save later
            // casts this background to SolidColorBrush.
            DefaultGrid_Color_Button.Background = (Brush)converter.ConvertFromString(configuration.AppSettings.Settings["DefaultGrid_Color"].Value);

            //Other stuff
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // With WindowStartupLocation set to CenterOwner, the owner set here decides where the
            // dialog opens: centered over the model's main window.
            Owner = (Window)model.mainWindow;

            // These Add calls fill the two lists used as ItemsSource further down, so they must
            // run before those boxes are bound and selected.
            DefaultSeriesTypes.Add(SeriesTypes.StairStep);
            DefaultSeriesTypes.Add(SeriesTypes.StraightLine);
            DefaultScatterLineVisibilities.Add(LineVisibilities.Invisible);
            DefaultScatterLineVisibilities.Add(LineVisibilities.Visible);


            //Initializing UI
            FontColor_Box.ItemsSource = new string[] { "Default", "Blue", "Red", "Green" };
            // Selects the entry whose text equals model.PlayerFontColor using an exact,
            // case-sensitive string comparison. If no entry matches, the box is left with no
            // selection.
            foreach (string item in FontColor_Box.Items)
            {
                if (item == model.PlayerFontColor)
                {
                    FontColor_Box.SelectedItem = item;
                    break;
                }
            }
            // One nine-entry list serves both LapPosition_Box and GaugePosition_Box. Each box is
            // matched against its own model value.
            string[] list = new string[9] { "TopLeft", "TopMiddle", "TopRight", "MiddleLeft", "MiddleMiddle", "MiddleRight", "BottomLeft", "BottomMiddle", "BottomRight" };
            LapPosition_Box.ItemsSource = list;
            foreach (string item in LapPosition_Box.Items)
            {
                if (item == model.LapPosition)
                {
                    LapPosition_Box.SelectedItem = item;
                    break;
                }
            }
            // Same exact-match selection as the lap box, this time against model.GaugePosition.
            GaugePosition_Box.ItemsSource = list;
            foreach (string item in GaugePosition_Box.Items)
            {
                if (item == model.GaugePosition)
                {
                    GaugePosition_Box.SelectedItem = item;
                    break;
                }
            }

            // Only "kph" and "mph" are offered. A model value other than these two leaves
            // SpeedUnit_Box unselected.
            SpeedUnit_Box.ItemsSource = new string[] { "kph", "mph" };
            foreach (string item in SpeedUnit_Box.Items)
            {
                if (item == model.PlayerSpeedUnit)
                {
                    SpeedUnit_Box.SelectedItem = item;
                    break;
                }
            }

            // Both engine-speed boxes share these six values. A single pass selects each box
            // independently. For example, with PlayerMaxEngineSpeedV1 = 10000 and
            // PlayerMaxEngineSpeedV2 = 12000, V1 selects 10000 and V2 stays unselected. Save skips
            // writing an unselected box.
            int[] speedarray = new int[] { 5000, 7000, 10000, 15000, 21000, 30000 };
            MaxEngineSpeedV1_Box.ItemsSource = speedarray;
            MaxEngineSpeedV2_Box.ItemsSource = speedarray;
            foreach (int speed in speedarray)
            {
                if (speed == model.PlayerMaxEngineSpeedV1) MaxEngineSpeedV1_Box.SelectedItem = speed;
                if (speed == model.PlayerMaxEngineSpeedV2) MaxEngineSpeedV2_Box.SelectedItem = speed;
            }

            // The numbers are shown as text. Save parses them back with int.Parse, and each parse
            // failure there leaves the model value as it was.
            LimiterSpeedV1_Box.Text = model.LimiterSpeedV1.ToString() ?? "";
            LimiterSpeedV2_Box.Text = model.LimiterSpeedV2.ToString() ?? "";

            // The G-sensor scales follow the same text round trip as the limiter speeds.
            GSensorScaleV1_Box.Text = model.GSensorScaleV1.ToString() ?? "";
            GSensorScaleV2_Box.Text = model.GSensorScaleV2.ToString() ?? "";


            // Each signal button shows the model's MySignal, or the literal "off" when the model
            // holds null. Save maps non-MySignal content back to null, so "off" is the agreed
            // empty marker for every button in this block.
            if (model.DisplayGearV1 != null) GearV1_Box.Content = model.DisplayGearV1; else GearV1_Box.Content = "off";
            if (model.DisplayGearV2 != null) GearV2_Box.Content = model.DisplayGearV2; else GearV2_Box.Content = "off";
            if (model.DisplaySpeedV1 != null) SpeedV1_Box.Content = model.DisplaySpeedV1; else SpeedV1_Box.Content = "off";
            if (model.DisplaySpeedV2 != null) SpeedV2_Box.Content = model.DisplaySpeedV2; else SpeedV2_Box.Content = "off";
            if (model.DisplayEngineSpeedV1 != null) EngineSpeedV1_Box.Content = model.DisplayEngineSpeedV1; else EngineSpeedV1_Box.Content = "off";
            if (model.DisplayEngineSpeedV2 != null) EngineSpeedV2_Box.Content = model.DisplayEngineSpeedV2; else EngineSpeedV2_Box.Content = "off";
            if (model.DisplayThrottleV1 != null) ThrottleV1_Box.Content = model.DisplayThrottleV1; else ThrottleV1_Box.Content = "off";
            if (model.DisplayThrottleV2 != null) ThrottleV2_Box.Content = model.DisplayThrottleV2; else ThrottleV2_Box.Content = "off";
            if (model.DisplayBreakV1 != null) BreakV1_Box.Content = model.DisplayBreakV1; else BreakV1_Box.Content = "off";
            if (model.DisplayBreakV2 != null) BreakV2_Box.Content = model.DisplayBreakV2; else BreakV2_Box.Content = "off";
            if (model.DisplayAccelXV1 != null) AccelXV1_Box.Content = model.DisplayAccelXV1; else AccelXV1_Box.Content = "off";
            if (model.DisplayAccelXV2 != null) AccelXV2_Box.Content = model.DisplayAccelXV2; else AccelXV2_Box.Content = "off";
            if (model.DisplayAccelYV1 != null) AccelYV1_Box.Content = model.DisplayAccelYV1; else AccelYV1_Box.Content = "off";
            if (model.DisplayAccelYV2 != null) AccelYV2_Box.Content = model.DisplayAccelYV2; else AccelYV2_Box.Content = "off";
            if (model.DisplayLapTimeV1 != null) LapTimeV1_Box.Content = model.DisplayLapTimeV1; else LapTimeV1_Box.Content = "off";
            if (model.DisplayLapTimeV2 != null) LapTimeV2_Box.Content = model.DisplayLapTimeV2; else LapTimeV2_Box.Content = "off";
            if (model.DisplayLEDV1 != null) LEDV1_Box.Content = model.DisplayLEDV1; else LEDV1_Box.Content = "off";
            if (model.DisplayLEDV2 != null) LEDV2_Box.Content = model.DisplayLEDV2; else LEDV2_Box.Content = "off";

            // Shown as-is. Import and Export treat the text "DEFAULT", compared
            // case-insensitively, as the current working directory.
            Defalut_Browser_Path_box.Text = model.DefaultBrowserPath;

            // Fixed option lists. Each loop below selects the index whose text equals the model
            // value's ToString(). If nothing matches, the box stays unselected.
            Highlight_box.ItemsSource = new string[3] { "Highlight", "Blink", "Pulse" };
            Background_box.ItemsSource = new string[2] { "Black", "White" };
            // The loop has no break, so if two entries ever matched, the last one would win. With
            // three distinct strings, at most one can match.
            for (int i = 0; i < Highlight_box.Items.Count; i++)
            {
                if (Highlight_box.Items[i].ToString() == model.HighlightType.ToString())
                {
                    Highlight_box.SelectedIndex = i;
                }
            }
            // Same matching for the background choice, comparing against
            // model.DefaultBackground.ToString().
            for (int i = 0; i < Background_box.Items.Count; i++)
            {
                if (Background_box.Items[i].ToString() == model.DefaultBackground.ToString())
                {
                    Background_box.SelectedIndex = i;
                }
            }

            // An explicit byte cast keeps only the low 8 bits. For example, a model value of 300
            // would show as 44. Save only accepts 0 to 255 when writing back.
            BrightnessMin = (byte)model.BrightnessMin;

            // Setting IsChecked here can raise LoadLastLayout_Box_Checked. isInitialized is still
            // false at this point, so that handler does nothing during construction.
            LoadLastLayout_Box.IsChecked = model.DoLoadLastLayout;
            PWPointTrack_Box.IsChecked = model.PlotWindowPointTracking;

            // The switch maps the model's enum onto the list index: StairStep is 0 and
            // StraightLine is 1. Any other value selects 0.
            DefaultSeriesType_Box.ItemsSource = DefaultSeriesTypes;
            switch (model.DefaultSeriesType)
            {
                case SeriesTypes.StairStep: DefaultSeriesType_Box.SelectedIndex = 0; break;
                case SeriesTypes.StraightLine: DefaultSeriesType_Box.SelectedIndex = 1; break;
                default: DefaultSeriesType_Box.SelectedIndex = 0; break;
            }

            // Invisible maps to 0 and Visible to 1. Any other value also selects 0, so the box
            // always ends up with a valid index for Save to read.
            DefaultScatterLineVisibility_Box.ItemsSource = DefaultScatterLineVisibilities;
            switch (model.DefaultScatterPlot_LineVisibility)
            {
                case LineVisibilities.Invisible: DefaultScatterLineVisibility_Box.SelectedIndex = 0; break;
                case LineVisibilities.Visible: DefaultScatterLineVisibility_Box.SelectedIndex = 1; break;
                default: DefaultScatterLineVisibility_Box.SelectedIndex = 0; break;
            }
            // The model value goes straight into the checkbox. Save compares the two and queues a
            // refresh only on a difference.
            DefaultShowSeriesPoints_Checkbox.IsChecked = model.DefaultShowSeriesPoints;

            //BoolStates
            BoolState KeepSignalColors = BoolState.FALSE;
            // The stored text is uppercased before parsing into BoolState, so "True", "true" and
            // "TRUE" all become TRUE and check the box. If parsing fails, the checkbox keeps its
            // XAML state. Save later writes IsChecked.ToString(), such as "True", back to this
            // key.
            if (Enum.TryParse(configuration.AppSettings.Settings["KeepSignalColors"].Value.ToUpper(),out KeepSignalColors)) KeepSignalColor_Box.IsChecked = (KeepSignalColors == BoolState.TRUE);

            BoolState Plotwindow_Default_ShowSelectedSignalsYAxis = BoolState.FALSE;
            // Same uppercase-and-parse rule, for the default y-axis display of selected signals.
            if (Enum.TryParse(configuration.AppSettings.Settings["Plotwindow_Default_ShowSelectedSignalsYAxis"].Value.ToUpper(), out Plotwindow_Default_ShowSelectedSignalsYAxis)) Plotwindow_Default_ShowSelectedSignalsYAxis_Box.IsChecked = (Plotwindow_Default_ShowSelectedSignalsYAxis == BoolState.TRUE);

            BoolState DefaultGridVisibility_X = BoolState.FALSE;
            // Same rule for x-grid visibility.
            if (Enum.TryParse(configuration.AppSettings.Settings["DefaultGridVisibility_X"].Value.ToUpper(), out DefaultGridVisibility_X)) DefaultGridVisibility_X_Box.IsChecked = (DefaultGridVisibility_X == BoolState.TRUE);

            BoolState DefaultGridVisibility_Y = BoolState.FALSE;
            // Same rule for y-grid visibility.
            if (Enum.TryParse(configuration.AppSettings.Settings["DefaultGridVisibility_Y"].Value.ToUpper(), out DefaultGridVisibility_Y)) DefaultGridVisibility_Y_Box.IsChecked = (DefaultGridVisibility_Y == BoolState.TRUE);

            BoolState CustomYGridVisibility = BoolState.FALSE;
            // Same rule for custom y-grid visibility.
            if(Enum.TryParse(configuration.AppSettings.Settings["CustomYGridVisibility"].Value.ToUpper(),out CustomYGridVisibility)) CustomYGridVisibility_Box.IsChecked = (CustomYGridVisibility == BoolState.TRUE);



            // The interval is shown as the raw config text. Save compares the box with
            // model.CAN_Reception_Refresh_Interval, not with this config value.
            string CAN_Reception_Refresh_Interval = configuration.AppSettings.Settings["CAN_Reception_Refresh_Interval"].Value;
            CAN_Refresh_Interval_Box.Text = CAN_Reception_Refresh_Interval;

            // Set last, so handlers fired by the assignments above can tell that construction is
            // still running.
            isInitialized = true;
        }
        #endregion
        /// <summary>
        /// Applies every control in a fixed order: general model fields, lap counts, layer session
        /// definitions, player settings, session files, then AppSettings with one
        /// configuration.Save, then plot defaults. RefreshQueued collects whether colors, patterns,
        /// booleans or plot defaults changed, and a single refresh runs before the window closes.
        /// </summary>
        private void Save_Button_Click(object sender, RoutedEventArgs e)
        {
            model.DefaultBrowserPath = Defalut_Browser_Path_box.Text;
            // SelectedItem must not be null here. ToString() is called on it directly, so
            // Highlight_box needs a selection before Save is pressed.
            model.HighlightType = Highlight_box.SelectedItem.ToString();
            try
            {
                // Text that is not an integer throws. The exception is logged below and the model
                // keeps its old value. A number outside 0 to 255, for example "300", is skipped
                // silently.
                if (int.Parse(Brightness_box.Text) >= 0 && int.Parse(Brightness_box.Text) <= 255)
                    model.BrightnessMin = int.Parse(Brightness_box.Text);
            }
            catch (Exception ex)
            {
                // Only the brightness parse is inside this try. Failures in the later steps are
                // not caught by this block.
                Controller.LogError("Error Appeared in save of Options window :\n" + ex.Message);
            }
            // Like Highlight_box, Background_box needs a selected item, because ToString() is
            // called on it directly.
            model.DefaultBackground = Background_box.SelectedItem.ToString();
            // IsChecked is a nullable bool and .Value is read directly, so these checkboxes must
            // be true or false, never indeterminate.
            model.PlotWindowPointTracking = PWPointTrack_Box.IsChecked.Value;
            model.DoLoadLastLayout = LoadLastLayout_Box.IsChecked.Value;

            // Exact type comparison: only content whose runtime type is MySignal is stored. The
            // "off" string, or any other type including a subclass, stores null.
            if (typeof(MySignal) == GearV1_Box.Content.GetType()) model.DisplayGearV1 = (MySignal)GearV1_Box.Content; else model.DisplayGearV1 = null;
            if (typeof(MySignal) == GearV2_Box.Content.GetType()) model.DisplayGearV2 = (MySignal)GearV2_Box.Content; else model.DisplayGearV2 = null;
            if (typeof(MySignal) == SpeedV1_Box.Content.GetType()) model.DisplaySpeedV1 = (MySignal)SpeedV1_Box.Content; else model.DisplaySpeedV1 = null;
            if (typeof(MySignal) == SpeedV2_Box.Content.GetType()) model.DisplaySpeedV2 = (MySignal)SpeedV2_Box.Content; else model.DisplaySpeedV2 = null;
            if (typeof(MySignal) == EngineSpeedV1_Box.Content.GetType()) model.DisplayEngineSpeedV1 = (MySignal)EngineSpeedV1_Box.Content; else model.DisplayEngineSpeedV1 = null;
            if (typeof(MySignal) == EngineSpeedV2_Box.Content.GetType()) model.DisplayEngineSpeedV2 = (MySignal)EngineSpeedV2_Box.Content; else model.DisplayEngineSpeedV2 = null;
            if (typeof(MySignal) == ThrottleV1_Box.Content.GetType()) model.DisplayThrottleV1 = (MySignal)ThrottleV1_Box.Content; else model.DisplayThrottleV1 = null;
            if (typeof(MySignal) == ThrottleV2_Box.Content.GetType()) model.DisplayThrottleV2 = (MySignal)ThrottleV2_Box.Content; else model.DisplayThrottleV2 = null;
            if (typeof(MySignal) == BreakV1_Box.Content.GetType()) model.DisplayBreakV1 = (MySignal)BreakV1_Box.Content; else model.DisplayBreakV1 = null;
            if (typeof(MySignal) == BreakV2_Box.Content.GetType()) model.DisplayBreakV2 = (MySignal)BreakV2_Box.Content; else model.DisplayBreakV2 = null;
            if (typeof(MySignal) == AccelXV1_Box.Content.GetType()) model.DisplayAccelXV1 = (MySignal)AccelXV1_Box.Content; else model.DisplayAccelXV1 = null;
            if (typeof(MySignal) == AccelXV2_Box.Content.GetType()) model.DisplayAccelXV2 = (MySignal)AccelXV2_Box.Content; else model.DisplayAccelXV2 = null;
            if (typeof(MySignal) == AccelYV1_Box.Content.GetType()) model.DisplayAccelYV1 = (MySignal)AccelYV1_Box.Content; else model.DisplayAccelYV1 = null;
            if (typeof(MySignal) == AccelYV2_Box.Content.GetType()) model.DisplayAccelYV2 = (MySignal)AccelYV2_Box.Content; else model.DisplayAccelYV2 = null;
            if (typeof(MySignal) == LEDV1_Box.Content.GetType()) model.DisplayLEDV1 = (MySignal)LEDV1_Box.Content; else model.DisplayLEDV1 = null;
            // The lap-time buttons are skipped here and handled below, because choosing a lap
            // signal also rebuilds the lap counters.
            if (typeof(MySignal) == LEDV2_Box.Content.GetType()) model.DisplayLEDV2 = (MySignal)LEDV2_Box.Content; else model.DisplayLEDV2 = null;
            // handle LapTimeV1_Box specifically :
            var l_v1 = LapTimeV1_Box.Content as MySignal;
            // The as cast gives null for "off", which clears DisplayLapTimeV1 and leaves LapsV1
            // untouched.
            model.DisplayLapTimeV1 = l_v1;
            if (model.DisplayLapTimeV1 != null)
            {
                // convert gether and compute nb laps
                var timeVector = model.controller.GetTimeVectorFromSignal(l_v1);
                // One counter entry per time sample. Entry 0 starts at lap 0, so the time vector
                // must contain at least one element.
                model.LapsV1 = new int[timeVector.Count()];
                model.LapsV1[0] = 0;
                // A new lap is counted each time the lap-time value falls below the previous
                // sample. For example, values 10, 20, 30, 5, 15, 2 give laps 0, 0, 0, 1, 1, 2.
                // Values must be at least as long as the time vector.
                for (int i = 1; i < timeVector.Count(); i++)
                {
                    if (model.DisplayLapTimeV1.Values[i] < model.DisplayLapTimeV1.Values[i - 1])
                        model.LapsV1[i] = model.LapsV1[i - 1] + 1;
                    else
                        model.LapsV1[i] = model.LapsV1[i - 1];
                }
            }
            // handle LapTimeV2_Box specificlly :
            var l_v2 = LapTimeV2_Box.Content as MySignal;
            // Same lap counting as V1, using the second button and LapsV2.
            model.DisplayLapTimeV2 = l_v2;
            if (model.DisplayLapTimeV2 != null)
            {
                // convert gether and compute nb laps
                var timeVector = model.controller.GetTimeVectorFromSignal(l_v2);
                // The counter array is sized from this signal's own time vector, independent of
                // the V1 arrays.
                model.LapsV2 = new int[timeVector.Count()];
                model.LapsV2[0] = 0;
                for (int i = 1; i < timeVector.Count(); i++)
                {
                    if (model.DisplayLapTimeV2.Values[i] < model.DisplayLapTimeV2.Values[i - 1])
                        model.LapsV2[i] = model.LapsV2[i - 1] + 1;
                    else
                        model.LapsV2[i] = model.LapsV2[i - 1];
                }
            }


            //LayerInfo Save
            if (SaveL1_Check.IsChecked == true)
            {
                // Runs only when SaveL1_Check is ticked. Every signal button that does not show
                // "off" stores its signal's base definition into layer index 0's session info, and
                // "off" clears that definition to null. Content that is neither "off" nor a
                // MySignal would make the as cast null before GetBaseDefinition is called.
                if (GearV1_Box.Content.ToString() != "off") model.LayerInfos[0].sessionInfo.GearDefinition = (GearV1_Box.Content as MySignal).GetBaseDefinition(); else model.LayerInfos[0].sessionInfo.GearDefinition = null;
                if (SpeedV1_Box.Content.ToString() != "off") model.LayerInfos[0].sessionInfo.SpeedDefinition = (SpeedV1_Box.Content as MySignal).GetBaseDefinition(); else model.LayerInfos[0].sessionInfo.SpeedDefinition = null;
                if (EngineSpeedV1_Box.Content.ToString() != "off") model.LayerInfos[0].sessionInfo.EngineSpeedDefinition = (EngineSpeedV1_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[0].sessionInfo.EngineSpeedDefinition = null;
                if (ThrottleV1_Box.Content.ToString() != "off") model.LayerInfos[0].sessionInfo.ThrottleDefinition = (ThrottleV1_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[0].sessionInfo.ThrottleDefinition = null;
                if (BreakV1_Box.Content.ToString() != "off") model.LayerInfos[0].sessionInfo.BrakeDefinition = (BreakV1_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[0].sessionInfo.BrakeDefinition = null;
                if (AccelXV1_Box.Content.ToString() != "off") model.LayerInfos[0].sessionInfo.HorizontalAccelerationDefinition = (AccelXV1_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[0].sessionInfo.HorizontalAccelerationDefinition = null;
                if (AccelYV1_Box.Content.ToString() != "off") model.LayerInfos[0].sessionInfo.LateralAccelerationDefinition = (AccelYV1_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[0].sessionInfo.LateralAccelerationDefinition = null;
                if (LapTimeV1_Box.Content.ToString() != "off") model.LayerInfos[0].sessionInfo.LapTimeDefinition = (LapTimeV1_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[0].sessionInfo.LapTimeDefinition = null;
                if (LEDV1_Box.Content.ToString() != "off") model.LayerInfos[0].sessionInfo.LEDDefinition = (LEDV1_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[0].sessionInfo.LEDDefinition = null;

            }

            // Same mapping as above for the V2 buttons into layer index 1, guarded by
            // SaveL2_Check.
            if (SaveL2_Check.IsChecked == true)
            {
                if (GearV2_Box.Content.ToString() != "off") model.LayerInfos[1].sessionInfo.GearDefinition = (GearV2_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[1].sessionInfo.GearDefinition = null;
                if (SpeedV2_Box.Content.ToString() != "off") model.LayerInfos[1].sessionInfo.SpeedDefinition = (SpeedV2_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[1].sessionInfo.SpeedDefinition = null;
                if (EngineSpeedV2_Box.Content.ToString() != "off") model.LayerInfos[1].sessionInfo.EngineSpeedDefinition = (EngineSpeedV2_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[1].sessionInfo.EngineSpeedDefinition = null;
                if (ThrottleV2_Box.Content.ToString() != "off") model.LayerInfos[1].sessionInfo.ThrottleDefinition = (ThrottleV2_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[1].sessionInfo.ThrottleDefinition=null;
                if (BreakV2_Box.Content.ToString() != "off") model.LayerInfos[1].sessionInfo.BrakeDefinition = (BreakV2_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[1].sessionInfo.BrakeDefinition=null;
                if (AccelXV2_Box.Content.ToString() != "off") model.LayerInfos[1].sessionInfo.HorizontalAccelerationDefinition = (AccelXV2_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[1].sessionInfo.HorizontalAccelerationDefinition=null;
                if (AccelYV2_Box.Content.ToString() != "off") model.LayerInfos[1].sessionInfo.LateralAccelerationDefinition = (AccelYV2_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[1].sessionInfo.LateralAccelerationDefinition=null;
                if (LapTimeV2_Box.Content.ToString() != "off") model.LayerInfos[1].sessionInfo.LapTimeDefinition = (LapTimeV2_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[1].sessionInfo.LapTimeDefinition = null;
                if (LEDV2_Box.Content.ToString() != "off") model.LayerInfos[1].sessionInfo.LEDDefinition = (LEDV2_Box.Content as MySignal).GetBaseDefinition();else model.LayerInfos[1].sessionInfo.LEDDefinition = null;
            }


            //Player Design
            model.PlayerFontColor = FontColor_Box.SelectedValue.ToString();
            // SelectedValue.ToString() is called without a null check, so each of these four boxes
            // needs a selection. The constructor leaves a box unselected when the model's value is
            // not among its entries.
            model.GaugePosition = GaugePosition_Box.SelectedValue.ToString();
            model.LapPosition = LapPosition_Box.SelectedValue.ToString();
            model.PlayerSpeedUnit = SpeedUnit_Box.SelectedValue.ToString();
            // Guarded: an unselected engine-speed box keeps the model's previous value. The
            // selected value is an int from speedarray, round-tripped through its text form.
            if (MaxEngineSpeedV1_Box.SelectedValue != null) model.PlayerMaxEngineSpeedV1 = int.Parse(MaxEngineSpeedV1_Box.SelectedValue.ToString());
            if (MaxEngineSpeedV2_Box.SelectedValue != null) model.PlayerMaxEngineSpeedV2 = int.Parse(MaxEngineSpeedV2_Box.SelectedValue.ToString());
            // Each numeric field has its own try, so bad text in one box, such as "abc", leaves
            // only that model value unchanged and the remaining fields are still saved.
            try
            {
                model.LimiterSpeedV1 = int.Parse(LimiterSpeedV1_Box.Text);
            }
            catch { }
            try
            {
                model.LimiterSpeedV2 = int.Parse(LimiterSpeedV2_Box.Text);
            }
            catch { }
            try
            {
                model.GSensorScaleV1 = int.Parse(GSensorScaleV1_Box.Text);
            }
            catch { }
            try
            {
                model.GSensorScaleV2 = int.Parse(GSensorScaleV2_Box.Text);
            }
            catch { }


            // The session file is written only when the layer has a file name and its session info
            // is marked modified. The SaveL1/SaveL2 blocks above run first, so any definitions
            // they set are included in the file.
            if (model.LayerInfos[0].FileName != "" && model.LayerInfos[0].sessionInfo.IsModified == true)
            {
                IO_Manager.SaveSessionFile(model.LayerInfos[0]);
                
            }

            // For layer index 1, the modified flag is cleared before the file is written.
            if (model.LayerInfos[1].FileName != "" && model.LayerInfos[1].sessionInfo.IsModified == true)
            {
                model.LayerInfos[1].sessionInfo.IsModified = false;
                IO_Manager.SaveSessionFile(model.LayerInfos[1]);
            }

            //App.config Colors, linepatterns and grid options save part
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // Casts the button background to SolidColorBrush, converts it to a System.Drawing
            // color, then to HTML text. A color built with FromArgb is not a named color, so
            // ToHtml yields "#RRGGBB" and drops alpha. For example, A=255, R=255, G=0, B=0 gives
            // "#FF0000".
            System.Windows.Media.Color color = ((SolidColorBrush)Layer_1_Color_Button.Background).Color;
            string HTML_Code = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
            configuration.AppSettings.Settings["Layer_1_Color"].Value = HTML_Code;
            color = ((SolidColorBrush)Layer_2_Color_Button.Background).Color;
            HTML_Code = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
            configuration.AppSettings.Settings["Layer_2_Color"].Value = HTML_Code;
            color = ((SolidColorBrush)Layer_3_Color_Button.Background).Color;
            HTML_Code = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
            configuration.AppSettings.Settings["Layer_3_Color"].Value = HTML_Code;
            color = ((SolidColorBrush)Layer_4_Color_Button.Background).Color;
            HTML_Code = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
            configuration.AppSettings.Settings["Layer_4_Color"].Value = HTML_Code;
            color = ((SolidColorBrush)Layer_5_Color_Button.Background).Color;
            HTML_Code = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
            configuration.AppSettings.Settings["Layer_5_Color"].Value = HTML_Code;
            color = ((SolidColorBrush)Layer_6_Color_Button.Background).Color;
            HTML_Code = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
            configuration.AppSettings.Settings["Layer_6_Color"].Value = HTML_Code;

            // Set by any detected change below. It decides whether RefreshLayerColors and
            // CheckPlotWindows run at the end.
            bool RefreshQueued = false;

            // Brush does not overload !=, so this compares references. A different brush object
            // with the same color still counts as a change, and the model takes the button's brush
            // object itself.
            if (model.LayerInfos[0].Color != Layer_1_Color_Button.Background) { RefreshQueued = true;model.LayerInfos[0].Color = Layer_1_Color_Button.Background; }
            if (model.LayerInfos[1].Color != Layer_2_Color_Button.Background) { RefreshQueued = true;model.LayerInfos[1].Color = Layer_2_Color_Button.Background; }
            if (model.LayerInfos[2].Color != Layer_3_Color_Button.Background) { RefreshQueued = true;model.LayerInfos[2].Color = Layer_3_Color_Button.Background; }
            if (model.LayerInfos[3].Color != Layer_4_Color_Button.Background) { RefreshQueued = true;model.LayerInfos[3].Color = Layer_4_Color_Button.Background; }
            if (model.LayerInfos[4].Color != Layer_5_Color_Button.Background) { RefreshQueued = true;model.LayerInfos[4].Color = Layer_5_Color_Button.Background; }
            if (model.LayerInfos[5].Color != Layer_6_Color_Button.Background) { RefreshQueued = true;model.LayerInfos[5].Color = Layer_6_Color_Button.Background; };



            // The selection is stored as the enum's name, for example "Dotted2", which is the same
            // form the constructor parses. The value is rewritten and a refresh queued only when
            // the text differs.
            if(configuration.AppSettings.Settings["Layer_1_LinePattern"].Value != Layer1LinePatternBox.SelectedValue.ToString())
            {
                configuration.AppSettings.Settings["Layer_1_LinePattern"].Value = Layer1LinePatternBox.SelectedValue.ToString();
                RefreshQueued = true;
            }

            if (configuration.AppSettings.Settings["Layer_2_LinePattern"].Value != Layer2LinePatternBox.SelectedValue.ToString())
            {
                configuration.AppSettings.Settings["Layer_2_LinePattern"].Value = Layer2LinePatternBox.SelectedValue.ToString();
                RefreshQueued = true;
            }
            if (configuration.AppSettings.Settings["Layer_3_LinePattern"].Value != Layer3LinePatternBox.SelectedValue.ToString())
            {
                configuration.AppSettings.Settings["Layer_3_LinePattern"].Value = Layer3LinePatternBox.SelectedValue.ToString();
                RefreshQueued = true;
            }
            if (configuration.AppSettings.Settings["Layer_4_LinePattern"].Value != Layer4LinePatternBox.SelectedValue.ToString())
            {
                configuration.AppSettings.Settings["Layer_4_LinePattern"].Value = Layer4LinePatternBox.SelectedValue.ToString();
                RefreshQueued = true;
            }
            if (configuration.AppSettings.Settings["Layer_5_LinePattern"].Value != Layer5LinePatternBox.SelectedValue.ToString())
            {
                configuration.AppSettings.Settings["Layer_5_LinePattern"].Value = Layer5LinePatternBox.SelectedValue.ToString();
                RefreshQueued = true;
            }
            if (configuration.AppSettings.Settings["Layer_6_LinePattern"].Value != Layer6LinePatternBox.SelectedValue.ToString())
            {
                configuration.AppSettings.Settings["Layer_6_LinePattern"].Value = Layer6LinePatternBox.SelectedValue.ToString();
                RefreshQueued = true;
            }


            // The warning pattern follows the same compare-then-write rule as the layer patterns.
            if (configuration.AppSettings.Settings["WarningLinePattern"].Value != WarningLinePattern_Box.SelectedValue.ToString())
            {
                configuration.AppSettings.Settings["WarningLinePattern"].Value = WarningLinePattern_Box.SelectedValue.ToString();
                RefreshQueued = true;
            }





            // The grid pattern uses the same compare-then-write rule.
            if (configuration.AppSettings.Settings["DefaultGrid_LinePattern"].Value != DefaultGrid_LinePattern_Box.SelectedValue.ToString())
            {
                configuration.AppSettings.Settings["DefaultGrid_LinePattern"].Value = DefaultGrid_LinePattern_Box.SelectedValue.ToString();
                RefreshQueued = true;
            }

            //Boolean checkboxes
            if (configuration.AppSettings.Settings["KeepSignalColors"].Value.ToLower() != KeepSignalColor_Box.IsChecked.ToString().ToLower())
            {
                // Both sides are lowercased before comparing, so a stored "TRUE" and IsChecked
                // "True" count as equal. When they differ, the value is written as "True" or
                // "False", which the constructor's uppercase parse accepts.
                configuration.AppSettings.Settings["KeepSignalColors"].Value = KeepSignalColor_Box.IsChecked.ToString();
                RefreshQueued = true;
            }

            // Same case-insensitive compare and write for the y-axis display default.
            if (configuration.AppSettings.Settings["Plotwindow_Default_ShowSelectedSignalsYAxis"].Value.ToLower() != Plotwindow_Default_ShowSelectedSignalsYAxis_Box.IsChecked.ToString().ToLower())
            {
                configuration.AppSettings.Settings["Plotwindow_Default_ShowSelectedSignalsYAxis"].Value = Plotwindow_Default_ShowSelectedSignalsYAxis_Box.IsChecked.ToString();
                RefreshQueued = true;
            }

            // Same rule for x-grid visibility.
            if (configuration.AppSettings.Settings["DefaultGridVisibility_X"].Value.ToLower() != DefaultGridVisibility_X_Box.IsChecked.ToString().ToLower())
            {
                configuration.AppSettings.Settings["DefaultGridVisibility_X"].Value = DefaultGridVisibility_X_Box.IsChecked.ToString();
                RefreshQueued = true;
            }

            // Same rule for y-grid visibility.
            if (configuration.AppSettings.Settings["DefaultGridVisibility_Y"].Value.ToLower() != DefaultGridVisibility_Y_Box.IsChecked.ToString().ToLower())
            {
                configuration.AppSettings.Settings["DefaultGridVisibility_Y"].Value = DefaultGridVisibility_Y_Box.IsChecked.ToString();
                RefreshQueued = true;
            }

            // Same rule for custom y-grid visibility.
            if (configuration.AppSettings.Settings["CustomYGridVisibility"].Value.ToLower() != CustomYGridVisibility_Box.IsChecked.ToString().ToLower())
            {
                configuration.AppSettings.Settings["CustomYGridVisibility"].Value = CustomYGridVisibility_Box.IsChecked.ToString();
                RefreshQueued = true;
            }

            // Compares the stored text with the brush's ToString() after lowercasing both. A
            // SolidColorBrush prints as "#AARRGGBB", for example "#FF808080".
            if (configuration.AppSettings.Settings["DefaultGrid_Color"].Value.ToLower() != DefaultGrid_Color_Button.Background.ToString().ToLower())
            {
                // On a difference, the value is written in the same ToHtml "#RRGGBB" form used for
                // the layer colors.
                color = ((SolidColorBrush)DefaultGrid_Color_Button.Background).Color;
                HTML_Code = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
                configuration.AppSettings.Settings["DefaultGrid_Color"].Value = HTML_Code;
                RefreshQueued = true;
            }


            //Saving all to disk
            configuration.Save(ConfigurationSaveMode.Modified);
            //                  PLOT WINDOW OPTIONS         //
            //CAN_Reception_Refresh_Interval
            if ((model.CAN_Reception_Refresh_Interval.ToString() ?? "") != CAN_Refresh_Interval_Box.Text)
            {
                // Runs only when the box text differs from the model's interval printed as text.
                // For example, model 100 and box "100" skip this block entirely.
                int n;
                // Non-numeric text, such as "fast", leaves the model unchanged and queues no
                // refresh. Only a parsed number is applied.
                if (int.TryParse(CAN_Refresh_Interval_Box.Text, out n))
                {
                    model.CAN_Reception_Refresh_Interval = n;
                    RefreshQueued = true;
                }
            }

            // IsChecked.Value requires the checkbox to be true or false, as with the other
            // checkboxes above.
            if(model.DefaultShowSeriesPoints != DefaultShowSeriesPoints_Checkbox.IsChecked.Value)
            {
                RefreshQueued = true;
                model.DefaultShowSeriesPoints = DefaultShowSeriesPoints_Checkbox.IsChecked.Value;
            }

            // SelectedIndex indexes straight into DefaultSeriesTypes, so it must be 0 or 1. The
            // constructor always sets one of those.
            if (model.DefaultSeriesType != DefaultSeriesTypes[DefaultSeriesType_Box.SelectedIndex])
            {
                RefreshQueued = true;
                model.DefaultSeriesType = DefaultSeriesTypes[DefaultSeriesType_Box.SelectedIndex];
            }

            // Same index lookup into DefaultScatterLineVisibilities, which the constructor also
            // sets to 0 or 1.
            if (model.DefaultScatterPlot_LineVisibility != DefaultScatterLineVisibilities[DefaultScatterLineVisibility_Box.SelectedIndex])
            {
                RefreshQueued = true;
                model.DefaultScatterPlot_LineVisibility = DefaultScatterLineVisibilities[DefaultScatterLineVisibility_Box.SelectedIndex];
            }


            // A refresh runs once, only if at least one tracked setting changed. Changes to player
            // fields and signal buttons do not set this flag.
            if (RefreshQueued)
            {
                // Colors are pushed to the layers before the plot windows are checked, so the
                // windows see the new colors.
                model.RefreshLayerColors();
                model.controller.CheckPlotWindows();
            }


            // The window closes only after every step above finished. An uncaught exception
            // earlier leaves it open.
            Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything. The model and AppSettings stay as they were, and
            // edits made in the controls are discarded with the window.
            Close();
        }

        #region Matching signals
        //Matches signalbuttons according to layer 1 on layer 2
        //button > layer1, button2 > layer2 -> Changes button2 content
        private void MatchButtonSignal(Button button, Button button2)
        {
            // The second layer is LayerInfos index 1. Its signals replace the content of button2.
            LayerInfo l2 = model.LayerInfos[1];
            //if content is null (fortunately) we just discard it
            if (button.ToString() == "off") { button2.Content = "off"; }

            //Check for content now it wont be null (NPE)
            if (button.Content is MySignal)
            {


                //Init string to search match for
                string wantedSignal = (button.Content as MySignal).ID;
                // Starts as null. It stays null when the ID cannot be found in layer 2, which
                // leads to "off" below.
                MySignal newSignal = null;
                // Signals and virtual channels are looked up by ID through different loaders,
                // chosen by the source signal's IsVirtualChannel flag. Content that is not a
                // MySignal always sets button2 to "off".
                if (!(button.Content as MySignal).IsVirtualChannel) newSignal = l2.LoadSignalFromLayer(wantedSignal);
                else newSignal = l2.LoadChannelFromLayer(wantedSignal);
                //Modify variable button to layer2 if exists


                if (newSignal != null) button2.Content = newSignal; else button2.Content = "off";

            }
            else
            { button2.Content = "off"; }
        }

        /// <summary>
        /// For each entry in lSD2, all nine V1/V2 button pairs are matched. wantedSignal is not
        /// passed to MatchButtonSignal, so every pass gives the same result, and an empty lSD2
        /// means no button is matched.
        /// </summary>
        private void Match_Signals_Button_Click(object sender, RoutedEventArgs e)
        {
            LayerInfo l1 = model.LayerInfos[0];
            LayerInfo l2 = model.LayerInfos[1];

            // create a list to have BT and VC channels to match Bt also.
            List<string> lstSignals = new List<string>();
            // Starts from the second player's signal names, then appends every virtual channel
            // name.
            lstSignals.AddRange(model.Player2Signals);
            foreach (VCDefinition vc in model.VirtualChannel_Definitions)
                lstSignals.Add(vc.Name);
            //We cycle through ALL signals defined in layer 2

            var lSD2 = model.LayerInfos[1].SignalDefinitions.Select(x => x.ID).ToList();
            // Layer index 1's signal IDs followed by all virtual channel IDs. The loop count is
            // their combined number.
            lSD2.AddRange(model.VirtualChannel_Definitions.Select(x => x.ID).ToList());

            foreach (string wantedSignal in lSD2)
            {
                //Match the signal buttons contents.
                MatchButtonSignal(GearV1_Box, GearV2_Box);
                MatchButtonSignal(SpeedV1_Box, SpeedV2_Box);
                MatchButtonSignal(EngineSpeedV1_Box, EngineSpeedV2_Box);
                MatchButtonSignal(ThrottleV1_Box, ThrottleV2_Box);
                MatchButtonSignal(BreakV1_Box, BreakV2_Box);
                MatchButtonSignal(AccelXV1_Box, AccelXV2_Box);
                MatchButtonSignal(AccelYV1_Box, AccelYV2_Box);
                MatchButtonSignal(LapTimeV1_Box, LapTimeV2_Box);
                MatchButtonSignal(LEDV1_Box, LEDV2_Box);
            }
        }
        #endregion

        //Automatically matches option from left to right
        private void MatchSettings_Buton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the left-hand player settings to the right-hand ones in the controls only.
            // Nothing reaches the model until Save.
            MaxEngineSpeedV2_Box.SelectedValue = MaxEngineSpeedV1_Box.SelectedValue;
            LimiterSpeedV2_Box.Text = LimiterSpeedV1_Box.Text;
            GSensorScaleV2_Box.Text = GSensorScaleV1_Box.Text;
        }

        //Handles clicks of all signal buttons
        private void Signal_Button_Click(object sender, RoutedEventArgs e)
        {
            // The layer number comes from the button's name: the first of its last five
            // characters. For example, "GearV1_Box" gives "1_Box" and layer 1, and "SpeedV2_Box"
            // gives layer 2. Names must keep that shape, or Int32.Parse throws.
            int layer = Int32.Parse((((sender as Button).Name).Substring((sender as Button).Name.Length - 5)).First().ToString() ?? "");
            string defaultVal = "off";
            // Owned by this Options window, so the selection dialog stays above it while open.
            SingleSignalSelectionWindow selectionWindow = new SingleSignalSelectionWindow() { Owner = this };
            // Shows the selection dialog modally for the given model and layer. A null result
            // means nothing was chosen.
            SignalDefinition chosenDefinition = selectionWindow.ShowDialog(model, layer);
            // Finds the LayerInfo whose Number equals the parsed layer. FirstOrDefault returns
            // null if none has that number.
            var layerInfo = model.LayerInfos.Where(x => x.Number == layer).FirstOrDefault();
            if (chosenDefinition != null)
            {
                // Virtual channels and plain signals load through different layer methods, chosen
                // by the chosen definition's IsVirtualChannel flag.
                if (chosenDefinition.IsVirtualChannel) (sender as Button).Content = layerInfo.LoadChannelFromLayer(chosenDefinition.ID);
                else (sender as Button).Content = layerInfo.LoadSignalFromLayer(chosenDefinition.ID);

                // If the layer cannot load the chosen ID, the button falls back to "off" rather
                // than showing empty content.
                if ((sender as Button).Content == null) (sender as Button).Content = defaultVal;
            }
            else
            {
                (sender as Button).Content = "off";
            }
        }


        /// <summary>
        /// Reads a .cfg file of [key, value] pairs written by Export and applies the known keys to
        /// the controls. The options only reach the model and AppSettings when Save is pressed
        /// afterwards.
        /// </summary>
        private void Import_Button_Click(object sender, RoutedEventArgs e)
        {
            string initialDir = model.DefaultBrowserPath;

            // "DEFAULT", compared case-insensitively, means the process's current directory.
            // DefaultBrowserPath must not be null, because ToUpper is called on it.
            if (initialDir.ToUpper() == "DEFAULT") initialDir = Environment.CurrentDirectory;

            OpenFileDialog OpenFileDialog = new OpenFileDialog();
            OpenFileDialog.InitialDirectory = initialDir;

            // The filter shows only *.cfg files, matching the extension Export adds.
            OpenFileDialog.Filter = "Config (*.cfg) | *.cfg";

            if (OpenFileDialog.ShowDialog() == true)
            {
                // CheckFileExists is the dialog's own option, which defaults to true for
                // OpenFileDialog. It is not a test of the chosen file.
                if (!OpenFileDialog.CheckFileExists)
                {
                    return;
                }

                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                // Expects the List<string[]> shape that Export serializes: each entry holds a key
                // at index 0 and a value at index 1.
                List<String[]> options = model.controller.DeSerializeObject<List<String[]>>(OpenFileDialog.FileName);

                // Iterates the keys of the current AppSettings, so a file entry whose key is not
                // present locally is ignored.
                var Keys = configuration.AppSettings.Settings.AllKeys;

                for (int i = 0; i < Keys.Length; i++)
                {
                    string KEY = Keys[i];
                    // Only keys present in the file are applied. If a key appears twice, the first
                    // entry found is used.
                    if (options.Where(x => x[0] == KEY).Count() > 0)
                    {
                        string newValue = options.Where(x => x[0] == KEY).FirstOrDefault()[1];



                        // Only the keys listed below change a control. Other keys, such as
                        // "WarningLinePattern" or "CAN_Reception_Refresh_Interval", are read but
                        // ignored.
                        switch (KEY)
                        {
                            case "DefaultBrowserPath":
                                Defalut_Browser_Path_box.Text = newValue;
                                break;
                            case "HighlightType":
                                Highlight_box.Text = newValue;
                                break;
                            case "BrightnessMin":
                                Brightness_box.Text = newValue;
                                break;
                            case "DefaultBackground":
                                Background_box.Text = newValue;
                                break;
                            case "PlotwindowPointTracking":
                                // Only the exact text "1" checks the box. Any other value,
                                // including "True", unchecks it.
                                PWPointTrack_Box.IsChecked = newValue.Equals("1");
                                break;
                            case "DoLoadLastLayout":
                                LoadLastLayout_Box.IsChecked = newValue.Equals("1");
                                break;
                            case "GaugePosition":
                                GaugePosition_Box.Text = newValue;
                                break;
                            case "LapPosition":
                                LapPosition_Box.Text = newValue;
                                break;
                            case "PlayerFontColor":
                                FontColor_Box.Text = newValue;
                                break;
                            case "PlayerSpeedUnit":
                                SpeedUnit_Box.Text = newValue;
                                break;
                            case "P1MaxEngineSpeed":
                                MaxEngineSpeedV1_Box.Text = newValue;
                                break;
                            case "P2MaxEngineSpeed":
                                MaxEngineSpeedV2_Box.Text = newValue;
                                break;
                            case "P1LimiterSpeed":
                                LimiterSpeedV1_Box.Text = newValue;
                                break;
                            case "P2LimiterSpeed":
                                LimiterSpeedV2_Box.Text = newValue;
                                break;
                            case "P1GSensorScale":
                                GSensorScaleV1_Box.Text = newValue;
                                break;
                            case "P2GSensorScale":
                                GSensorScaleV2_Box.Text = newValue;
                                break;
                            case "DefaultSeriesType":
                                DefaultSeriesType_Box.Text = newValue;
                                break;
                            case "DefaultShowSeriesPoints":
                                // Only the exact text "True" checks the box. "true" or "1" leave
                                // it unchecked.
                                if (newValue == "True") DefaultShowSeriesPoints_Checkbox.IsChecked = true; else DefaultShowSeriesPoints_Checkbox.IsChecked = false;
                                break;
                            case "Layer_1_Color":
                                // The text is converted through the BrushConverter field and cast
                                // to SolidColorBrush, which Save later relies on. Unreadable color
                                // text throws here.
                                Layer_1_Color_Button.Background = (SolidColorBrush)BrushConverter.ConvertFromString(newValue);
                                break;
                            case "Layer_2_Color":
                                Layer_2_Color_Button.Background = (SolidColorBrush)BrushConverter.ConvertFromString(newValue);
                                break;
                            case "Layer_3_Color":
                                Layer_3_Color_Button.Background = (SolidColorBrush)BrushConverter.ConvertFromString(newValue);
                                break;
                            case "Layer_4_Color":
                                Layer_4_Color_Button.Background = (SolidColorBrush)BrushConverter.ConvertFromString(newValue);
                                break;
                            case "Layer_5_Color":
                                Layer_5_Color_Button.Background = (SolidColorBrush)BrushConverter.ConvertFromString(newValue);
                                break;
                            case "Layer_6_Color":
                                Layer_6_Color_Button.Background = (SolidColorBrush)BrushConverter.ConvertFromString(newValue);
                                break;
                            case "DefaultGrid_Color":
                                DefaultGrid_Color_Button.Background = (SolidColorBrush)BrushConverter.ConvertFromString(newValue);
                                break;




                            case "Layer_1_LinePattern":
                                LinePattern LP_1 = LinePattern.Solid;
                                Boolean LP_Result_1 = Enum.TryParse(newValue, out LP_1);
                                // The parsed pattern is located in the box's items. A parse
                                // failure or a pattern outside the five offered selects index 0
                                // (Solid).
                                int index_LP_1 = Layer1LinePatternBox.Items.IndexOf(LP_1);
                                if (LP_Result_1 && index_LP_1 >= 0)
                                    Layer1LinePatternBox.SelectedIndex = index_LP_1;
                                else
                                    Layer1LinePatternBox.SelectedIndex = 0;
                                break;
                            case "Layer_2_LinePattern":
                                LinePattern LP_2 = LinePattern.Solid;
                                Boolean LP_Result_2 = Enum.TryParse(newValue, out LP_2);
                                // Same parse-and-locate rule for layer 2.
                                int index_LP_2 = Layer2LinePatternBox.Items.IndexOf(LP_2);
                                if (LP_Result_2 && index_LP_2 >= 0)
                                    Layer2LinePatternBox.SelectedIndex = index_LP_2;
                                else
                                    Layer2LinePatternBox.SelectedIndex = 0;
                                break;
                            case "Layer_3_LinePattern":
                                LinePattern LP_3 = LinePattern.Solid;
                                Boolean LP_Result_3 = Enum.TryParse(newValue, out LP_3);
                                // Same rule for layer 3.
                                int index_LP_3 = Layer3LinePatternBox.Items.IndexOf(LP_3);
                                if (LP_Result_3 && index_LP_3 >= 0)
                                    Layer3LinePatternBox.SelectedIndex = index_LP_3;
                                else
                                    Layer3LinePatternBox.SelectedIndex = 0;
                                break;
                            case "Layer_4_LinePattern":
                                LinePattern LP_4 = LinePattern.Solid;
                                Boolean LP_Result_4 = Enum.TryParse(newValue, out LP_4);
                                // Same rule for layer 4.
                                int index_LP_4 = Layer4LinePatternBox.Items.IndexOf(LP_4);
                                if (LP_Result_4 && index_LP_4 >= 0)
                                    Layer4LinePatternBox.SelectedIndex = index_LP_4;
                                else
                                    Layer4LinePatternBox.SelectedIndex = 0;
                                break;
                            case "Layer_5_LinePattern":
                                LinePattern LP_5 = LinePattern.Solid;
                                Boolean LP_Result_5 = Enum.TryParse(newValue, out LP_5);
                                // Same rule for layer 5.
                                int index_LP_5 = Layer5LinePatternBox.Items.IndexOf(LP_5);
                                if (LP_Result_5 && index_LP_5 >= 0)
                                    Layer5LinePatternBox.SelectedIndex = index_LP_5;
                                else
                                    Layer5LinePatternBox.SelectedIndex = 0;
                                break;
                            case "Layer_6_LinePattern":
                                LinePattern LP_6 = LinePattern.Solid;
                                Boolean LP_Result_6 = Enum.TryParse(newValue, out LP_6);
                                // Same rule for layer 6.
                                int index_LP_6 = Layer6LinePatternBox.Items.IndexOf(LP_6);
                                if (LP_Result_6 && index_LP_6 >= 0)
                                    Layer6LinePatternBox.SelectedIndex = index_LP_6;
                                else
                                    Layer6LinePatternBox.SelectedIndex = 0;
                                break;
                            case "DefaultGrid_LinePattern":
                                // Even though the variable starts at Dotted2, the fallback
                                // selection is index 0, which is Solid.
                                LinePattern LP = LinePattern.Dotted2;
                                Boolean LP_Result = Enum.TryParse(newValue, out LP);
                                int index = DefaultGrid_LinePattern_Box.Items.IndexOf(LP);
                                if (LP_Result && index >= 0)
                                    DefaultGrid_LinePattern_Box.SelectedIndex = index;
                                else
                                    DefaultGrid_LinePattern_Box.SelectedIndex = 0;
                                break;
                             


                            case "KeepSignalColors":
                                //Setting BoolState variable with enum to make typesafe
                                BoolState KeepSignalColors = BoolState.FALSE;
                                //Parsing current ressources
                                Enum.TryParse(newValue.ToUpper(), out KeepSignalColors);
                                // The value is uppercased and parsed into BoolState. The box is
                                // checked exactly when the result equals TRUE. For example, "True"
                                // becomes "TRUE" and the box is checked.
                                KeepSignalColor_Box.IsChecked = (BoolState.TRUE == KeepSignalColors);
                                break;
                            case "Plotwindow_Default_ShowSelectedSignalsYAxis":
                                BoolState Plotwindow_Default_ShowSelectedSignalsYAxis = BoolState.FALSE;
                                Enum.TryParse(newValue.ToUpper(), out Plotwindow_Default_ShowSelectedSignalsYAxis);
                                // Same rule for the y-axis display default.
                                Plotwindow_Default_ShowSelectedSignalsYAxis_Box.IsChecked = (BoolState.TRUE == Plotwindow_Default_ShowSelectedSignalsYAxis);
                                break;
                            case "DefaultGridVisibility_X":
                                BoolState DefaultGridVisibility_X = BoolState.FALSE;
                                Enum.TryParse(newValue.ToUpper(), out DefaultGridVisibility_X);
                                // Same rule for x-grid visibility.
                                DefaultGridVisibility_X_Box.IsChecked = (BoolState.TRUE == DefaultGridVisibility_X);
                                break;
                            case "DefaultGridVisibility_Y":
                                BoolState DefaultGridVisibility_Y = BoolState.FALSE;
                                Enum.TryParse(newValue.ToUpper(), out DefaultGridVisibility_Y);
                                // Same rule for y-grid visibility.
                                DefaultGridVisibility_Y_Box.IsChecked = (BoolState.TRUE == DefaultGridVisibility_Y);
                                break;
                            case "CustomYGridVisibility":
                                BoolState CustomYGridVisibility = BoolState.FALSE;
                                Enum.TryParse(newValue.ToUpper(), out CustomYGridVisibility);
                                // Same rule for custom y-grid visibility.
                                CustomYGridVisibility_Box.IsChecked = (BoolState.TRUE == CustomYGridVisibility);
                                break;

                        }
                    }
                }

                //Saving all to disk
                configuration.Save(ConfigurationSaveMode.Modified);

            }
        }

        /// <summary>
        /// Writes every AppSettings key and its stored value as a two-element array and serializes
        /// the list to the chosen file through the controller. Values come from the config file on
        /// disk, so edits not yet saved in this window are not exported.
        /// </summary>
        private void Export_Button_Click(object sender, RoutedEventArgs e)
        {
            string initialDir = model.DefaultBrowserPath;

            // Same "DEFAULT" rule as Import: it maps to the current directory, compared
            // case-insensitively.
            if (initialDir.ToUpper() == "DEFAULT") initialDir = Environment.CurrentDirectory;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = initialDir;
            // With AddExtension enabled, a name typed without an extension gets ".cfg" appended.
            saveFileDialog.DefaultExt = ".cfg";
            saveFileDialog.AddExtension = true;

            saveFileDialog.Filter = "Config (*.cfg) | *.cfg";

            if (saveFileDialog.ShowDialog() == true)
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                List<String[]> options = new List<string[]>();

                // Every key is exported, including those that Import does not map to a control.
                foreach (string key in configuration.AppSettings.Settings.AllKeys)
                {
                    string value = configuration.AppSettings.Settings[key].Value;
                    string[] option = new string[2] { key, value };
                    options.Add(option);
                }

                // The output is the List<string[]> shape that Import deserializes.
                model.controller.SerializeObject(options, saveFileDialog.FileName);
            }
        }


        #region Color button handling
        //Changes color of any button after forms color select
        //Needs Windows.Forms for the color chooser
        private void ChangeColor_Click(object sender, RoutedEventArgs e)
        {
            // Shared by every color button. The button that was clicked, taken from sender,
            // receives the chosen color. Cancelling the dialog leaves its background unchanged.
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                BrushConverter converter = new BrushConverter();
                // The chosen color becomes "#RRGGBB" text without alpha and then a WPF brush. For
                // example, R=0, G=128, B=255 gives "#0080FF", an opaque brush. Save casts this
                // background to SolidColorBrush.
                string HTML_Code = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B));
                (sender as Button).Background = (Brush)converter.ConvertFromString(HTML_Code);
            }
        }
        #endregion

        private void LoadLastLayout_Box_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Reacts only after construction has finished. Checking the box in demo mode shows the
        /// demo popup, and the checkbox still keeps its checked state.
        /// </summary>
        private void LoadLastLayout_Box_Checked(object sender, RoutedEventArgs e)
        {
            if (isInitialized)
            {
                // MainWindow.DemoMode is a static flag, read each time the box is checked.
                if (true == MainWindow.DemoMode)
                {
                    Controller.DemoMode_Popup();
                }
            }
        }
    }
}
