/*
 * Shows a profile's name as a tile, draws a border while the pointer is over it, and passes its
 * Profile to the owning Window1 when clicked. The constructors set different amounts of state. The
 * parameterless one leaves both the window and the profile null, so clicks do nothing. The string
 * overload creates a new Profile that holds only the name. Each handler runs its work only on the
 * owning dispatcher's thread; from any other thread it posts itself back with the same arguments.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace FentaRen
{
    /// <summary>
    /// Interaction logic for ucDeviceButton.xaml
    /// </summary>
    public partial class ucDeviceButton : UserControl
    {
        /// <summary>
        /// Sent to Window1.OnDeviceButtonClicked on click; null after the parameterless or
        /// window-only constructor.
        /// </summary>
        private Profile m_Profile;
        /// <summary>
        /// Owning window; while null, Button_MouseUp returns without notifying anything.
        /// </summary>
        private Window1 mainWindow;

        public ucDeviceButton()
        {
            InitializeComponent();
        }

        public ucDeviceButton(Window1 window1)
        {
            InitializeComponent();
            this.mainWindow = window1;
        }
        
        /// <summary>
        /// Reads profile.Name at once, so the profile must not be null here.
        /// </summary>
        public ucDeviceButton(Profile profile, Window1 window1)
        {
            InitializeComponent();
            this.mainWindow = window1;
            this.m_Profile = profile;
            this.tbName.Text = profile.Name;
        }

        /// <summary>
        /// Builds a Profile from the name alone; other Profile members keep their defaults.
        /// </summary>
        public ucDeviceButton(string sProfileName, Window1 window1)
        {
            InitializeComponent();
            this.mainWindow = window1;
            m_Profile = new Profile();
            m_Profile.Name = sProfileName;

            this.tbName.Text = sProfileName;
        }

        #region member accesors

        /// <summary>
        /// The setter changes which Profile is sent on click but leaves tbName unchanged.
        /// </summary>
        public Profile Profile
        {
            get
            {
                return this.m_Profile;
            }
            set
            {
                this.m_Profile = value;
            }
        }
        #endregion

        /// <summary>
        /// Hover highlight: shows rectBorder, which DeviceButton_MouseLeave hides again.
        /// </summary>
        private void DeviceButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.CheckAccess())
            {
                this.rectBorder.Visibility = Visibility.Visible;
            }
            else
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MouseEventHandler(DeviceButton_MouseEnter), sender, e);
        }

        private void DeviceButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.CheckAccess())
            {
                this.Foreground = new SolidColorBrush(Colors.White);
                this.rectBorder.Visibility = Visibility.Hidden;
            }
            else
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MouseEventHandler(DeviceButton_MouseLeave), sender, e);
        }

        /// <summary>
        /// Does nothing without a window; otherwise calls OnDeviceButtonClicked on the window's
        /// dispatcher thread.
        /// </summary>
        private void Button_MouseUp(object sender, RoutedEventArgs e)
        {
            if (this.mainWindow == null)
                return;

            if (this.mainWindow.CheckAccess())
            {
                this.mainWindow.OnDeviceButtonClicked(this.m_Profile);
            }
            else
                this.mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MouseEventHandler(Button_MouseUp), sender, e);
        }
    }
}
