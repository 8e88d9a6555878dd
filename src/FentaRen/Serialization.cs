/*
 * Holds user settings as plain read-write properties: three feature flags, the window's state and
 * bounds, and two target folder paths. The public parameterless constructor and public setters let
 * a serializer create the object and fill each property by name. No value is checked, so bounds
 * may be zero or lie off-screen, and paths stay null until they are set.
 */
using System.Windows;

namespace FentaRen
{
    public class Serialization
    {
        private bool m_bKeepScreenSizeAndLocation;
        private bool m_bAutoUpdate;
        private bool m_bPlayerCountTimeUp;
        /// <summary>
        /// This is WPF's WindowState, so saving it with the bounds below lets a window be restored
        /// as normal, minimized or maximized.
        /// </summary>
        private WindowState m_windowState;
        /// <summary>
        /// Like Window.Left and Window.Top, these are in WPF device-independent units, where one
        /// unit is 1/96 inch.
        /// </summary>
        private double m_dWindowLeft;
        private double m_dWindowTop;
        private double m_dWindowWidth;
        private double m_dWindowHeight;
        private string m_sConversionTargetPath;
        private string m_sDownloadTargetPath;
        
        public Serialization()
        {
        }

        public bool KeepScreenSizeAndLocation
        {
            get { return m_bKeepScreenSizeAndLocation; }
            set { m_bKeepScreenSizeAndLocation = value; }
        }

        public bool AutoUpdate
        {
            get { return m_bAutoUpdate; }
            set { m_bAutoUpdate = value; }
        }

        public bool PlayerCountTimeUp
        {
            get { return m_bPlayerCountTimeUp; }
            set { m_bPlayerCountTimeUp = value; }
        }

        public WindowState WindowState 
        {
            get { return m_windowState; }
            set { m_windowState = value; }
        }

        public double WindowLeft 
        {
            get { return m_dWindowLeft; }
            set { m_dWindowLeft = value; }
        }

        public double WindowTop 
        {
            get { return m_dWindowTop; }
            set { m_dWindowTop = value; }
        }

        public double WindowWidth 
        {
            get { return m_dWindowWidth; }
            set { m_dWindowWidth = value; }
        }

        public double WindowHeight 
        {
            get { return m_dWindowHeight; }
            set { m_dWindowHeight = value; }
        }

        public string ConversionTargetPath
        {
            get { return m_sConversionTargetPath; }
            set { m_sConversionTargetPath = value; }
        }

        public string DownloadTargetPath
        {
            get { return m_sDownloadTargetPath; }
            set { m_sDownloadTargetPath = value; }
        }
        
    }
}
