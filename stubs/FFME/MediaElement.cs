// Stand-in for the FFME video player control: a UserControl that hosts WPF's own
// System.Windows.Controls.MediaElement and hands playback to it (no FFmpeg).
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Unosquare.FFME
{
    public class MediaElement : UserControl
    {
        private readonly System.Windows.Controls.MediaElement m_Player = new System.Windows.Controls.MediaElement();
        private MediaState m_MediaState = MediaState.Close;

        public MediaElement()
        {
            // Manual lets Play, Pause and Stop be called from code.
            m_Player.LoadedBehavior = MediaState.Manual;
            m_Player.UnloadedBehavior = MediaState.Manual;
            m_Player.ScrubbingEnabled = true;
            m_Player.MediaOpened += Player_MediaOpened;
            m_Player.MediaEnded += Player_MediaEnded;
            Content = m_Player;
        }

        /// <summary>
        /// Kept only; WPF's player needs no FFmpeg folder.
        /// </summary>
        public static string FFmpegDirectory { get; set; }

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;

        public Uri Source
        {
            get
            {
                return m_Player.Source;
            }
            set
            {
                m_Player.Source = value;
                m_MediaState = value == null ? MediaState.Close : MediaState.Stop;
            }
        }

        public MediaState MediaState
        {
            get
            {
                return m_MediaState;
            }
        }

        public TimeSpan Position
        {
            get
            {
                return m_Player.Position;
            }
            set
            {
                m_Player.Position = value;
            }
        }

        public Duration NaturalDuration
        {
            get
            {
                return m_Player.NaturalDuration;
            }
        }

        public bool HasVideo
        {
            get
            {
                return m_Player.HasVideo;
            }
        }

        public int NaturalVideoWidth
        {
            get
            {
                return m_Player.NaturalVideoWidth;
            }
        }

        public int NaturalVideoHeight
        {
            get
            {
                return m_Player.NaturalVideoHeight;
            }
        }

        public double SpeedRatio
        {
            get
            {
                return m_Player.SpeedRatio;
            }
            set
            {
                m_Player.SpeedRatio = value;
            }
        }

        public double Volume
        {
            get
            {
                return m_Player.Volume;
            }
            set
            {
                m_Player.Volume = value;
            }
        }

        /// <summary>
        /// Play, Pause and Stop call WPF's player and return an already completed task, and
        /// MediaState is set here by hand, not read back from the player; FFME's own methods are
        /// asynchronous, complete once its media engine has acted, and its state comes from that
        /// engine.
        /// </summary>
        public Task Play()
        {
            m_Player.Play();
            m_MediaState = MediaState.Play;
            return Task.CompletedTask;
        }

        public Task Pause()
        {
            m_Player.Pause();
            m_MediaState = MediaState.Pause;
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            m_Player.Stop();
            m_MediaState = MediaState.Stop;
            return Task.CompletedTask;
        }

        private void Player_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (MediaOpened != null)
            {
                MediaOpened(this, e);
            }
        }

        private void Player_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Playback halts on the last frame.
            m_MediaState = MediaState.Pause;
            if (MediaEnded != null)
            {
                MediaEnded(this, e);
            }
        }
    }
}
