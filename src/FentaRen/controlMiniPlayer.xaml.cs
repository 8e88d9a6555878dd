using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace FentaRen
{
    /// <summary>
    /// The converter's preview player (contrMiniPlayer) and the cut view's player
    /// (contrCutPlayer): a MediaElement with a play/pause button, a time display and the cut
    /// button, whose Click the converter handles.
    /// </summary>
    public partial class controlMiniPlayer : UserControl
    {
        // true once the opened media has fired MediaOpened, false after ClosePlayerWindow
        public bool bMediaLoaded = false;

        // The time display counts the elapsed time up when true, the remaining time down when
        // false. A click on the display switches it; Window1 saves and restores it.
        public bool m_bPlayerCountTimeUp = true;

        private bool m_bPlaying = false;
        // position to show once the media has opened, in seconds
        private long m_lStartSeconds = 0;
        // updates the time display while media is loaded
        private DispatcherTimer m_TimeTimer = new DispatcherTimer();

        public controlMiniPlayer()
        {
            InitializeComponent();

            m_TimeTimer.Interval = TimeSpan.FromMilliseconds(250);
            m_TimeTimer.Tick += new EventHandler(m_TimeTimer_Tick);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(controlMiniPlayer_IsVisibleChanged);
        }

        //! Open a file, shown paused at its start
        // fileName is the list's display name; only the path is needed to open the file.
        public void miniPlayer_OpenFile(string fileName, string fileLink)
        {
            OpenMedia(fileLink, 0);
        }

        //! Open a DVD title, shown paused at startSeconds
        // fileLink is ...\VIDEO_TS\VIDEO_TS.IFO and title MediaReveal's zero-based title index.
        // The title is taken to be title set title + 1 (one title per title set, as on most
        // discs), and only that set's first VOB is opened, so a position beyond that file's end
        // cannot be shown. MediaElement cannot choose DVD streams, so audioStreamId and
        // subpictureStreamId are not used: it plays the VOB's first audio stream, without
        // subpictures.
        public void miniPlayer_OpenDVD(string fileLink, int title, int audioStreamId, int subpictureStreamId, long startSeconds)
        {
            string sVob = Path.Combine(Path.GetDirectoryName(fileLink), string.Format("VTS_{0:00}_1.VOB", title + 1));
            OpenMedia(sVob, startSeconds);
        }

        private void OpenMedia(string sPath, long lStartSeconds)
        {
            ClosePlayerWindow();

            m_lStartSeconds = lStartSeconds;
            mediaPlayer.Source = new Uri(sPath);
            // With LoadedBehavior Manual this opens the media and leaves it paused on its first
            // frame; mediaPlayer_MediaOpened moves it to the start position.
            mediaPlayer.Play();
            mediaPlayer.Pause();
        }

        //! Stop and unload the media
        public void ClosePlayerWindow()
        {
            m_TimeTimer.Stop();
            mediaPlayer.Stop();
            mediaPlayer.Close();
            // A Source left set would keep the same path from opening again.
            mediaPlayer.Source = null;

            bMediaLoaded = false;
            m_bPlaying = false;
            btnPlayerPlay.Content = "Play";
            txtPlayerTime.Text = "--:--:--";
        }

        //! Fit the video to the display border
        // The video keeps its aspect ratio inside that size (Stretch Uniform).
        public void ResizePlayerWindow()
        {
            mediaPlayer.Width = borderPlayerVideoDisplay.ActualWidth;
            mediaPlayer.Height = borderPlayerVideoDisplay.ActualHeight;
        }

        //! Position in seconds
        public double GetCurrentPosistion()
        {
            return mediaPlayer.Position.TotalSeconds;
        }

        private void mediaPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            mediaPlayer.Position = TimeSpan.FromSeconds(m_lStartSeconds);
            bMediaLoaded = true;

            ResizePlayerWindow();
            ShowTime();
            m_TimeTimer.Start();
        }

        private void mediaPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            // back to the start, ready to play again
            mediaPlayer.Stop();
            m_bPlaying = false;
            btnPlayerPlay.Content = "Play";
        }

        private void btnPlayerPlay_Click(object sender, RoutedEventArgs e)
        {
            if (!bMediaLoaded)
                return;

            if (m_bPlaying)
            {
                mediaPlayer.Pause();
                m_bPlaying = false;
                btnPlayerPlay.Content = "Play";
            }
            else
            {
                mediaPlayer.Play();
                m_bPlaying = true;
                btnPlayerPlay.Content = "Pause";
            }
        }

        // A player that is hidden (the cut panel closed, the converter view left) pauses.
        private void controlMiniPlayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible && m_bPlaying)
            {
                mediaPlayer.Pause();
                m_bPlaying = false;
                btnPlayerPlay.Content = "Play";
            }
        }

        private void txtPlayerTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_bPlayerCountTimeUp = !m_bPlayerCountTimeUp;

            if (bMediaLoaded)
                ShowTime();
        }

        private void borderPlayerVideoDisplay_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizePlayerWindow();
        }

        private void m_TimeTimer_Tick(object sender, EventArgs e)
        {
            ShowTime();
        }

        // Elapsed time as "00:01:15", remaining time as "-00:02:40". Media without a known
        // length shows the elapsed time.
        private void ShowTime()
        {
            TimeSpan tsPosition = mediaPlayer.Position;
            if (m_bPlayerCountTimeUp || !mediaPlayer.NaturalDuration.HasTimeSpan)
            {
                txtPlayerTime.Text = new TimeSpan(0, 0, (int)tsPosition.TotalSeconds).ToString();
            }
            else
            {
                TimeSpan tsRemaining = mediaPlayer.NaturalDuration.TimeSpan - tsPosition;
                txtPlayerTime.Text = "-" + new TimeSpan(0, 0, (int)tsRemaining.TotalSeconds).ToString();
            }
        }
    }
}
