/*
 * Acts as the WPF view model for a two-player video viewer built on the FFME MediaElement. It
 * sends play, pause, stop, frame-step, seek, speed and open commands to the first player, the
 * second player or both, chosen by a CmdTargetEnum value. It also exposes change-notifying
 * on-screen-display values for each video. Most setters store the value and raise PropertyChanged
 * through the base class, and several also derive other properties: speed labels, G-sensor
 * visibility and the G-sensor ring and trail geometry. The players must be assigned to
 * currentMedia and currentMedia1, and setLogManager must be called, before commands run. When both
 * players move together, the second is kept at the first one's position plus VideoOffset.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Threading.Tasks;
using Unosquare.FFME;
using MediaElement = Unosquare.FFME.MediaElement;

namespace QuadaDor
{
    public class PlayerControler : ViewModelBase
    {
        /// <summary>
        /// Stays null until setLogManager runs. The catch blocks of the player commands write
        /// through it, so it must be set before any command can fail.
        /// </summary>
        private LogManager m_LogManager=null;
        public string LogPath = string.Empty;

        /// <summary>
        /// Creates a new LogManager from the given string and keeps only that instance. A later
        /// call replaces the reference to the previous logger.
        /// </summary>
        public void setLogManager(string Log)
        {
            m_LogManager = new LogManager(Log);
        }

        public void mediaEnded()
        {
        }

        private double m_ScreenHeight;
        /// <summary>
        /// Like most properties here, the setter compares with the stored value and raises
        /// PropertyChanged only on a real change. Assigning the same value twice therefore notifies
        /// bindings once.
        /// </summary>
        public double ScreenHeight
        {
            get
            {
                return m_ScreenHeight;
            }
            set
            {
                if (m_ScreenHeight != value)
                {
                    m_ScreenHeight = value;
                    OnPropertyChanged("ScreenHeight");
                }
            }
        }

        private Window m_ParentWindow;
        /// <summary>
        /// Used by OpenFile as the owner of the open-file dialog, so the dialog opens modal to this
        /// window.
        /// </summary>
        public Window ParentWindow
        {
            get
            {
                return m_ParentWindow;
            }
            set
            {
                if (m_ParentWindow != value)
                {
                    m_ParentWindow = value;
                    OnPropertyChanged("ParentWindow");
                }
            }
        }

        private double m_WindowsHeight;
        /// <summary>
        /// Besides direct assignment, it is overwritten with the primary screen's working-area
        /// height whenever TwinVideoMode is set to true.
        /// </summary>
        public double WindowsHeight
        {
            get
            {
                return m_WindowsHeight;
            }
            set
            {
                if (m_WindowsHeight != value)
                {
                    m_WindowsHeight = value;
                    OnPropertyChanged("WindowsHeight");
                }
            }
        }

        private double m_VideoHeight = 300;
        /// <summary>
        /// Defaults to 300. The setter also notifies Video2Height, because that property has no
        /// field of its own and is computed from this one. Without the second notification,
        /// bindings to Video2Height would keep showing the old value.
        /// </summary>
        public double VideoHeight
        {
            get
            {
                return m_VideoHeight;
            }
            set
            {
                if (m_VideoHeight != value)
                {
                    m_VideoHeight = value;
                    OnPropertyChanged("VideoHeight");
                    OnPropertyChanged("Video2Height");
                }
            }
        }
        /// <summary>
        /// Read-only and always 30 more than VideoHeight, so the default 300 gives 330.
        /// </summary>
        public double Video2Height
        {
            get
            {
                return VideoHeight + 30;
            }
        }
        private string m_MediaURL;
        /// <summary>
        /// Holds the last address passed to Open. It is assigned before the players' sources are
        /// set, so it keeps the new address even if loading into a player then fails.
        /// </summary>
        public string MediaURL
        {
            get
            {
                return m_MediaURL;
            }
            set
            {
                if (m_MediaURL != value)
                {
                    m_MediaURL = value;
                    OnPropertyChanged("MediaURL");
                }
            }
        }

        private string m_VideoPath = @"C:\IxteNia\TKSVRacing\Data\";
        /// <summary>
        /// Initial directory of the dialog shown by OpenFile. Changing it affects only dialogs
        /// opened afterwards.
        /// </summary>
        public string VideoPath
        {
            get
            {
                return m_VideoPath;
            }
            set
            {
                if (m_VideoPath != value)
                {
                    m_VideoPath = value;
                    OnPropertyChanged("VideoPath");
                }
            }
        }
        private bool m_NotFullScreenOnVideo2Mode = true;
        public bool NotFullScreenOnVideo2Mode
        {
            get
            {
                return m_NotFullScreenOnVideo2Mode;
            }
            set
            {
                if (m_NotFullScreenOnVideo2Mode != value)
                {
                    m_NotFullScreenOnVideo2Mode = value;
                    OnPropertyChanged("NotFullScreenOnVideo2Mode");
                }
            }
        }
        private bool m_IsVideo2Visible = false;
        /// <summary>
        /// Besides direct assignment, it is forced on every TwinVideoMode assignment: true when
        /// twin mode is on, false when it is off.
        /// </summary>
        public bool IsVideo2Visible
        {
            get
            {
                return m_IsVideo2Visible;
            }
            set
            {
                if (m_IsVideo2Visible != value)
                {
                    m_IsVideo2Visible = value;
                    OnPropertyChanged("IsVideo2Visible");
                }
            }
        }
        bool m_TwinVideoMode = false;
        /// <summary>
        /// Only the field update and its notification depend on a real change. The branch after
        /// them runs on every assignment, so setting true again re-reads the screen height and
        /// shows the second video again.
        /// </summary>
        public bool TwinVideoMode
        {
            get
            {
                return m_TwinVideoMode;
            }
            set
            {
                if (m_TwinVideoMode != value)
                {
                    m_TwinVideoMode = value;
                    OnPropertyChanged("TwinVideoMode");
                }
                // Turning twin mode off hides the second video but leaves WindowsHeight at
                // whatever value it had.
                if (m_TwinVideoMode == false)
                {
                    IsVideo2Visible = false;
                }
                else
                {
                    // Reads the working area through System.Windows.Forms.Screen, which excludes
                    // the taskbar. That area is smaller than the full screen height whenever a
                    // taskbar is docked at the top or bottom.
                    WindowsHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                    IsVideo2Visible = true;
                }
            }
        }
        private CmdTargetEnum m_CmdTarget = CmdTargetEnum.Video1;
        /// <summary>
        /// Stores a target without raising PropertyChanged, so bound views are not told when it
        /// changes. The commands below take their target as a parameter and do not read this
        /// property.
        /// </summary>
        public CmdTargetEnum CmdTarget
        {
            get
            {
                return m_CmdTarget;
            }
            set
            {

                if (m_CmdTarget != value)
                {
                    m_CmdTarget = value;
                }
            }
        }
        private TimeSpan m_VideoOffset = TimeSpan.FromMilliseconds(0);
        /// <summary>
        /// Time shift between the two videos. When both players are moved together, or the second
        /// is sought through seekToPosition1, the second player is placed at the first's position
        /// plus this value. With an offset of 2 s, moving video 1 to 5 s puts video 2 at 7 s; a
        /// negative offset shifts the other way.
        /// </summary>
        public TimeSpan VideoOffset
        {
            get
            {
                return m_VideoOffset;
            }
            set
            {
                if (m_VideoOffset != value)
                {
                    m_VideoOffset = value;
                    OnPropertyChanged("VideoOffset");
                }
            }
        }
        private string m_IconBackGround = "/QuadaDor;component/Img/IXTENIA.jpg";
        /// <summary>
        /// Pack URI of an image resource, handed unchanged to whatever binds to it.
        /// </summary>
        public string IconBackGround
        {
            get
            {
                return m_IconBackGround;
            }
            set
            {
                if (m_IconBackGround != value)
                {
                    m_IconBackGround = value;
                    OnPropertyChanged("IconBackGround");
                }
            }
        }
        #region Video Control  
       /// <summary>
       /// Raised only by ClosePlayer. Closing the window or application is left to whoever
       /// subscribes.
       /// </summary>
       public event EventHandler<EventArgs> CloseApp;

        protected virtual void OnCloseApp(EventArgs e)
        {
            // The delegate is copied to a local before the null test. A handler removed on another
            // thread between the test and the call then cannot leave the invocation on null.
            EventHandler<EventArgs> handler = CloseApp;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Reads the state straight from the first player on each access, so it throws if
        /// currentMedia has not been assigned. No PropertyChanged is raised when the player's state
        /// changes.
        /// </summary>
        public MediaState P1VideoStatus
        {
            get
            {
                return m_currentMedia.MediaState;
            }
        }
        bool m_DisplayLapInfo = false;
        public bool DisplayLapInfo
        {
            get
            {
                return m_DisplayLapInfo;
            }
            set
            {
                if (m_DisplayLapInfo != value)
                {
                    m_DisplayLapInfo = value;
                    OnPropertyChanged("DisplayLapInfo");
                    if (value)
                    {
                    }
                }
            }
        }
        private int m_SpeedRatio = 0;
        /// <summary>
        /// Speed as a percentage, 100 being normal speed; the player itself receives the fraction,
        /// as ChangeSpeed shows. Play sets 100 and Stop sets 0.
        /// </summary>
        public int SpeedRatio
        {
            get
            {
                return m_SpeedRatio;
            }
            set
            {
                if (m_SpeedRatio != value)
                {
                    m_SpeedRatio = value;
                    OnPropertyChanged("SpeedRatio");
                    // Rebuilds the label from the percentage: 150 gives "X1.5", 100 gives "X1", 0
                    // gives "X0". The double is converted with the current culture, so the decimal
                    // separator follows system settings.
                    SpeedRatioStr = "X" + (m_SpeedRatio / 100.0);
                }
            }
        }
        private string m_SpeedRatioStr;
        public string SpeedRatioStr
        {
            get
            {
                return m_SpeedRatioStr;
            }
            set
            {
                if (m_SpeedRatioStr != value)
                {
                    m_SpeedRatioStr = value;
                    OnPropertyChanged("SpeedRatioStr");
                }
            }
        }
        /// <summary>
        /// Computed from the first player on each read rather than stored. It throws if
        /// currentMedia is unassigned, and without video it returns a dashed placeholder.
        /// </summary>
        public string Time
        {
            get
            {
                if (m_currentMedia.HasVideo)
                {
                    // Days, hours, minutes, seconds and hundredths, each separated by a colon: a
                    // position of 1 min 5.25 s reads "00:00:01:05:25".
                    return m_currentMedia.Position.ToString(@"dd\:hh\:mm\:ss\:ff"); ;
                }
                else
                    return "--:--:--:--"; ;
            }
            // The assigned value is ignored; assigning anything only raises PropertyChanged, which
            // makes bindings re-read the player's current position.
            set
            {
                OnPropertyChanged("Time");
            }
        }
        private string m_RemainingTime = "--:--:--:--";
        /// <summary>
        /// Stored text, not derived from the player, starting as the dashed placeholder.
        /// </summary>
        public string RemainingTime
        {
            get
            {
                return m_RemainingTime;
            }
            set
            {
                if (m_RemainingTime != value)
                {
                    m_RemainingTime = value;
                    OnPropertyChanged("RemainingTime");
                }
            }
        }

        private MediaElement m_currentMedia;
        /// <summary>
        /// First player. Video1 and Both commands use this instance directly; most of them do not
        /// test it for null, so it must be assigned before they run.
        /// </summary>
        public MediaElement currentMedia
        {
            get
            {
                return m_currentMedia;
            }
            set
            {
                if (m_currentMedia != value)
                {
                    m_currentMedia = value;
                    OnPropertyChanged("currentMedia");
                }
            }
        }
        #endregion

        #region OSD Control
        bool m_DisplayGearNum = false;
        /// <summary>
        /// The Display flags in this region only store the flag and notify; apart from DisplayAx
        /// and DisplayAy, setting them changes no other property.
        /// </summary>
        public bool DisplayGearNum
        {
            get
            {
                return m_DisplayGearNum;
            }
            set
            {
                if (m_DisplayGearNum != value)
                {
                    m_DisplayGearNum = value;
                    OnPropertyChanged("DisplayGearNum");
                    if (value)
                    {

                    }
                }
            }
        }
        private string m_GearNum;
        public string GearNum
        {
            get
            {
                return m_GearNum;
            }
            set
            {
                if (m_GearNum != value)
                {
                    m_GearNum = value;
                    OnPropertyChanged("GearNum");
                }
            }
        }

        bool m_DisplayVehiculeSpeed = false;
        public bool DisplayVehiculeSpeed
        {
            get
            {
                return m_DisplayVehiculeSpeed;
            }
            set
            {
                if (m_DisplayVehiculeSpeed != value)
                {
                    m_DisplayVehiculeSpeed = value;
                    OnPropertyChanged("DisplayVehiculeSpeed");
                    if (value)
                    {

                    }
                }
            }
        }

        private string m_VehicleSpeed;
        /// <summary>
        /// VehicleSpeed and VehicleSpeedV2 are independent strings; neither is derived from the
        /// other or from any numeric value in this class.
        /// </summary>
        public string VehicleSpeed
        {
            get
            {
                return m_VehicleSpeed;
            }
            set
            {
                if (m_VehicleSpeed != value)
                {
                    m_VehicleSpeed = value;
                    OnPropertyChanged("VehicleSpeed");
                }
            }
        }
        private string m_VehicleSpeedV2;
        public string VehicleSpeedV2
        {
            get
            {
                return m_VehicleSpeedV2;
            }
            set
            {
                if (m_VehicleSpeedV2 != value)
                {
                    m_VehicleSpeedV2 = value;
                    OnPropertyChanged("VehicleSpeedV2");
                }
            }
        }
        private string m_SpeedGaugeSystemPositionV1 = "BottomRight";
        /// <summary>
        /// Unlike most properties, the position, colour, scale and bar setters that follow raise
        /// PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public string SpeedGaugeSystemPositionV1
        {
            get
            {
                return m_SpeedGaugeSystemPositionV1;
            }
            set
            {
                m_SpeedGaugeSystemPositionV1 = value;
                OnPropertyChanged("SpeedGaugeSystemPositionV1");
            }
        }

        private string m_SpeedGaugeSystemPositionV2 = "BottomRight";
        public string SpeedGaugeSystemPositionV2
        {
            get
            {
                return m_SpeedGaugeSystemPositionV2;
            }
            set
            {
                m_SpeedGaugeSystemPositionV2 = value;
                OnPropertyChanged("SpeedGaugeSystemPositionV2");
            }
        }

        private string m_FontColorV1 = "#FF4DCEFF";
        /// <summary>
        /// Colours use WPF's #AARRGGBB text form, so the leading FF in the default is full opacity.
        /// This class passes the text on without parsing it.
        /// </summary>
        public string FontColorV1
        {
            get
            {
                return m_FontColorV1;
            }
            set
            {
                m_FontColorV1 = value;
                OnPropertyChanged("FontColorV1");
            }
        }

        private string m_FontColorV2 = "#FF4DCEFF";
        public string FontColorV2
        {
            get
            {
                return m_FontColorV2;
            }
            set
            {
                m_FontColorV2 = value;
                OnPropertyChanged("FontColorV2");
            }
        }
        private double m_GSensorScaleVideo1 = 2;
        /// <summary>
        /// Divisor in the first video's G-sensor formulas in the GSensorRadius setter: a reading
        /// equal to this value lands on the middle ring, two thirds of the radius from the centre.
        /// Changing it does not move anything until GSensorRadius is set again. A zero scale does
        /// not throw, since double division then yields infinite or NaN margins.
        /// </summary>
        public double GSensorScaleVideo1
        {
            get
            {
                return m_GSensorScaleVideo1;
            }
            set
            {
                m_GSensorScaleVideo1 = value;
                OnPropertyChanged("GSensorScaleVideo1");
            }
        }
        private double m_GSensorScaleVideo2 = 2;
        /// <summary>
        /// Same role as GSensorScaleVideo1 for the second video, used by the GSensorRadius1 setter.
        /// </summary>
        public double GSensorScaleVideo2
        {
            get
            {
                return m_GSensorScaleVideo2;
            }
            set
            {
                m_GSensorScaleVideo2 = value;
                OnPropertyChanged("GSensorScaleVideo2");
            }
        }

        ////////// Bar-V1
        private string m_EngineSpeedBarValueV1 = "0,100";
        /// <summary>
        /// The engine-speed bar, line, scale and red-line strings are handed to bindings as they
        /// are; this class never parses or checks them.
        /// </summary>
        public string EngineSpeedBarValueV1
        {
            get
            {
                return m_EngineSpeedBarValueV1;
            }
            set
            {
                m_EngineSpeedBarValueV1 = value;
                OnPropertyChanged("EngineSpeedBarValueV1");
            }
        }
        private double m_engineSpeedStrokethicknessV1 = 12;
        /// <summary>
        /// Stroke thickness and radius of the first video's engine-speed arc. They are plain
        /// doubles with no link to MaxEngineSpeedVideo1 or EngineSpeed.
        /// </summary>
        public double engineSpeedStrokethicknessV1
        {
            get
            {
                return m_engineSpeedStrokethicknessV1;
            }
            set
            {
                m_engineSpeedStrokethicknessV1 = value;
                OnPropertyChanged("engineSpeedStrokethicknessV1");
            }
        }

        private double m_engineSpeedRadiusV1 = 120;
        public double engineSpeedRadiusV1
        {
            get
            {
                return m_engineSpeedRadiusV1;
            }
            set
            {
                m_engineSpeedRadiusV1 = value;
                OnPropertyChanged("engineSpeedRadiusV1");
            }
        }

        private string m_EngineSpeedLineValueV1 = "0,0,0.1,100";
        public string EngineSpeedLineValueV1
        {
            get
            {
                return m_EngineSpeedLineValueV1;
            }
            set
            {
                m_EngineSpeedLineValueV1 = value;
                OnPropertyChanged("EngineSpeedLineValueV1");
            }
        }

        private string m_EngineSpeedBarScaleV1 = "0.0 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 100";
        public string EngineSpeedBarScaleV1
        {
            get
            {
                return m_EngineSpeedBarScaleV1;
            }
            set
            {
                m_EngineSpeedBarScaleV1 = value;
                OnPropertyChanged("EngineSpeedBarScaleV1");
            }
        }

        ////////// Bar-V2

        private string m_EngineSpeedBarValueV2 = "0,100";
        public string EngineSpeedBarValueV2
        {
            get
            {
                return m_EngineSpeedBarValueV2;
            }
            set
            {
                m_EngineSpeedBarValueV2 = value;
                OnPropertyChanged("EngineSpeedBarValueV2");
            }
        }

        private double m_engineSpeedStrokethicknessV2 = 12;
        public double engineSpeedStrokethicknessV2
        {
            get
            {
                return m_engineSpeedStrokethicknessV2;
            }
            set
            {
                m_engineSpeedStrokethicknessV2 = value;
                OnPropertyChanged("engineSpeedStrokethicknessV2");
            }
        }

        private double m_engineSpeedRadiusV2 = 120;
        public double engineSpeedRadiusV2
        {
            get
            {
                return m_engineSpeedRadiusV2;
            }
            set
            {
                m_engineSpeedRadiusV2 = value;
                OnPropertyChanged("engineSpeedRadiusV2");
            }
        }

        private string m_EngineSpeedLineValueV2 = "0,0,0.1,100";
        public string EngineSpeedLineValueV2
        {
            get
            {
                return m_EngineSpeedLineValueV2;
            }
            set
            {
                m_EngineSpeedLineValueV2 = value;
                OnPropertyChanged("EngineSpeedLineValueV2");
            }
        }

        private string m_EngineSpeedBarScaleV2 = "0.0 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 1.83 0.1 100";
        public string EngineSpeedBarScaleV2
        {
            get
            {
                return m_EngineSpeedBarScaleV2;
            }
            set
            {
                m_EngineSpeedBarScaleV2 = value;
                OnPropertyChanged("EngineSpeedBarScaleV2");
            }
        }

        /////////////////////////////////////////////////////////////

        public double redlineRpmV1 = 0;
        public double redlineRpmV2 = 0;

        private string m_RedLineValueV1 = "0.0,18,100";
        /// <summary>
        /// The setter wraps the assigned text between "0.0," and ",100", while the getter returns
        /// the wrapped form. Assigning "25" stores "0.0,25,100", so assign only the middle value.
        /// Writing back what the getter returned would nest the wrapper into "0.0,0.0,25,100,100".
        /// </summary>
        public string RedLineValueV1
        {
            get
            {
                return m_RedLineValueV1;
            }
            set
            {
                m_RedLineValueV1 = "0.0," + value + ",100";
                OnPropertyChanged("RedLineValueV1");
            }
        }

        private string m_RedLineValueV2 = "0.0,18,100";
        /// <summary>
        /// Same wrapping rule as RedLineValueV1, applied to the second video.
        /// </summary>
        public string RedLineValueV2
        {
            get
            {
                return m_RedLineValueV2;
            }
            set
            {
                m_RedLineValueV2 = "0.0," + value + ",100";
                OnPropertyChanged("RedLineValueV2");
            }
        }

        private double m_MaxEngineSpeedVideo1 = 5000;
        /// <summary>
        /// Stored maximum for the first video's engine speed. Nothing in this class scales
        /// EngineSpeed or the bar strings by it.
        /// </summary>
        public double MaxEngineSpeedVideo1
        {
            get
            {
                return m_MaxEngineSpeedVideo1;
            }
            set
            {
                if (m_MaxEngineSpeedVideo1 != value)
                {
                    m_MaxEngineSpeedVideo1 = value;
                    OnPropertyChanged("MaxEngineSpeedVideo1");
                }
            }
        }

        private double m_MaxEngineSpeedVideo2 = 5000;
        public double MaxEngineSpeedVideo2
        {
            get
            {
                return m_MaxEngineSpeedVideo2;
            }
            set
            {
                if (m_MaxEngineSpeedVideo2 != value)
                {
                    m_MaxEngineSpeedVideo2 = value;
                    OnPropertyChanged("MaxEngineSpeedVideo2");
                }
            }
        }

        private bool m_DisplayEngineSpeed = false;
        public bool DisplayEngineSpeed
        {
            get
            {
                return m_DisplayEngineSpeed;
            }
            set
            {
                if (m_DisplayEngineSpeed != value)
                {
                    m_DisplayEngineSpeed = value;
                    OnPropertyChanged("DisplayEngineSpeed");
                    if (value)
                    {

                    }
                }
            }
        }
        private double m_EngineSpeed = 0.0;
        /// <summary>
        /// The numeric value and EngineSpeedStr are separate properties: setting one leaves the
        /// other unchanged, so a caller that needs both in step must set both.
        /// </summary>
        public double EngineSpeed
        {
            get
            {
                return m_EngineSpeed;
            }
            set
            {
                if (m_EngineSpeed != value)
                {
                    m_EngineSpeed = value;
                    OnPropertyChanged("EngineSpeed");
                }
            }
        }

        private string m_EngineSpeedStr;
        public string EngineSpeedStr
        {
            get
            {
                return m_EngineSpeedStr;
            }
            set
            {
                if (m_EngineSpeedStr != value)
                {
                    m_EngineSpeedStr = value;
                    OnPropertyChanged("EngineSpeedStr");
                }
            }
        }
        private bool m_DisplayAccelPedal = false;
        public bool DisplayAccelPedal
        {
            get
            {
                return m_DisplayAccelPedal;
            }
            set
            {
                if (m_DisplayAccelPedal != value)
                {
                    m_DisplayAccelPedal = value;
                    OnPropertyChanged("DisplayAccelPedal");
                    if (value)
                    {

                    }
                }
            }
        }

        private double m_AccelPedalValue = 0.0;
        public double AccelPedalValue
        {
            get
            {
                return m_AccelPedalValue;
            }
            set
            {
                if (m_AccelPedalValue != value)
                {
                    m_AccelPedalValue = value;
                    OnPropertyChanged("AccelPedalValue");
                }
            }
        }

        private string m_AccelPedalValueStr;
        public string AccelPedalValueStr
        {
            get
            {
                return m_AccelPedalValueStr;
            }
            set
            {
                if (m_AccelPedalValueStr != value)
                {
                    m_AccelPedalValueStr = value;
                    OnPropertyChanged("AccelPedalValueStr");
                }
            }
        }
        private bool m_DisplayBrakePressure = false;
        public bool DisplayBrakePressure
        {
            get
            {
                return m_DisplayBrakePressure;
            }
            set
            {
                if (m_DisplayBrakePressure != value)
                {
                    m_DisplayBrakePressure = value;
                    OnPropertyChanged("DisplayBrakePressure");
                    if (value)
                    {

                    }
                }
            }
        }
        private double m_BrkPressureValue = 0.0;
        public double BrkPressureValue
        {
            get
            {
                return m_BrkPressureValue;
            }
            set
            {
                if (m_BrkPressureValue != value)
                {
                    m_BrkPressureValue = value;
                    OnPropertyChanged("BrkPressureValue");
                }
            }
        }

        private string m_BrkPressureValueStr;
        public string BrkPressureValueStr
        {
            get
            {
                return m_BrkPressureValueStr;
            }
            set
            {
                if (m_BrkPressureValueStr != value)
                {
                    m_BrkPressureValueStr = value;
                    OnPropertyChanged("BrkPressureValueStr");
                }
            }
        }
        bool m_DisplayAx = false;
        /// <summary>
        /// Besides its own flag, this updates two derived properties for the first video.
        /// GSensorVisibilityV1 becomes Visible only when DisplayAx and DisplayAy are both on, and
        /// Hidden otherwise. DisplayAxayBackground is true when either flag is on. With DisplayAy
        /// on, turning DisplayAx on shows the G-sensor; turning it off hides it but keeps the
        /// background, because DisplayAy is still on.
        /// </summary>
        public bool DisplayAx
        {
            get
            {
                return m_DisplayAx;
            }
            set
            {
                if (m_DisplayAx != value)
                {
                    // The field is stored before the tests because the background test below reads
                    // DisplayAx through the property. Storing it after would test the old value.
                    m_DisplayAx = value;
                    if (DisplayAy && value)
                        GSensorVisibilityV1 = Visibility.Visible;
                    if (!value || !DisplayAy)
                        GSensorVisibilityV1 = Visibility.Hidden;
                    // The background follows the OR of the two flags, so it disappears only when
                    // both are off.
                    if (DisplayAx || DisplayAy)
                        DisplayAxayBackground = true;
                    else
                        DisplayAxayBackground = false;

                    OnPropertyChanged("DisplayAx");
                    if (value)
                    {

                    }
                }
            }
        }
        private string m_Ax;
        public string Ax
        {
            get
            {
                return m_Ax;
            }
            set
            {
                if (m_Ax != value)
                {
                    m_Ax = value;
                    OnPropertyChanged("Ax");
                }
            }
        }
        bool m_DisplayAy = false;
        /// <summary>
        /// Mirrors DisplayAx for the first video. The visibility tests use the incoming value, so
        /// they may run before the field is stored.
        /// </summary>
        public bool DisplayAy
        {
            get
            {
                return m_DisplayAy;
            }
            set
            {
                if (m_DisplayAy != value)
                {
                    if (value && DisplayAx)
                        GSensorVisibilityV1 = Visibility.Visible;
                    if (!DisplayAx || !value)
                        GSensorVisibilityV1 = Visibility.Hidden;

                    // The background test reads DisplayAy through the property, so it must come
                    // after this assignment.
                    m_DisplayAy = value;
                    if (DisplayAx || DisplayAy)
                        DisplayAxayBackground = true;
                    else
                        DisplayAxayBackground = false;
                    OnPropertyChanged("DisplayAy");

                    if (value)
                    {
                        
                    }
                }
            }
        }
        bool m_DisplayAxayBackground = false;
        /// <summary>
        /// Raises PropertyChanged on every assignment, including the repeated ones made by
        /// DisplayAx and DisplayAy on each change.
        /// </summary>
        public bool DisplayAxayBackground
        {
            get
            {
                return m_DisplayAxayBackground;
            }
            set
            {
                m_DisplayAxayBackground = value;
                OnPropertyChanged("DisplayAxayBackground");
            }
        }
        private string m_Ay;
        public string Ay
        {
            get
            {
                return m_Ay;
            }
            set
            {
                if (m_Ay != value)
                {
                    m_Ay = value;
                    OnPropertyChanged("Ay");
                }
            }
        }

        /// <summary>
        /// Counterpart of P1VideoStatus for the second player: read live, throws if currentMedia1
        /// is unassigned, never notifies.
        /// </summary>
        public MediaState P2VideoStatus
        {
            get
            {
                return m_currentMedia1.MediaState;
            }
        }
        bool m_DisplayLapInfo1 = false;
        public bool DisplayLapInfo1
        {
            get
            {
                return m_DisplayLapInfo1;
            }
            set
            {
                if (m_DisplayLapInfo1 != value)
                {
                    m_DisplayLapInfo1 = value;
                    OnPropertyChanged("DisplayLapInfo1");
                    if (value)
                    {
                    }
                }
            }
        }
        private int m_SpeedRatio1 = 0;
        /// <summary>
        /// Second-player percentage with the same "X" label rule as SpeedRatio: 50 gives "X0.5".
        /// </summary>
        public int SpeedRatio1
        {
            get
            {
                return m_SpeedRatio1;
            }
            set
            {
                if (m_SpeedRatio1 != value)
                {
                    m_SpeedRatio1 = value;
                    OnPropertyChanged("SpeedRatio1");
                    SpeedRatioStr1 = "X" + (m_SpeedRatio1 / 100.0);
                }
            }
        }
        private string m_SpeedRatioStr1;
        public string SpeedRatioStr1
        {
            get
            {
                return m_SpeedRatioStr1;
            }
            set
            {
                if (m_SpeedRatioStr1 != value)
                {
                    m_SpeedRatioStr1 = value;
                    OnPropertyChanged("SpeedRatioStr1");
                }
            }
        }
        private string m_Time1 = "--:--:--:--";
        /// <summary>
        /// Unlike Time, this is a stored string. It starts as the dashed placeholder and changes
        /// only when assigned.
        /// </summary>
        public string Time1
        {
            get
            {
                return m_Time1;
            }
            set
            {
                if (m_Time1 != value)
                {
                    m_Time1 = value;
                    OnPropertyChanged("Time1");
                }
            }
        }
        private string m_RemainingTime1 = "--:--:--:--";
        public string RemainingTime1
        {
            get
            {
                return m_RemainingTime1;
            }
            set
            {
                if (m_RemainingTime1 != value)
                {
                    m_RemainingTime1 = value;
                    OnPropertyChanged("RemainingTime1");
                }
            }
        }
        private MediaElement m_currentMedia1;
        /// <summary>
        /// Second player, used by Video2 and Both commands. Like the first, it must be assigned
        /// before those commands run.
        /// </summary>
        public MediaElement currentMedia1
        {
            get
            {
                return m_currentMedia1;
            }
            set
            {
                if (m_currentMedia1 != value)
                {
                    m_currentMedia1 = value;
                    OnPropertyChanged("currentMedia1");
                }
            }
        }
        #endregion

        #region OSD Control
        bool m_DisplayGearNum1 = false;
        public bool DisplayGearNum1
        {
            get
            {
                return m_DisplayGearNum1;
            }
            set
            {
                if (m_DisplayGearNum1 != value)
                {
                    m_DisplayGearNum1 = value;
                    OnPropertyChanged("DisplayGearNum1");
                    if (value)
                    {

                    }
                }
            }
        }
        private string m_GearNum1;
        public string GearNum1
        {
            get
            {
                return m_GearNum1;
            }
            set
            {
                if (m_GearNum1 != value)
                {
                    m_GearNum1 = value;
                    OnPropertyChanged("GearNum1");
                }
            }
        }

        bool m_DisplayVehiculeSpeed1 = false;
        public bool DisplayVehiculeSpeed1
        {
            get
            {
                return m_DisplayVehiculeSpeed1;
            }
            set
            {
                if (m_DisplayVehiculeSpeed1 != value)
                {
                    m_DisplayVehiculeSpeed1 = value;
                    OnPropertyChanged("DisplayVehiculeSpeed1");
                    if (value)
                    {

                    }
                }
            }
        }

        private bool m_DisplayEngineSpeed1 = false;
        public bool DisplayEngineSpeed1
        {
            get
            {
                return m_DisplayEngineSpeed1;
            }
            set
            {
                if (m_DisplayEngineSpeed1 != value)
                {
                    m_DisplayEngineSpeed1 = value;
                    OnPropertyChanged("DisplayEngineSpeed1");
                    if (value)
                    {

                    }
                }
            }
        }
        private double m_EngineSpeed1 = 0.0;
        public double EngineSpeed1
        {
            get
            {
                return m_EngineSpeed1;
            }
            set
            {
                if (m_EngineSpeed1 != value)
                {
                    m_EngineSpeed1 = value;
                    OnPropertyChanged("EngineSpeed1");
                }
            }
        }

        private string m_EngineSpeedStr1;
        public string EngineSpeedStr1
        {
            get
            {
                return m_EngineSpeedStr1;
            }
            set
            {
                if (m_EngineSpeedStr1 != value)
                {
                    m_EngineSpeedStr1 = value;
                    OnPropertyChanged("EngineSpeedStr1");
                }
            }
        }
        private bool m_DisplayAccelPedal1 = false;
        public bool DisplayAccelPedal1
        {
            get
            {
                return m_DisplayAccelPedal1;
            }
            set
            {
                if (m_DisplayAccelPedal1 != value)
                {
                    m_DisplayAccelPedal1 = value;
                    OnPropertyChanged("DisplayAccelPedal1");
                    if (value)
                    {

                    }
                }
            }
        }

        private double m_AccelPedalValue1 = 0.0;
        public double AccelPedalValue1
        {
            get
            {
                return m_AccelPedalValue1;
            }
            set
            {
                if (m_AccelPedalValue1 != value)
                {
                    m_AccelPedalValue1 = value;
                    OnPropertyChanged("AccelPedalValue1");
                }
            }
        }

        private string m_AccelPedalValueStr1;
        public string AccelPedalValueStr1
        {
            get
            {
                return m_AccelPedalValueStr1;
            }
            set
            {
                if (m_AccelPedalValueStr1 != value)
                {
                    m_AccelPedalValueStr1 = value;
                    OnPropertyChanged("AccelPedalValueStr1");
                }
            }
        }
        private bool m_DisplayBrakePressure1 = false;
        public bool DisplayBrakePressure1
        {
            get
            {
                return m_DisplayBrakePressure1;
            }
            set
            {
                if (m_DisplayBrakePressure1 != value)
                {
                    m_DisplayBrakePressure1 = value;
                    OnPropertyChanged("DisplayBrakePressure1");
                    if (value)
                    {

                    }
                }
            }
        }
        private double m_BrkPressureValue1 = 0.0;
        public double BrkPressureValue1
        {
            get
            {
                return m_BrkPressureValue1;
            }
            set
            {
                if (m_BrkPressureValue1 != value)
                {
                    m_BrkPressureValue1 = value;
                    OnPropertyChanged("BrkPressureValue1");
                }
            }
        }

        private string m_BrkPressureValueStr1;
        public string BrkPressureValueStr1
        {
            get
            {
                return m_BrkPressureValueStr1;
            }
            set
            {
                if (m_BrkPressureValueStr1 != value)
                {
                    m_BrkPressureValueStr1 = value;
                    OnPropertyChanged("BrkPressureValueStr1");
                }
            }
        }
        bool m_DisplayAx1 = false;
        /// <summary>
        /// Same rules as DisplayAx, applied to GSensorVisibilityV2 and DisplayAxayBackground1 for
        /// the second video.
        /// </summary>
        public bool DisplayAx1
        {
            get
            {
                return m_DisplayAx1;
            }
            set
            {
                if (m_DisplayAx1 != value)
                {
                    m_DisplayAx1 = value;
                    if (DisplayAy1 && value)
                        GSensorVisibilityV2 = Visibility.Visible;
                    if (!value || !DisplayAy1)
                        GSensorVisibilityV2 = Visibility.Hidden;
                    if (DisplayAx1 || DisplayAy1)
                        DisplayAxayBackground1 = true;
                    else
                        DisplayAxayBackground1 = false;
                    OnPropertyChanged("DisplayAx1");
                    if (value)
                    {

                    }
                }
            }
        }
        private string m_Ax1;
        public string Ax1
        {
            get
            {
                return m_Ax1;
            }
            set
            {
                if (m_Ax1 != value)
                {
                    m_Ax1 = value;
                    OnPropertyChanged("Ax1");
                }
            }
        }
        bool m_DisplayAy1 = false;
        /// <summary>
        /// Stores the field before testing, then applies the same visibility and background rules
        /// as DisplayAy.
        /// </summary>
        public bool DisplayAy1
        {
            get
            {
                return m_DisplayAy1;
            }
            set
            {
                if (m_DisplayAy1 != value)
                {
                    m_DisplayAy1 = value;
                    if (value && DisplayAx1)
                        GSensorVisibilityV2 = Visibility.Visible;
                    if (!DisplayAx1 || !value)
                        GSensorVisibilityV2 = Visibility.Hidden;
                    if (DisplayAx1 || DisplayAy1)
                        DisplayAxayBackground1 = true;
                    else
                        DisplayAxayBackground1 = false;
                    OnPropertyChanged("DisplayAy1");

                    if (value)
                    {

                    }
                }
            }
        }
        bool m_DisplayAxayBackground1 = false;
        public bool DisplayAxayBackground1
        {
            get
            {
                return m_DisplayAxayBackground1;
            }
            set
            {
                m_DisplayAxayBackground1 = value;
                OnPropertyChanged("DisplayAxayBackground1");
            }
        }
        private string m_Ay1;
        public string Ay1
        {
            get
            {
                return m_Ay1;
            }
            set
            {
                if (m_Ay1 != value)
                {
                    m_Ay1 = value;
                    OnPropertyChanged("Ay1");
                }
            }
        }
        #endregion
        private UInt16 m_LapNum = 0;
        /// <summary>
        /// Unsigned 16-bit, so lap numbers range from 0 to 65535.
        /// </summary>
        public UInt16 LapNum
        {
            get
            {
                return m_LapNum;
            }
            set
            {
                if (m_LapNum != value)
                {
                    m_LapNum = value;
                    OnPropertyChanged("LapNum");
                }
            }
        }
        private UInt16 m_LapTime = 0;
        /// <summary>
        /// Also UInt16, 0 to 65535. BuildLapStr takes an int, so a caller converts when formatting
        /// from this value.
        /// </summary>
        public UInt16 LapTime
        {
            get
            {
                return m_LapTime;
            }
            set
            {
                if (m_LapTime != value)
                {
                    m_LapTime = value;
                    OnPropertyChanged("LapTime");
                }
            }
        }
        private string m_LapNumPositionVideo1 = "TopMiddle";
        /// <summary>
        /// Position name for the first video's lap text, stored as text and notified only on
        /// change.
        /// </summary>
        public string LapNumPositionVideo1
        {
            get
            {
                return m_LapNumPositionVideo1;
            }
            set
            {
                if (m_LapNumPositionVideo1 != value)
                {
                    m_LapNumPositionVideo1 = value;
                    OnPropertyChanged("LapNumPositionVideo1");
                }
            }
        }
        private string m_LapNumPositionVideo2 = "TopMiddle";
        public string LapNumPositionVideo2
        {
            get
            {
                return m_LapNumPositionVideo2;
            }
            set
            {
                if (m_LapNumPositionVideo2 != value)
                {
                    m_LapNumPositionVideo2 = value;
                    OnPropertyChanged("LapNumPositionVideo2");
                }
            }
        }

        private string m_LapStr;
        /// <summary>
        /// Stored display text; BuildLapStr can produce it, but this setter performs no formatting
        /// itself.
        /// </summary>
        public string LapStr
        {
            get
            {
                return m_LapStr;
            }
            set
            {
                if (m_LapStr != value)
                {
                    m_LapStr = value;
                    OnPropertyChanged("LapStr");
                }
            }
        }

        private UInt16 m_LapNum1;
        public UInt16 LapNum1
        {
            get
            {
                return m_LapNum1;
            }
            set
            {
                if (m_LapNum1 != value)
                {
                    m_LapNum1 = value;
                    OnPropertyChanged("LapNum1");
                }
            }
        }
        private UInt16 m_LapTime1;
        public UInt16 LapTime1
        {
            get
            {
                return m_LapTime1;
            }
            set
            {
                if (m_LapTime1 != value)
                {
                    m_LapTime1 = value;
                    OnPropertyChanged("LapTime1");
                }
            }
        }
        private string m_LapStr1;
        public string LapStr1
        {
            get
            {
                return m_LapStr1;
            }
            set
            {
                if (m_LapStr1 != value)
                {
                    m_LapStr1 = value;
                    OnPropertyChanged("LapStr1");
                }
            }
        }

        #region Indcator controls
        string m_LightIndicatorColor = "Transparent";
        /// <summary>
        /// Text of the first indicator's colour. LightIndicatorValue switches it between
        /// LightIndicatorColorFromConfig and "Transparent".
        /// </summary>
        public string LightIndicatorColor
        {
            get
            {
                return m_LightIndicatorColor;
            }
            set
            {
                if (m_LightIndicatorColor != value)
                {
                    m_LightIndicatorColor = value;
                    OnPropertyChanged("LightIndicatorColor");
                }
            }
        }
        /// <summary>
        /// Private colours copied into LightIndicatorColor and LightIndicatorColor1 when the
        /// matching indicator value turns true. Both start as "Transparent".
        /// </summary>
        string LightIndicatorColorFromConfig = "Transparent";
        string m_LightIndicatorColor1 = "Transparent";
        string LightIndicatorColor1FromConfig = "Transparent";
        public string LightIndicatorColor1
        {
            get
            {
                return m_LightIndicatorColor1;
            }
            set
            {
                if (m_LightIndicatorColor1 != value)
                {
                    m_LightIndicatorColor1 = value;
                    OnPropertyChanged("LightIndicatorColor1");
                }
            }
        }
        string m_LightIndicatorLabel = "";
        public string LightIndicatorLabel
        {
            get
            {
                return m_LightIndicatorLabel;
            }
            set
            {
                if (m_LightIndicatorLabel != value)
                {
                    m_LightIndicatorLabel = value;
                    OnPropertyChanged("LightIndicatorLabel");
                }
            }
        }
        string m_LightIndicatorLabel1 = "";
        public string LightIndicatorLabel1
        {
            get
            {
                return m_LightIndicatorLabel1;
            }
            set
            {
                if (m_LightIndicatorLabel1 != value)
                {
                    m_LightIndicatorLabel1 = value;
                    OnPropertyChanged("LightIndicatorLabel1");
                }
            }
        }
        bool m_DisplayLightIndicator = false;
        public bool DisplayLightIndicator
        {
            get
            {
                return m_DisplayLightIndicator;
            }
            set
            {
                if (m_DisplayLightIndicator != value)
                {
                    m_DisplayLightIndicator = value;
                    OnPropertyChanged("DisplayLightIndicator");
                    if (value)
                    {

                    }
                }
            }
        }
        bool m_DisplayLightIndicator1 = false;
        public bool DisplayLightIndicator1
        {
            get
            {
                return m_DisplayLightIndicator1;
            }
            set
            {
                if (m_DisplayLightIndicator1 != value)
                {
                    m_DisplayLightIndicator1 = value;
                    OnPropertyChanged("DisplayLightIndicator1");
                    if (value)
                    {

                    }
                }
            }
        }
        bool m_LightIndicatorValue = false;
        /// <summary>
        /// Turning on copies LightIndicatorColorFromConfig into LightIndicatorColor; turning off
        /// sets "Transparent". The notification after the branch is for LightIndicatorColor, which
        /// that property's own setter has already announced if the colour changed.
        /// </summary>
        public bool LightIndicatorValue
        {
            get
            {
                return m_LightIndicatorValue;
            }
            set
            {
                if (m_LightIndicatorValue != value)
                {
                    m_LightIndicatorValue = value;
                    if (m_LightIndicatorValue == true)
                    {
                        LightIndicatorColor = LightIndicatorColorFromConfig;
                    }
                    else
                    {
                        LightIndicatorColor = "Transparent";
                    }
                    OnPropertyChanged("LightIndicatorColor");
                }
            }
        }
        bool m_LightIndicatorValue1 = false;
        /// <summary>
        /// Same switch for the second indicator and LightIndicatorColor1. It raises
        /// LightIndicatorValue1 both before and after updating the colour.
        /// </summary>
        public bool LightIndicatorValue1
        {
            get
            {
                return m_LightIndicatorValue1;
            }
            set
            {
                if (m_LightIndicatorValue1 != value)
                {
                    m_LightIndicatorValue1 = value;
                    OnPropertyChanged("LightIndicatorValue1");
                    if (m_LightIndicatorValue1 == true)
                    {
                        LightIndicatorColor1 = LightIndicatorColor1FromConfig;
                    }
                    else
                    {
                        LightIndicatorColor1 = "Transparent";
                    }
                    OnPropertyChanged("LightIndicatorValue1");
                }
            }
        }
        #endregion
        #region GSensor
        private Visibility m_GSensorVisibilityV1 = Visibility.Hidden;

        /// <summary>
        /// Set by DisplayAx and DisplayAy, Visible only while both are on. It notifies on every
        /// assignment.
        /// </summary>
        public Visibility GSensorVisibilityV1
        {
            get
            {
                return m_GSensorVisibilityV1;
            }
            set
            {
                m_GSensorVisibilityV1 = value;
                OnPropertyChanged("GSensorVisibilityV1");
            }
        }




        /// <summary>
        /// Past readings for the first video's G-sensor trail, eight rows of two values.
        /// GSensorRadius reads rows 1 to 7 to place pastG1 to pastG7. Column 0 shifts a point
        /// horizontally, the way ay does, and column 1 vertically, the way ax does; row 0 is not
        /// read here.
        /// </summary>
        public double[,] m_GSensorList1 = new double[8, 2];
        public double[,] m_GSensorList2 = new double[8, 2];
        /// <summary>
        /// Current readings used by the radius setters for the live dot and the connecting point. A
        /// positive ay moves it right; a positive ax moves it up, because ax is subtracted from the
        /// top margin.
        /// </summary>
        public double ax = 0;
        public double ay = 0;
        public double ax1 = 0;
        public double ay1 = 0;

        private double m_outerCircleSize = 100;
        /// <summary>
        /// Outer ring diameter, twice GSensorRadius. It is rewritten whenever GSensorRadius is set,
        /// so this default and those of the ring properties below apply only until the first radius
        /// assignment.
        /// </summary>
        public double outerCircleSize
        {
            get
            {
                return m_outerCircleSize;
            }
            set
            {
                m_outerCircleSize = value;
                OnPropertyChanged("outerCircleSize");
            }
        }

        private double m_middleCircleSize = 100;
        public double middleCircleSize
        {
            get
            {
                return m_middleCircleSize;
            }
            set
            {
                m_middleCircleSize = value;
                OnPropertyChanged("middleCircleSize");
            }
        }

        private Thickness m_middleCircleMargin = new Thickness(17.5, 17.5, 0, 0);
        /// <summary>
        /// Offset that centres the middle ring inside the outer one: (outer − middle) / 2, which
        /// works out to radius / 3. With radius 100, the outer ring is 200, the middle 133.33 and
        /// the margin 33.33.
        /// </summary>
        public Thickness middleCircleMargin
        {
            get
            {
                return m_middleCircleMargin;
            }
            set
            {
                m_middleCircleMargin = value;
                OnPropertyChanged("middleCircleMargin");
            }
        }

        private double m_innerCircleSize = 100;
        public double innerCircleSize
        {
            get
            {
                return m_innerCircleSize;
            }
            set
            {
                m_innerCircleSize = value;
                OnPropertyChanged("innerCircleSize");
            }
        }

        private Thickness m_innerCircleMargin = new Thickness(17.5, 17.5, 0, 0);
        /// <summary>
        /// (outer − inner) / 2, which is 2·radius/3. With radius 100, the inner ring is 66.67 wide
        /// and offset by 66.67, so it sits centred.
        /// </summary>
        public Thickness innerCircleMargin
        {
            get
            {
                return m_innerCircleMargin;
            }
            set
            {
                m_innerCircleMargin = value;
                OnPropertyChanged("innerCircleMargin");
            }
        }
        private Thickness m_GScaleMargin = new Thickness(70, 35, 0, 0);
        /// <summary>
        /// Set at 7/9 and 4/9 of the outer diameter: radius 100 gives (155.56, 88.89).
        /// </summary>
        public Thickness GScaleMargin
        {
            get
            {
                return m_GScaleMargin;
            }
            set
            {
                m_GScaleMargin = value;
                OnPropertyChanged("GScaleMargin");
            }
        }
        private Thickness m_actualG;
        /// <summary>
        /// Live dot position as a margin. Each assignment first pushes the previous value into
        /// pastG1, whose setter pushes its own old value into pastG2, and so on down to pastG7. A
        /// single assignment therefore shifts the whole eight-point trail by one and drops the
        /// oldest point.
        /// </summary>
        public Thickness actualG
        {
            get
            {
                return m_actualG;
            }
            set
            {
                pastG1 = m_actualG;
                m_actualG = value;
                OnPropertyChanged("actualG");
            }
        }

        private Thickness m_pastG1;
        /// <summary>
        /// Hands its current value to pastG2 before storing the new one. The pastG setters below
        /// repeat this step down the chain.
        /// </summary>
        public Thickness pastG1
        {
            get
            {
                return m_pastG1;
            }
            set
            {
                pastG2 = m_pastG1;
                m_pastG1 = value;
                OnPropertyChanged("pastG1");
            }
        }
        private Thickness m_pastG2;
        public Thickness pastG2
        {
            get
            {
                return m_pastG2;
            }
            set
            {
                pastG3 = m_pastG2;
                m_pastG2 = value;
                OnPropertyChanged("pastG2");
            }
        }
        private Thickness m_pastG3;
        public Thickness pastG3
        {
            get
            {
                return m_pastG3;
            }
            set
            {
                pastG4 = m_pastG3;
                m_pastG3 = value;
                OnPropertyChanged("pastG3");
            }
        }
        private Thickness m_pastG4;
        public Thickness pastG4
        {
            get
            {
                return m_pastG4;
            }
            set
            {
                pastG5 = m_pastG4;
                m_pastG4 = value;
                OnPropertyChanged("pastG4");
            }
        }
        private Thickness m_pastG5;
        public Thickness pastG5
        {
            get
            {
                return m_pastG5;
            }
            set
            {
                pastG6 = m_pastG5;
                m_pastG5 = value;
                OnPropertyChanged("pastG5");
            }
        }
        private Thickness m_pastG6;
        public Thickness pastG6
        {
            get
            {
                return m_pastG6;
            }
            set
            {
                pastG7 = m_pastG6;
                m_pastG6 = value;
                OnPropertyChanged("pastG6");
            }
        }
        private Thickness m_pastG7;
        /// <summary>
        /// End of the trail: it stores the value without passing anything on, so whatever it held
        /// is discarded.
        /// </summary>
        public Thickness pastG7
        {
            get
            {
                return m_pastG7;
            }
            set
            {
                m_pastG7 = value;
                OnPropertyChanged("pastG7");
            }
        }

        private double m_connectPX = 50;
        /// <summary>
        /// Connecting point for the live dot. It uses the same scaling as the dots but is centred
        /// on the radius itself, without the shift of 4 in the dot margins. With radius 100, scale
        /// 2 and ay = 1 it is 133.33. It notifies only on change.
        /// </summary>
        public double connectPX
        {
            get
            {
                return m_connectPX;
            }
            set
            {
                if (m_connectPX != value)
                {
                    m_connectPX = value;
                    OnPropertyChanged("connectPX");
                }
            }
        }

        private double m_connectPY = 50;
        public double connectPY
        {
            get
            {
                return m_connectPY;
            }
            set
            {
                if (m_connectPY != value)
                {
                    m_connectPY = value;
                    OnPropertyChanged("connectPY");
                }
            }
        }

        private double m_GSensorRadius = 100;
        /// <summary>
        /// Setting the radius rebuilds all of the first video's G-sensor geometry: ring sizes and
        /// margins, scale label margin, live dot, seven trail points and connecting point. Any
        /// exception is reported in a message box instead of the log.
        /// </summary>
        public double GSensorRadius
        {
            get
            {
                return m_GSensorRadius;
            }
            set
            {
                try
                {

                    m_GSensorRadius = value;
                    OnPropertyChanged("GSensorRadius");
                    // Each ring property notifies on its own, so bindings receive one
                    // PropertyChanged per derived value after GSensorRadius itself.
                    outerCircleSize = m_GSensorRadius * 2;
                    middleCircleSize = (m_GSensorRadius * 2) * 2 / 3;
                    middleCircleMargin = new Thickness((m_GSensorRadius / 3), (m_GSensorRadius / 3), 0, 0);
                    innerCircleSize = (m_GSensorRadius * 2) / 3;
                    innerCircleMargin = new Thickness(m_GSensorRadius * 2 / 3, m_GSensorRadius * 2 / 3, 0, 0);
                    GScaleMargin = new Thickness(m_GSensorRadius * 2 * (7.0 / 9), m_GSensorRadius * 2 * (4.0 / 9), 0, 0);
                    // Each point is placed at radius − 4 plus the reading times radius·2/3/scale.
                    // With radius 100 and scale 2, the factor is 33.33, so ay = 1 and ax = 0.5
                    // give left 129.33 and top 79.33.
                    actualG = new Thickness(GSensorRadius - 4 + ay * GSensorRadius * 2 / 3 / GSensorScaleVideo1, GSensorRadius - 4 - ax * GSensorRadius * 2 / 3 / GSensorScaleVideo1, 0, 0);
                    // Each assignment here also cascades older points down the trail, but every
                    // following line overwrites the next point. After pastG7, point k holds the
                    // value computed from row k of m_GSensorList1. The top-down order matters:
                    // written from pastG7 upward, each cascade would overwrite values already
                    // computed.
                    pastG1 = new Thickness(GSensorRadius - 4 + m_GSensorList1[1, 0] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, GSensorRadius - 4 - m_GSensorList1[1, 1] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, 0, 0);
                    pastG2 = new Thickness(GSensorRadius - 4 + m_GSensorList1[2, 0] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, GSensorRadius - 4 - m_GSensorList1[2, 1] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, 0, 0);
                    pastG3 = new Thickness(GSensorRadius - 4 + m_GSensorList1[3, 0] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, GSensorRadius - 4 - m_GSensorList1[3, 1] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, 0, 0);
                    pastG4 = new Thickness(GSensorRadius - 4 + m_GSensorList1[4, 0] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, GSensorRadius - 4 - m_GSensorList1[4, 1] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, 0, 0);
                    pastG5 = new Thickness(GSensorRadius - 4 + m_GSensorList1[5, 0] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, GSensorRadius - 4 - m_GSensorList1[5, 1] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, 0, 0);
                    pastG6 = new Thickness(GSensorRadius - 4 + m_GSensorList1[6, 0] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, GSensorRadius - 4 - m_GSensorList1[6, 1] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, 0, 0);
                    pastG7 = new Thickness(GSensorRadius - 4 + m_GSensorList1[7, 0] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, GSensorRadius - 4 - m_GSensorList1[7, 1] * GSensorRadius * 2 / 3 / GSensorScaleVideo1, 0, 0);
                    // Uses the same factor as the dots around the centre (radius, radius), with no
                    // shift of 4.
                    connectPX = GSensorRadius + ay * GSensorRadius * 2 / 3 / GSensorScaleVideo1;
                    connectPY = GSensorRadius - ax * GSensorRadius * 2 / 3 / GSensorScaleVideo1;
                }
                catch (Exception e)
                {
                    // Unlike the player commands, this setter reports failures in a message box,
                    // so it does not depend on setLogManager having been called.
                    MessageBox.Show("Error in Setter GSensorRadius :\n" + e.Message);
                }
            }
        }

        private Visibility m_GSensorVisibilityV2 = Visibility.Hidden;

        public Visibility GSensorVisibilityV2
        {
            get
            {
                return m_GSensorVisibilityV2;
            }
            set
            {
                m_GSensorVisibilityV2 = value;
                OnPropertyChanged("GSensorVisibilityV2");
            }
        }



        private double m_GSensorRadius1 = 100;
        /// <summary>
        /// Second-video counterpart of GSensorRadius, using GSensorScaleVideo2, ax1, ay1 and
        /// m_GSensorList2. It has no try/catch, so any exception reaches the caller.
        /// </summary>
        public double GSensorRadius1
        {
            get
            {
                return m_GSensorRadius1;
            }
            set
            {
                m_GSensorRadius1 = value;
                OnPropertyChanged("GSensorRadius1");
                outerCircleSize1 = m_GSensorRadius1 * 2;
                middleCircleSize1 = (m_GSensorRadius1 * 2) * 2 / 3;
                middleCircleMargin1 = new Thickness((m_GSensorRadius1 / 3), (m_GSensorRadius1 / 3), 0, 0);
                innerCircleSize1 = (m_GSensorRadius1 * 2) / 3;
                innerCircleMargin1 = new Thickness(m_GSensorRadius1 * 2 / 3, m_GSensorRadius1 * 2 / 3, 0, 0);
                GScaleMargin1 = new Thickness(m_GSensorRadius1 * 2 * (7.0 / 9), m_GSensorRadius1 * 2 * (4.0 / 9), 0, 0);

                // With radius 100 and scale 2, the factor is 33.33 and dotOrigin is 96, giving the
                // same positions as the first video's formulas.
                double factor = GSensorRadius1 * 2 / 3 / GSensorScaleVideo2;
                double dotOrigin = GSensorRadius1 - 4;
                connectPX1 = GSensorRadius1 + ay1 * factor;
                connectPY1 = GSensorRadius1 - ax1 * factor;
                // Same top-down order as in GSensorRadius: the cascade started by actualG1 is
                // overwritten point by point, so each pastGk1 ends on row k of m_GSensorList2.
                actualG1 = new Thickness(dotOrigin + ay1 * factor, dotOrigin - ax1 * factor, 0, 0);
                pastG11 = new Thickness(dotOrigin + m_GSensorList2[1, 0] * factor, dotOrigin - m_GSensorList2[1, 1] * factor, 0, 0);
                pastG21 = new Thickness(dotOrigin + m_GSensorList2[2, 0] * factor, dotOrigin - m_GSensorList2[2, 1] * factor, 0, 0);
                pastG31 = new Thickness(dotOrigin + m_GSensorList2[3, 0] * factor, dotOrigin - m_GSensorList2[3, 1] * factor, 0, 0);
                pastG41 = new Thickness(dotOrigin + m_GSensorList2[4, 0] * factor, dotOrigin - m_GSensorList2[4, 1] * factor, 0, 0);
                pastG51 = new Thickness(dotOrigin + m_GSensorList2[5, 0] * factor, dotOrigin - m_GSensorList2[5, 1] * factor, 0, 0);
                pastG61 = new Thickness(dotOrigin + m_GSensorList2[6, 0] * factor, dotOrigin - m_GSensorList2[6, 1] * factor, 0, 0);
                pastG71 = new Thickness(dotOrigin + m_GSensorList2[7, 0] * factor, dotOrigin - m_GSensorList2[7, 1] * factor, 0, 0);
            }
        }
        private double m_outerCircleSize1 = 100;
        public double outerCircleSize1
        {
            get
            {
                return m_outerCircleSize1;
            }
            set
            {
                m_outerCircleSize1 = value;
                OnPropertyChanged("outerCircleSize1");
            }
        }

        private double m_middleCircleSize1 = 100;
        public double middleCircleSize1
        {
            get
            {
                return m_middleCircleSize1;
            }
            set
            {
                m_middleCircleSize1 = value;
                OnPropertyChanged("middleCircleSize1");
            }
        }

        private Thickness m_middleCircleMargin1 = new Thickness(17.5, 17.5, 0, 0);
        public Thickness middleCircleMargin1
        {
            get
            {
                return m_middleCircleMargin1;
            }
            set
            {
                m_middleCircleMargin1 = value;
                OnPropertyChanged("middleCircleMargin1");
            }
        }

        private double m_innerCircleSize1 = 100;
        public double innerCircleSize1
        {
            get
            {
                return m_innerCircleSize1;
            }
            set
            {
                m_innerCircleSize1 = value;
                OnPropertyChanged("innerCircleSize1");
            }
        }

        private Thickness m_innerCircleMargin1 = new Thickness(17.5, 17.5, 0, 0);
        public Thickness innerCircleMargin1
        {
            get
            {
                return m_innerCircleMargin1;
            }
            set
            {
                m_innerCircleMargin1 = value;
                OnPropertyChanged("innerCircleMargin1");
            }
        }
        private Thickness m_GScaleMargin1 = new Thickness(70, 35, 0, 0);
        public Thickness GScaleMargin1
        {
            get
            {
                return m_GScaleMargin1;
            }
            set
            {
                m_GScaleMargin1 = value;
                OnPropertyChanged("GScaleMargin1");
            }
        }
        private Thickness m_actualG1;
        /// <summary>
        /// Pushes the old live point into pastG11, which starts the same cascade as actualG, down
        /// to pastG71.
        /// </summary>
        public Thickness actualG1
        {
            get
            {
                return m_actualG1;
            }
            set
            {
                pastG11 = m_actualG1;
                m_actualG1 = value;
                OnPropertyChanged("actualG1");
            }
        }

        private Thickness m_pastG11;
        public Thickness pastG11
        {
            get
            {
                return m_pastG11;
            }
            set
            {
                pastG21 = m_pastG11;
                m_pastG11 = value;
                OnPropertyChanged("pastG11");
            }
        }
        private Thickness m_pastG21;
        public Thickness pastG21
        {
            get
            {
                return m_pastG21;
            }
            set
            {
                pastG31 = m_pastG21;
                m_pastG21 = value;
                OnPropertyChanged("pastG21");
            }
        }
        private Thickness m_pastG31;
        public Thickness pastG31
        {
            get
            {
                return m_pastG31;
            }
            set
            {
                pastG41 = m_pastG31;
                m_pastG31 = value;
                OnPropertyChanged("pastG31");
            }
        }
        private Thickness m_pastG41;
        public Thickness pastG41
        {
            get
            {
                return m_pastG41;
            }
            set
            {
                pastG51 = m_pastG41;
                m_pastG41 = value;
                OnPropertyChanged("pastG41");
            }
        }
        private Thickness m_pastG51;
        public Thickness pastG51
        {
            get
            {
                return m_pastG51;
            }
            set
            {
                pastG61 = m_pastG51;
                m_pastG51 = value;
                OnPropertyChanged("pastG51");
            }
        }
        private Thickness m_pastG61;
        public Thickness pastG61
        {
            get
            {
                return m_pastG61;
            }
            set
            {
                pastG71 = m_pastG61;
                m_pastG61 = value;
                OnPropertyChanged("pastG61");
            }
        }
        private Thickness m_pastG71;
        /// <summary>
        /// End of the second trail: stores without passing anything on.
        /// </summary>
        public Thickness pastG71
        {
            get
            {
                return m_pastG71;
            }
            set
            {
                m_pastG71 = value;
                OnPropertyChanged("pastG71");
            }
        }

        private double m_connectPX1 = 50;
        /// <summary>
        /// Connecting point for the second video, set from GSensorRadius1. It notifies only on
        /// change.
        /// </summary>
        public double connectPX1
        {
            get
            {
                return m_connectPX1;
            }
            set
            {
                if (m_connectPX1 != value)
                {
                    m_connectPX1 = value;
                    OnPropertyChanged("connectPX1");
                }
            }
        }

        private double m_connectPY1 = 50;
        public double connectPY1
        {
            get
            {
                return m_connectPY1;
            }
            set
            {
                if (m_connectPY1 != value)
                {
                    m_connectPY1 = value;
                    OnPropertyChanged("connectPY1");
                }
            }
        }
        #endregion

        #region  Constructor

        /// <summary>
        /// Does nothing beyond the field initialisers. The players and the log manager are assigned
        /// afterwards.
        /// </summary>
        public PlayerControler()
        {
            
        }
        #endregion

        #region Player
        /// <summary>
        /// Rewinds the target player to zero, pauses it and sets the speed property to 0, so the
        /// label shows "X0". Video1 and Video2 skip a null player. Both acts only when both players
        /// exist and otherwise does nothing.
        /// </summary>
        public void Stop(CmdTargetEnum _cmdTarget = CmdTargetEnum.Video1)
        {
            try
            {
                if (_cmdTarget == CmdTargetEnum.Video1)
                {
                    if (m_currentMedia != null)
                    {
                        // The position is reset before the pause, and the pause is not awaited, so
                        // Stop returns without waiting for the player to finish pausing.
                        m_currentMedia.Position = TimeSpan.FromSeconds(0);
                        m_currentMedia.Pause();
                        SpeedRatio = 0;
                    }
                }
                else if (_cmdTarget == CmdTargetEnum.Video2)
                {
                    if (m_currentMedia1 != null)
                    {
                        m_currentMedia1.Position = TimeSpan.FromSeconds(0);
                        m_currentMedia1.Pause();
                        SpeedRatio1 = 0;
                    }
                }
                else if (_cmdTarget == CmdTargetEnum.Both)
                {
                    if (m_currentMedia != null && m_currentMedia1 != null)
                    {
                        m_currentMedia.Position = TimeSpan.FromSeconds(0);
                        m_currentMedia1.Position = TimeSpan.FromSeconds(0);
                        m_currentMedia.Pause();
                        m_currentMedia1.Pause();
                        SpeedRatio = 0;
                        SpeedRatio1 = 0;
                    }
                }
            }
            catch (Exception Error)
            {
                // The failure is logged through the application dispatcher at Background priority,
                // so the log write runs on the dispatcher's thread wherever the failure happened.
                // The other commands log the same way.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.m_LogManager.WriteLog(new Log(DateTime.Now,"Exception STOP: " + Error.Message));

                }));
            }
        }
        /// <summary>
        /// Steps back one frame at an assumed 25 frames per second: (t·25 − 1) / 25 equals t − 0.04
        /// s, so 2.00 s becomes 1.96 s. A player at exactly zero is left alone. As an async void
        /// method it cannot be awaited by callers; the try block still catches exceptions thrown
        /// after an await.
        /// </summary>
        public async void PrevFrame(CmdTargetEnum _cmdTarget = CmdTargetEnum.Video1)
        {
            try
            {
                if (_cmdTarget == CmdTargetEnum.Both)
                {
                    // Acts only when both players are away from zero. Video 2 is not stepped on
                    // its own: it is set to video 1's new position plus VideoOffset, which also
                    // re-aligns the pair.
                    if (m_currentMedia.Position.TotalMilliseconds != 0 && m_currentMedia1.Position.TotalMilliseconds != 0)
                    {
                        double NewPos = (m_currentMedia.Position.TotalSeconds * 25 - 1) / 25;
                        double NewPos1 = (m_currentMedia1.Position.TotalSeconds * 25 - 1) / 25;
                        TimeSpan NewPosition = TimeSpan.FromSeconds(NewPos);
                        TimeSpan NewPosition1 = TimeSpan.FromSeconds(NewPos1);
                        // If the first player is not paused, Pause(0) pauses both players, and the
                        // positions move only after that completes.
                        if (m_currentMedia.MediaState != MediaState.Pause)
                            await Pause(0);
                        m_currentMedia.Position = NewPosition;

                        m_currentMedia1.Position = NewPosition + VideoOffset;
                    }
                }
                else if (_cmdTarget == CmdTargetEnum.Video1)
                {
                    // The Video1 branch also resets the playback rate to normal, but the
                    // SpeedRatio property and its label keep their previous values.
                    m_currentMedia.SpeedRatio = 1;
                    if (m_currentMedia.Position.TotalMilliseconds != 0)
                    {
                        double NewPos = (m_currentMedia.Position.TotalSeconds * 25 - 1) / 25;
                        TimeSpan NewPosition = TimeSpan.FromSeconds(NewPos);
                        if (m_currentMedia.MediaState != MediaState.Pause)
                            await Pause(1);
                        m_currentMedia.Position = NewPosition;
                    }
                }
                else if (_cmdTarget == CmdTargetEnum.Video2)
                {
                    if (m_currentMedia1.Position.TotalMilliseconds != 0)
                    {
                        double NewPos = (m_currentMedia1.Position.TotalSeconds * 25 - 1) / 25;
                        TimeSpan NewPosition = TimeSpan.FromSeconds(NewPos);
                        if (m_currentMedia1.MediaState != MediaState.Pause)
                            await Pause(2);
                        m_currentMedia1.Position = NewPosition;
                    }
                }
            }
            catch (Exception Error)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.m_LogManager.WriteLog(new Log(DateTime.Now, "Exception PREVFRAME: " + Error.Message));

                }));
            }
        }
        /// <summary>
        /// Steps forward 0.04 s, one frame at 25 per second, pausing the target first.
        /// </summary>
        public async void NextFrame(CmdTargetEnum _cmdTarget = CmdTargetEnum.Video1)
        {
            try
            {
                if (_cmdTarget == CmdTargetEnum.Video1)
                {
                    double NewPos = (m_currentMedia.Position.TotalSeconds * 25 + 1) / 25;
                    TimeSpan NewPosition = TimeSpan.FromSeconds(NewPos);
                    if (m_currentMedia.MediaState != MediaState.Pause)
                        await Pause(1);
                    // Single-player steps are clamped to the duration: 4.98 s plus a frame on a
                    // 5.00 s video lands exactly on 5.00 s.
                    if (NewPosition <= m_currentMedia.NaturalDuration)
                    {
                        m_currentMedia.Position = NewPosition;
                    }
                    else
                    {
                        m_currentMedia.Position = m_currentMedia.NaturalDuration.TimeSpan;
                    }
                }
                else if (_cmdTarget == CmdTargetEnum.Video2)
                {
                    double NewPos = (m_currentMedia1.Position.TotalSeconds * 25 + 1) / 25;
                    TimeSpan NewPosition = TimeSpan.FromSeconds(NewPos);
                    if (m_currentMedia1.MediaState != MediaState.Pause)
                        await Pause(2);
                    if (NewPosition <= m_currentMedia1.NaturalDuration)
                    {
                        m_currentMedia1.Position = NewPosition;
                    }
                    else
                    {
                        m_currentMedia1.Position = m_currentMedia1.NaturalDuration.TimeSpan;
                    }
                }
                else if (_cmdTarget == CmdTargetEnum.Both)
                {
                    if (m_currentMedia.MediaState != MediaState.Pause)
                        await Pause(0);
                    // Rounds video 1's position to hundredths before adding a frame, so 3.127 s
                    // becomes 3.13 + 0.04 = 3.17 s. No end clamp is applied here.
                    double NewPos = Math.Round(this.currentMedia.Position.TotalSeconds, 2) + 0.04;
                    TimeSpan NewPosition = TimeSpan.FromSeconds(NewPos);
                    m_currentMedia.Position = NewPosition;
                    // Video 2 follows at video 1's new position plus VideoOffset, keeping the pair
                    // aligned.
                    m_currentMedia1.Position = NewPosition + VideoOffset;
                }
            }
            catch (Exception Error)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.m_LogManager.WriteLog(new Log(DateTime.Now, "Exception NEXTFRAME: " + Error.Message));

                }));
            }
        }
        public void FastRewind(CmdTargetEnum _cmdTarget = CmdTargetEnum.Video1)
        {
            try
            {
            }
            catch (Exception Error)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.m_LogManager.WriteLog(new Log(DateTime.Now, "Exception FR: " + Error.Message));

                }));
            }
        }
        /// <summary>
        /// Applies a playback rate given as a percentage. It first calls Play, which starts the
        /// target and resets the rate to 1.
        /// </summary>
        private void ChangeSpeed(double _speedRatio, CmdTargetEnum _cmdTarget)
        {
            try
            {
                Play(_cmdTarget);
                // Blocks the calling thread for half a second between Play and the rate change; on
                // the UI thread, nothing is redrawn or handled during that time.
                System.Threading.Thread.Sleep(500);
                if (_cmdTarget == CmdTargetEnum.Video1)
                {
                    if (m_currentMedia != null)
                    {
                        // The player gets the fraction and the property the percentage: 200 gives
                        // rate 2.0, SpeedRatio 200 and label "X2". The int cast truncates, so
                        // 150.7 is shown as 150.
                        m_currentMedia.SpeedRatio = _speedRatio / 100;
                        SpeedRatio = (int)_speedRatio;
                    }
                }
                else if (_cmdTarget == CmdTargetEnum.Video2)
                {
                    if (m_currentMedia1 != null)
                    {
                        m_currentMedia1.SpeedRatio = _speedRatio / 100;
                        SpeedRatio1 = (int)_speedRatio;
                    }
                }
                else if (_cmdTarget == CmdTargetEnum.Both)
                {
                    if (m_currentMedia != null && m_currentMedia1 != null)
                    {
                        m_currentMedia1.SpeedRatio = _speedRatio / 100;
                        m_currentMedia.SpeedRatio = _speedRatio / 100;
                        SpeedRatio1 = (int)_speedRatio;
                        SpeedRatio = (int)_speedRatio;
                    }
                }
            }
            catch (Exception Error)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.m_LogManager.WriteLog(new Log(DateTime.Now, "Exception CHANGESPEED: " + Error.Message));

                }));
            }
        }
        /// <summary>
        /// Starts the target at normal rate and sets the SpeedRatio property to 100. There are no
        /// null checks, so an unassigned player throws, and the failure is logged.
        /// </summary>
        public void Play(CmdTargetEnum _cmdTarget = CmdTargetEnum.Video1)
        {
            try
            {
                if (_cmdTarget == CmdTargetEnum.Both)
                {
                    // Both rates are reset before either player starts, so neither starts at a
                    // rate left over from ChangeSpeed.
                    m_currentMedia.SpeedRatio = 1;
                    m_currentMedia1.SpeedRatio = 1;
                    SpeedRatio = 100;
                    SpeedRatio1 = 100;
                    m_currentMedia.Play();
                    m_currentMedia1.Play();
                }
                else if (_cmdTarget == CmdTargetEnum.Video1)
                {
                    m_currentMedia.SpeedRatio = 1;
                    m_currentMedia.Play();
                    SpeedRatio = 100;
                }
                else if (_cmdTarget == CmdTargetEnum.Video2)
                {
                    m_currentMedia1.SpeedRatio = 1;
                    m_currentMedia1.Play();
                    SpeedRatio1 = 100;
                }

            }
            catch (Exception Error)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.m_LogManager.WriteLog(new Log(DateTime.Now, "Exception Play: " + Error.Message));

                }));
            }
        }

        /// <summary>
        /// Player 1 is the first player, 2 the second and 0 both, paused in that order; any other
        /// number does nothing. The other commands await this so that positions change only after
        /// the pause. Failures are shown in a message box, not logged.
        /// </summary>
        public async Task Pause(int Player)
        {
            try
            {
                if (Player == 1)
                {
                    await m_currentMedia.Pause();
                }
                else if (Player == 2)
                {
                    await m_currentMedia1.Pause();
                }
                else if (Player == 0)
                {
                    await m_currentMedia.Pause();
                    await m_currentMedia1.Pause();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in Pause : \n" + ex.Message);
            }
        }

        /// <summary>
        /// Moves the first player, pausing it first if it is playing. With a known duration,
        /// targets in [0, duration) are used as given. A negative target goes to zero, and one at
        /// or past the end goes to the duration. With an unknown duration, the target is applied
        /// without checks.
        /// </summary>
        public async void seekToPosition(TimeSpan _newPos)
        {
            try
            {
                // The duration is read before any null test, so an unassigned first player throws
                // here and is logged.
                if (m_currentMedia.NaturalDuration.HasTimeSpan)
                {
                    if (this.m_currentMedia != null && _newPos >= TimeSpan.Zero && this.m_currentMedia.NaturalDuration > _newPos)
                    {
                        if (this.m_currentMedia.MediaState == MediaState.Play)
                            await Pause(1);
                    }
                    else if (this.m_currentMedia != null)
                    {
                        if (this.m_currentMedia.MediaState == MediaState.Play)
                            await Pause(1);
                        // Zero is already in range, so only negative targets reach this branch and
                        // become zero.
                        if (_newPos <= TimeSpan.Zero)
                        {
                            _newPos = TimeSpan.Zero;
                        }
                        else
                            _newPos = m_currentMedia.NaturalDuration.TimeSpan;
                    }
                }
                // Clamped targets fall through to this assignment too, unlike seekToPosition1,
                // which returns early after clamping.
                m_currentMedia.Position = _newPos;
            }
            catch (Exception Error)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.m_LogManager.WriteLog(new Log(DateTime.Now, "Exception seekToPosition: " + Error.Message));

                }));
            }
        }
        /// <summary>
        /// Second-player counterpart of seekToPosition; its argument is in video 1's time. Failures
        /// are logged with the same text as seekToPosition.
        /// </summary>
        public async void seekToPosition1(TimeSpan _newPos)
        {
            try
            {
                if (m_currentMedia1.NaturalDuration.HasTimeSpan)
                {
                    // The range check is done in the second video's own time, i.e. after adding
                    // VideoOffset. Only a strictly positive _newPos + VideoOffset counts as in range.
                    if (this.m_currentMedia1 != null && _newPos + VideoOffset > TimeSpan.Zero && this.m_currentMedia1.NaturalDuration > _newPos + VideoOffset)
                    {
                        if (this.m_currentMedia1.MediaState == MediaState.Play)
                            await Pause(2);
                    }
                    else if (this.m_currentMedia1 != null)
                    {
                        if (this.m_currentMedia1.MediaState == MediaState.Play)
                            await Pause(2);
                        // A target at or below zero goes to 0; one past the end goes to 42 ms
                        // before the end. The return skips the offset assignment below.
                        if (_newPos + VideoOffset <= TimeSpan.Zero)
                            this.m_currentMedia1.Position = TimeSpan.Zero;
                        else
                            this.m_currentMedia1.Position = m_currentMedia1.NaturalDuration.TimeSpan - TimeSpan.FromMilliseconds(42);
                        return;
                    }
                }
                // Unless clamped above, the final position is _newPos + VideoOffset. For example, seeking to 10 s
                // with an offset of 1.5 s puts the second video at 11.5 s.
                m_currentMedia1.Position = _newPos + VideoOffset;
            }
            catch (Exception Error)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.m_LogManager.WriteLog(new Log(DateTime.Now, "Exception seekToPosition: " + Error.Message));

                }));
            }

        }

        /// <summary>
        /// Shows an open-file dialog starting in VideoPath, with filters for MP4, AVI or any file.
        /// For Both, the same file is loaded into both players.
        /// </summary>
        public void OpenFile(CmdTargetEnum _cmdTarget = CmdTargetEnum.Video1)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();

                openFileDlg.InitialDirectory = VideoPath;
                openFileDlg.Filter = "MP4 Files|*.mp4|AVI files|*.avi|All|*.*";

                // ShowDialog returns a nullable bool, so only an explicit true counts; cancelling
                // or closing the dialog leaves both players unchanged.
                if (openFileDlg.ShowDialog(this.ParentWindow) == true)
                {
                    string fileName = openFileDlg.FileName;

                    if (_cmdTarget == CmdTargetEnum.Video1)
                    {
                        currentMedia.Source = new Uri(@fileName);
                    }
                    else if (_cmdTarget == CmdTargetEnum.Video2)
                    {
                        currentMedia1.Source = new Uri(@fileName);
                    }
                    else if (_cmdTarget == CmdTargetEnum.Both)
                    {
                        // The two players get separate Uri objects built from the same path.
                        currentMedia.Source = new Uri(@fileName);
                        currentMedia1.Source = new Uri(@fileName);
                    }
                }
            }
            catch (Exception Error)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.m_LogManager.WriteLog(new Log(DateTime.Now, "Exception OPENFILE: " + Error.Message));

                }));
            }
        }
        public void ClosePlayer()
        {

            this.OnCloseApp(EventArgs.Empty);
        }
        public void LoadConfiguration()
        {
        }

        /// <summary>
        /// Loads an address into the target players and resets their rate to 1. The SpeedRatio
        /// properties are not touched, so their labels keep their old values.
        /// </summary>
        public void Open(string _mediaUrl, CmdTargetEnum _target)
        {
            try
            {
                // MediaURL is set first and keeps the address even if a Uri below throws. new Uri
                // throws UriFormatException for a relative path, and the catch block logs it. With
                // Both, video 1 is set up before video 2, so a failure on video 2 leaves video 1
                // loaded.
                this.MediaURL = _mediaUrl;
                if (_target == CmdTargetEnum.Video1 || _target == CmdTargetEnum.Both)
                {
                    this.currentMedia.Source = new Uri(_mediaUrl);
                    this.currentMedia.SpeedRatio = 1;
                }

                if (_target == CmdTargetEnum.Video2 || _target == CmdTargetEnum.Both)
                {
                    this.currentMedia1.Source = new Uri(_mediaUrl);
                    this.currentMedia1.SpeedRatio = 1;
                }
            }
            catch (Exception Error)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.m_LogManager.WriteLog(new Log(DateTime.Now, "Exception Open: " + Error.Message));

                }));
            }
        }
        /// <summary>
        /// Lets the dispatcher work through its queue before returning, then resumes the caller. It
        /// must run on the dispatcher's own thread, because PushFrame requires that.
        /// </summary>
        public void AllowUIToUpdate(System.Windows.Threading.Dispatcher dispatcher)
        {
            var frame = new System.Windows.Threading.DispatcherFrame();
            // The callback, queued at Render priority, ends the nested frame once the dispatcher
            // reaches it. Operations at Render priority or higher that were queued earlier run
            // first; lower-priority work may still be pending on return.
            dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Render,
            new System.Windows.Threading.DispatcherOperationCallback(parameter =>
            {
                frame.Continue = false;
                return null;
            }), null);
            // Blocks here, pumping messages, until the callback sets Continue to false.
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Formats a lap as "Lap n", four spaces, then LapTime read as hundredths.
        /// </summary>
        public string BuildLapStr(int LapNum, int LapTime)
        {
            string result = "";
            try
            {
                int cs = LapTime % 100;
                int inter = LapTime / 100;
                // For LapTime 12345: cs is 45 and inter 123, so sec is 2 and min 3. The text is
                // "Lap 1    2'03''45": the digit before the apostrophe is inter / 60 and the two
                // after it inter % 60.
                int sec = inter / 60;
                int min = inter % 60;
                result = "Lap " + LapNum.ToString() + "    " + sec.ToString("0") + "'" + min.ToString("00") + "''" + cs.ToString("00");
            }
            catch (Exception Error)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.m_LogManager.WriteLog(new Log(DateTime.Now, "Exception BuildLapStr: " + Error.Message));

                }));
            }
            // The result starts empty, so if anything in the try block throws, an empty string is
            // returned after logging.
            return result;
        }
        #endregion

        /// <summary>
        /// Releases nothing: the players are neither stopped nor closed here, and the log manager
        /// is kept.
        /// </summary>
        public override void Dispose()
        {

        }
    }
}
