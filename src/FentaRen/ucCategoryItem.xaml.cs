/*
 * Shows one category as a WPF user control: a logo and caption above a list of device buttons.
 * Every constructor calls Initialize. It loads the XAML, hooks the HideList and ShowList
 * storyboards when those resources exist, sets the image and caption, and keeps the main window so
 * it can be passed to each device button. The AddDevice methods append buttons to DeviceList,
 * which clears its own selection at once. Hovering over the control adds a white glow to the logo
 * grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;




namespace FentaRen
{
    /// <summary>
    /// Interaction logic for ucCategoryItem.xaml
    /// </summary>
    public partial class ucCategoryItem : UserControl
    {
          /// <summary>
          /// Passed to the device buttons built from a profile or from a name. It is null when the
          /// parameterless constructor is used.
          /// </summary>
          private Window1 mainWindow;

        /// <summary>
        /// Initialize creates this brush as pink with opacity 0, so it paints nothing visible until
        /// its opacity is raised.
        /// </summary>
        private SolidColorBrush m_Brush;
        private string m_sCategoryName;

        public SolidColorBrush Brush
        {
            get { return m_Brush; }
            set { m_Brush = value; }
        }
        
        public string CategoryName
        {
            get { return m_sCategoryName; }
            set { m_sCategoryName = value; }
        }
        
        private Storyboard hideListStoryboard = null;   
        private Storyboard showListStoryboard = null;      

        public ucCategoryItem()
        {
            Initialize(string.Empty, string.Empty, null);
        }

      

        public ucCategoryItem(string sImagePath, Window1 window1)
        {
            Initialize(sImagePath, string.Empty, window1);
        }

        public ucCategoryItem(string sImagePath, string sName,Window1 window1)
        {
            Initialize(sImagePath, sName, window1); 
        }

        private void Initialize(string sImagePath, string sName, Window1 window1)
        {
            // Must run first, because the Resources lookups and the named elements tbCategoryName
            // and CategoryImage exist only after the XAML is loaded.
            InitializeComponent();

            hideListStoryboard = (Storyboard)this.Resources["HideList"];
            if (null != hideListStoryboard)
            {
                hideListStoryboard.Completed += new EventHandler(hideListStoryboard_Completed);
            }
          
            showListStoryboard = (Storyboard)this.Resources["ShowList"];
            if (null != showListStoryboard)
            {
                showListStoryboard.Completed += new EventHandler(showListStoryboard_Completed);
            }
          
          
            // An empty path keeps whatever image the XAML sets. A non-empty path must be an
            // absolute URI, or the Uri constructor throws.
            if (!string.IsNullOrEmpty(sImagePath))
            {
                this.Source = new BitmapImage(new Uri(sImagePath));
            }
           
            m_sCategoryName = sName;
            this.tbCategoryName.Text = sName;
            mainWindow = window1;

            m_Brush = new SolidColorBrush(Colors.Pink);
          m_Brush.Opacity = 0.0;
    
        }

        void hideListStoryboard_Completed(object sender, EventArgs e)
        {
        }

        void showListStoryboard_Completed(object sender, EventArgs e)
        {
        }

        public ImageSource Source
        {
            get { return this.CategoryImage.Source; }
            set { this.CategoryImage.Source = value; }
        }
        
        /// <summary>
        /// Sets only the button's caption. Unlike the other overloads, it passes no Profile and no
        /// main window to the button.
        /// </summary>
        public ucDeviceButton AddDevice(string sNewDevice)
        {
            ucDeviceButton ucDeviceButton = new ucDeviceButton();
            ucDeviceButton.nameButton.Content = sNewDevice;
            this.DeviceList.Items.Add(ucDeviceButton);

            return ucDeviceButton;
        }

        public ucDeviceButton AddDevice(Profile profile)
        {
            ucDeviceButton ucDeviceButton = new ucDeviceButton(profile,mainWindow);
            this.DeviceList.Items.Add(ucDeviceButton);

            return ucDeviceButton;
        }

        /// <summary>
        /// Adds one button per name, in input order, and returns them in that same order. An empty
        /// array adds nothing and returns an empty array; a null array throws.
        /// </summary>
        public ucDeviceButton[] AddDevices(string[] sNewDevices)
        {
            ucDeviceButton[] ucDeviceButtons = new ucDeviceButton[sNewDevices.Length];
            for (int idx = 0; idx < sNewDevices.Length; idx++)
            {
                ucDeviceButtons[idx] = new ucDeviceButton(sNewDevices[idx], mainWindow);
                this.DeviceList.Items.Add(ucDeviceButtons[idx]);
            }

            return ucDeviceButtons;
        }

        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the selection right after it happens, so no device stays highlighted. The
            // reset raises this handler once more, but setting -1 again changes nothing, so the
            // chain stops there.
            this.DeviceList.SelectedIndex = -1;
        }

        private void CategoryItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A new glow is built on each mouse enter. Direction 270 with ShadowDepth 5 moves the
            // glow 5 units straight down.
            DropShadowEffect glow = new DropShadowEffect();
            glow.Color = Colors.White;
            glow.BlurRadius = 30;
            glow.ShadowDepth = 5;
            glow.Direction = 270;
            LogoGrid.Effect = glow;
        }

        private void CategoryItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LogoGrid.Effect = null;
        }

        private void DeviceList_HitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Window1 window = System.Windows.Application.Current.MainWindow as Window1;
        }
     
                   
    }


}
