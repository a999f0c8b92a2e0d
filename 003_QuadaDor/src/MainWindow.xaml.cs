/*
 * Runs a telemetry video player window: two media elements sit in stacked grid rows, each with
 * overlay controls for speed, engine speed, pedals, gear, lap and g readings set from outside.
 * Most public methods take a player number, 1 for the first video and 2 for the second, where 0
 * usually means both, and write formatted values into the PlayerControler view model installed as
 * DataContext. The constructor builds that view model, starts the time-code timers, applies config
 * and places the window, so everything else depends on it. SetEngineSpeedGaugeMediaPosition and
 * SetEngineSpeedGaugePositionVideo2 size every overlay from its canvas and rerun on resize, render
 * and fullscreen changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Interop;
using MessageBox = System.Windows.MessageBox;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace QuadaDor
{
    /// <summary>
    /// Interaction logic for  MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// View model shared with the bindings as DataContext. Methods below assume it is non-null;
        /// only m_ViewModel_CloseApp clears it, and only Window_Closed_1 checks it for null.
        /// </summary>
        public PlayerControler m_ViewModel;
        /// <summary>
        /// Refreshes the first video's elapsed and remaining time texts and its progress bar.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_timerUpdateTimeCodeVideo1;
        /// <summary>
        /// Refreshes the second video's time texts; its handler does nothing outside twin mode.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_timerUpdateTimeCodeVideo2;
        private List<float[]> Timevectors = new List<float[]>();
        /// <summary>
        /// Raised by OnPropertyChanged with the name of the changed property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Index into Screen.AllScreens chosen by the constructor; Window_Loaded and
        /// setHorizontalPosition measure against that screen's working area.
        /// </summary>
        int startposition = 0;
        /// <summary>
        /// When true, caught exceptions pop a MessageBox with their text and the R key constructs a
        /// RemoteControl; when false, those errors pass without any message.
        /// </summary>
        bool isDebug = true;
        /// <summary>
        /// One flag shared by both videos' double-click handlers and toggleFullscreen, so entering
        /// fullscreen from one video and leaving from the other counts as a single toggle.
        /// </summary>
        bool fullscreen = false;
        /// <summary>
        /// Suffix appended by setSpeed; changed only through setSpeedUnit and applied to speeds set
        /// after the change.
        /// </summary>
        string speedUnit = "kph";

        /// <summary>
        /// Notifies listeners that the named property changed, passing this window as sender.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            // With no subscribers the event field is null, so the check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        //Constructor
        public MainWindow()
        {
            // Manual startup placement lets setScreenPosition, called further down, decide Left
            // and Top instead of WPF choosing a position.
            WindowStartupLocation = WindowStartupLocation.Manual;
            // InitializeComponent builds the named elements (media elements, grid rows, overlays);
            // every line below that touches them needs it to run first.
            InitializeComponent();
            Console.WriteLine("----------Player Initialized---------");
            // Lowers data binding trace output to critical messages only, so routine binding
            // errors are not written to the trace listeners.
            System.Diagnostics.PresentationTraceSources.DataBindingSource.Switch.Level = System.Diagnostics.SourceLevels.Critical;
            // FFME needs its FFmpeg folder set before any media element opens a file, so this runs
            // before a source is set. The path is built from the executable's folder.
            Unosquare.FFME.MediaElement.FFmpegDirectory = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg");

            // Debug-only key hook: each press of R constructs a new RemoteControl bound to this
            // window; with isDebug false the key does nothing.
            this.KeyDown += (s, e) =>
                {
                    if (e.Key == Key.R)
                    {
                        if (isDebug)
                        {
                            RemoteControl rc = new RemoteControl(this);
                        }
                    }
                };

            // Hides the second video's row at startup, so the first video is shown alone until
            // twin mode is set or the second element opens media.
            ScreenCollapse(2,true);
            // The view model must exist before the timers, config and layout code below, all of
            // which read or write it.
            DataContext = m_ViewModel = new PlayerControler();
            m_ViewModel.CloseApp += m_ViewModel_CloseApp;
            // Hands both media elements to the view model; setSpeedRatio, setVolume and setOffset
            // later reach the elements through these properties.
            m_ViewModel.currentMedia = mediaPRINOVIO;
            m_ViewModel.currentMedia1 = mediaPRINOVIO1;
            // Both timers tick every 30 ms, roughly 33 updates per second.
            double refreshTime = 30;
            // A DispatcherTimer raises Tick on the dispatcher's thread, so the handlers can touch
            // controls directly.
            m_timerUpdateTimeCodeVideo1 = new System.Windows.Threading.DispatcherTimer();
            m_timerUpdateTimeCodeVideo1.Interval = TimeSpan.FromMilliseconds(refreshTime);
            // The timer was created on this thread, so its dispatcher thread is the UI thread;
            // this raises that thread's scheduling priority.
            m_timerUpdateTimeCodeVideo1.Dispatcher.Thread.Priority = ThreadPriority.Highest;
            m_timerUpdateTimeCodeVideo1.Tick += m_timerUpdateTimeCodeVideo1_Tick;
            // Starts at once; ticks change nothing until the media reports a duration.
            m_timerUpdateTimeCodeVideo1.Start();
            m_timerUpdateTimeCodeVideo2 = new System.Windows.Threading.DispatcherTimer();
            m_timerUpdateTimeCodeVideo2.Interval = TimeSpan.FromMilliseconds(refreshTime);
            // The second timer has its own handler, which only acts in twin mode.
            m_timerUpdateTimeCodeVideo2.Tick += m_timerUpdateTimeCodeVideo2_Tick;
            m_timerUpdateTimeCodeVideo2.Start();
          
            // Runs once with the view model's initial values; config() sets the defaults and calls
            // setGaugesInGrid again at its end.
            setGaugesInGrid();
            config();
            // With several monitors the window goes to the first screen whose Primary flag is
            // false, in Screen.AllScreens order; with one monitor it stays on screen 0.
            // startposition records the choice for later sizing.
            if (Screen.AllScreens.Length > 1)
            {
                for (int i = 0; i < Screen.AllScreens.Length; i++)
                {
                    if (!Screen.AllScreens[i].Primary)
                    {
                        startposition = i;
                        setScreenPosition(i);       // Set screen position (Screen number) 

                        // Stops at the first non-primary screen found.
                        break;
                    }

                }
            }
            else
            {
                // Single screen: index 0 serves both for placement here and for sizing in
                // Window_Loaded.
                startposition = 0;
                setScreenPosition(0);
            }
            // Show is called inside the constructor, so creating the window is enough to display
            // it.
            Show();
        }

        /// <summary>
        /// Opens the first video through open(1), which also requests a pause, then starts it with
        /// play(1).
        /// </summary>
        private void LoadTestData()
        {
            open(1);
            play(1);
        }

        /// <summary>
        /// Applies per-video layout settings from the view model: builds each engine speed bar's
        /// scale string and moves the speed gauge and lap info into the 3x3 grid cells named by
        /// position strings. Rows 0, 1, 2 stand for Top, Middle, Bottom and columns 0, 1, 2 for
        /// Left, Middle, Right. A position string it does not recognise leaves that element where
        /// it was.
        /// </summary>
        private void setGaugesInGrid()
        {

            // Skipped while the maximum is 0 or negative, which keeps the previous scale string.
            if (m_ViewModel.MaxEngineSpeedVideo1 > 0)
            {
                // Local copy, so the 30 → 10 remap below does not change the view model's value.
                double max = m_ViewModel.MaxEngineSpeedVideo1;
                // A maximum of 30 is drawn with 10 segments; the 30 label branch in
                // SetEngineSpeedGaugeMediaPosition likewise shows 10 labels stepping by 3.
                if (max == 30) max = 10;

                // Segment length chosen so the segments and their 0.1 spacers add up to 19.3 for a
                // whole-number max. For max 10, scaleval is about 1.83: 10 segments × 1.83 + 10
                // spacers × 0.1 = 19.3.
                double scaleval = 19.300 / max - 0.1;
                string scale = "";
                scale = "0.0,";
                // Rebuilds the number with '.' as separator: the first character, then '.', then
                // everything after index 1, so a culture that writes a comma still yields a dot.
                // This expects one integer digit, as holds for max 2 and above (19.3 / 2 − 0.1 =
                // 9.55).
                scale = scale + scaleval.ToString().Substring(0, 1) + "." + scaleval.ToString().Substring(2) + ",";
                // Adds one spacer-and-segment pair per further unit, so the list holds max
                // segments in total; with max 10 that is 9 more pairs after the first.
                for (int i = 1; i < max; i++)
                {
                    scale = scale + "0.1," + scaleval.ToString().Substring(0, 1) + "." + scaleval.ToString().Substring(2) + ",";
                }

                // Ends the list with a last 0.1 spacer and a long 100 entry.
                scale += "0.1,100";
                // The finished list is stored for the first video's bar.
                m_ViewModel.EngineSpeedBarScaleV1 = scale;
            }

            // Speed gauge placement sets both the grid cell and the alignment inside the cell, so
            // the gauge hugs the matching corner or edge of that cell.
            if(m_ViewModel.SpeedGaugeSystemPositionV1 == "TopLeft")
            {
                SpeedGaugeSystem.HorizontalAlignment = HorizontalAlignment.Left;
                SpeedGaugeSystem.VerticalAlignment = VerticalAlignment.Top;
                // Row 0 and column 0 are the top-left cell of the 3x3 overlay grid.
                Grid.SetRow(SpeedGaugeSystem, 0);
                Grid.SetColumn(SpeedGaugeSystem, 0);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV1 == "TopRight")
            {
                SpeedGaugeSystem.HorizontalAlignment = HorizontalAlignment.Right;
                SpeedGaugeSystem.VerticalAlignment = VerticalAlignment.Top;
                Grid.SetRow(SpeedGaugeSystem, 0);
                Grid.SetColumn(SpeedGaugeSystem, 2);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV1 == "BottomLeft")
            {
                SpeedGaugeSystem.HorizontalAlignment = HorizontalAlignment.Left;
                SpeedGaugeSystem.VerticalAlignment = VerticalAlignment.Bottom;
                Grid.SetRow(SpeedGaugeSystem, 2);
                Grid.SetColumn(SpeedGaugeSystem, 0);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV1 == "BottomRight")
            {
                SpeedGaugeSystem.HorizontalAlignment = HorizontalAlignment.Right;
                SpeedGaugeSystem.VerticalAlignment = VerticalAlignment.Bottom;
                Grid.SetRow(SpeedGaugeSystem, 2);
                Grid.SetColumn(SpeedGaugeSystem, 2);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV1 == "MiddleLeft")
            {
                SpeedGaugeSystem.HorizontalAlignment = HorizontalAlignment.Left;
                SpeedGaugeSystem.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(SpeedGaugeSystem, 1);
                Grid.SetColumn(SpeedGaugeSystem, 0);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV1 == "TopMiddle")
            {
                SpeedGaugeSystem.HorizontalAlignment = HorizontalAlignment.Center;
                SpeedGaugeSystem.VerticalAlignment = VerticalAlignment.Top;
                Grid.SetRow(SpeedGaugeSystem, 0);
                Grid.SetColumn(SpeedGaugeSystem, 1);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV1 == "MiddleRight")
            {
                SpeedGaugeSystem.HorizontalAlignment = HorizontalAlignment.Right;
                SpeedGaugeSystem.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(SpeedGaugeSystem, 1);
                Grid.SetColumn(SpeedGaugeSystem, 2);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV1 == "BottomMiddle")
            {
                SpeedGaugeSystem.HorizontalAlignment = HorizontalAlignment.Center;
                SpeedGaugeSystem.VerticalAlignment = VerticalAlignment.Bottom;
                Grid.SetRow(SpeedGaugeSystem, 2);
                Grid.SetColumn(SpeedGaugeSystem, 1);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV1 == "MiddleMiddle")
            {
                SpeedGaugeSystem.HorizontalAlignment = HorizontalAlignment.Center;
                SpeedGaugeSystem.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(SpeedGaugeSystem, 1);
                Grid.SetColumn(SpeedGaugeSystem, 1);
            }

            // Lap info only changes cell; its alignment within the cell is left unchanged.
            if (m_ViewModel.LapNumPositionVideo1 == "TopLeft")
            {
                Grid.SetRow(lapinfo1, 0);
                Grid.SetColumn(lapinfo1, 0);
            }
            else if (m_ViewModel.LapNumPositionVideo1 == "MiddleLeft")
            {
                Grid.SetRow(lapinfo1, 1);
                Grid.SetColumn(lapinfo1, 0);
            }
            else if (m_ViewModel.LapNumPositionVideo1 == "BottomLeft")
            {
                Grid.SetRow(lapinfo1, 2);
                Grid.SetColumn(lapinfo1, 0);
            }
            else if (m_ViewModel.LapNumPositionVideo1 == "TopMiddle")
            {
                Grid.SetRow(lapinfo1, 0);
                Grid.SetColumn(lapinfo1, 1);
            }
            else if (m_ViewModel.LapNumPositionVideo1 == "MiddleMiddle")
            {
                Grid.SetRow(lapinfo1, 1);
                Grid.SetColumn(lapinfo1, 1);
            }
            else if (m_ViewModel.LapNumPositionVideo1 == "BottomMiddle")
            {
                Grid.SetRow(lapinfo1, 2);
                Grid.SetColumn(lapinfo1, 1);
            }
            else if (m_ViewModel.LapNumPositionVideo1 == "TopRight")
            {
                Grid.SetRow(lapinfo1, 0);
                Grid.SetColumn(lapinfo1, 2);
            }
            else if (m_ViewModel.LapNumPositionVideo1 == "MiddleRight")
            {
                Grid.SetRow(lapinfo1, 1);
                Grid.SetColumn(lapinfo1, 2);
            }
            else if (m_ViewModel.LapNumPositionVideo1 == "BottomRight")
            {
                Grid.SetRow(lapinfo1, 2);
                Grid.SetColumn(lapinfo1, 2);
            }


            // Same scale construction for the second video, from its own maximum.
            if (m_ViewModel.MaxEngineSpeedVideo2 > 0)
            {
                double max = m_ViewModel.MaxEngineSpeedVideo2;
                // The second video also draws a maximum of 30 as 10 segments.
                if (max == 30) max = 10;

                // With max 5: 19.3 / 5 − 0.1 = 3.76, giving five segments of 3.76 and five 0.1
                // spacers.
                double scaleval = 19.300 / max - 0.1;

                string scale = "";

                scale = "0.0,";
                scale = scale + scaleval.ToString().Substring(0, 1) + "." + scaleval.ToString().Substring(2) + ",";
                for (int i = 1; i < max; i++)
                {
                    scale = scale + "0.1," + scaleval.ToString().Substring(0, 1) + "." + scaleval.ToString().Substring(2) + ",";
                }

                scale += "0.1,100";

                // Stored separately, so each video's bar can follow its own maximum.
                m_ViewModel.EngineSpeedBarScaleV2 = scale;
            }

            // The second video's gauge uses the same position names and grid mapping as the first.
            if (m_ViewModel.SpeedGaugeSystemPositionV2 == "TopLeft")
            {
                SpeedGaugeSystemV2.HorizontalAlignment = HorizontalAlignment.Left;
                SpeedGaugeSystemV2.VerticalAlignment = VerticalAlignment.Top;
                Grid.SetRow(SpeedGaugeSystemV2, 0);
                Grid.SetColumn(SpeedGaugeSystemV2, 0);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV2 == "TopRight")
            {
                SpeedGaugeSystemV2.HorizontalAlignment = HorizontalAlignment.Right;
                SpeedGaugeSystemV2.VerticalAlignment = VerticalAlignment.Top;
                Grid.SetRow(SpeedGaugeSystemV2, 0);
                Grid.SetColumn(SpeedGaugeSystemV2, 2);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV2 == "BottomLeft")
            {
                SpeedGaugeSystemV2.HorizontalAlignment = HorizontalAlignment.Left;
                SpeedGaugeSystemV2.VerticalAlignment = VerticalAlignment.Bottom;
                Grid.SetRow(SpeedGaugeSystemV2, 2);
                Grid.SetColumn(SpeedGaugeSystemV2, 0);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV2 == "BottomRight")
            {
                SpeedGaugeSystemV2.HorizontalAlignment = HorizontalAlignment.Right;
                SpeedGaugeSystemV2.VerticalAlignment = VerticalAlignment.Bottom;
                Grid.SetRow(SpeedGaugeSystemV2, 2);
                Grid.SetColumn(SpeedGaugeSystemV2, 2);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV2 == "MiddleLeft")
            {
                SpeedGaugeSystemV2.HorizontalAlignment = HorizontalAlignment.Left;
                SpeedGaugeSystemV2.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(SpeedGaugeSystemV2, 1);
                Grid.SetColumn(SpeedGaugeSystemV2, 0);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV2 == "TopMiddle")
            {
                SpeedGaugeSystemV2.HorizontalAlignment = HorizontalAlignment.Center;
                SpeedGaugeSystemV2.VerticalAlignment = VerticalAlignment.Top;
                Grid.SetRow(SpeedGaugeSystemV2, 0);
                Grid.SetColumn(SpeedGaugeSystemV2, 1);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV2 == "MiddleRight")
            {
                SpeedGaugeSystemV2.HorizontalAlignment = HorizontalAlignment.Right;
                SpeedGaugeSystemV2.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(SpeedGaugeSystemV2, 1);
                Grid.SetColumn(SpeedGaugeSystemV2, 2);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV2 == "BottomMiddle")
            {
                SpeedGaugeSystemV2.HorizontalAlignment = HorizontalAlignment.Center;
                SpeedGaugeSystemV2.VerticalAlignment = VerticalAlignment.Bottom;
                Grid.SetRow(SpeedGaugeSystemV2, 2);
                Grid.SetColumn(SpeedGaugeSystemV2, 1);
            }
            else if (m_ViewModel.SpeedGaugeSystemPositionV2 == "MiddleMiddle")
            {
                SpeedGaugeSystemV2.HorizontalAlignment = HorizontalAlignment.Center;
                SpeedGaugeSystemV2.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(SpeedGaugeSystemV2, 1);
                Grid.SetColumn(SpeedGaugeSystemV2, 1);
            }

            // Lap info for the second video, same mapping as for the first.
            if (m_ViewModel.LapNumPositionVideo2 == "TopLeft")
            {
                Grid.SetRow(lapinfo2, 0);
                Grid.SetColumn(lapinfo2, 0);
            }
            else if (m_ViewModel.LapNumPositionVideo2 == "MiddleLeft")
            {
                Grid.SetRow(lapinfo2, 1);
                Grid.SetColumn(lapinfo2, 0);
            }
            else if (m_ViewModel.LapNumPositionVideo2 == "BottomLeft")
            {
                Grid.SetRow(lapinfo2, 2);
                Grid.SetColumn(lapinfo2, 0);
            }
            else if (m_ViewModel.LapNumPositionVideo2 == "TopMiddle")
            {
                Grid.SetRow(lapinfo2, 0);
                Grid.SetColumn(lapinfo2, 1);
            }
            else if (m_ViewModel.LapNumPositionVideo2 == "MiddleMiddle")
            {
                Grid.SetRow(lapinfo2, 1);
                Grid.SetColumn(lapinfo2, 1);
            }
            else if (m_ViewModel.LapNumPositionVideo2 == "BottomMiddle")
            {
                Grid.SetRow(lapinfo2, 2);
                Grid.SetColumn(lapinfo2, 1);
            }
            else if (m_ViewModel.LapNumPositionVideo2 == "TopRight")
            {
                Grid.SetRow(lapinfo2, 0);
                Grid.SetColumn(lapinfo2, 2);
            }
            else if (m_ViewModel.LapNumPositionVideo2 == "MiddleRight")
            {
                Grid.SetRow(lapinfo2, 1);
                Grid.SetColumn(lapinfo2, 2);
            }
            else if (m_ViewModel.LapNumPositionVideo2 == "BottomRight")
            {
                Grid.SetRow(lapinfo2, 2);
                Grid.SetColumn(lapinfo2, 2);
            }
        }

        // Refresh Time Code in media controler
        private void m_timerUpdateTimeCodeVideo1_Tick(object sender, EventArgs e)
        {
            // Refreshes the first video's elapsed and remaining time codes and its progress bar on
            // each timer tick.
            try
            {
         

                // NaturalDuration has no TimeSpan until media is open, so nothing updates before
                // then and the division below never runs against an unknown length.
                if (mediaPRINOVIO.NaturalDuration.HasTimeSpan)
                {
                    double seconds = mediaPRINOVIO.Position.TotalSeconds;
                    // Format dd:hh:mm:ss:ff shows days, hours, minutes, seconds and hundredths,
                    // e.g. 1 min 5.25 s shows as 00:00:01:05:25.
                    TimeCodePRINOVIO.Text = mediaPRINOVIO.Position.ToString(@"dd\:hh\:mm\:ss\:ff");
                    // Percentage of the video played: 30 s into a 120 s video gives 25.
                    VideoProgress.Value = mediaPRINOVIO.Position.TotalSeconds / mediaPRINOVIO.NaturalDuration.TimeSpan.TotalSeconds * 100;
                    // Remaining time is duration minus position: 120 s − 30 s shows
                    // 00:00:01:30:00.
                    TimeCodeRemainingPRINOVIO.Text = (mediaPRINOVIO.NaturalDuration.TimeSpan - mediaPRINOVIO.Position).ToString(@"dd\:hh\:mm\:ss\:ff");
                }

            
            }
            catch (Exception ex)
            {
           
                // Errors are shown only in debug mode; otherwise this tick changes nothing and the
                // next tick tries again.
                if (isDebug)
                {
                    MessageBox.Show("Error in UpdateTimeCodeVideo1: \n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Second video's counterpart of the first tick handler, reading mediaPRINOVIO1.
        /// </summary>
        private void m_timerUpdateTimeCodeVideo2_Tick(object sender, EventArgs e)
        {
            try
            {
           

                // The second time code updates only in twin mode, so a hidden second player costs
                // nothing per tick.
                if (m_ViewModel.TwinVideoMode)
                {
                    if (mediaPRINOVIO1.NaturalDuration.HasTimeSpan)
                    {
                       
                        double seconds = mediaPRINOVIO1.Position.TotalSeconds;
                        TimeCodePRINOVIO1.Text = mediaPRINOVIO1.Position.ToString(@"dd\:hh\:mm\:ss\:ff");
                        // Same percentage formula as the first video, from the second element's
                        // own duration.
                        VideoProgress1.Value = mediaPRINOVIO1.Position.TotalSeconds / mediaPRINOVIO1.NaturalDuration.TimeSpan.TotalSeconds * 100;
                        TimeCodeRemainingPRINOVIO1.Text = (mediaPRINOVIO1.NaturalDuration.TimeSpan - mediaPRINOVIO1.Position).ToString(@"dd\:hh\:mm\:ss\:ff");
                    }
                }


            }
            catch (Exception ex)
            {
                if(isDebug) MessageBox.Show("Error in UpdateTimeCodeVideo2: \n" + ex.Message);
            }
        }


        /// <summary>
        /// Clears the view model before closing, so if Window_Closed_1 runs afterwards its null
        /// check skips Dispose on this path.
        /// </summary>
        private void m_ViewModel_CloseApp(object sender, EventArgs e)
        {
            m_ViewModel = null;
            Close();
        }

        // Load Video (Mandatory for correct positioning from Speedgauge)
        private void mediaPRINOVIO_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Once the first video opens with a known, positive length, the overlays are laid out
            // again against the now-sized video.
            try
            {
                if (mediaPRINOVIO.NaturalDuration.HasTimeSpan)
                {

                    // A zero-length duration leaves the overlays as they were.
                    if (mediaPRINOVIO.NaturalDuration.TimeSpan.TotalMilliseconds > 0)
                    {
                        TimeSpan ts = mediaPRINOVIO.NaturalDuration.TimeSpan;
                        SetEngineSpeedGaugeMediaPosition();  // Adjust Grid Position
                    }

                    // Clears the canvas background once a duration is known, even for zero length;
                    // a null Background throws here and is caught below.
                    CanvasVideo1.Background.Opacity = 0;
                }

            }
            catch (Exception ex)
            {
                if(isDebug) MessageBox.Show("Error in MediaOpened: \n "+ex.Message);
            }
        }
        /// <summary>
        /// When the second video opens, its row is expanded and the window height recomputed, so
        /// both stacked rows fit the current width.
        /// </summary>
        private void mediaPRINOVIO1_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {

                // Expanding the row before resizing lets the new height count the second video.
                ScreenCollapse(2, false);
                // The called handler only reads the window width and the first video's size, not
                // its arguments.
                aspectFromWitdth_Click(sender, e);
                if (mediaPRINOVIO.NaturalDuration.HasTimeSpan)
                {

                    if (mediaPRINOVIO1.NaturalDuration.TimeSpan.TotalMilliseconds > 0)
                    {
                        TimeSpan ts = mediaPRINOVIO1.NaturalDuration.TimeSpan;

                    }
                }
   
            }
            catch (Exception ex)
            {
                if (isDebug) MessageBox.Show("Error in P2 MediaOpened: \n " + ex.Message);
            }
        }


        /// <summary>
        /// End-of-media handling for the first video is passed to the view model.
        /// </summary>
        private void mediaPRINOVIO_MediaEnded(object sender, RoutedEventArgs e)
        {
            m_ViewModel.mediaEnded();
        }

        // Dispose
        private void Window_Closed_1(object sender, EventArgs e)
        {
            // Timers stop first, so no tick runs while or after the view model is disposed.
            m_timerUpdateTimeCodeVideo1.Stop();
            m_timerUpdateTimeCodeVideo2.Stop();
            // Null when the close came through m_ViewModel_CloseApp.
            if(m_ViewModel != null)
            {
                m_ViewModel.Dispose();
            }

        }



        // New Code: Redimension Player
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizing uses the working area (screen minus taskbars) of the screen picked in the
            // constructor.
            System.Drawing.Rectangle rect = Screen.AllScreens[startposition].WorkingArea;

            // With a video already loaded, the height follows its aspect ratio; otherwise the
            // window gets a default size.
            if (mediaPRINOVIO.HasVideo)
            {
                // Same resize as in the second video's MediaOpened, giving a height for the
                // current width.
                aspectFromWitdth_Click(sender, e);
            }
            else
            {
                // Default size example: a 1920×1040 working area gives 768×520.
                this.Width = rect.Width / 2.5;
                this.Height = rect.Height / 2;
 
                // Only on the primary screen is the window pushed to the right edge of the working
                // area; Top is set to 0 in either case.
                if (Screen.AllScreens[startposition].Primary)
                    this.Left = rect.Right - this.Width;
                this.Top = 0;

                if (m_ViewModel != null)
                {
                    // In twin mode the two stacked videos get the full working-area height.
                    if (m_ViewModel.TwinVideoMode) this.Height = rect.Height;
                    // ParentWindow is handed to the view model only in this no-video branch.
                    m_ViewModel.ParentWindow = this;
                }
            }

            


        }

        /// <summary>
        /// A double-click on the first video toggles borderless maximized fullscreen; in twin mode
        /// the second row is collapsed while fullscreen so the first video fills the window.
        /// </summary>
        private void mediaPRINOVIO_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(e.ClickCount == 2 && !fullscreen)
            {

                fullscreen = true;
                if (m_ViewModel.TwinVideoMode)
                {
                    ScreenCollapse(2, true);
                }
                // Maximized with no window style hides the title bar and borders.
                WindowState = WindowState.Maximized;
                WindowStyle = WindowStyle.None;
               
                

            }
            else if(e.ClickCount == 2 && fullscreen)
            {
                // Leaving fullscreen restores the second row in twin mode and the normal bordered
                // window.
                fullscreen = false;
                if (m_ViewModel.TwinVideoMode)
                {
                    ScreenCollapse(2, false);
                }
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.SingleBorderWindow;

            }

            // Layout runs again on every mouse down on the video, not only double-clicks, so
            // overlays follow any size change from the toggle.
            SetEngineSpeedGaugeMediaPosition();
            SetEngineSpeedGaugePositionVideo2();

        }

        /// <summary>
        /// A double-click on the second video collapses the first row whether or not twin mode is
        /// on, then maximizes borderless; with the shared flag, a double-click on either video
        /// leaves fullscreen.
        /// </summary>
        private void mediaPRINOVIO1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && !fullscreen)
            {

                fullscreen = true;

                    ScreenCollapse(1,true);
                WindowState = WindowState.Maximized;
                WindowStyle = WindowStyle.None;

                
                
            }
            else if (e.ClickCount == 2 && fullscreen)
            {
                fullscreen = false;
             

                    ScreenCollapse(1, false);

                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.SingleBorderWindow;

            }


            SetEngineSpeedGaugeMediaPosition();
            SetEngineSpeedGaugePositionVideo2(); 
        }

      
        // Player Actions (called from outside)
        public void setWindowWidth(double height, double ratio)
        {
            // The value passed is the current Height; width = height × ratio.
            Width = height * ratio;
        }

        /// <summary>
        /// Height = width / ratio. A ratio of zero, negative or NaN fails the &gt; 0 test and
        /// leaves the height unchanged, e.g. before a video reports its size, when 0 / (0 + 30)
        /// gives 0.
        /// </summary>
        public void setWindowHeight(double width,double ratio)
        {
            try
            {
                if(ratio > 0)
                 Height = width / ratio;
            }
            catch (Exception ex)
            {
                if (isDebug) MessageBox.Show("Error in setWindowHeight :\n" + ex.Message);
                
            }
        }


        /// <summary>
        /// Each render pass lays out the overlays again, keeping them in step with the current
        /// canvas size.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // On Change
            if (mediaPRINOVIO != null && mediaPRINOVIO.HasVideo)
            {
                SetEngineSpeedGaugeMediaPosition();  // Adjust Grid Position
            }
            // The second video's overlay is laid out here only in twin mode.
            if (mediaPRINOVIO1 != null && mediaPRINOVIO.HasVideo && m_ViewModel.TwinVideoMode)
            {
                SetEngineSpeedGaugePositionVideo2();  // Adjust Grid Position
            }
        }

        // Adjust Grids
        private void SetEngineSpeedGaugeMediaPosition()
        {
            // Sizes every overlay element of the first video from one radius. If the canvas height
            // exceeds 60% of its width, length is 60% of the width, otherwise 95% of the height;
            // engineSpeedRadiusV1 = length/4 + length/14. Every element below uses radius × k /
            // 110, so each k is the element's pixel value at radius 110. Example: a 1000×500
            // canvas gives length 475, radius about 152.7.
            double length = 0; // the shortest side             
            // Before layout the canvas height is 0; returning avoids sizing everything to zero.
            if (CanvasVideo1.ActualHeight == 0)
                return;
            if (CanvasVideo1.ActualHeight > CanvasVideo1.ActualWidth * 0.6)
            {
                length = CanvasVideo1.ActualWidth * 0.6;
                // The G circle radius is one eighth of the matching media element dimension,
                // measured on the element rather than the canvas.
                m_ViewModel.GSensorRadius = mediaPRINOVIO.ActualWidth * 0.6 / 8;
            }
            else
            {
                // Wide canvas: the height limits the gauge, using 95% of it.
                length = CanvasVideo1.ActualHeight * 0.95;
                m_ViewModel.GSensorRadius = mediaPRINOVIO.ActualHeight/8 * 0.95;
            }

            // A zero radius means the media element has no size yet; every element keeps its
            // previous values.
            if (m_ViewModel.GSensorRadius == 0)
                return;

            m_ViewModel.engineSpeedRadiusV1 = (double)(length / 4) + (double)(length / 2 / 7);
            // Stroke thickness is a tenth of the radius, about 15.3 for radius 152.7.
            m_ViewModel.engineSpeedStrokethicknessV1 = m_ViewModel.engineSpeedRadiusV1 / 10.0;
            // Places the G circle so its center sits half the engine-speed radius from the top and
            // left: margin = radius/2 − G radius on both axes.
            GSensor.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 / 2 - m_ViewModel.GSensorRadius, m_ViewModel.engineSpeedRadiusV1 / 2 - m_ViewModel.GSensorRadius, 0, 0);

            // Lap info: at radius 110 it sits at (70, 5) with size 140×21.
            lapinfo1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 70.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 5.0 / 110.0, 0, 0);
            lapinfo1.Height = m_ViewModel.engineSpeedRadiusV1 * 21.0 / 110.0;
            lapinfo1.Width = m_ViewModel.engineSpeedRadiusV1 * 140.0 / 110.0;
            // Font is 17/21 of the box height, so text scales with the box.
            lapinfo1.FontSize = lapinfo1.Height * 17.0 / 21.0;

            // Light indicator background and lamp share one box, so the lamp draws exactly over
            // its background.
            lightIndicatorBackgroundV1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 136.5 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 30.0 / 110.0, 0, 0);
            lightIndicatorBackgroundV1.Width = m_ViewModel.engineSpeedRadiusV1 * 20.0 / 110.0;
            lightIndicatorBackgroundV1.Height = m_ViewModel.engineSpeedRadiusV1 * 26.0 / 110.0;

            lightIndicatorLampV1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 136.5 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 30.0 / 110.0, 0, 0);
            lightIndicatorLampV1.Width = m_ViewModel.engineSpeedRadiusV1 * 20.0 / 110.0;
            lightIndicatorLampV1.Height = m_ViewModel.engineSpeedRadiusV1 * 26.0 / 110.0;

            // Acceleration bar at (77, 85.8) at radius 110; its value label sits slightly right
            // and above at (89, 84).
            AccelerationBar.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 77.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 85.8 / 110.0, 0, 0);
            AccelerationBar.Width = m_ViewModel.engineSpeedRadiusV1 * 60.0 / 110.0;
            // Bar height is 14 at radius 110.
            AccelerationBar.Height = m_ViewModel.engineSpeedRadiusV1 * (14.0 / 110.0);
            AccelerationBarValueV1.Height = m_ViewModel.engineSpeedRadiusV1 * 21.0 / 110.0;
            AccelerationBarValueV1.Width = m_ViewModel.engineSpeedRadiusV1 * 60.0 / 110.0;
            AccelerationBarValueV1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 89.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 84.0 / 110.0, 0, 0);
            // Value text font is 11/21 of its box height.
            AccelerationBarValueV1.FontSize = AccelerationBarValueV1.Height * 11.0 / 21.0;

            // Brake bar sits lower left of the acceleration bar, at (33, 101.2), with the same
            // width and height.
            BrakeBar.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 33.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 101.2 / 110.0, 0, 0);
            BrakeBar.Width = m_ViewModel.engineSpeedRadiusV1 * 60.0 / 110.0;
            BrakeBar.Height = m_ViewModel.engineSpeedRadiusV1 * (14.0 / 110.0);
            BrakeBarValueV1.Height = m_ViewModel.engineSpeedRadiusV1 * 21.0 / 110.0;
            BrakeBarValueV1.Width = m_ViewModel.engineSpeedRadiusV1 * 63.0 / 110.0;
            BrakeBarValueV1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 42.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 99.0 / 110.0, 0, 0);
            // Reads the acceleration label's height, which is the same radius × 21/110, so both
            // labels get the same font size.
            BrakeBarValueV1.FontSize = AccelerationBarValueV1.Height * 11.0 / 21.0;

            // Speed value text and its background share position and size; the padding insets the
            // text by 5/26 of the width and 6/39 of the height.
            speedValueV1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 93.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 57.75 / 110.0, 0, 0);
            speedValueV1.Height = m_ViewModel.engineSpeedRadiusV1 * 26.0 / 110.0;
            speedValueV1.Width = m_ViewModel.engineSpeedRadiusV1 * 63.0 / 110.0;
            // Speed font is 43% of the box height, about 11.2 at radius 110 where the box is 26
            // high.
            speedValueV1.FontSize = speedValueV1.Height * 0.43;
            speedValueV1.Padding = new Thickness(speedValueV1.Width / 26 * 5, speedValueV1.Height / 39 * 6, 0, 0);

            speedBackgroundV1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 93.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 57.75 / 110.0, 0, 0);
            speedBackgroundV1.Height = m_ViewModel.engineSpeedRadiusV1 * 26.0 / 110.0;
            speedBackgroundV1.Width = m_ViewModel.engineSpeedRadiusV1 * 63.0 / 110.0;

            // Gear number and its background share one box at (107, 30), 30×26 at radius 110.
            GearNumberV1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 107.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 30.0 / 110.0, 0, 0);
            GearNumberV1.Width = m_ViewModel.engineSpeedRadiusV1 * 30.0 / 110.0;
            GearNumberV1.Height = m_ViewModel.engineSpeedRadiusV1 * 26.0 / 110.0;
            // Gear font is half the box height; the padding insets by 7/20 of the width and 6/39
            // of the height.
            GearNumberV1.FontSize = GearNumberV1.Height * 13.0 / 26.0;
            GearNumberV1.Padding = new Thickness(GearNumberV1.Width / 20 * 7, GearNumberV1.Height / 39 * 6, 0, 0);

            GearBackgroundV1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 107.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 30.0 / 110.0, 0, 0);
            GearBackgroundV1.Width = m_ViewModel.engineSpeedRadiusV1 * 30.0 / 110.0;
            GearBackgroundV1.Height = m_ViewModel.engineSpeedRadiusV1 * 26.0 / 110.0;

            // Readout area: background box at (91, 3), the ax text at (98, 3) and the ay text one
            // line lower at (104, 15).
            AxyBackground.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 91.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 3.0 / 110.0, 0, 0);
            AxyBackground.Width = m_ViewModel.engineSpeedRadiusV1 * 49.0 / 110.0;
            AxyBackground.Height = m_ViewModel.engineSpeedRadiusV1 * 26.0 / 110.0;

            axNumericalV1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 98.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 3.0 / 110.0, 0, 0);
            axNumericalV1.Height = m_ViewModel.engineSpeedRadiusV1 * 12.0 / 110.0;
            // Both readouts use a font three quarters of their box height, 9 at radius 110 where
            // the box is 12 high.
            axNumericalV1.FontSize = axNumericalV1.Height * 9.0 / 12.0;

            ayNumericalV1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 104.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 15.0 / 110.0, 0, 0);
            ayNumericalV1.Height = m_ViewModel.engineSpeedRadiusV1 * 12.0 / 110.0;
            ayNumericalV1.FontSize = ayNumericalV1.Height * 9.0 / 12.0;

            // G factor label height is a third of the G circle radius, and its font two thirds of
            // that height.
            gFactor.Height = m_ViewModel.GSensorRadius * 2 / 6;
            gFactor.FontSize = gFactor.Height * 4 / 6;


            // Tick labels around the engine speed arc are rearranged only when the engine speed
            // gauge is shown. Each branch matches one maximum, held in thousands after
            // setEnginespeedMax divides by 1000: 5, 7, 10, 15, 21 or 30. Any other maximum leaves
            // the labels as they were.
            if (m_ViewModel.DisplayEngineSpeed)
            {
                // Max 5: the five even-numbered slots show 1 to 5 and the odd slots are hidden, so
                // labels reuse every second position of the ten-slot layout.
                if (m_ViewModel.MaxEngineSpeedVideo1 == 5)
                {
                    ESpeedScale1V1.Visibility = Visibility.Hidden;
                    ESpeedScale3V1.Visibility = Visibility.Hidden;
                    ESpeedScale5V1.Visibility = Visibility.Hidden;
                    ESpeedScale7V1.Visibility = Visibility.Hidden;
                    ESpeedScale9V1.Visibility = Visibility.Hidden;
                    ESpeedScale2V1.Visibility = Visibility.Visible;
                    ESpeedScale4V1.Visibility = Visibility.Visible;
                    ESpeedScale6V1.Visibility = Visibility.Visible;
                    ESpeedScale8V1.Visibility = Visibility.Visible;
                    ESpeedScale10V1.Visibility = Visibility.Visible;

                    // Every label is 13×13 at radius 110 with font 8; across branches only
                    // position, visibility and text differ.
                    ESpeedScale2V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 9.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 67.0 / 110.0, 0, 0);
                    ESpeedScale2V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.FontSize = ESpeedScale2V1.Height * 8.0 / 13.0;
                    // Content is set with the position because one slot shows different numbers
                    // under different maxima, e.g. slot 2 shows 1 here, 2 for max 10 and 3 for max
                    // 15.
                    ESpeedScale2V1.Content = "1";

                    ESpeedScale4V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 10.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 27.0 / 110.0, 0, 0);
                    ESpeedScale4V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.FontSize = ESpeedScale4V1.Height * 8.0 / 13.0;
                    ESpeedScale4V1.Content = "2";

                    ESpeedScale6V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 42.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 2.00 / 110.0, 0, 0);
                    ESpeedScale6V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.FontSize = ESpeedScale6V1.Height * 8.0 / 13.0;
                    ESpeedScale6V1.Content = "3";

                    ESpeedScale8V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 82.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 10.0 / 110.0, 0, 0);
                    ESpeedScale8V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale8V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale8V1.FontSize = ESpeedScale8V1.Height * 8.0 / 13.0;
                    ESpeedScale8V1.Content = "4";

                    // The top value of every branch sits at (100, 45) at radius 110, whichever
                    // slot holds it.
                    ESpeedScale10V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 45.0 / 110.0, 0, 0);
                    ESpeedScale10V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale10V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale10V1.FontSize = ESpeedScale10V1.Height * 8.0 / 13.0;
                    ESpeedScale10V1.Content = "5";
                }
                else if (m_ViewModel.MaxEngineSpeedVideo1 == 7)
                {
                    ESpeedScale8V1.Visibility = Visibility.Hidden;
                    ESpeedScale9V1.Visibility = Visibility.Hidden;
                    ESpeedScale10V1.Visibility = Visibility.Hidden;
                    ESpeedScale1V1.Visibility = Visibility.Visible;
                    ESpeedScale2V1.Visibility = Visibility.Visible;
                    ESpeedScale3V1.Visibility = Visibility.Visible;
                    ESpeedScale4V1.Visibility = Visibility.Visible;
                    ESpeedScale5V1.Visibility = Visibility.Visible;
                    ESpeedScale6V1.Visibility = Visibility.Visible;
                    ESpeedScale7V1.Visibility = Visibility.Visible;


                    // Slot 1 sits at (14.3, 77) here, slightly inside the (20, 84) it gets for max
                    // 10.
                    ESpeedScale1V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 14.3 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 77.0 / 110.0, 0, 0);
                    ESpeedScale1V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale1V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale1V1.FontSize = ESpeedScale1V1.Height * 8.0 / 13.0;
                    ESpeedScale1V1.Content = "1";

                    ESpeedScale2V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 0.05, m_ViewModel.engineSpeedRadiusV1 * 0.45, 0, 0);
                    ESpeedScale2V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.FontSize = ESpeedScale2V1.Height * 8.0 / 13.0;
                    ESpeedScale2V1.Content = "2";

                    ESpeedScale3V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 0.12, m_ViewModel.engineSpeedRadiusV1 * 0.21, 0, 0);
                    ESpeedScale3V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale3V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale3V1.FontSize = ESpeedScale3V1.Height * 8.0 / 13.0;
                    ESpeedScale3V1.Content = "3";

                    ESpeedScale4V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 0.33, m_ViewModel.engineSpeedRadiusV1 * 0.04, 0, 0);
                    ESpeedScale4V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.FontSize = ESpeedScale4V1.Height * 8.0 / 13.0;
                    ESpeedScale4V1.Content = "4";

                    ESpeedScale5V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 0.598, m_ViewModel.engineSpeedRadiusV1 * 0.02, 0, 0);
                    ESpeedScale5V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale5V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale5V1.FontSize = ESpeedScale5V1.Height * 8.0 / 13.0;
                    ESpeedScale5V1.Content = "5";

                    ESpeedScale6V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 0.81, m_ViewModel.engineSpeedRadiusV1 * 0.16, 0, 0);
                    ESpeedScale6V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.FontSize = ESpeedScale6V1.Height * 8.0 / 13.0;
                    ESpeedScale6V1.Content = "6";

                    ESpeedScale7V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 45.0 / 110.0, 0, 0);
                    ESpeedScale7V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale7V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale7V1.FontSize = ESpeedScale7V1.Height * 8.0 / 13.0;
                    ESpeedScale7V1.Content = "7";

                }
                else if (m_ViewModel.MaxEngineSpeedVideo1 == 10)
                {
                    ESpeedScale1V1.Visibility = Visibility.Visible;
                    ESpeedScale2V1.Visibility = Visibility.Visible;
                    ESpeedScale3V1.Visibility = Visibility.Visible;
                    ESpeedScale4V1.Visibility = Visibility.Visible;
                    ESpeedScale5V1.Visibility = Visibility.Visible;
                    ESpeedScale6V1.Visibility = Visibility.Visible;
                    ESpeedScale7V1.Visibility = Visibility.Visible;
                    ESpeedScale8V1.Visibility = Visibility.Visible;
                    ESpeedScale9V1.Visibility = Visibility.Visible;
                    ESpeedScale10V1.Visibility = Visibility.Visible;

                    ESpeedScale1V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 20.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 84.0 / 110.0, 0, 0);
                    ESpeedScale1V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale1V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale1V1.FontSize = ESpeedScale1V1.Height * 8.0 / 13.0;
                    ESpeedScale1V1.Content = "1";

                    ESpeedScale2V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 9.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 67.0 / 110.0, 0, 0);
                    ESpeedScale2V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.FontSize = ESpeedScale2V1.Height * 8.0 / 13.0;
                    ESpeedScale2V1.Content = "2";

                    ESpeedScale3V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 6.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 47.0 / 110.0, 0, 0);
                    ESpeedScale3V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale3V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale3V1.FontSize = ESpeedScale3V1.Height * 8.0 / 13.0;
                    ESpeedScale3V1.Content = "3";

                    ESpeedScale4V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 10.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 27.0 / 110.0, 0, 0);
                    ESpeedScale4V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.FontSize = ESpeedScale4V1.Height * 8.0 / 13.0;
                    ESpeedScale4V1.Content = "4";

                    ESpeedScale5V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 23.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 11.0 / 110.0, 0, 0);
                    ESpeedScale5V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale5V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale5V1.FontSize = ESpeedScale5V1.Height * 8.0 / 13.0;
                    ESpeedScale5V1.Content = "5";

                    ESpeedScale6V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 42.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 2.00 / 110.0, 0, 0);
                    ESpeedScale6V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.FontSize = ESpeedScale6V1.Height * 8.0 / 13.0;
                    ESpeedScale6V1.Content = "6";

                    ESpeedScale7V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 64.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 2.00 / 110.0, 0, 0);
                    ESpeedScale7V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale7V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale7V1.FontSize = ESpeedScale7V1.Height * 8.0 / 13.0;
                    ESpeedScale7V1.Content = "7";

                    ESpeedScale8V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 82.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 10.0 / 110.0, 0, 0);
                    ESpeedScale8V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale8V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale8V1.FontSize = ESpeedScale8V1.Height * 8.0 / 13.0;
                    ESpeedScale8V1.Content = "8";

                    ESpeedScale9V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 95.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 25.0 / 110.0, 0, 0);
                    ESpeedScale9V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale9V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale9V1.FontSize = ESpeedScale9V1.Height * 8.0 / 13.0;
                    ESpeedScale9V1.Content = "9";

                    ESpeedScale10V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 45.0 / 110.0, 0, 0);
                    ESpeedScale10V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale10V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale10V1.FontSize = ESpeedScale10V1.Height * 8.0 / 13.0;
                    ESpeedScale10V1.Content = "10";
                }
                else if (m_ViewModel.MaxEngineSpeedVideo1 == 15)
                {
                    ESpeedScale1V1.Visibility = Visibility.Hidden;
                    ESpeedScale3V1.Visibility = Visibility.Hidden;
                    ESpeedScale5V1.Visibility = Visibility.Hidden;
                    ESpeedScale7V1.Visibility = Visibility.Hidden;
                    ESpeedScale9V1.Visibility = Visibility.Hidden;
                    ESpeedScale2V1.Visibility = Visibility.Visible;
                    ESpeedScale4V1.Visibility = Visibility.Visible;
                    ESpeedScale6V1.Visibility = Visibility.Visible;
                    ESpeedScale8V1.Visibility = Visibility.Visible;
                    ESpeedScale10V1.Visibility = Visibility.Visible;

                    ESpeedScale2V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 9.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 67.0 / 110.0, 0, 0);
                    ESpeedScale2V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.FontSize = ESpeedScale2V1.Height * 8.0 / 13.0;
                    ESpeedScale2V1.Content = "3";

                    ESpeedScale4V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 10.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 27.0 / 110.0, 0, 0);
                    ESpeedScale4V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.FontSize = ESpeedScale4V1.Height * 8.0 / 13.0;
                    ESpeedScale4V1.Content = "6";

                    ESpeedScale6V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 42.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 2.00 / 110.0, 0, 0);
                    ESpeedScale6V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.FontSize = ESpeedScale6V1.Height * 8.0 / 13.0;
                    ESpeedScale6V1.Content = "9";

                    // This left margin is 0.73 × radius, about 80.3 at radius 110, next to the 82
                    // the same slot uses for max 5 and 10.
                    ESpeedScale8V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 0.73, m_ViewModel.engineSpeedRadiusV1 * 9.9 / 110.0, 0, 0);
                    ESpeedScale8V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale8V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale8V1.FontSize = ESpeedScale8V1.Height * 8.0 / 13.0;
                    ESpeedScale8V1.Content = "12";

                    ESpeedScale10V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 45.0 / 110.0, 0, 0);
                    ESpeedScale10V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale10V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale10V1.FontSize = ESpeedScale10V1.Height * 8.0 / 13.0;
                    ESpeedScale10V1.Content = "15";
                }
                else if (m_ViewModel.MaxEngineSpeedVideo1 == 21)
                {
                    ESpeedScale1V1.Visibility = Visibility.Visible;
                    ESpeedScale3V1.Visibility = Visibility.Visible;
                    ESpeedScale5V1.Visibility = Visibility.Visible;
                    ESpeedScale7V1.Visibility = Visibility.Visible;
                    ESpeedScale9V1.Visibility = Visibility.Hidden;
                    ESpeedScale2V1.Visibility = Visibility.Visible;
                    ESpeedScale4V1.Visibility = Visibility.Visible;
                    ESpeedScale6V1.Visibility = Visibility.Visible;
                    ESpeedScale8V1.Visibility = Visibility.Hidden;
                    ESpeedScale10V1.Visibility = Visibility.Hidden;

                    ESpeedScale1V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 15.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 77.0 / 110.0, 0, 0);
                    ESpeedScale1V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale1V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale1V1.FontSize = ESpeedScale1V1.Height * 8.0 / 13.0;
                    ESpeedScale1V1.Content = "3";

                    ESpeedScale2V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 6.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 49.5 / 110.0, 0, 0);
                    ESpeedScale2V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.FontSize = ESpeedScale2V1.Height * 8.0 / 13.0;
                    ESpeedScale2V1.Content = "6";

                    ESpeedScale3V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 14.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 22.0 / 110.0, 0, 0);
                    ESpeedScale3V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale3V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale3V1.FontSize = ESpeedScale3V1.Height * 8.0 / 13.0;
                    ESpeedScale3V1.Content = "9";

                    ESpeedScale4V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 34.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 3.0 / 110.0, 0, 0);
                    ESpeedScale4V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.FontSize = ESpeedScale4V1.Height * 8.0 / 13.0;
                    ESpeedScale4V1.Content = "12";

                    ESpeedScale5V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 63.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 2.0 / 110.0, 0, 0);
                    ESpeedScale5V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale5V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale5V1.FontSize = ESpeedScale5V1.Height * 8.0 / 13.0;
                    ESpeedScale5V1.Content = "15";

                    ESpeedScale6V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 89.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 17.0 / 110.0, 0, 0);
                    ESpeedScale6V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.FontSize = ESpeedScale6V1.Height * 8.0 / 13.0;
                    ESpeedScale6V1.Content = "18";

                    ESpeedScale7V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 45.0 / 110.0, 0, 0);
                    ESpeedScale7V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale7V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale7V1.FontSize = ESpeedScale7V1.Height * 8.0 / 13.0;
                    ESpeedScale7V1.Content = "21";
                }
                else if (m_ViewModel.MaxEngineSpeedVideo1 == 30)
                {
                    ESpeedScale1V1.Visibility = Visibility.Visible;
                    ESpeedScale2V1.Visibility = Visibility.Visible;
                    ESpeedScale3V1.Visibility = Visibility.Visible;
                    ESpeedScale4V1.Visibility = Visibility.Visible;
                    ESpeedScale5V1.Visibility = Visibility.Visible;
                    ESpeedScale6V1.Visibility = Visibility.Visible;
                    ESpeedScale7V1.Visibility = Visibility.Visible;
                    ESpeedScale8V1.Visibility = Visibility.Visible;
                    ESpeedScale9V1.Visibility = Visibility.Visible;
                    ESpeedScale10V1.Visibility = Visibility.Visible;

                    ESpeedScale1V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 20.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 84.0 / 110.0, 0, 0);
                    ESpeedScale1V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale1V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale1V1.FontSize = ESpeedScale1V1.Height * 8.0 / 13.0;
                    ESpeedScale1V1.Content = "3";

                    ESpeedScale2V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 9.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 67.0 / 110.0, 0, 0);
                    ESpeedScale2V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale2V1.FontSize = ESpeedScale2V1.Height * 8.0 / 13.0;
                    ESpeedScale2V1.Content = "6";

                    ESpeedScale3V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 6.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 47.0 / 110.0, 0, 0);
                    ESpeedScale3V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale3V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale3V1.FontSize = ESpeedScale3V1.Height * 8.0 / 13.0;
                    ESpeedScale3V1.Content = "9";

                    // The −4 and +2 are fixed pixels added after scaling, so they weigh more on a
                    // small gauge than on a large one.
                    ESpeedScale4V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 10.0 / 110.0 - 4, m_ViewModel.engineSpeedRadiusV1 * 27.0 / 110.0 + 2, 0, 0);
                    ESpeedScale4V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale4V1.FontSize = ESpeedScale4V1.Height * 8.0 / 13.0;
                    ESpeedScale4V1.Content = "12";

                    ESpeedScale5V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 23.0 / 110.0 - 4, m_ViewModel.engineSpeedRadiusV1 * 11.0 / 110.0 + 1, 0, 0);
                    ESpeedScale5V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale5V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale5V1.FontSize = ESpeedScale5V1.Height * 8.0 / 13.0;
                    ESpeedScale5V1.Content = "15";

                    ESpeedScale6V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 42.0 / 110.0 - 5, m_ViewModel.engineSpeedRadiusV1 * 2.00 / 110.0, 0, 0);
                    ESpeedScale6V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale6V1.FontSize = ESpeedScale6V1.Height * 8.0 / 13.0;
                    ESpeedScale6V1.Content = "18";

                    ESpeedScale7V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 64.0 / 110.0 - 5, m_ViewModel.engineSpeedRadiusV1 * 2.00 / 110.0, 0, 0);
                    ESpeedScale7V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale7V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale7V1.FontSize = ESpeedScale7V1.Height * 8.0 / 13.0;
                    ESpeedScale7V1.Content = "21";

                    // Slot 8 is moved 5 px left and 1 px up from its scaled position.
                    ESpeedScale8V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 82.0 / 110.0 - 5, m_ViewModel.engineSpeedRadiusV1 * 10.0 /110.0 - 1, 0, 0);
                    ESpeedScale8V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale8V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale8V1.FontSize = ESpeedScale8V1.Height * 8.0 / 13.0;
                    ESpeedScale8V1.Content = "24";

                    ESpeedScale9V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 95.0 / 110.0 - 2, m_ViewModel.engineSpeedRadiusV1 * 25.0 / 110.0, 0, 0);
                    ESpeedScale9V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale9V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale9V1.FontSize = ESpeedScale9V1.Height * 8.0 / 13.0;
                    ESpeedScale9V1.Content = "27";

                    ESpeedScale10V1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV1 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV1 * 45.0 / 110.0, 0, 0);
                    ESpeedScale10V1.Height = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale10V1.Width = m_ViewModel.engineSpeedRadiusV1 * 13.0 / 110.0;
                    ESpeedScale10V1.FontSize = ESpeedScale10V1.Height * 8.0 / 13.0;
                    ESpeedScale10V1.Content = "30";
                }
            }

        }
        /// <summary>
        /// Second video's counterpart of SetEngineSpeedGaugeMediaPosition, with the same length
        /// rule, radius formula and k/110 factors, inside a try. Element sizing needs twin mode and
        /// a positive length; the tick label branches run from MaxEngineSpeedVideo2 whenever
        /// DisplayEngineSpeed is set, whether or not twin mode is on.
        /// </summary>
        private void SetEngineSpeedGaugePositionVideo2()
        {
            // An exception anywhere in this layout is caught below and shown only with isDebug.
            try
            {
                double length = 0; // the shortest side
                // Returns when the second canvas has no height, e.g. while ScreenCollapse holds
                // its row at 0.
                if (CanvasVideo2.ActualHeight == 0)
                    return;
                if (CanvasVideo2.ActualHeight > CanvasVideo2.ActualWidth * 0.6)
                {
                    // Same length rule as the first video: 60% of the width when the canvas is
                    // tall, else 95% of the height.
                    length = CanvasVideo2.ActualWidth * 0.6;
                    m_ViewModel.GSensorRadius1 = mediaPRINOVIO1.ActualWidth * 0.6 / 8;
                }
                else
                {
                    length = CanvasVideo2.ActualHeight * 0.95;
                    m_ViewModel.GSensorRadius1 = mediaPRINOVIO1.ActualHeight/8 * 0.95;
                }


                // Element sizing is skipped outside twin mode; the label branches further down
                // still run.
                if (m_ViewModel.TwinVideoMode && length > 0)
                {
                    // Same radius formula as the first video: length/4 + length/14.
                    m_ViewModel.engineSpeedRadiusV2 = (double)(length / 4) + (double)(length / 2 / 7);
                    m_ViewModel.engineSpeedStrokethicknessV2 = m_ViewModel.engineSpeedRadiusV2 / 10.0;
                    // G circle placed like the first video's, using GSensorRadius1.
                    GSensor1.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 / 2 - m_ViewModel.GSensorRadius1, m_ViewModel.engineSpeedRadiusV2 / 2 - m_ViewModel.GSensorRadius1, 0, 0);
                    lapinfo2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 70.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 5.0 / 110.0, 0, 0);
                    lapinfo2.Height = m_ViewModel.engineSpeedRadiusV2 * 21.0 / 110.0;
                    lapinfo2.Width = m_ViewModel.engineSpeedRadiusV2 * 140.0 / 110.0;
                    lapinfo2.FontSize = lapinfo2.Height * 17.0 / 21.0;

                    // Light indicator box at (136.5, 30), 20×26 at radius 110, as for the first
                    // video.
                    lightIndicatorBackgroundV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 136.5 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 30.0 / 110.0, 0, 0);
                    lightIndicatorBackgroundV2.Width = m_ViewModel.engineSpeedRadiusV2 * 20.0 / 110.0;
                    lightIndicatorBackgroundV2.Height = m_ViewModel.engineSpeedRadiusV2 * 26.0 / 110.0;

                    lightIndicatorLampV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 136.5 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 30.0 / 110.0, 0, 0);
                    lightIndicatorLampV2.Width = m_ViewModel.engineSpeedRadiusV2 * 20.0 / 110.0;
                    lightIndicatorLampV2.Height = m_ViewModel.engineSpeedRadiusV2 * 26.0 / 110.0;

                    // Acceleration and brake bars use the first video's positions and sizes.
                    AccelerationBarV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 77.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 85.8 / 110.0, 0, 0);
                    AccelerationBarV2.Width = m_ViewModel.engineSpeedRadiusV2 * 60.0 / 110.0;
                    AccelerationBarV2.Height = m_ViewModel.engineSpeedRadiusV2 * (14.0 / 110.0);
                    AccelerationBarValueV2.Height = m_ViewModel.engineSpeedRadiusV2 * 21.0 / 110.0;
                    AccelerationBarValueV2.Width = m_ViewModel.engineSpeedRadiusV2 * 60.0 / 110.0;
                    AccelerationBarValueV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 89.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 84.0 / 110.0, 0, 0);
                    AccelerationBarValueV2.FontSize = AccelerationBarValueV2.Height * 11.0 / 21.0;

                    BrakeBarV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 33.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 101.2 / 110.0, 0, 0);
                    BrakeBarV2.Width = m_ViewModel.engineSpeedRadiusV2 * 60.0 / 110.0;
                    BrakeBarV2.Height = m_ViewModel.engineSpeedRadiusV2 * (14.0 / 110.0);
                    BrakeBarValueV2.Height = m_ViewModel.engineSpeedRadiusV2 * 21.0 / 110.0;
                    BrakeBarValueV2.Width = m_ViewModel.engineSpeedRadiusV2 * 63.0 / 110.0;
                    BrakeBarValueV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 42.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 99.0 / 110.0, 0, 0);
                    // Uses the acceleration label's height, which equals the brake label's, so
                    // both get one font size.
                    BrakeBarValueV2.FontSize = AccelerationBarValueV2.Height * 11.0 / 21.0;

                    // Speed box at (93, 57.75), 63×26 at radius 110, with the same padding rule as
                    // the first video.
                    speedValueV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 93.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 57.75 / 110.0, 0, 0);
                    speedValueV2.Height = m_ViewModel.engineSpeedRadiusV2 * 26.0 / 110.0;
                    speedValueV2.Width = m_ViewModel.engineSpeedRadiusV2 * 63.0 / 110.0;
                    speedValueV2.FontSize = speedValueV2.Height * 0.43;
                    speedValueV2.Padding = new Thickness(speedValueV2.Width / 26 * 5, speedValueV2.Height / 39 * 6, 0, 0);

                    speedBackgroundV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 93.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 57.75 / 110.0, 0, 0);
                    speedBackgroundV2.Height = m_ViewModel.engineSpeedRadiusV2 * 26.0 / 110.0;
                    speedBackgroundV2.Width = m_ViewModel.engineSpeedRadiusV2 * 63.0 / 110.0;

                    // Gear box at (107, 30), 30×26 at radius 110.
                    GearNumberV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 107.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 30.0 / 110.0, 0, 0);
                    GearNumberV2.Width = m_ViewModel.engineSpeedRadiusV2 * 30.0 / 110.0;
                    GearNumberV2.Height = m_ViewModel.engineSpeedRadiusV2 * 26.0 / 110.0;
                    GearNumberV2.FontSize = GearNumberV2.Height * 13.0 / 26.0;
                    GearNumberV2.Padding = new Thickness(GearNumberV2.Width / 20 * 7, GearNumberV2.Height / 39 * 6, 0, 0);

                    GearBackgroundV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 107.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 30.0 / 110.0, 0, 0);
                    GearBackgroundV2.Width = m_ViewModel.engineSpeedRadiusV2 * 30.0 / 110.0;
                    GearBackgroundV2.Height = m_ViewModel.engineSpeedRadiusV2 * 26.0 / 110.0;

                    // Readout background and the two value texts, placed like the first video's.
                    AxyBackgroundV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 91.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 3.0 / 110.0, 0, 0);
                    AxyBackgroundV2.Width = m_ViewModel.engineSpeedRadiusV2 * 49.0 / 110.0;
                    AxyBackgroundV2.Height = m_ViewModel.engineSpeedRadiusV2 * 26.0 / 110.0;

                    axNumericalV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 98.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 3.0 / 110.0, 0, 0);
                    axNumericalV2.Height = m_ViewModel.engineSpeedRadiusV2 * 12.0 / 110.0;
                    axNumericalV2.FontSize = axNumericalV2.Height * 9.0 / 12.0;

                    ayNumericalV2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 104.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 15.0 / 110.0, 0, 0);
                    ayNumericalV2.Height = m_ViewModel.engineSpeedRadiusV2 * 12.0 / 110.0;
                    ayNumericalV2.FontSize = ayNumericalV2.Height * 9.0 / 12.0;

                    // G factor label from the second video's G radius.
                    gFactor1.Height = m_ViewModel.GSensorRadius1 * 2 / 6;
                    gFactor1.FontSize = gFactor1.Height * 4 / 6;
                }


                // Uses the same DisplayEngineSpeed flag as the first video, with the second
                // video's maximum.
                if (m_ViewModel.DisplayEngineSpeed)
                {
                    // Max 5 for the second video: even slots show 1–5, as for the first.
                    if (m_ViewModel.MaxEngineSpeedVideo2 == 5)
                    {
                        ESpeedScale1V2.Visibility = Visibility.Hidden;
                        ESpeedScale3V2.Visibility = Visibility.Hidden;
                        ESpeedScale5V2.Visibility = Visibility.Hidden;
                        ESpeedScale7V2.Visibility = Visibility.Hidden;
                        ESpeedScale9V2.Visibility = Visibility.Hidden;
                        ESpeedScale2V2.Visibility = Visibility.Visible;
                        ESpeedScale4V2.Visibility = Visibility.Visible;
                        ESpeedScale6V2.Visibility = Visibility.Visible;
                        ESpeedScale8V2.Visibility = Visibility.Visible;
                        ESpeedScale10V2.Visibility = Visibility.Visible;

                        ESpeedScale2V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 9.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 67.0 / 110.0, 0, 0);
                        ESpeedScale2V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.FontSize = ESpeedScale2V2.Height * 8.0 / 13.0;
                        ESpeedScale2V2.Content = "1";

                        ESpeedScale4V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 10.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 27.0 / 110.0, 0, 0);
                        ESpeedScale4V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.FontSize = ESpeedScale4V2.Height * 8.0 / 13.0;
                        ESpeedScale4V2.Content = "2";

                        ESpeedScale6V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 42.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 2.00 / 110.0, 0, 0);
                        ESpeedScale6V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.FontSize = ESpeedScale6V2.Height * 8.0 / 13.0;
                        ESpeedScale6V2.Content = "3";

                        ESpeedScale8V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 82.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 10.0 / 110.0, 0, 0);
                        ESpeedScale8V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale8V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale8V2.FontSize = ESpeedScale8V2.Height * 8.0 / 13.0;
                        ESpeedScale8V2.Content = "4";

                        ESpeedScale10V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 45.0 / 110.0, 0, 0);
                        ESpeedScale10V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale10V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale10V2.FontSize = ESpeedScale10V2.Height * 8.0 / 13.0;
                        ESpeedScale10V2.Content = "5";
                    }
                    else if (m_ViewModel.MaxEngineSpeedVideo2 == 7)
                    {
                        // Max 7: slots 1–7 visible, 8–10 hidden.
                        ESpeedScale8V2.Visibility = Visibility.Hidden;
                        ESpeedScale9V2.Visibility = Visibility.Hidden;
                        ESpeedScale10V2.Visibility = Visibility.Hidden;
                        ESpeedScale1V2.Visibility = Visibility.Visible;
                        ESpeedScale2V2.Visibility = Visibility.Visible;
                        ESpeedScale3V2.Visibility = Visibility.Visible;
                        ESpeedScale4V2.Visibility = Visibility.Visible;
                        ESpeedScale5V2.Visibility = Visibility.Visible;
                        ESpeedScale6V2.Visibility = Visibility.Visible;
                        ESpeedScale7V2.Visibility = Visibility.Visible;


                        ESpeedScale1V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 14.3 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 77.0 / 110.0, 0, 0);
                        ESpeedScale1V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale1V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale1V2.FontSize = ESpeedScale1V2.Height * 8.0 / 13.0;
                        ESpeedScale1V2.Content = "1";

                        ESpeedScale2V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 0.05, m_ViewModel.engineSpeedRadiusV2 * 0.45, 0, 0);
                        ESpeedScale2V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.FontSize = ESpeedScale2V2.Height * 8.0 / 13.0;
                        ESpeedScale2V2.Content = "2";

                        ESpeedScale3V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 0.12, m_ViewModel.engineSpeedRadiusV2 * 0.21, 0, 0);
                        ESpeedScale3V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale3V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale3V2.FontSize = ESpeedScale3V2.Height * 8.0 / 13.0;
                        ESpeedScale3V2.Content = "3";

                        ESpeedScale4V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 0.33, m_ViewModel.engineSpeedRadiusV2 * 0.04, 0, 0);
                        ESpeedScale4V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.FontSize = ESpeedScale4V2.Height * 8.0 / 13.0;
                        ESpeedScale4V2.Content = "4";

                        ESpeedScale5V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 0.598, m_ViewModel.engineSpeedRadiusV2 * 0.02, 0, 0);
                        ESpeedScale5V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale5V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale5V2.FontSize = ESpeedScale5V2.Height * 8.0 / 13.0;
                        ESpeedScale5V2.Content = "5";

                        ESpeedScale6V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 0.81, m_ViewModel.engineSpeedRadiusV2 * 0.16, 0, 0);
                        ESpeedScale6V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.FontSize = ESpeedScale6V2.Height * 8.0 / 13.0;
                        ESpeedScale6V2.Content = "6";

                        ESpeedScale7V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 45.0 / 110.0, 0, 0);
                        ESpeedScale7V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale7V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale7V2.FontSize = ESpeedScale7V2.Height * 8.0 / 13.0;
                        ESpeedScale7V2.Content = "7";

                    }
                    else if (m_ViewModel.MaxEngineSpeedVideo2 == 10)
                    {
                        // Max 10: all ten slots, numbered 1–10.
                        ESpeedScale1V2.Visibility = Visibility.Visible;
                        ESpeedScale2V2.Visibility = Visibility.Visible;
                        ESpeedScale3V2.Visibility = Visibility.Visible;
                        ESpeedScale4V2.Visibility = Visibility.Visible;
                        ESpeedScale5V2.Visibility = Visibility.Visible;
                        ESpeedScale6V2.Visibility = Visibility.Visible;
                        ESpeedScale7V2.Visibility = Visibility.Visible;
                        ESpeedScale8V2.Visibility = Visibility.Visible;
                        ESpeedScale9V2.Visibility = Visibility.Visible;
                        ESpeedScale10V2.Visibility = Visibility.Visible;

                        ESpeedScale1V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 20.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 84.0 / 110.0, 0, 0);
                        ESpeedScale1V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale1V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale1V2.FontSize = ESpeedScale1V2.Height * 8.0 / 13.0;
                        ESpeedScale1V2.Content = "1";

                        ESpeedScale2V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 9.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 67.0 / 110.0, 0, 0);
                        ESpeedScale2V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.FontSize = ESpeedScale2V2.Height * 8.0 / 13.0;
                        ESpeedScale2V2.Content = "2";

                        ESpeedScale3V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 6.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 47.0 / 110.0, 0, 0);
                        ESpeedScale3V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale3V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale3V2.FontSize = ESpeedScale3V2.Height * 8.0 / 13.0;
                        ESpeedScale3V2.Content = "3";

                        ESpeedScale4V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 10.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 27.0 / 110.0, 0, 0);
                        ESpeedScale4V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.FontSize = ESpeedScale4V2.Height * 8.0 / 13.0;
                        ESpeedScale4V2.Content = "4";

                        ESpeedScale5V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 23.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 11.0 / 110.0, 0, 0);
                        ESpeedScale5V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale5V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale5V2.FontSize = ESpeedScale5V2.Height * 8.0 / 13.0;
                        ESpeedScale5V2.Content = "5";

                        ESpeedScale6V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 42.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 2.00 / 110.0, 0, 0);
                        ESpeedScale6V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.FontSize = ESpeedScale6V2.Height * 8.0 / 13.0;
                        ESpeedScale6V2.Content = "6";

                        ESpeedScale7V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 64.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 2.00 / 110.0, 0, 0);
                        ESpeedScale7V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale7V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale7V2.FontSize = ESpeedScale7V2.Height * 8.0 / 13.0;
                        ESpeedScale7V2.Content = "7";

                        ESpeedScale8V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 82.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 10.0 / 110.0, 0, 0);
                        ESpeedScale8V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale8V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale8V2.FontSize = ESpeedScale8V2.Height * 8.0 / 13.0;
                        ESpeedScale8V2.Content = "8";

                        ESpeedScale9V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 95.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 25.0 / 110.0, 0, 0);
                        ESpeedScale9V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale9V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale9V2.FontSize = ESpeedScale9V2.Height * 8.0 / 13.0;
                        ESpeedScale9V2.Content = "9";

                        ESpeedScale10V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 45.0 / 110.0, 0, 0);
                        ESpeedScale10V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale10V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale10V2.FontSize = ESpeedScale10V2.Height * 8.0 / 13.0;
                        ESpeedScale10V2.Content = "10";
                    }
                    else if (m_ViewModel.MaxEngineSpeedVideo2 == 15)
                    {
                        // Max 15: even slots show 3–15 in steps of 3.
                        ESpeedScale1V2.Visibility = Visibility.Hidden;
                        ESpeedScale3V2.Visibility = Visibility.Hidden;
                        ESpeedScale5V2.Visibility = Visibility.Hidden;
                        ESpeedScale7V2.Visibility = Visibility.Hidden;
                        ESpeedScale9V2.Visibility = Visibility.Hidden;
                        ESpeedScale2V2.Visibility = Visibility.Visible;
                        ESpeedScale4V2.Visibility = Visibility.Visible;
                        ESpeedScale6V2.Visibility = Visibility.Visible;
                        ESpeedScale8V2.Visibility = Visibility.Visible;
                        ESpeedScale10V2.Visibility = Visibility.Visible;

                        ESpeedScale2V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 9.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 67.0 / 110.0, 0, 0);
                        ESpeedScale2V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.FontSize = ESpeedScale2V2.Height * 8.0 / 13.0;
                        ESpeedScale2V2.Content = "3";

                        ESpeedScale4V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 10.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 27.0 / 110.0, 0, 0);
                        ESpeedScale4V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.FontSize = ESpeedScale4V2.Height * 8.0 / 13.0;
                        ESpeedScale4V2.Content = "6";

                        ESpeedScale6V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 42.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 2.00 / 110.0, 0, 0);
                        ESpeedScale6V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.FontSize = ESpeedScale6V2.Height * 8.0 / 13.0;
                        ESpeedScale6V2.Content = "9";

                        ESpeedScale8V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 0.73, m_ViewModel.engineSpeedRadiusV2 * 9.90 / 110.0, 0, 0);
                        ESpeedScale8V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale8V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale8V2.FontSize = ESpeedScale8V2.Height * 8.0 / 13.0;
                        ESpeedScale8V2.Content = "12";

                        ESpeedScale10V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 45.0 / 110.0, 0, 0);
                        ESpeedScale10V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale10V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale10V2.FontSize = ESpeedScale10V2.Height * 8.0 / 13.0;
                        ESpeedScale10V2.Content = "15";
                    }
                    else if (m_ViewModel.MaxEngineSpeedVideo2 == 21)
                    {
                        // Max 21: slots 1–7 show 3–21; slots 8–10 hidden.
                        ESpeedScale1V2.Visibility = Visibility.Visible;
                        ESpeedScale3V2.Visibility = Visibility.Visible;
                        ESpeedScale5V2.Visibility = Visibility.Visible;
                        ESpeedScale7V2.Visibility = Visibility.Visible;
                        ESpeedScale9V2.Visibility = Visibility.Hidden;
                        ESpeedScale2V2.Visibility = Visibility.Visible;
                        ESpeedScale4V2.Visibility = Visibility.Visible;
                        ESpeedScale6V2.Visibility = Visibility.Visible;
                        ESpeedScale8V2.Visibility = Visibility.Hidden;
                        ESpeedScale10V2.Visibility = Visibility.Hidden;

                        ESpeedScale1V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 15.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 77.0 / 110.0, 0, 0);
                        ESpeedScale1V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale1V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale1V2.FontSize = ESpeedScale1V2.Height * 8.0 / 13.0;
                        ESpeedScale1V2.Content = "3";

                        ESpeedScale2V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 6.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 49.5 / 110.0, 0, 0);
                        ESpeedScale2V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.FontSize = ESpeedScale2V2.Height * 8.0 / 13.0;
                        ESpeedScale2V2.Content = "6";

                        ESpeedScale3V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 14.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 22.0 / 110.0, 0, 0);
                        ESpeedScale3V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale3V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale3V2.FontSize = ESpeedScale3V2.Height * 8.0 / 13.0;
                        ESpeedScale3V2.Content = "9";

                        ESpeedScale4V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 34.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 3.00 / 110.0, 0, 0);
                        ESpeedScale4V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.FontSize = ESpeedScale4V2.Height * 8.0 / 13.0;
                        ESpeedScale4V2.Content = "12";

                        ESpeedScale5V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 63.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 2.0 / 110.0, 0, 0);
                        ESpeedScale5V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale5V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale5V2.FontSize = ESpeedScale5V2.Height * 8.0 / 13.0;
                        ESpeedScale5V2.Content = "15";

                        ESpeedScale6V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 89.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 17.0 / 110.0, 0, 0);
                        ESpeedScale6V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.FontSize = ESpeedScale6V2.Height * 8.0 / 13.0;
                        ESpeedScale6V2.Content = "18";

                        ESpeedScale7V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 45.0 / 110.0, 0, 0);
                        ESpeedScale7V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale7V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale7V2.FontSize = ESpeedScale7V2.Height * 8.0 / 13.0;
                        ESpeedScale7V2.Content = "21";
                    }
                    else if (m_ViewModel.MaxEngineSpeedVideo2 == 30)
                    {
                        // Max 30: all slots show 3–30, with the same fixed pixel nudges as the
                        // first video.
                        ESpeedScale1V2.Visibility = Visibility.Visible;
                        ESpeedScale2V2.Visibility = Visibility.Visible;
                        ESpeedScale3V2.Visibility = Visibility.Visible;
                        ESpeedScale4V2.Visibility = Visibility.Visible;
                        ESpeedScale5V2.Visibility = Visibility.Visible;
                        ESpeedScale6V2.Visibility = Visibility.Visible;
                        ESpeedScale7V2.Visibility = Visibility.Visible;
                        ESpeedScale8V2.Visibility = Visibility.Visible;
                        ESpeedScale9V2.Visibility = Visibility.Visible;
                        ESpeedScale10V2.Visibility = Visibility.Visible;

                        ESpeedScale1V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 20.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 84.0 / 110.0, 0, 0);
                        ESpeedScale1V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale1V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale1V2.FontSize = ESpeedScale1V2.Height * 8.0 / 13.0;
                        ESpeedScale1V2.Content = "3";

                        ESpeedScale2V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 9.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 67.0 / 110.0, 0, 0);
                        ESpeedScale2V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale2V2.FontSize = ESpeedScale2V2.Height * 8.0 / 13.0;
                        ESpeedScale2V2.Content = "6";

                        ESpeedScale3V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 6.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 47.0 / 110.0, 0, 0);
                        ESpeedScale3V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale3V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale3V2.FontSize = ESpeedScale3V2.Height * 8.0 / 13.0;
                        ESpeedScale3V2.Content = "9";

                        ESpeedScale4V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 10.0 / 110.0 - 4, m_ViewModel.engineSpeedRadiusV2 * 27.0 / 110.0 + 2, 0, 0);
                        ESpeedScale4V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale4V2.FontSize = ESpeedScale4V2.Height * 8.0 / 13.0;
                        ESpeedScale4V2.Content = "12";

                        ESpeedScale5V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 23.0 / 110.0 - 4, m_ViewModel.engineSpeedRadiusV2 * 11.0 / 110.0 + 1, 0, 0);
                        ESpeedScale5V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale5V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale5V2.FontSize = ESpeedScale5V2.Height * 8.0 / 13.0;
                        ESpeedScale5V2.Content = "15";

                        ESpeedScale6V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 42.0 / 110.0 - 5, m_ViewModel.engineSpeedRadiusV2 * 2.00 / 110.0, 0, 0);
                        ESpeedScale6V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale6V2.FontSize = ESpeedScale6V2.Height * 8.0 / 13.0;
                        ESpeedScale6V2.Content = "18";

                        ESpeedScale7V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 64.0 / 110.0 - 5, m_ViewModel.engineSpeedRadiusV2 * 2.00 / 110.0, 0, 0);
                        ESpeedScale7V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale7V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale7V2.FontSize = ESpeedScale7V2.Height * 8.0 / 13.0;
                        ESpeedScale7V2.Content = "21";

                        ESpeedScale8V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 82.0 / 110.0 - 5, m_ViewModel.engineSpeedRadiusV2 * 10.0 /110.0 - 1, 0, 0);
                        ESpeedScale8V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale8V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale8V2.FontSize = ESpeedScale8V2.Height * 8.0 / 13.0;
                        ESpeedScale8V2.Content = "24";

                        ESpeedScale9V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 95.0 / 110.0 - 2, m_ViewModel.engineSpeedRadiusV2 * 25.0 / 110.0, 0, 0);
                        ESpeedScale9V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale9V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale9V2.FontSize = ESpeedScale9V2.Height * 8.0 / 13.0;
                        ESpeedScale9V2.Content = "27";

                        ESpeedScale10V2.Margin = new Thickness(m_ViewModel.engineSpeedRadiusV2 * 100.0 / 110.0, m_ViewModel.engineSpeedRadiusV2 * 45.0 / 110.0, 0, 0);
                        ESpeedScale10V2.Height = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale10V2.Width = m_ViewModel.engineSpeedRadiusV2 * 13.0 / 110.0;
                        ESpeedScale10V2.FontSize = ESpeedScale10V2.Height * 8.0 / 13.0;
                        ESpeedScale10V2.Content = "30";
                    }
                }
            }
            catch (Exception ex)
            {
                if (isDebug) MessageBox.Show("Error in  SetEngineGaugePositionVideo2 : \n"+ex.Message);
            }

        }

        /// <summary>
        /// Sets the window height from its width and the first video's aspect ratio, adding 30 px
        /// per shown video to the video height, the same 30 px ScreenCollapse gives each progress
        /// row. Single: a 1920×1080 video at width 800 gives ratio 1920/1110 ≈ 1.73 and height ≈
        /// 462. Twin: ratio 1920/2220 ≈ 0.865 and height ≈ 925. The arguments are ignored, so
        /// callers may pass nulls.
        /// </summary>
        private void aspectFromWitdth_Click(object sender, RoutedEventArgs e)
        {
            if (!m_ViewModel.TwinVideoMode)
                setWindowHeight(Width, ((double)mediaPRINOVIO.NaturalVideoWidth / ((double)mediaPRINOVIO.NaturalVideoHeight + 30.0)));
            else
                setWindowHeight(Width, (double)mediaPRINOVIO.NaturalVideoWidth / ((double)2 * (double)mediaPRINOVIO.NaturalVideoHeight + 60.0));
            
        }

        /// <summary>
        /// Inverse of aspectFromWitdth_Click: width = height × the same ratio, e.g. height 462.5
        /// with a 1920×1080 video gives width ≈ 800.
        /// </summary>
        private void aspectFromHeight_Click(object sender, RoutedEventArgs e)
        {
            if (!m_ViewModel.TwinVideoMode)
                setWindowWidth(Height, ((double)mediaPRINOVIO.NaturalVideoWidth / ((double)mediaPRINOVIO.NaturalVideoHeight + 30.0)));
            else
                setWindowWidth(Height, (double)mediaPRINOVIO.NaturalVideoWidth / ((double)2 * (double)mediaPRINOVIO.NaturalVideoHeight + 60.0));
          
        }

        // Set Data (Speed,Lap number... etc)
        // Config member
        public void config()
        {
            // Sets start-up defaults on the view model: folders, background image, font colors, a
            // maximum engine speed of 10 per video, redline strings, overlay positions and G
            // scales. It then passes LogPath to setLogManager and reapplies grid placement.
            m_ViewModel.VideoPath = @"C:\IxteNia\TKSVRacing\Data\";
            m_ViewModel.LogPath = @"C:\IxteNia\TKSVRacing\QuadaDor\Log\";

            m_ViewModel.IconBackGround = "/QuadaDor;component/Img/IXTENIAID1.jpg";
            bool check = File.Exists(m_ViewModel.IconBackGround);
            // IconBackGround ends up as the AbsolutePath of this pack URI, the path part after the
            // authority, beginning with '/Img/'.
            Uri uri = new Uri("pack://application:,,,/Img/IXTENIAID1.jpg");
            m_ViewModel.IconBackGround = uri.AbsolutePath;

            // Default overlay font color, the same one setFontcolor uses for "default".
            m_ViewModel.FontColorV1 = "#FF4DCEFF";
            m_ViewModel.FontColorV2 = "#FF4DCEFF";
            // Both maxima start at 10, so the max-10 label layout and the 10-segment scale apply
            // until setEnginespeedMax changes them.
            m_ViewModel.MaxEngineSpeedVideo1 = 10;
            m_ViewModel.MaxEngineSpeedVideo2 = 10;
            // Redline of 9500 scaled the way setRedline does: 9500 × 19.3 / 10 × 0.001 = 18.335,
            // which takes the two-digit branch and yields "18.335".
            double redlineval = 9500;
            redlineval = redlineval * 19.300 / m_ViewModel.MaxEngineSpeedVideo1 * 0.001;
            // The string is rebuilt with '.' as separator: one integer digit below 10, two
            // otherwise, so the last branch expects values below 100.
            if (redlineval < 10 && redlineval > 0)
                m_ViewModel.RedLineValueV1 = redlineval.ToString().Substring(0, 1) + "." + redlineval.ToString().Substring(2);
            else if (redlineval == 0)
                m_ViewModel.RedLineValueV1 = "0,100";
            else
                m_ViewModel.RedLineValueV1 = redlineval.ToString().Substring(0, 2) + "." + redlineval.ToString().Substring(3);

            double redlineval2 = 9500;

            // Second video's redline from the same 9500 and its own maximum; with both maxima at
            // 10 the two strings match.
            redlineval2 = redlineval2 * 19.300 / m_ViewModel.MaxEngineSpeedVideo2 * 0.001;
            if (redlineval2 < 10 && redlineval2 > 0)
                m_ViewModel.RedLineValueV2 = redlineval2.ToString().Substring(0, 1) + "." + redlineval2.ToString().Substring(2);
            else if (redlineval2 == 0)
                m_ViewModel.RedLineValueV2 = "0,100";
            else
                m_ViewModel.RedLineValueV2 = redlineval2.ToString().Substring(0, 2) + "." + redlineval2.ToString().Substring(3);


            // Both speed gauges start top-left and both lap infos top-middle; the setGaugesInGrid
            // call at the end applies these.
            m_ViewModel.SpeedGaugeSystemPositionV1 = "TopLeft";
            m_ViewModel.SpeedGaugeSystemPositionV2 = "TopLeft";
            m_ViewModel.LapNumPositionVideo1 = "TopMiddle";
            m_ViewModel.LapNumPositionVideo2 = "TopMiddle";
            // G scale 2: in setActualG a reading of 2 then reaches two thirds of the G circle
            // radius.
            m_ViewModel.GSensorScaleVideo1 = 2;
            m_ViewModel.GSensorScaleVideo2 = 2;
            m_ViewModel.LightIndicatorColor = "Transparent";
            m_ViewModel.LightIndicatorColor1 = "Transparent";
            // LogPath is assigned at the top, so it is set by the time it is passed here.
            m_ViewModel.setLogManager(m_ViewModel.LogPath);
            setGaugesInGrid();
        
        }

        //Show - Hide gauges
        public void SetGauges(int player, bool value)
        {
            // Shows or hides every overlay element at once. Player 0 sets the first video and, in
            // twin mode, the second, laying each out again; player 1 sets only the first without a
            // new layout; player 2 acts only in twin mode. Other numbers do nothing.
            switch(player)
            {
                case 0:
                    m_ViewModel.DisplayLapInfo = value;
                    m_ViewModel.DisplayAx = value;
                    m_ViewModel.DisplayAy = value;
                    m_ViewModel.DisplayBrakePressure = value;
                    m_ViewModel.DisplayGearNum = value;
                    m_ViewModel.DisplayLightIndicator = value;
                    m_ViewModel.DisplayVehiculeSpeed = value;
                    m_ViewModel.DisplayAccelPedal = value;
                    m_ViewModel.DisplayEngineSpeed = value;


                    // Layout runs again so newly shown elements get sizes for the current canvas.
                    SetEngineSpeedGaugeMediaPosition();

                    if (m_ViewModel.TwinVideoMode)
                    {
                        m_ViewModel.DisplayLapInfo1 = value;
                        m_ViewModel.DisplayAx1 = value;
                        m_ViewModel.DisplayAy1 = value;
                        m_ViewModel.DisplayBrakePressure1 = value;
                        m_ViewModel.DisplayGearNum1 = value;
                        m_ViewModel.DisplayLightIndicator1 = value;
                        m_ViewModel.DisplayVehiculeSpeed1 = value;
                        m_ViewModel.DisplayAccelPedal1 = value;
                        m_ViewModel.DisplayEngineSpeed1 = value;

                        SetEngineSpeedGaugePositionVideo2();
                    }
                    break;
                case 1:
                    // Player 1 changes flags only; the overlay is laid out again on the next
                    // render or canvas size change.
                    m_ViewModel.DisplayLapInfo = value;
                    m_ViewModel.DisplayAx = value;
                    m_ViewModel.DisplayAy = value;
                    m_ViewModel.DisplayBrakePressure = value;
                    m_ViewModel.DisplayGearNum = value;
                    m_ViewModel.DisplayLightIndicator = value;
                    m_ViewModel.DisplayVehiculeSpeed = value;
                    m_ViewModel.DisplayAccelPedal = value;
                    m_ViewModel.DisplayEngineSpeed = value;

                    break;
                case 2:
                    // Player 2 needs twin mode; without it nothing changes.
                    if (m_ViewModel.TwinVideoMode)
                    {
                        m_ViewModel.DisplayLapInfo1 = value;
                        m_ViewModel.DisplayAx1 = value;
                        m_ViewModel.DisplayAy1 = value;
                        m_ViewModel.DisplayBrakePressure1 = value;
                        m_ViewModel.DisplayGearNum1 = value;
                        m_ViewModel.DisplayLightIndicator1 = value;
                        m_ViewModel.DisplayVehiculeSpeed1 = value;
                        m_ViewModel.DisplayAccelPedal1 = value;
                        m_ViewModel.DisplayEngineSpeed1 = value;
                        SetEngineSpeedGaugePositionVideo2();
                    }
                    break;
            }

        }
        // Player Commands
        public void play(int player)
        {
            // Starts playback directly on the media elements; 0 starts both one after the other,
            // other numbers do nothing.
            if(player == 1)
                mediaPRINOVIO.Play();
            else if (player == 2)
                mediaPRINOVIO1.Play();
            else if(player == 0)
            {
                mediaPRINOVIO.Play();
                mediaPRINOVIO1.Play();
            }
        }

        /// <summary>
        /// Switches between one and two stacked videos. The view model flag is set first because
        /// SetGauges and aspectFromWitdth_Click read TwinVideoMode to pick the gauges to change and
        /// the one- or two-video aspect ratio.
        /// </summary>
        public void SetTwinVideoMode(bool value)
        {
            try
            {
                m_ViewModel.TwinVideoMode = value;
                if (!value)
                {

                    // Single mode: first row shown, second row hidden, then the height recomputed
                    // for one video.
                    ScreenCollapse(1, false);
                    ScreenCollapse(2, true);
                    SetGauges(2, false);
                    // The handler ignores its arguments, so nulls are passed.
                    aspectFromWitdth_Click(null, null);
                }
                else
                {

            
                    // Twin mode: both rows shown and every gauge on both videos turned on before
                    // resizing for two videos.
                    ScreenCollapse(1, false);
                    ScreenCollapse(2, false);
                    SetGauges(0, true);
                    aspectFromWitdth_Click(null, null);

                }
            }
            catch (Exception)
            {
                if (isDebug) MessageBox.Show("Error in SetTwinVideoMode");
            }
        }


        /// <summary>
        /// async void: the call returns at the first await, so callers such as open go on without
        /// waiting for the pause to finish, and exceptions from Pause never reach them.
        /// </summary>
        public async void pause(int player)
        {
            await m_ViewModel.Pause(player);

        }

        /// <summary>
        /// Opens media through the view model for the given player, then requests a pause. Player 0
        /// opens into the first video and copies that element's Source to the second, so both show
        /// the same file.
        /// </summary>
        public void open(int player)
        {
            try
            {
                if(player == 1)
                {
                    // The view model opens the file for the first video; the pause request follows
                    // without being awaited.
                    m_ViewModel.OpenFile(CmdTargetEnum.Video1);
                    pause(player);
                }
                else if (player == 2)
                {
                    m_ViewModel.OpenFile(CmdTargetEnum.Video2);
                    pause(player);
                }
                else if(player == 0)
                {
                    m_ViewModel.OpenFile(CmdTargetEnum.Video1);
                    pause(player);
                       
                    // Source is read right after OpenFile; the second element gets whatever Source
                    // the first holds at that moment.
                    mediaPRINOVIO1.Source = mediaPRINOVIO.Source;
                    // This pause on the second element is not awaited, unlike the ones in stop.
                    mediaPRINOVIO1.Pause();



                }
               

            }
            catch (Exception ex)
            {
                if (isDebug) MessageBox.Show("Error opening File: \n"+ex.Message);    
            }
        }

        /// <summary>
        /// Stop means seek to zero, then pause, so the element stays paused at the start. Each
        /// await lets the pause finish before the next step; with player 0 the first video is fully
        /// handled before the second.
        /// </summary>
        public async Task stop(int player)
        {
            if (player == 1)
            {
                
                m_ViewModel.seekToPosition(new TimeSpan(0));
                
                await mediaPRINOVIO.Pause();
          
            }
            else if (player == 2)
            {
                m_ViewModel.seekToPosition1(new TimeSpan(0));
               
                await mediaPRINOVIO1.Pause();  
              
            }
            else if (player == 0)
            {
               
                m_ViewModel.seekToPosition(new TimeSpan(0));
                await mediaPRINOVIO.Pause();
                m_ViewModel.seekToPosition1(new TimeSpan(0));
              
                await mediaPRINOVIO1.Pause();
         
            }
        }

        // Close everything
        public void close()
        {
            // Shuts down the view model's player, stops both time-code timers so no tick reads
            // closed media, then closes the window.
            m_ViewModel.ClosePlayer();
            m_timerUpdateTimeCodeVideo1.Stop();
            m_timerUpdateTimeCodeVideo2.Stop();
            Close();
        }


        /// <summary>
        /// Loads a path or URI string straight into the media element, without the view model, then
        /// pauses. new Uri needs an absolute path or URI; a relative string throws
        /// UriFormatException to the caller.
        /// </summary>
        public void openFile(string source, int player)
        {
            if (player == 1)
            {
                mediaPRINOVIO.Source = new Uri(source);

            
                mediaPRINOVIO.Pause();
            
            }
            else if (player == 2)
            {
                mediaPRINOVIO1.Source = new Uri(source);

             
                mediaPRINOVIO1.Pause();
             
            }
            else if (player == 0)
            {
                mediaPRINOVIO.Source = new Uri(source);
                // Read right after setting Source; while the media is not yet open, HasTimeSpan is
                // false and the remaining time shows all zeros.
                double totalseconds = mediaPRINOVIO.NaturalDuration.HasTimeSpan ? mediaPRINOVIO.NaturalDuration.TimeSpan.TotalSeconds : 0;
             
                if (!mediaPRINOVIO.NaturalDuration.HasTimeSpan)
                {
                    m_ViewModel.RemainingTime = "00:00:00:00:00";
                }
                else if (mediaPRINOVIO.NaturalDuration >= mediaPRINOVIO.Position)
                {
                    // Remaining = duration − position, in the same dd:hh:mm:ss:ff format as the
                    // timers.
                    m_ViewModel.RemainingTime = (mediaPRINOVIO.NaturalDuration.TimeSpan - mediaPRINOVIO.Position).ToString(@"dd\:hh\:mm\:ss\:ff");
                }
                else
                {
                    // Position past the duration: the remaining time shows zeros and the second
                    // element is stopped.
                    m_ViewModel.RemainingTime = "00:00:00:00:00";
                    mediaPRINOVIO1.Stop();
                }
              
                mediaPRINOVIO.Pause();
                // Blocks the calling thread for 800 ms before the second element gets the same
                // source, so the two loads do not start together; on the UI thread the window does
                // not respond during that time.
                Thread.Sleep(800);

                // The second element receives the same path, so both videos show one file.
                mediaPRINOVIO1.Source = new Uri(source);
                     
                mediaPRINOVIO1.Pause();

           
                    
            }
            


        }




        /// <summary>
        /// Seeks through the view model with pos in milliseconds, e.g. 90500 becomes 1 min 30.5 s.
        /// Player 0 seeks both videos to the same time; other numbers do nothing.
        /// </summary>
        public void seekToPosition(long pos, int player)
        {
            try
            {
                
                if (player == 1)
                {
                    m_ViewModel.seekToPosition(TimeSpan.FromMilliseconds(pos));
                    
                }
                else if (player == 2)
                {
                    m_ViewModel.seekToPosition1(TimeSpan.FromMilliseconds(pos));
                   
                }
                else if (player == 0)
                { 
                    m_ViewModel.seekToPosition(TimeSpan.FromMilliseconds(pos));
                    m_ViewModel.seekToPosition1(TimeSpan.FromMilliseconds(pos));
           
                }
                

            }
            catch(Exception ex)
            {
                if (isDebug) MessageBox.Show("Error in seekToPosition" + ex.Message);
            }
        }

        /// <summary>
        /// Maps the player number to CmdTargetEnum (1 → Video1, 2 → Video2, 0 → Both) and lets the
        /// view model step one frame forward.
        /// </summary>
        public void nextFrame(int player)
        {
            if (player == 1)
                m_ViewModel.NextFrame(CmdTargetEnum.Video1);
            else if (player == 2)
                m_ViewModel.NextFrame(CmdTargetEnum.Video2);
            else if (player == 0)
                m_ViewModel.NextFrame(CmdTargetEnum.Both);
        }

        /// <summary>
        /// Same player mapping as nextFrame, stepping one frame back.
        /// </summary>
        public void prevFrame(int player)
        {
            if (player == 1)
                m_ViewModel.PrevFrame(CmdTargetEnum.Video1);
            else if (player == 2)
                m_ViewModel.PrevFrame(CmdTargetEnum.Video2);
            else if (player == 0)
                m_ViewModel.PrevFrame(CmdTargetEnum.Both);
        }

        // Return total time in second
        public TimeSpan getTotalTime(int player)
        {
            // Returns the video's length, or −1 s as a sentinel when the length is not known yet,
            // the player is not 1 or 2 (0 included), or reading it throws. Callers must check for
            // the negative value.
            try
            {
                if (player == 1)
                {
                    if (mediaPRINOVIO.NaturalDuration.HasTimeSpan)
                    {
                        return mediaPRINOVIO.NaturalDuration.TimeSpan;
                    }
                }
                else if (player == 2)
                {
                    if (mediaPRINOVIO1.NaturalDuration.HasTimeSpan)
                    {
                        return mediaPRINOVIO1.NaturalDuration.TimeSpan;
                    }
                }
            }
            catch (Exception ex)
            {
                if (isDebug) MessageBox.Show("Error in getTotalTime:\n" + ex.Message);
            }
            return TimeSpan.FromSeconds(-1);
         }

        // Get Time (needed for get GPS Data from outside
        public TimeSpan getTime(int player)
        {
            // Current position of the chosen element, or −1 s for player numbers other than 1 and
            // 2 or after an exception.
            try
            {
                if (player == 1)
                {
                    return this.mediaPRINOVIO.Position;
                }
                else if (player == 2)
                {
                    return this.mediaPRINOVIO1.Position;
                }
            }
            catch (Exception ex)
            {
                if (isDebug) MessageBox.Show("Error in getTime:\n" + ex.Message);
            }
            return TimeSpan.FromSeconds(-1);
        }

        //Set Speed unit
        public void setSpeedUnit(string unit)
        {
            // Only later setSpeed calls use the new unit; texts already on the view model keep the
            // old one.
            this.speedUnit = unit;
        }
        // Set Speed
        public void setSpeed(int speed, int player)
        {
           
            // Pads the speed so numbers line up on the right: below 10 gets four spaces, 10–99
            // two, others none. With kph: 7 → "    7 kph", 42 → "  42 kph", 150 → "150 kph". A
            // negative speed fails both padding tests and gets none, e.g. "-5 kph".
            if (player == 1)
            {
                m_ViewModel.VehicleSpeed = speed.ToString();
                if (speed < 10 && speed >= 0)
                    m_ViewModel.VehicleSpeed = "    " + speed.ToString() + " " + speedUnit;
                else if (speed < 100 && speed > 0)
                    m_ViewModel.VehicleSpeed = "  " + speed.ToString() + " " + speedUnit;
                else
                    m_ViewModel.VehicleSpeed = speed.ToString() + " " + speedUnit;
            }
            else if (player == 2)
            {
                m_ViewModel.VehicleSpeedV2 = speed.ToString();
                if (speed < 10 && speed >= 0)
                    m_ViewModel.VehicleSpeedV2 = "    " + speed.ToString() + " " + speedUnit;
                else if (speed < 100 && speed > 0)
                    m_ViewModel.VehicleSpeedV2 = "  " + speed.ToString() + " " + speedUnit;
                else
                    m_ViewModel.VehicleSpeedV2 = speed.ToString() + " " + speedUnit;
            }
            else if(player == 0)
            {
                // Player 0 writes the same text to both videos.
                m_ViewModel.VehicleSpeed = speed.ToString();
                if (speed < 10 && speed >= 0)
                    m_ViewModel.VehicleSpeed = "    " + speed.ToString() + " " + speedUnit;
                else if (speed < 100 && speed > 0)
                    m_ViewModel.VehicleSpeed = "  " + speed.ToString() + " " + speedUnit;
                else
                    m_ViewModel.VehicleSpeed = speed.ToString() + " " + speedUnit;




                m_ViewModel.VehicleSpeedV2 = speed.ToString();
                if (speed < 10 && speed >= 0)
                    m_ViewModel.VehicleSpeedV2 = "    " + speed.ToString() + " " + speedUnit;
                else if (speed < 100 && speed > 0)
                    m_ViewModel.VehicleSpeedV2 = "  " + speed.ToString() + " " + speedUnit;
                else
                    m_ViewModel.VehicleSpeedV2 = speed.ToString() + " " + speedUnit;

            }
        }

        //Set Ax
        public void setAx(double ax, int player)
        {
           
            // Formats ax as an "Ax:" text with one decimal and a g unit. Whole values get ".0": 2
            // → "Ax:  2.0 g". Fractions keep one digit after the separator by slicing, without
            // rounding: 0.87 → "Ax:  0.8 g" and −0.53 → "Ax: -0.5 g", where the minus sign takes
            // one of the two spaces. The slicing expects one integer digit, that is |ax| below 10.
            if (player == 1)
            {
                
                if (ax - (int)ax == 0)
                    m_ViewModel.Ax = "Ax:  " + ax.ToString() + ".0 g";
                else if (ax < 0)
                    m_ViewModel.Ax = "Ax: " + ax.ToString().Substring(0, 2) + "." + ax.ToString().Substring(3, 1) + " g";
                else
                    m_ViewModel.Ax = "Ax:  " + ax.ToString().Substring(0, 1) + "." + ax.ToString().Substring(2, 1) + " g";
            }
            else if (player == 2)
            {
                if (ax - (int)ax == 0)
                    m_ViewModel.Ax1 = "Ax:  " + ax.ToString() + ".0 g";
                else if (ax < 0)
                    m_ViewModel.Ax1 = "Ax: " + ax.ToString().Substring(0, 2) + "." + ax.ToString().Substring(3, 1) + " g";
                else
                    m_ViewModel.Ax1 = "Ax:  " + ax.ToString().Substring(0, 1) + "." + ax.ToString().Substring(2, 1) + " g";
            }
            else if(player == 0)
            {
                if (ax - (int)ax == 0)
                    m_ViewModel.Ax = "Ax:  " + ax.ToString() + ".0 g";
                else if (ax < 0)
                    m_ViewModel.Ax = "Ax: " + ax.ToString().Substring(0, 2) + "." + ax.ToString().Substring(3, 1) + " g";
                else
                    m_ViewModel.Ax = "Ax:  " + ax.ToString().Substring(0, 1) + "." + ax.ToString().Substring(2, 1) + " g";
                // The second video gets its own text from the same value.
                if (ax - (int)ax == 0)
                    m_ViewModel.Ax1 = "Ax:  " + ax.ToString() + ".0 g";
                else if (ax < 0)
                    m_ViewModel.Ax1 = "Ax: " + ax.ToString().Substring(0, 2) + "." + ax.ToString().Substring(3) + " g";
                else
                    m_ViewModel.Ax1 = "Ax:  " + ax.ToString().Substring(0, 1) + "." + ax.ToString().Substring(2) + " g";
            }
        }

        //Set Ay
        public void setAy(double ay, int player)
        {
           
            // Same formatting as setAx with an "Ay:" label, e.g. 1.25 → "Ay:  1.2 g".
            if (player == 1)
            {
                
                if (ay - (int)ay == 0)
                    m_ViewModel.Ay = "Ay:  " + ay.ToString() + ".0 g";
                else if (ay < 0)
                    m_ViewModel.Ay = "Ay: " + ay.ToString().Substring(0, 2) + "." + ay.ToString().Substring(3, 1) + " g";
                else
                    m_ViewModel.Ay = "Ay:  " + ay.ToString().Substring(0, 1) + "." + ay.ToString().Substring(2, 1) + " g";
               
            }
            else if (player == 2)
            {
                if (ay - (int)ay == 0)
                    m_ViewModel.Ay1 = "Ay:  " + ay.ToString() + ".0 g";
                else if (ay < 0)
                    m_ViewModel.Ay1 = "Ay: " + ay.ToString().Substring(0, 2) + "." + ay.ToString().Substring(3, 1) + " g";
                else
                    m_ViewModel.Ay1 = "Ay:  " + ay.ToString().Substring(0, 1) + "." + ay.ToString().Substring(2, 1) + " g";
            }
            else if(player == 0)
            {
                if (ay - (int)ay == 0)
                    m_ViewModel.Ay = "Ay:  " + ay.ToString() + ".0 g";
                else if (ay < 0)
                    m_ViewModel.Ay = "Ay: " + ay.ToString().Substring(0, 2) + "." + ay.ToString().Substring(3, 1) + " g";
                else
                    m_ViewModel.Ay = "Ay:  " + ay.ToString().Substring(0, 1) + "." + ay.ToString().Substring(2, 1) + " g";
                if (ay - (int)ay == 0)
                    m_ViewModel.Ay1 = "Ay:  " + ay.ToString() + ".0 g";
                else if (ay < 0)
                    m_ViewModel.Ay1 = "Ay: " + ay.ToString().Substring(0, 2) + "." + ay.ToString().Substring(3) + " g";
                else
                    m_ViewModel.Ay1 = "Ay:  " + ay.ToString().Substring(0, 1) + "." + ay.ToString().Substring(2) + " g";
            }
        }

        // Set Ax and Ay (mandatory : Set Ax even Ay value is not available)
        public void setActualG(double ax, double ay,int player)
        {
            // Records one g sample for a video and moves its marker; only players 1 and 2 are
            // handled, 0 does nothing. The marker's offset from the G circle's center is value ×
            // radius × 2/3 ÷ scale, so a reading equal to the scale lands at two thirds of the
            // radius.
            try
            {
                if(player == 1)
                {
                    // Shifts an 8-row history down by one: going from 6 to 0 copies row i into row
                    // i+1 before row i is overwritten, so rows 0–6 move to 1–7, the old row 7 is
                    // dropped and the new sample goes into row 0 (column 0 ay, column 1 ax).
                    // Running upward would copy one row over all the others. The array needs at
                    // least 8 rows.
                    for (int i = 6; i >= 0; i--)
                    {
                        if (i == 0)
                        {
                            // At i = 0 the copy into row 1 happens before row 0 is overwritten,
                            // keeping the previous newest sample.
                            m_ViewModel.m_GSensorList1[i + 1, 0] = m_ViewModel.m_GSensorList1[i, 0];
                            m_ViewModel.m_GSensorList1[i + 1, 1] = m_ViewModel.m_GSensorList1[i, 1];
                            m_ViewModel.m_GSensorList1[i, 0] = ay;
                            m_ViewModel.m_GSensorList1[i, 1] = ax;
                        }
                        else
                        {
                            m_ViewModel.m_GSensorList1[i + 1, 0] = m_ViewModel.m_GSensorList1[i, 0];
                            m_ViewModel.m_GSensorList1[i + 1, 1] = m_ViewModel.m_GSensorList1[i, 1];
                        }

                    }
                    // Marker margin: with radius 60, scale 2, ay 1 and ax 0.5, left = 60 − 4 + 20
                    // = 76 and top = 60 − 4 − 10 = 46. ay moves it right and a positive ax moves
                    // it up, since top decreases.
                    m_ViewModel.actualG = new Thickness(m_ViewModel.GSensorRadius - 4 + ay * m_ViewModel.GSensorRadius * 2.0 / 3.0 / m_ViewModel.GSensorScaleVideo1, m_ViewModel.GSensorRadius - 4.0 - ax * m_ViewModel.GSensorRadius * 2.0 / 3.0 / m_ViewModel.GSensorScaleVideo1, 0, 0);
                    // connectPX and connectPY are the same point without the 4-pixel shift: 80 and
                    // 50 in the example above.
                    m_ViewModel.connectPX = m_ViewModel.GSensorRadius + ay * m_ViewModel.GSensorRadius * 2.0 / 3.0 / m_ViewModel.GSensorScaleVideo1;
                    m_ViewModel.connectPY = m_ViewModel.GSensorRadius - ax * m_ViewModel.GSensorRadius * 2.0 / 3.0 / m_ViewModel.GSensorScaleVideo1;
                    // The raw values are kept so setGSensorScale can redraw with a new scale.
                    m_ViewModel.ay = ay;
                    m_ViewModel.ax = ax;
                }
                else if (player == 2)
                {
                    for (int i = 6; i >= 0; i--)
                    {
                        if (i == 0)
                        {
                            m_ViewModel.m_GSensorList2[i + 1, 0] = m_ViewModel.m_GSensorList2[i, 0];
                            m_ViewModel.m_GSensorList2[i + 1, 1] = m_ViewModel.m_GSensorList2[i, 1];
                            m_ViewModel.m_GSensorList2[i, 0] = ay;
                            m_ViewModel.m_GSensorList2[i, 1] = ax;
                        }
                        else
                        {
                            m_ViewModel.m_GSensorList2[i + 1, 0] = m_ViewModel.m_GSensorList2[i, 0];
                            m_ViewModel.m_GSensorList2[i + 1, 1] = m_ViewModel.m_GSensorList2[i, 1];

                        }

                    }
                    // Same marker math with the second video's radius and scale.
                    m_ViewModel.actualG1 = new Thickness(m_ViewModel.GSensorRadius1 - 4 + ay * m_ViewModel.GSensorRadius1 * 2.0 / 3.0 / m_ViewModel.GSensorScaleVideo2, m_ViewModel.GSensorRadius1 - 4.0 - ax * m_ViewModel.GSensorRadius1 * 2.0 / 3.0 / m_ViewModel.GSensorScaleVideo2, 0, 0);
                    m_ViewModel.connectPX1 = m_ViewModel.GSensorRadius1 + ay * m_ViewModel.GSensorRadius1 * 2.0 / 3.0 / m_ViewModel.GSensorScaleVideo2;
                    m_ViewModel.connectPY1 = m_ViewModel.GSensorRadius1 - ax * m_ViewModel.GSensorRadius1 * 2.0 / 3.0 / m_ViewModel.GSensorScaleVideo2;
                    m_ViewModel.ay1 = ay;
                    m_ViewModel.ax1 = ax;
                }
            }
            catch(Exception ex)
            {
                if (isDebug) MessageBox.Show("Error in setActualG :\n" + ex.Message);
            }
        }

        // Set Gear Number
        public void setGearNumber(string gear, int player)
        {
            // The gear string is passed through unchanged; 0 writes it to both videos.
            if (player == 1)
            {
                m_ViewModel.GearNum = gear;
            }
            else if (player == 2)
            {
                m_ViewModel.GearNum1 = gear;
            }
            else if (player == 0)
            {
                m_ViewModel.GearNum = gear;
                m_ViewModel.GearNum1 = gear;
            }
        }

        /// <summary>
        /// Formats a pressure in bar with one decimal, padded so values line up: under 10 gets four
        /// spaces, under 100 two. Fractions are sliced, not rounded: 3.75 → "    3.7 bar", 42.5 → "
        /// 42.5 bar", 123.45 → "123.4 bar". Whole values get ".0": 5 → "    5.0 bar". From 1000 up
        /// no branch matches, so the text keeps its previous value while the number is still
        /// stored. The slicing expects a non-negative value.
        /// </summary>
        public void setBrakePressure(double pressure, int player)
        {
            if (player == 1)
            {
                if (pressure - (int)pressure != 0 && pressure < 10)
                    m_ViewModel.BrkPressureValueStr = "    " + pressure.ToString().Substring(0, 1) + "." + pressure.ToString().Substring(2, 1) + " bar";
                else if (pressure - (int)pressure != 0 && pressure < 100)
                    m_ViewModel.BrkPressureValueStr = "  " + pressure.ToString().Substring(0, 2) + "." + pressure.ToString().Substring(3, 1) + " bar";
                else if (pressure - (int)pressure != 0 && pressure < 1000)
                    m_ViewModel.BrkPressureValueStr = pressure.ToString().Substring(0, 3) + "." + pressure.ToString().Substring(4, 1) + " bar";
                else if (pressure - (int)pressure == 0 && pressure < 10)
                    m_ViewModel.BrkPressureValueStr = "    " + pressure.ToString() + ".0 bar";
                else if (pressure - (int)pressure == 0 && pressure < 100)
                    m_ViewModel.BrkPressureValueStr = "  " + pressure.ToString() + ".0 bar";
                else if (pressure - (int)pressure == 0 && pressure < 1000)
                    m_ViewModel.BrkPressureValueStr = pressure.ToString() + ".0 bar";
                m_ViewModel.BrkPressureValue = pressure;
            }
            else if (player == 2)
            {
                if (pressure - (int)pressure != 0 && pressure < 10)
                    m_ViewModel.BrkPressureValueStr1 = "    " + pressure.ToString().Substring(0, 1) + "." + pressure.ToString().Substring(2, 1) + " bar";
                else if (pressure - (int)pressure != 0 && pressure < 100)
                    m_ViewModel.BrkPressureValueStr1 = "  " + pressure.ToString().Substring(0, 2) + "." + pressure.ToString().Substring(3, 1) + " bar";
                else if (pressure - (int)pressure != 0 && pressure < 1000)
                    m_ViewModel.BrkPressureValueStr1 = pressure.ToString().Substring(0, 3) + "." + pressure.ToString().Substring(4, 1) + " bar";
                else if (pressure - (int)pressure == 0 && pressure < 10)
                    m_ViewModel.BrkPressureValueStr1 = "    " + pressure.ToString() + ".0 bar";
                else if (pressure - (int)pressure == 0 && pressure < 100)
                    m_ViewModel.BrkPressureValueStr1 = "  " + pressure.ToString() + ".0 bar";
                else if (pressure - (int)pressure == 0 && pressure < 1000)
                    m_ViewModel.BrkPressureValueStr1 = pressure.ToString() + ".0 bar";
                m_ViewModel.BrkPressureValue1 = pressure;
            }
            else if (player == 0)
            {
                if (pressure - (int)pressure != 0 && pressure < 10)
                    m_ViewModel.BrkPressureValueStr = "    " + pressure.ToString().Substring(0, 1) + "." + pressure.ToString().Substring(2, 1) + " bar";
                else if (pressure - (int)pressure != 0 && pressure < 100)
                    m_ViewModel.BrkPressureValueStr = "  " + pressure.ToString().Substring(0, 2) + "." + pressure.ToString().Substring(3, 1) + " bar";
                else if (pressure - (int)pressure != 0 && pressure < 1000)
                    m_ViewModel.BrkPressureValueStr = pressure.ToString().Substring(0, 3) + "." + pressure.ToString().Substring(4, 1) + " bar";
                else if (pressure - (int)pressure == 0 && pressure < 10)
                    m_ViewModel.BrkPressureValueStr = "    " + pressure.ToString() + ".0 bar";
                else if (pressure - (int)pressure == 0 && pressure < 100)
                    m_ViewModel.BrkPressureValueStr = "  " + pressure.ToString() + ".0 bar";
                else if (pressure - (int)pressure == 0 && pressure < 1000)
                    m_ViewModel.BrkPressureValueStr = pressure.ToString() + ".0 bar";
                m_ViewModel.BrkPressureValue = pressure;
           
                if (pressure - (int)pressure != 0 && pressure < 10)
                    m_ViewModel.BrkPressureValueStr1 = "    " + pressure.ToString().Substring(0, 1) + "." + pressure.ToString().Substring(2, 1) + " bar";
                else if (pressure - (int)pressure != 0 && pressure < 100)
                    m_ViewModel.BrkPressureValueStr1 = "  " + pressure.ToString().Substring(0, 2) + "." + pressure.ToString().Substring(3, 1) + " bar";
                else if (pressure - (int)pressure != 0 && pressure < 1000)
                    m_ViewModel.BrkPressureValueStr1 = pressure.ToString().Substring(0, 3) + "." + pressure.ToString().Substring(4, 1) + " bar";
                else if (pressure - (int)pressure == 0 && pressure < 10)
                    m_ViewModel.BrkPressureValueStr1 = "    " + pressure.ToString() + ".0 bar";
                else if (pressure - (int)pressure == 0 && pressure < 100)
                    m_ViewModel.BrkPressureValueStr1 = "  " + pressure.ToString() + ".0 bar";
                else if (pressure - (int)pressure == 0 && pressure < 1000)
                    m_ViewModel.BrkPressureValueStr1 = pressure.ToString() + ".0 bar";
                m_ViewModel.BrkPressureValue1 = pressure;
            }
        }

        /// <summary>
        /// Stores the pedal value and a padded percent text: 5 → "    5 %", 55 → "  55 %", 100 →
        /// "100 %". The player tests are separate ifs, but any number matches at most one of them.
        /// </summary>
        public void setAccelValue(int accelValue, int player)
        {
            if (player == 1)
            {
                m_ViewModel.AccelPedalValue = accelValue;

                if (accelValue < 10)
                    m_ViewModel.AccelPedalValueStr = "    " + accelValue.ToString() + " %";
                else if (accelValue < 100)
                    m_ViewModel.AccelPedalValueStr = "  " + accelValue.ToString() + " %";
                else
                    m_ViewModel.AccelPedalValueStr = accelValue.ToString() + " %";

            }
            if (player == 2)
            {
                m_ViewModel.AccelPedalValue1 = accelValue;
                if (accelValue < 10)
                    m_ViewModel.AccelPedalValueStr1 = "    " + accelValue.ToString() + " %";
                else if (accelValue < 100)
                    m_ViewModel.AccelPedalValueStr1 = "  " + accelValue.ToString() + " %";
                else
                    m_ViewModel.AccelPedalValueStr1 = accelValue.ToString() + " %";
            }
            if (player == 0)
            {
                m_ViewModel.AccelPedalValue = accelValue;

                if (accelValue < 10)
                    m_ViewModel.AccelPedalValueStr = "    " + accelValue.ToString() + " %";
                else if (accelValue < 100)
                    m_ViewModel.AccelPedalValueStr = "  " + accelValue.ToString() + " %";
                else
                    m_ViewModel.AccelPedalValueStr = accelValue.ToString() + " %";

                m_ViewModel.AccelPedalValue1 = accelValue;
                if (accelValue < 10)
                    m_ViewModel.AccelPedalValueStr1 = "    " + accelValue.ToString() + " %";
                else if (accelValue < 100)
                    m_ViewModel.AccelPedalValueStr1 = "  " + accelValue.ToString() + " %";
                else
                    m_ViewModel.AccelPedalValueStr1 = accelValue.ToString() + " %";
            }
        }

        /// <summary>
        /// The color string goes to the view model as given; config starts both at "Transparent".
        /// </summary>
        public void setLightColor(string color, int player)
        {
            if (player == 1)
            {
                m_ViewModel.LightIndicatorColor = color;
            }
            if (player == 2)
            {
                m_ViewModel.LightIndicatorColor1 = color;
            }
            if (player == 0)
            {
                m_ViewModel.LightIndicatorColor = color;
                m_ViewModel.LightIndicatorColor1 = color;
            }

        }
  
        /// <summary>
        /// Turns an engine speed into the strings for the engine speed bar. The value is divided by
        /// 1000 and scaled by 19.3 / maximum, so at the maximum it reaches 19.3, the same total the
        /// scale list in setGaugesInGrid spans. With max 10: 3000 gives about 5.79, bar "5.79,100"
        /// and line "0.0,5.69,0.1,100"; 6000 gives about 11.58 and "11.58,100". Only players 1 and
        /// 2 are handled.
        /// </summary>
        public void setEnginespeed(double espeed, int player)
        {
            double espeed_rpm = 0;
            if (player == 1)
            {
                // Divided by 1000, so the value is held in thousands like the maximum: 6000 → 6.
                m_ViewModel.EngineSpeed = (double)espeed / 1000.0;
                espeed_rpm = m_ViewModel.EngineSpeed;
                espeed_rpm = espeed_rpm * 19.300 / m_ViewModel.MaxEngineSpeedVideo1;
                // One integer digit takes the first slice; zero gets a fixed string; anything else
                // is sliced as two integer digits, which fits values from 10 up to below 100.
                if (espeed_rpm < 10 && espeed_rpm > 0)
                    m_ViewModel.EngineSpeedBarValueV1 = espeed_rpm.ToString().Substring(0, 1) + "." + espeed_rpm.ToString().Substring(2) + ",100";
                else if (espeed_rpm == 0)
                    m_ViewModel.EngineSpeedBarValueV1 = "0.0,100";
                else
                    m_ViewModel.EngineSpeedBarValueV1 = espeed_rpm.ToString().Substring(0, 2) + "." + espeed_rpm.ToString().Substring(3) + "," + 100.ToString();

                // The line list is 0.0, the value minus 0.1, 0.1, 100; its first three entries add
                // up to the value itself.
                if (espeed_rpm - 0.1 < 10 && espeed_rpm > 0)
                    m_ViewModel.EngineSpeedLineValueV1 = "0.0," + (espeed_rpm - 0.1).ToString().Substring(0, 1) + "." + (espeed_rpm - 0.1).ToString().Substring(2) + ",0.1,100";
                else if (espeed_rpm == 0)
                    m_ViewModel.EngineSpeedLineValueV1 = "0.1,100";
                else
                    m_ViewModel.EngineSpeedLineValueV1 = "0.0," + (espeed_rpm - 0.1).ToString().Substring(0, 2) + "." + (espeed_rpm - 0.1).ToString().Substring(3) + ",0.1,100";
            }
            else if (player == 2)
            {
                // Second video: same conversion against MaxEngineSpeedVideo2.
                m_ViewModel.EngineSpeed1 = (double)espeed / 1000.0;
                espeed_rpm = m_ViewModel.EngineSpeed1;
                espeed_rpm = espeed_rpm * 19.300 / m_ViewModel.MaxEngineSpeedVideo2;
                if (espeed_rpm < 10 && espeed_rpm > 0)
                    m_ViewModel.EngineSpeedBarValueV2 = espeed_rpm.ToString().Substring(0, 1) + "." + espeed_rpm.ToString().Substring(2) + ",100";
                else if (espeed_rpm == 0)
                    m_ViewModel.EngineSpeedBarValueV2 = "0.0,100";
                else
                    m_ViewModel.EngineSpeedBarValueV2 = espeed_rpm.ToString().Substring(0, 2) + "." + espeed_rpm.ToString().Substring(3) + "," + 100.ToString();

                if (espeed_rpm - 0.1 < 10 && espeed_rpm > 0)
                    m_ViewModel.EngineSpeedLineValueV2 = "0.0," + (espeed_rpm - 0.1).ToString().Substring(0, 1) + "." + (espeed_rpm - 0.1).ToString().Substring(2) + ",0.1,100";
                else if (espeed_rpm == 0)
                    m_ViewModel.EngineSpeedLineValueV2 = "0.1,100";
                else
                    m_ViewModel.EngineSpeedLineValueV2 = "0.0," + (espeed_rpm - 0.1).ToString().Substring(0, 2) + "." + (espeed_rpm - 0.1).ToString().Substring(3) + ",0.1,100";
            }
        }
        /// <summary>
        /// The lap text comes from the view model's BuildLapStr; player 0 builds it twice, once per
        /// video.
        /// </summary>
        public void setLapinfo(int number, int time, int player)
        {
            if (player == 1)
            {
                m_ViewModel.LapStr = m_ViewModel.BuildLapStr(number, time);
            }
            else if (player == 2)
            {
                m_ViewModel.LapStr1 = m_ViewModel.BuildLapStr(number, time);
            }
            else if (player == 0)
            {
                m_ViewModel.LapStr = m_ViewModel.BuildLapStr(number, time);
                m_ViewModel.LapStr1 = m_ViewModel.BuildLapStr(number, time);
            }
        }
        /// <summary>
        /// "default" maps back to the start-up color set in config; any other string passes through
        /// unchanged.
        /// </summary>
        public void setFontcolor(string color, int player)
        {
            if (color == "default")
                color = "#FF4DCEFF";
            if (player == 1)
            {
                m_ViewModel.FontColorV1 = color;
            }
            else if (player == 2)
            {
                m_ViewModel.FontColorV2 = color;
            }
            else if (player == 0)
            {
                m_ViewModel.FontColorV1 = color;
                m_ViewModel.FontColorV2 = color;
            }
        }

        /// <summary>
        /// Stores the position name, then setGaugesInGrid places both videos' gauges and lap infos
        /// again; a name it does not know leaves the gauge where it was.
        /// </summary>
        public void setSpeedgaugeposition(string position, int player)
        {
            if (player == 1)
            {
                m_ViewModel.SpeedGaugeSystemPositionV1 = position;
            
            }
            else if (player == 2)
            {
                m_ViewModel.SpeedGaugeSystemPositionV2 = position;
            }
            else if (player == 0)
            {
                m_ViewModel.SpeedGaugeSystemPositionV1 = position;
                m_ViewModel.SpeedGaugeSystemPositionV2 = position;
            }

            // Applies placement for both videos, not only the one changed.
            setGaugesInGrid();
        }
        
        /// <summary>
        /// Stores the lap info position name and applies it through setGaugesInGrid, with the same
        /// names as the speed gauge.
        /// </summary>
        public void setLapPosition(string position, int player)
        {
            if (player == 1)
            {
                m_ViewModel.LapNumPositionVideo1 = position;

            }
            else if (player == 2)
            {
                m_ViewModel.LapNumPositionVideo2 = position;
            }
            else if (player == 0)
            {
                m_ViewModel.LapNumPositionVideo1 = position;
                m_ViewModel.LapNumPositionVideo2 = position;
            }
            setGaugesInGrid();
        }

        /// <summary>
        /// Stores the offset, then seeks both players to the first element's current position,
        /// truncated to whole milliseconds, so the view model's seek runs again with the new offset
        /// already set.
        /// </summary>
        public void setOffset(long milliseconds)
        {
            m_ViewModel.VideoOffset = TimeSpan.FromMilliseconds(milliseconds);
            seekToPosition((long)m_ViewModel.currentMedia.Position.TotalMilliseconds, 0);
        }


        /// <summary>
        /// Like the display methods below, this only sets view model flags for player 1, 2 or both
        /// (0) and does not trigger a new layout; other numbers do nothing.
        /// </summary>
        public void displayEnginespeed(bool value, int player)
        {
            if (player == 1)
            {
                m_ViewModel.DisplayEngineSpeed = value;
            }
            else if (player == 2)
            {
                m_ViewModel.DisplayEngineSpeed1 = value;

            }
            else if(player == 0)
            {
                m_ViewModel.DisplayEngineSpeed = value;
                m_ViewModel.DisplayEngineSpeed1 = value;
            }
        }
        /// <summary>
        /// Vehicle speed flag, with the same player rule.
        /// </summary>
        public void displaySpeed(bool value, int player)
        {
            if (player == 1)
            {
                m_ViewModel.DisplayVehiculeSpeed = value;
            }
            else if (player == 2)
            {
                m_ViewModel.DisplayVehiculeSpeed1 = value;
            }
            else if (player == 0)
            {
                m_ViewModel.DisplayVehiculeSpeed = value;
                m_ViewModel.DisplayVehiculeSpeed1 = value;
            }
        }
        /// <summary>
        /// Flag for the ax readout, with the same player rule.
        /// </summary>
        public void displayAx(bool value, int player)
        {
            if (player == 1)
            {
                m_ViewModel.DisplayAx = value;
            }
            else if (player == 2)
            {
                m_ViewModel.DisplayAx1 = value;
            }
            else if (player == 0)
            {
                m_ViewModel.DisplayAx = value;
                m_ViewModel.DisplayAx1 = value;
            }
        }
        /// <summary>
        /// Flag for the ay readout, with the same player rule.
        /// </summary>
        public void displayAy(bool value, int player)
        {
            if (player == 1)
            {
                m_ViewModel.DisplayAy = value;
            }
            else if (player == 2)
            {
                m_ViewModel.DisplayAy1 = value;
            }
            else if (player == 0)
            {
                m_ViewModel.DisplayAy = value;
                m_ViewModel.DisplayAy1 = value;
            }
        }
        /// <summary>
        /// Brake pressure flag, with the same player rule.
        /// </summary>
        public void displayBrakePressure(bool value, int player)
        {
            if (player == 1)
            {
                m_ViewModel.DisplayBrakePressure = value;
            }
            else if (player == 2)
            {
                m_ViewModel.DisplayBrakePressure1 = value;
            }
            else if (player == 0)
            {
                m_ViewModel.DisplayBrakePressure = value;
                m_ViewModel.DisplayBrakePressure1 = value;
            }

        }
        /// <summary>
        /// Accelerator pedal flag, with the same player rule.
        /// </summary>
        public void displayAccelValue(bool value, int player)
        {
            if (player == 1)
            {
                m_ViewModel.DisplayAccelPedal = value;
            }
            else if (player == 2)
            {
                m_ViewModel.DisplayAccelPedal1 = value;
            }
            else if (player == 0)
            {
                m_ViewModel.DisplayAccelPedal = value;
                m_ViewModel.DisplayAccelPedal1 = value;
            }
        }
        /// <summary>
        /// Gear number flag, with the same player rule.
        /// </summary>
        public void displayGearnum(bool value, int player)
        {
            if (player == 1)
            {
                m_ViewModel.DisplayGearNum = value;
            }
            else if (player == 2)
            {
                m_ViewModel.DisplayGearNum1 = value;
            }
            else if (player == 0)
            {
                m_ViewModel.DisplayGearNum = value;
                m_ViewModel.DisplayGearNum1 = value;
            }
        }
        /// <summary>
        /// Light indicator flag, with the same player rule.
        /// </summary>
        public void displayLight(bool value, int player)
        {
            if (player == 1)
            {
                m_ViewModel.DisplayLightIndicator = value;
            }
            else if (player == 2)
            {
                m_ViewModel.DisplayLightIndicator1 = value;
            }
            else if (player == 0)
            {
                m_ViewModel.DisplayLightIndicator = value;
                m_ViewModel.DisplayLightIndicator1 = value;
            }
        }
        /// <summary>
        /// Lap info flag, with the same player rule.
        /// </summary>
        public void displayLapinfo(bool value, int player)
        {
            if (player == 1)
            {
                m_ViewModel.DisplayLapInfo = value;
            }
            else if (player == 2)
            {
                m_ViewModel.DisplayLapInfo1 = value;
            }
            else if (player == 0)
            {
                m_ViewModel.DisplayLapInfo = value;
                m_ViewModel.DisplayLapInfo1 = value;
            }
        }
        /// <summary>
        /// 1 and 2 select one of two component resource image paths; any other number keeps the
        /// current one.
        /// </summary>
        public void setBackground(int picture)
        {
            if (picture == 1)
                m_ViewModel.IconBackGround = "/QuadaDor;component/Img/IXTENIA.jpg";
            else if (picture == 2)
                m_ViewModel.IconBackGround = "/QuadaDor;component/Img/IXTENIAID1.jpg";
        }

        /// <summary>
        /// Converts a redline in rpm into its position string: rpm × 19.3 / maximum × 0.001, since
        /// the maximum is held in thousands. 9500 rpm with max 10 → 18.335 → "18.335"; with max 15
        /// → about 12.22. Zero gives "0,100". The raw rpm is stored so setEnginespeedMax can
        /// recompute the string for a new maximum.
        /// </summary>
        public void setRedline(double rpm, int player)
        {
            if(player == 1)
            {
                double redlineval = rpm;
                
                redlineval = redlineval * 19.300 / m_ViewModel.MaxEngineSpeedVideo1 * 0.001;
                if (redlineval < 10 && redlineval > 0)
                    m_ViewModel.RedLineValueV1 = redlineval.ToString().Substring(0, 1) + "." + redlineval.ToString().Substring(2);
                else if (redlineval == 0)
                    m_ViewModel.RedLineValueV1 = "0,100";
                else
                    m_ViewModel.RedLineValueV1 = redlineval.ToString().Substring(0, 2) + "." + redlineval.ToString().Substring(3);

                m_ViewModel.redlineRpmV1 = rpm;
            }
            else if(player == 2)
            {
                double redlineval2 = rpm;

                redlineval2 = redlineval2 * 19.300 / m_ViewModel.MaxEngineSpeedVideo2 * 0.001;
                if (redlineval2 < 10 && redlineval2 > 0)
                    m_ViewModel.RedLineValueV2 = redlineval2.ToString().Substring(0, 1) + "." + redlineval2.ToString().Substring(2);
                else if (redlineval2 == 0)
                    m_ViewModel.RedLineValueV2 = "0,100";
                else
                    m_ViewModel.RedLineValueV2 = redlineval2.ToString().Substring(0, 2) + "." + redlineval2.ToString().Substring(3);

                m_ViewModel.redlineRpmV2 = rpm;
            }
            else if( player == 0)
            {
                double redlineval = rpm;
                double redlineval2 = rpm;

                // Player 0 scales the same rpm against each video's own maximum, so the two
                // strings differ when the maxima differ.
                redlineval = redlineval * 19.300 / m_ViewModel.MaxEngineSpeedVideo1 * 0.001;
                if (redlineval < 10 && redlineval > 0)
                    m_ViewModel.RedLineValueV1 = redlineval.ToString().Substring(0, 1) + "." + redlineval.ToString().Substring(2);
                else if (redlineval == 0)
                    m_ViewModel.RedLineValueV1 = "0,100";
                else
                    m_ViewModel.RedLineValueV1 = redlineval.ToString().Substring(0, 2) + "." + redlineval.ToString().Substring(3);

               

                redlineval2 = redlineval2 * 19.300 / m_ViewModel.MaxEngineSpeedVideo2 * 0.001;
                if (redlineval2 < 10 && redlineval2 > 0)
                    m_ViewModel.RedLineValueV2 = redlineval2.ToString().Substring(0, 1) + "." + redlineval2.ToString().Substring(2);
                else if (redlineval2 == 0)
                    m_ViewModel.RedLineValueV2 = "0,100";
                else
                    m_ViewModel.RedLineValueV2 = redlineval2.ToString().Substring(0, 2) + "." + redlineval2.ToString().Substring(3);

                m_ViewModel.redlineRpmV1 = rpm;
                m_ViewModel.redlineRpmV2 = rpm;
            }

        }
        /// <summary>
        /// Takes the maximum in rpm and stores it in thousands, e.g. 10000 → 10; label layouts
        /// exist for 5, 7, 10, 15, 21 and 30. The labels are laid out again, the stored redline
        /// rescaled to the new maximum, the bar scale rebuilt, and the engine speed reset to 0 so
        /// no old value stays drawn against the new scale.
        /// </summary>
        public void setEnginespeedMax(double espmax, int player)
        {
            if (player == 1)
            {
                m_ViewModel.MaxEngineSpeedVideo1 = (double)espmax / 1000.0;
                SetEngineSpeedGaugeMediaPosition();
                setRedline(m_ViewModel.redlineRpmV1,player);
            }
            else if (player == 2)
            {
                m_ViewModel.MaxEngineSpeedVideo2 = (double)espmax / 1000.0;
                SetEngineSpeedGaugePositionVideo2();
                setRedline(m_ViewModel.redlineRpmV2, player);
            }
            else if (player == 0)
            {
                m_ViewModel.MaxEngineSpeedVideo1 = (double)espmax / 1000.0;
                m_ViewModel.MaxEngineSpeedVideo2 = (double)espmax / 1000.0;
                SetEngineSpeedGaugeMediaPosition();
                SetEngineSpeedGaugePositionVideo2();
                setRedline(m_ViewModel.redlineRpmV1, player);
                setRedline(m_ViewModel.redlineRpmV2, player);
            }
          
            setGaugesInGrid();
            setEnginespeed(0, player);
        }

        

        /// <summary>
        /// Stores the scale and redraws the marker from the last stored ax and ay. Because
        /// setActualG always shifts the history, this replay also adds that last sample to it
        /// again. Player 0 replays each video with its own last sample.
        /// </summary>
        public void setGSensorScale(int scale, int player)
        {
            if (player == 1)
            {
                m_ViewModel.GSensorScaleVideo1 = scale;
                setActualG(m_ViewModel.ax, m_ViewModel.ay, player);
            }
            else if (player == 2)
            {
                m_ViewModel.GSensorScaleVideo2 = scale;
                setActualG(m_ViewModel.ax1, m_ViewModel.ay1, player);
            }
            else if (player == 0)
            {
                m_ViewModel.GSensorScaleVideo1 = scale;
                m_ViewModel.GSensorScaleVideo2 = scale;
                setActualG(m_ViewModel.ax, m_ViewModel.ay, 1);
                setActualG(m_ViewModel.ax1, m_ViewModel.ay1, 2);
            }
        
        }

        /// <summary>
        /// Ratio is given in percent: 50 → 0.5 and the label "0.5X", 200 → 2 and "2X".
        /// </summary>
        public void setSpeedRatio(int ratio, int player)
        {
            if (player == 1)
            {
                m_ViewModel.currentMedia.SpeedRatio = ratio / 100.0;
                m_ViewModel.SpeedRatioStr = m_ViewModel.currentMedia.SpeedRatio.ToString() + "X";
            }
            else if (player == 2)
            {
                m_ViewModel.currentMedia1.SpeedRatio = ratio / 100.0;
                m_ViewModel.SpeedRatioStr1 = m_ViewModel.currentMedia1.SpeedRatio.ToString() + "X";
            }
            else if (player == 0)
            {
                m_ViewModel.currentMedia.SpeedRatio = ratio / 100.0;
                m_ViewModel.SpeedRatioStr = m_ViewModel.currentMedia.SpeedRatio.ToString() + "X";
                m_ViewModel.currentMedia1.SpeedRatio = ratio / 100.0;
                m_ViewModel.SpeedRatioStr1 = m_ViewModel.currentMedia1.SpeedRatio.ToString() + "X";
            }
        }

        /// <summary>
        /// The integer goes to Volume as is, only cast to double.
        /// </summary>
        public void setVolume(int volume, int player)
        {
            if (player == 1)
                m_ViewModel.currentMedia.Volume = (double)volume;
            else if (player == 2)
                m_ViewModel.currentMedia1.Volume = (double)volume;
            else if (player == 0)
            {
                m_ViewModel.currentMedia.Volume = (double)volume;
                m_ViewModel.currentMedia1.Volume = (double)volume;
            }
        }




        /// <summary>
        /// Programmatic version of the double-click handlers. Because the fullscreen flag is
        /// shared, a call for either player while fullscreen takes that player's exit branch.
        /// Entering for player 1 collapses the second row only in twin mode; entering for player 2
        /// always collapses the first row. Every branch but player 1's entry then lays out one
        /// overlay again.
        /// </summary>
        public void toggleFullscreen(int player)
        {
          
            if (player == 1 && !fullscreen)
            {

                fullscreen = true;
                if (m_ViewModel.TwinVideoMode)
                {
                    ScreenCollapse(2, true);
                }
                WindowState = WindowState.Maximized;
                WindowStyle = WindowStyle.None;

               
            }
            else if(player == 1 && fullscreen)
            {
                fullscreen = false;
                if (m_ViewModel.TwinVideoMode)
                {
                    ScreenCollapse(2, false);
                }
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.SingleBorderWindow;
                SetEngineSpeedGaugeMediaPosition();
            }
           
            else if (player == 2 && !fullscreen)
            {
                fullscreen = true;
                
                ScreenCollapse(1, true);
                WindowState = WindowState.Maximized;
                WindowStyle = WindowStyle.None;

                SetEngineSpeedGaugePositionVideo2();

            }
            else if (player == 2 && fullscreen)
            {
                fullscreen = false;
                
                ScreenCollapse(1, false);
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.SingleBorderWindow;
                SetEngineSpeedGaugeMediaPosition();
            }


        }

        /// <summary>
        /// Window handle as a 64-bit number for outside callers; WindowInteropHelper gives zero
        /// until the window has a handle, and the constructor's Show creates one.
        /// </summary>
        public long getWindowHandle()
        {
            return new WindowInteropHelper(this).Handle.ToInt64();
        }

        /// <summary>
        /// Moves the window's top-left corner to the working-area corner of the screen at that
        /// index; an index outside Screen.AllScreens throws.
        /// </summary>
        public void setScreenPosition(int location)
        {
            this.Top = Screen.AllScreens[location].WorkingArea.Location.Y;
            this.Left = Screen.AllScreens[location].WorkingArea.Location.X;
        }

        /// <summary>
        /// "right" aligns the window's right edge with the start screen's working area and "left"
        /// its left edge; any other string changes nothing. The current Width is used, so call it
        /// after sizing.
        /// </summary>
        public void setHorizontalPosition(String position)
        {
            if(position == "right")
            {
                this.Left = Screen.AllScreens[startposition].WorkingArea.Right - this.Width;
            }
            else if(position == "left")
            {
                this.Left = (int)Screen.AllScreens[startposition].WorkingArea.Left;
            }

        }

        /// <summary>
        /// Returns the view model's status for player 1 or 2; other numbers, or a missing element,
        /// yield MediaState.Close.
        /// </summary>
        public MediaState GetPlayerState(int player)
        {
            try
            {
                if (mediaPRINOVIO != null && player == 1)
                {
                    return m_ViewModel.P1VideoStatus;
                }
                else if (mediaPRINOVIO1 != null && player == 2)
                {
                    return m_ViewModel.P2VideoStatus;
                }
                else return MediaState.Close;
            }
            catch (Exception ex)
            {
                if (isDebug) MessageBox.Show("Error in GetPlayerState : \n" + ex.Message);
                return MediaState.Close;
            }
        }




        //Windows Event

        private void ScreenCollapse(int nr, bool value)
        {
            // Hides or shows one video row together with its progress row: hiding sets both
            // heights to 0 px; showing gives the video row 115* and the progress row 30 px. Both
            // video rows use the same 115 star weight, so shown together they get equal shares of
            // the star space. Numbers other than 1 and 2 are ignored.
            if(value == true)
            {
                if(nr == 1)
                {
                    screen1.Height = new GridLength(0, GridUnitType.Pixel);
                    progress1.Height = new GridLength(0, GridUnitType.Pixel);
                }
                else if(nr == 2)
                {
                    screen2.Height = new GridLength(0, GridUnitType.Pixel);
                    progress2.Height = new GridLength(0, GridUnitType.Pixel);
                }

            }
            else
            {
                if (nr == 1)
                {
                    screen1.Height = new GridLength(115, GridUnitType.Star);
                    progress1.Height = new GridLength(30, GridUnitType.Pixel);
                }
                else if (nr == 2)
                {
                    screen2.Height = new GridLength(115, GridUnitType.Star);
                    progress2.Height = new GridLength(30, GridUnitType.Pixel);
                }

            }
        }
        private void myTest_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Canvas size changes drive the first overlay's layout, e.g. after a window resize or a
        /// fullscreen toggle.
        /// </summary>
        private void CanvasVideo1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetEngineSpeedGaugeMediaPosition();
        }

        /// <summary>
        /// Same for the second canvas; the method returns early while that canvas has no height.
        /// </summary>
        private void CanvasVideo2_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetEngineSpeedGaugePositionVideo2();
        }

  

        /// <summary>
        /// Pushes the first video's position to the view model's Time text in dd:hh:mm:ss:ff format
        /// on each position change.
        /// </summary>
        private void mediaPRINOVIO_PositionChanged(object sender, Unosquare.FFME.Events.PositionChangedRoutedEventArgs e)
        {
            m_ViewModel.Time = mediaPRINOVIO.Position.ToString(@"dd\:hh\:mm\:ss\:ff");
        }

       
    }
        

    
}
