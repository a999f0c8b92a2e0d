/*
 * Holds the state that the layers, windows and options share, and builds the chart series drawn
 * from the layers' signals. Setting cursorPosition raises CursorPositionChanged and then a
 * "LayerValueIndex" property change, and LayerInfo reads the cursor, the reference cursor and the
 * plot range from here when it picks sample indexes. Each option property reads its appSettings
 * key when the Model is created, and most of them write it back each time they are set.
 * ApplyPlayerDisplayFromSession loads a layer's display signals through LayerInfo and turns the
 * lap time into lap numbers. PlayTimer must be set before PlayerRuns is written, because that
 * setter uses the timer without checking for null.
 */
using Arction.Wpf.SemibindableCharting;
using Arction.Wpf.SemibindableCharting.EventMarkers;
using Arction.Wpf.SemibindableCharting.SeriesXY;
using ALDAVEL.custom_Controls;
using ALDAVEL.Objects;
using ALDAVEL.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ALDAVEL
{
    /// <summary>
    /// The program's state: the data layers, the open windows, the cursor, the player settings and
    /// options. The constructor creates no WPF object; the windows, pages, timer and main window
    /// are set by the program once it runs, and the window lists are made on first use.
    /// </summary>
    public class Model : INotifyPropertyChanged
    {
        /// <summary>
        /// LayerInfo reads these values: CAN makes a layer live, Concat marks it concatenated,
        /// ASCII_MultiRate makes CalculateVC use the longest source as its time base, and
        /// ClearLayer sets the type back to NotSet.
        /// </summary>
        public enum StructureTypes { NotSet, Default, ASCII, ASCII_MultiRate, Alkamel, Atlas, CAN, Concat, DataLog, DSpace, TDMS }

        public enum FileTypeIndex { TKS, Atlas, Simulation, CANape, DSpace }

        /// <summary>
        /// The constructor and SetLayoutTitle both put three spaces after this prefix, so every
        /// title has the same form.
        /// </summary>
        private const string TitlePrefix = "ALDAVEL --";

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler CursorPositionChanged;
        public event EventHandler RefCursorPositionChanged;

        /// <summary>
        /// The string must match the name a listener waits for. "LayerValueIndex" is raised here
        /// even though Model has no property with that name.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public Model()
        {
            // Sets the backing value directly, so no PropertyChanged is raised. The title is
            // "ALDAVEL --   No Layout", and the beta suffix is not added here.
            LayoutTitleName = TitlePrefix + "   No Layout";
        }

        #region Program parts
        /// <summary>
        /// This field is static, so every Model shares it. PlayerMuted checks it for null before it
        /// calls setVolume.
        /// </summary>
        public static QuadaDor.MainWindow Player;
        /// <summary>
        /// Can be null: LoadMatFile3, LoadDSpaceCSV and CreateScatterPointLineSeries each check it
        /// before use.
        /// </summary>
        public Controller controller;
        public MainWindow mainWindow;
        public TabControl Pages;
        /// <summary>
        /// PlayerRuns calls Start or Stop on this timer without a null check, so it has to be
        /// assigned first.
        /// </summary>
        public DispatcherTimer PlayTimer;
        public Layout CurrentLayout;
        /// <summary>
        /// Starts out non-null; LayerInfo.CreateSignal takes a signal's enum name from the first of
        /// its EnumCategories that lists the signal.
        /// </summary>
        public Workbook Workbook = new Workbook();

        /// <summary>
        /// The progress bar lives in MainWindow.GlobalProgressBar; this name reaches the same one.
        /// </summary>
        public MyProgressBar GlobalProgressBar
        {
            // Both the getter and the setter go to a static member of MainWindow, so setting it
            // through any Model replaces the bar for all of them.
            get { return MainWindow.GlobalProgressBar; }
            set { MainWindow.GlobalProgressBar = value; }
        }
        #endregion

        #region Layers
        /// <summary>
        /// The load methods index this collection by position (targetLayer 0 is the first entry).
        /// CreatePointLineSeries and RefreshLayerColors instead match on LayerInfo.Number, which
        /// starts at 1.
        /// </summary>
        public ObservableCollection<LayerInfo> LayerInfos { get; } = new ObservableCollection<LayerInfo>();
        /// <summary>
        /// LayerInfo.DeActivate inserts each layer before the first entry with a higher Number, so
        /// the collection stays sorted by Number and holds no layer twice.
        /// </summary>
        public ObservableCollection<LayerInfo> ActiveLayerInfo { get; set; } = new ObservableCollection<LayerInfo>();
        public ObservableCollection<LayerInfo> SelectedLayerInfos = new ObservableCollection<LayerInfo>();
        /// <summary>
        /// LayerInfo.FindVC searches this list by ID or SignalID first, and then by bare name.
        /// </summary>
        public List<VCDefinition> VirtualChannel_Definitions = new List<VCDefinition>();

        /// <summary>
        /// Starts empty. LayerInfo.SetTimeVectorOffset writes Offsets[Number - 1] only when that
        /// index exists, so an entry per layer must be added first or the offset is kept on the
        /// layer alone.
        /// </summary>
        public ObservableCollection<float> Offsets = new ObservableCollection<float>();
        /// <summary>
        /// Six slots, all null at the start, the same length as isV2DOffsetChanged.
        /// </summary>
        public List<List<string>> SignalNames = new List<List<string>>() { null, null, null, null, null, null };
        public List<List<float[]>> Timevectors = new List<List<float[]>>();
        /// <summary>
        /// LayerInfo.SetVideoDataOffset sets slot Number - 1 for layers 1 to 6: true when the new
        /// offset differs from the session's V2D_Offset or the layer has no session info.
        /// </summary>
        public bool[] isV2DOffsetChanged = new bool[6];
        public bool ActiveLayerChangeDone;
        #endregion

        #region Windows
        private List<LightningChartTest> m_LCPlotWindows;
        private List<ScatterPlot> m_ScatterPlots;
        private List<ValueDisplay> m_ValueDisplays;
        private List<NewSignalExplorer> m_NewSignalExplorers;
        private List<CAN_Reception_Control> m_Reception_Controls;

        public List<LightningChartTest> LCPlotWindows
        {
            // The list is created on the first read, so callers never get null; with no setter,
            // the same list is kept for the Model's life.
            get { if (m_LCPlotWindows == null) m_LCPlotWindows = new List<LightningChartTest>(); return m_LCPlotWindows; }
        }
        public List<ScatterPlot> ScatterPlots
        {
            get { if (m_ScatterPlots == null) m_ScatterPlots = new List<ScatterPlot>(); return m_ScatterPlots; }
        }
        public List<ValueDisplay> ValueDisplays
        {
            get { if (m_ValueDisplays == null) m_ValueDisplays = new List<ValueDisplay>(); return m_ValueDisplays; }
        }
        public List<NewSignalExplorer> NewSignalExplorers
        {
            get { if (m_NewSignalExplorers == null) m_NewSignalExplorers = new List<NewSignalExplorer>(); return m_NewSignalExplorers; }
        }
        public List<CAN_Reception_Control> Reception_Controls
        {
            get { if (m_Reception_Controls == null) m_Reception_Controls = new List<CAN_Reception_Control>(); return m_Reception_Controls; }
        }
        #endregion

        #region Cursor and plot range
        private float m_cursorPosition;
        private float m_RefCursorPosition;
        private float m_PlotActualMin;
        private float m_PlotActualMax;

        /// <summary>
        /// Setting the cursor raises CursorPositionChanged and the "LayerValueIndex" change, so
        /// values at the cursor are read again.
        /// </summary>
        public float cursorPosition
        {
            get { return m_cursorPosition; }
            set
            {
                // The value is stored before the event is raised, so handlers read the new
                // position. There is no equality check, so setting the same value again still
                // raises both notifications.
                m_cursorPosition = value;
                if (CursorPositionChanged != null)
                    CursorPositionChanged(this, EventArgs.Empty);
                setIndex();
            }
        }

        public float RefCursorPosition
        {
            get { return m_RefCursorPosition; }
            set
            {
                // Raises only RefCursorPositionChanged: no PropertyChanged and no setIndex.
                // LayerInfo.RangeIndex reads this value while isRefFlagOn is set.
                m_RefCursorPosition = value;
                if (RefCursorPositionChanged != null)
                    RefCursorPositionChanged(this, EventArgs.Empty);
            }
        }

        public float PlotActualMin
        {
            get { return m_PlotActualMin; }
            set
            {
                // The equality guard skips the notification when the value does not change, unlike
                // the cursor setter.
                if (m_PlotActualMin == value) return;
                m_PlotActualMin = value;
                NotifyPropertyChanged("PlotActualMin");
            }
        }

        public float PlotActualMax
        {
            get { return m_PlotActualMax; }
            set
            {
                if (m_PlotActualMax == value) return;
                m_PlotActualMax = value;
                NotifyPropertyChanged("PlotActualMax");
            }
        }

        /// <summary>
        /// When true, the statistics range runs between the two cursors instead of the visible plot
        /// range. For example, cursor 12, reference 5 and time offset 2 give data times 3 to 10.
        /// </summary>
        public bool isRefFlagOn;
        public bool MoveCursorByCommand;
        public bool VideoOffsetModeOn;

        /// <summary>
        /// Tells the signals and windows that the cursor index changed.
        /// </summary>
        public void setIndex()
        {
            // Every cursor move goes through here, so listeners on this name re-read their values
            // at the cursor.
            NotifyPropertyChanged("LayerValueIndex");
        }
        #endregion

        #region Layout and files
        /// <summary>
        /// Changed only by SetLayoutTitle, which also raises the change notification.
        /// </summary>
        public string LayoutTitleName { get; private set; }
        public bool hasLayoutChanged;
        public bool OldLayout;
        /// <summary>
        /// Field initializers run in construction order and read App.config through the static
        /// Setting. Only the stored text "1" gives true; any other value gives false.
        /// </summary>
        private bool m_DoLoadLastLayout = Setting("DoLoadLastLayout", "0") == "1";
        /// <summary>
        /// The setter writes the config file on every assignment, even when the value is unchanged.
        /// </summary>
        public bool DoLoadLastLayout { get { return m_DoLoadLastLayout; } set { m_DoLoadLastLayout = value; SaveSetting("DoLoadLastLayout", value ? "1" : "0"); } }
        /// <summary>
        /// With a null fallback, LastLayoutName is null when the key is missing from appSettings.
        /// </summary>
        private string m_LastLayoutName = Setting("LastLayoutName", null);
        public string LastLayoutName { get { return m_LastLayoutName; } set { m_LastLayoutName = value; SaveSetting("LastLayoutName", value); } }
        public string lastDataFolder = "";
        public int LastFilterIndex = 1;
        public string DataFileName = "";
        private string m_DefaultBrowserPath = Setting("DefaultBrowserPath", "Default");
        public string DefaultBrowserPath { get { return m_DefaultBrowserPath; } set { m_DefaultBrowserPath = value; SaveSetting("DefaultBrowserPath", value); } }
        public bool isBetaVersion;
        public string BetaString = " (Beta)";
        public string LCDeploymentKey = "";

        /// <summary>
        /// The title reads "ALDAVEL --   name"; the callers split it at the three spaces.
        /// </summary>
        public void SetLayoutTitle(string name)
        {
            // With name "Test" and isBetaVersion set, the title becomes "ALDAVEL --   Test
            // (Beta)".
            LayoutTitleName = TitlePrefix + "   " + name + (isBetaVersion ? BetaString : "");
            NotifyPropertyChanged("LayoutTitleName");
        }
        #endregion

        #region Options
        /// <summary>
        /// The options set in the Options window live in App.config's appSettings, under the keys
        /// that its Import reads: they are read at start and written back when set.
        /// </summary>
        private static string Setting(string key, string fallback)
        {
            // AppSettings returns null for a missing key, and only then is the fallback used; a
            // key that is present but empty yields "".
            return ConfigurationManager.AppSettings[key] ?? fallback;
        }

        private static void SaveSetting(string key, string value)
        {
            // Opens the config file of the running executable, not a per-user file, so every user
            // of that installation sees the change.
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // A key missing from the file is added; otherwise its value is replaced in place.
            if (configuration.AppSettings.Settings[key] == null) configuration.AppSettings.Settings.Add(key, value);
            else configuration.AppSettings.Settings[key].Value = value;
            // Modified mode writes only the changed settings.
            configuration.Save(ConfigurationSaveMode.Modified);
            // Without this refresh, ConfigurationManager.AppSettings would go on returning the
            // cached section and Setting would read the old value.
            ConfigurationManager.RefreshSection("appSettings");
        }

        private string m_DefaultBackground = Setting("DefaultBackground", "Black");
        public string DefaultBackground { get { return m_DefaultBackground; } set { m_DefaultBackground = value; SaveSetting("DefaultBackground", value); } }
        private string m_HighlightType = Setting("HighlightType", "Highlight");
        public string HighlightType { get { return m_HighlightType; } set { m_HighlightType = value; SaveSetting("HighlightType", value); } }
        /// <summary>
        /// int.Parse needs the stored text to be a whole number in the current culture; otherwise
        /// the exception comes out of the field initializer while the Model is being built.
        /// </summary>
        private int m_BrightnessMin = int.Parse(Setting("BrightnessMin", "55"));
        public int BrightnessMin { get { return m_BrightnessMin; } set { m_BrightnessMin = value; SaveSetting("BrightnessMin", value.ToString()); } }
        private int m_CAN_Reception_Refresh_Interval = int.Parse(Setting("CAN_Reception_Refresh_Interval", "100"));
        public int CAN_Reception_Refresh_Interval { get { return m_CAN_Reception_Refresh_Interval; } set { m_CAN_Reception_Refresh_Interval = value; SaveSetting("CAN_Reception_Refresh_Interval", value.ToString()); } }
        /// <summary>
        /// The key is spelled "PlotwindowPointTracking" both here and in the setter, so the two
        /// stay matched.
        /// </summary>
        private bool m_PlotWindowPointTracking = Setting("PlotwindowPointTracking", "0") == "1";
        public bool PlotWindowPointTracking { get { return m_PlotWindowPointTracking; } set { m_PlotWindowPointTracking = value; SaveSetting("PlotwindowPointTracking", value ? "1" : "0"); } }
        /// <summary>
        /// Stored as bool.ToString, that is "True" or "False", and read back by exact comparison
        /// with "True", so "1" or "true" reads as false.
        /// </summary>
        private bool m_DefaultShowSeriesPoints = Setting("DefaultShowSeriesPoints", "False") == "True";
        public bool DefaultShowSeriesPoints { get { return m_DefaultShowSeriesPoints; } set { m_DefaultShowSeriesPoints = value; SaveSetting("DefaultShowSeriesPoints", value.ToString()); } }
        /// <summary>
        /// Enum.Parse takes the member name as the setter writes it with ToString, so a saved value
        /// comes back unchanged. An unknown name throws from the initializer.
        /// </summary>
        private SeriesTypes m_DefaultSeriesType = (SeriesTypes)Enum.Parse(typeof(SeriesTypes), Setting("DefaultSeriesType", "StairStep"));
        public SeriesTypes DefaultSeriesType { get { return m_DefaultSeriesType; } set { m_DefaultSeriesType = value; SaveSetting("DefaultSeriesType", value.ToString()); } }

        // Kept as an int so that creating a Model does not load the ScatterPlot control's types.
        private int m_DefaultScatterPlot_LineVisibility = 2;
        /// <summary>
        /// The default is 2 cast to the enum. The setter calls no SaveSetting, so a change lasts
        /// only while the program runs.
        /// </summary>
        public ScatterPlot.LineVisibilities DefaultScatterPlot_LineVisibility
        {
            get { return (ScatterPlot.LineVisibilities)m_DefaultScatterPlot_LineVisibility; }
            set { m_DefaultScatterPlot_LineVisibility = (int)value; }
        }
        #endregion

        #region Player
        private bool m_PlayerRuns;
        private bool m_PlayerMuted;

        /// <summary>
        /// Runs the play timer, whose tick plays the video and moves the cursor with it, while true.
        /// </summary>
        public bool PlayerRuns
        {
            get { return m_PlayerRuns; }
            set
            {
                m_PlayerRuns = value;
                // The flag is stored before the timer is started or stopped.
                if (value) PlayTimer.Start(); else PlayTimer.Stop();
            }
        }

        public bool PlayerVisible;

        /// <summary>
        /// Sets the volume of both videos to 0 while true.
        /// </summary>
        public bool PlayerMuted
        {
            get { return m_PlayerMuted; }
            set
            {
                m_PlayerMuted = value;
                // Full volume is 1 when unmuted. If no player window exists, only the flag is
                // stored.
                if (Player != null) Player.setVolume(value ? 0 : 1, 0);
            }
        }

        public int PlayerSpeedRatio = 1;
        private string m_PlayerFontColor = Setting("PlayerFontColor", "Default");
        public string PlayerFontColor { get { return m_PlayerFontColor; } set { m_PlayerFontColor = value; SaveSetting("PlayerFontColor", value); } }
        private string m_GaugePosition = Setting("GaugePosition", "BottomLeft");
        public string GaugePosition { get { return m_GaugePosition; } set { m_GaugePosition = value; SaveSetting("GaugePosition", value); } }
        private string m_LapPosition = Setting("LapPosition", "TopLeft");
        public string LapPosition { get { return m_LapPosition; } set { m_LapPosition = value; SaveSetting("LapPosition", value); } }
        private string m_PlayerSpeedUnit = Setting("PlayerSpeedUnit", "kph");
        public string PlayerSpeedUnit { get { return m_PlayerSpeedUnit; } set { m_PlayerSpeedUnit = value; SaveSetting("PlayerSpeedUnit", value); } }
        /// <summary>
        /// The P1 and P2 keys hold the V1 and V2 values.
        /// </summary>
        private int m_PlayerMaxEngineSpeedV1 = int.Parse(Setting("P1MaxEngineSpeed", "10000"));
        public int PlayerMaxEngineSpeedV1 { get { return m_PlayerMaxEngineSpeedV1; } set { m_PlayerMaxEngineSpeedV1 = value; SaveSetting("P1MaxEngineSpeed", value.ToString()); } }
        private int m_PlayerMaxEngineSpeedV2 = int.Parse(Setting("P2MaxEngineSpeed", "10000"));
        public int PlayerMaxEngineSpeedV2 { get { return m_PlayerMaxEngineSpeedV2; } set { m_PlayerMaxEngineSpeedV2 = value; SaveSetting("P2MaxEngineSpeed", value.ToString()); } }
        private int m_LimiterSpeedV1 = int.Parse(Setting("P1LimiterSpeed", "9000"));
        public int LimiterSpeedV1 { get { return m_LimiterSpeedV1; } set { m_LimiterSpeedV1 = value; SaveSetting("P1LimiterSpeed", value.ToString()); } }
        private int m_LimiterSpeedV2 = int.Parse(Setting("P2LimiterSpeed", "9000"));
        public int LimiterSpeedV2 { get { return m_LimiterSpeedV2; } set { m_LimiterSpeedV2 = value; SaveSetting("P2LimiterSpeed", value.ToString()); } }
        private int m_GSensorScaleV1 = int.Parse(Setting("P1GSensorScale", "2"));
        public int GSensorScaleV1 { get { return m_GSensorScaleV1; } set { m_GSensorScaleV1 = value; SaveSetting("P1GSensorScale", value.ToString()); } }
        private int m_GSensorScaleV2 = int.Parse(Setting("P2GSensorScale", "2"));
        public int GSensorScaleV2 { get { return m_GSensorScaleV2; } set { m_GSensorScaleV2 = value; SaveSetting("P2GSensorScale", value.ToString()); } }
        public List<string> Player1Signals = new List<string>();
        public List<string> Player2Signals = new List<string>();
        /// <summary>
        /// Set by ApplyPlayerDisplayFromSession from the lap time signal; null when that signal is
        /// missing or has no values.
        /// </summary>
        public int[] LapsV1;
        public int[] LapsV2;

        /// <summary>
        /// Each field is set by ApplyPlayerDisplayFromSession and is null when the session names no
        /// channel for it or the layer cannot load it.
        /// </summary>
        public MySignal DisplaySpeedV1;
        public MySignal DisplaySpeedV2;
        public MySignal DisplayEngineSpeedV1;
        public MySignal DisplayEngineSpeedV2;
        public MySignal DisplayGearV1;
        public MySignal DisplayGearV2;
        public MySignal DisplayThrottleV1;
        public MySignal DisplayThrottleV2;
        public MySignal DisplayBreakV1;
        public MySignal DisplayBreakV2;
        public MySignal DisplayAccelXV1;
        public MySignal DisplayAccelXV2;
        public MySignal DisplayAccelYV1;
        public MySignal DisplayAccelYV2;
        public MySignal DisplayLapTimeV1;
        public MySignal DisplayLapTimeV2;
        public MySignal DisplayLEDV1;
        public MySignal DisplayLEDV2;

        /// <summary>
        /// Sets the player display channels of video 1 (layer 1) or video 2 (layer 2) from the
        /// channels stored in the layer's session info.
        /// </summary>
        public void ApplyPlayerDisplayFromSession(LayerInfo layer)
        {
            // Layers numbered other than 1 or 2 change nothing.
            if (layer == null || layer.sessionInfo == null) return;
            SessionInfo s = layer.sessionInfo;
            if (layer.Number == 1)
            {
                // Each load can read the signal from the source file or compute a virtual channel
                // on the layer, so this call may take a while on large files.
                DisplayGearV1 = LoadDisplaySignal(layer, s.GearDefinition);
                DisplaySpeedV1 = LoadDisplaySignal(layer, s.SpeedDefinition);
                DisplayEngineSpeedV1 = LoadDisplaySignal(layer, s.EngineSpeedDefinition);
                DisplayThrottleV1 = LoadDisplaySignal(layer, s.ThrottleDefinition);
                DisplayBreakV1 = LoadDisplaySignal(layer, s.BrakeDefinition);
                DisplayAccelXV1 = LoadDisplaySignal(layer, s.HorizontalAccelerationDefinition);
                DisplayAccelYV1 = LoadDisplaySignal(layer, s.LateralAccelerationDefinition);
                DisplayLEDV1 = LoadDisplaySignal(layer, s.LEDDefinition);
                DisplayLapTimeV1 = LoadDisplaySignal(layer, s.LapTimeDefinition);
                // Counted after the lap time signal is loaded, so LapsV1 always matches the
                // DisplayLapTimeV1 that was just set.
                LapsV1 = CountLaps(DisplayLapTimeV1);
            }
            else if (layer.Number == 2)
            {
                DisplayGearV2 = LoadDisplaySignal(layer, s.GearDefinition);
                DisplaySpeedV2 = LoadDisplaySignal(layer, s.SpeedDefinition);
                DisplayEngineSpeedV2 = LoadDisplaySignal(layer, s.EngineSpeedDefinition);
                DisplayThrottleV2 = LoadDisplaySignal(layer, s.ThrottleDefinition);
                DisplayBreakV2 = LoadDisplaySignal(layer, s.BrakeDefinition);
                DisplayAccelXV2 = LoadDisplaySignal(layer, s.HorizontalAccelerationDefinition);
                DisplayAccelYV2 = LoadDisplaySignal(layer, s.LateralAccelerationDefinition);
                DisplayLEDV2 = LoadDisplaySignal(layer, s.LEDDefinition);
                DisplayLapTimeV2 = LoadDisplaySignal(layer, s.LapTimeDefinition);
                LapsV2 = CountLaps(DisplayLapTimeV2);
            }
        }

        private MySignal LoadDisplaySignal(LayerInfo layer, SignalDefinition definition)
        {
            // A missing definition leaves that display slot null.
            if (definition == null) return null;
            // The definition's flag picks the route, so a virtual channel is computed without
            // first searching the recorded signals.
            if (definition.IsVirtualChannel) return layer.LoadChannelFromLayer(definition.ID);
            return layer.LoadSignalFromLayer(definition.ID);
        }

        /// <summary>
        /// Lap number per sample: it goes up by one wherever the lap time falls back.
        /// </summary>
        private static int[] CountLaps(MySignal lapTime)
        {
            // Returns null for a missing or empty lap time, so LapsV1 or LapsV2 is null too.
            if (lapTime == null || lapTime.Values == null || lapTime.Values.Length == 0) return null;
            int[] laps = new int[lapTime.Values.Length];
            // laps[0] stays 0. For lap times 58, 59, 0.5, 1 the result is 0, 0, 1, 1. Equal values
            // do not count as a new lap, but any drop does.
            for (int i = 1; i < laps.Length; i++)
                laps[i] = lapTime.Values[i] < lapTime.Values[i - 1] ? laps[i - 1] + 1 : laps[i - 1];
            return laps;
        }
        #endregion

        #region Data operations
        /// <summary>
        /// Loads a .mat/.tks/.h5 file into the layer with index targetLayer (0 = layer 1).
        /// </summary>
        public async Task LoadMatFile3(string path, int targetLayer)
        {
            // An index outside the layers returns silently with nothing loaded.
            if (targetLayer < 0 || targetLayer >= LayerInfos.Count) return;
            // Plot windows are checked only after the load task has finished.
            await AldavelMatIO.LoadMatFile(path, LayerInfos[targetLayer]);
            if (controller != null)
                controller.CheckPlotWindows();
        }

        /// <summary>
        /// Loads a dSpace CSV export into the layer with index targetLayer (0 = layer 1).
        /// </summary>
        public async Task LoadDSpaceCSV(string path, int targetLayer)
        {
            // Same index rule as LoadMatFile3: index 0 is the first layer, and an index out of
            // range loads nothing.
            if (targetLayer < 0 || targetLayer >= LayerInfos.Count) return;
            await IO_Manager.Load_DSpace_CSV(path, LayerInfos[targetLayer]);
            if (controller != null)
                controller.CheckPlotWindows();
        }

        /// <summary>
        /// Takes each layer's colour from the settings again.
        /// </summary>
        public void RefreshLayerColors()
        {
            // The colour is looked up by the layer's Number, not by its position in LayerInfos.
            foreach (LayerInfo layer in LayerInfos)
                layer.Color = Controller.getLayerColor(layer.Number);
        }

        public static Version CurrentVersion()
        {
            // The version of the assembly that contains Model.
            return typeof(Model).Assembly.GetName().Version;
        }

#pragma warning disable SYSLIB0011 // the .apxs session files are BinaryFormatter files
        /// <summary>
        /// Writes the object to a binary file (e.g. a session file, .apxs).
        /// </summary>
        public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append)
        {
            // Create empties an existing file. Append adds another object after the existing ones,
            // but ReadFromBinaryFile reads back only the first.
            using (Stream stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
            {
                // BinaryFormatter needs every type in the object graph to be serializable.
                new BinaryFormatter().Serialize(stream, objectToWrite);
            }
        }

        /// <summary>
        /// Reads an object written by WriteToBinaryFile; default(T) if the file can't be read.
        /// </summary>
        public static T ReadFromBinaryFile<T>(string filePath)
        {
            // Any failure, including a missing file or a stored object that is not a T (the cast
            // throws), ends in the catch block.
            try
            {
                using (Stream stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    return (T)new BinaryFormatter().Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error reading " + filePath + ":\n" + e.Message);
                // For reference types this is null, so callers must check the result.
                return default(T);
            }
        }
#pragma warning restore SYSLIB0011
        #endregion

        #region Chart series
        /// <summary>
        /// A plot series of the signal over the given times, shifted by its layer's time offset.
        /// The corner points a stair step adds carry a Tag, the samples none.
        /// </summary>
        public PointLineSeries CreatePointLineSeries(MySignal signal, float[] time, SeriesTypes seriesType, BoolState showPoints)
        {
            PointLineSeries series = new PointLineSeries();
            series.Title.Text = signal.Name;
            // The series Tag holds the signal's layer number.
            series.Tag = signal.Layer;
            // TRUE forces points on and FALSE forces them off; DEFAULT follows the
            // DefaultShowSeriesPoints option.
            series.PointsVisible = showPoints == BoolState.TRUE || (showPoints == BoolState.DEFAULT && DefaultShowSeriesPoints);
            // Without values or times the series is returned with its title and settings but no
            // points.
            if (signal.Values == null || time == null)
                return series;

            // When no layer has this number, layer is null and the point builders use an offset of
            // 0.
            LayerInfo layer = LayerInfos.Where(x => x.Number == signal.Layer).FirstOrDefault();
            if (seriesType == SeriesTypes.DEFAULT)
                seriesType = DefaultSeriesType;
            // Only StraightLine draws straight lines; every other type, including a DEFAULT that
            // resolves to the default type, draws a stair step.
            if (seriesType == SeriesTypes.StraightLine)
                series.Points = CreateStraightLine_PointArray(-1, time, signal.Values, layer);
            else
                series.Points = CreateStairStep_PointArray(-1, time, signal.Values, layer);
            return series;
        }

        /// <summary>
        /// A scatter series of the y signal over the x signal of the active layer at index. Each
        /// sample of the signal with fewer samples is paired with the other signal's sample at the
        /// same time (by index when no time vectors are known).
        /// </summary>
        public FreeformPointLineSeries CreateScatterPointLineSeries(SignalCluster y, SignalCluster x, int index, ScatterPlot.LineVisibilities lineVisibility)
        {
            FreeformPointLineSeries series = new FreeformPointLineSeries();
            series.Title.Text = x.name + "-" + y.name;
            series.Tag = index;
            series.PointsVisible = true;
            if (lineVisibility == ScatterPlot.LineVisibilities.Default)
                lineVisibility = DefaultScatterPlot_LineVisibility;
            // A width of 0 hides the connecting line, so only the points show.
            series.LineStyle.Width = lineVisibility == ScatterPlot.LineVisibilities.Visible ? 1 : 0;
            SeriesEventMarker marker = new SeriesEventMarker();
            marker.Visible = false;
            series.SeriesEventMarkers.Add(marker);

            // An index beyond either cluster's signals gives an empty series.
            if (x.Signals == null || y.Signals == null || index >= x.Signals.Length || index >= y.Signals.Length) return series;
            MySignal sx = x.Signals[index];
            MySignal sy = y.Signals[index];
            if (sx == null || sy == null || sx.Values == null || sy.Values == null) return series;

            // Without a controller, both time vectors are null and the samples are paired by
            // index.
            float[] tx = controller != null ? controller.GetTimeVectorFromSignal(sx) : null;
            float[] ty = controller != null ? controller.GetTimeVectorFromSignal(sy) : null;
            List<SeriesPoint> points = new List<SeriesPoint>();
            if (tx == null || ty == null || tx.Length == 0 || ty.Length == 0)
            {
                // With 100 x samples and 80 y samples, the first 80 of each are paired and the
                // rest are dropped.
                int count = Math.Min(sx.Values.Length, sy.Values.Length);
                for (int i = 0; i < count; i++)
                    points.Add(new SeriesPoint(sx.Values[i], sy.Values[i]));
            }
            else if (tx.Length <= ty.Length)
            {
                for (int i = 0; i < tx.Length && i < sx.Values.Length; i++)
                {
                    int j = LayerInfo.TimeIndex(tx[i], ty);
                    if (j >= 0 && j < sy.Values.Length)
                        points.Add(new SeriesPoint(sx.Values[i], sy.Values[j]));
                }
            }
            else
            {
                for (int j = 0; j < ty.Length && j < sy.Values.Length; j++)
                {
                    // The same rule as above, with the roles swapped: each y time looks up the
                    // last x sample at or before it, and times outside the x range give -1 and are
                    // skipped.
                    int i = LayerInfo.TimeIndex(ty[j], tx);
                    if (i >= 0 && i < sx.Values.Length)
                        points.Add(new SeriesPoint(sx.Values[i], sy.Values[j]));
                }
            }
            series.Points = points.ToArray();
            return series;
        }

        /// <summary>
        /// Points of a stair step line for the samples after index count (count = -1: all),
        /// times shifted by the layer's time offset. Before each sample but the first, a corner
        /// point at the sample's time holds the previous value; corner points carry a Tag.
        /// </summary>
        public SeriesPoint[] CreateStairStep_PointArray(int count, float[] x, float[] y, LayerInfo layer)
        {
            // The offset is added to every time, giving plot time as data time plus
            // TimeVectorOffset.
            float offset = layer != null ? layer.TimeVectorOffset : 0;
            // Samples beyond the shorter array are ignored.
            int n = Math.Min(x.Length, y.Length);
            List<SeriesPoint> points = new List<SeriesPoint>();
            // With count 4, points are built only from index 5 on, so newly received samples can
            // be appended to an existing series. For x 0, 1, 2, y 5, 7, 6, offset 10 and count -1,
            // the points are (10,5), (11,5), (11,7), (12,7), (12,6): 2n - 1 points in all.
            for (int i = Math.Max(count + 1, 0); i < n; i++)
            {
                // Index 0 has no previous value, so it gets no corner. When count is 0 or more,
                // every new sample gets one, and the first corner joins the line to y[count].
                if (i > 0)
                {
                    SeriesPoint corner = new SeriesPoint(x[i] + offset, y[i - 1]);
                    // The tag is what tells corner points apart from real samples, which have no
                    // Tag.
                    corner.Tag = "StairStep";
                    points.Add(corner);
                }
                points.Add(new SeriesPoint(x[i] + offset, y[i]));
            }
            return points.ToArray();
        }

        /// <summary>
        /// Points of a straight line for the samples after index count (count = -1: all), times
        /// shifted by the layer's time offset.
        /// </summary>
        public SeriesPoint[] CreateStraightLine_PointArray(int count, float[] x, float[] y, LayerInfo layer)
        {
            float offset = layer != null ? layer.TimeVectorOffset : 0;
            int n = Math.Min(x.Length, y.Length);
            List<SeriesPoint> points = new List<SeriesPoint>();
            // Uses the same start rule as the stair step: count -1 gives every sample, otherwise
            // only those after index count.
            for (int i = Math.Max(count + 1, 0); i < n; i++)
                points.Add(new SeriesPoint(x[i] + offset, y[i]));
            return points.ToArray();
        }
        #endregion
    }
}
