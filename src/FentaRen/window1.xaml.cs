/*
 * Runs the main window of an audio format converter. It has a borderless custom title bar that
 * calls Win32 system-menu functions, a tile menu of audio profiles that opens the converter page,
 * and overlay panels (settings, about, update, message box) that blur the main grid while they are
 * open. The constructor reads assembly attributes to build per-user paths, copies newer profile
 * XML files into the user's folder, and creates one tile per audio format. On Loaded, AshInet2Api
 * is initialized, and only a successful start builds the caption context menus. Window_Loaded
 * restores saved settings. Window_Closing either asks for confirmation while a conversion runs, or
 * saves settings and shuts the API down; the timer handlers pass their work back to the dispatcher
 * thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using Cygnicon.CyUtil.Win32;
using Ralbevel.ApplicationUtils;
using Ralbevel.Exceptions;
using Ralbevel.Localization;
using VideoSites;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace FentaRen
{


    public partial class Window1 : Window
    {
        private const string c_sCatIdMobilePhone = "Mobile Phone";
        private const string c_sCatIdPmp = "Portable Media Player";
        private const string c_sCatIdComputer = "Computer";
        private const string c_sCatIdMediaStorage = "Media Storage";
        private const string c_sCatIdDvdPlayer = "DVD-Player";
        private const string c_sCatIdInternet = "Web";
        private const string c_sCatIdHighDef = "HD";
        private const string c_sCatIdGameConsole = "Game Console";
        private const string c_sCatIdPocketPc = "Pocket PC";
        private const string c_sCatIdSatNav = "Navigator";
        private const int c_nTotalNumberOfProfiles = 10;

        /// <summary>
        /// Every command routed through this binding is always enabled; no command state is
        /// checked.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }


        /// <summary>
        /// GetSystemMenu with bRevert false returns the window's existing system menu, which
        /// TitleBarLogo_MouseLeftButtonDown changes and then shows.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool InsertMenu(IntPtr hMenu, Int32 wPosition, Int32 wFlags, Int32 wIDNewItem, string lpNewItem);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        [DllImport("user32.dll")]
        private static extern UInt32 TrackPopupMenuEx(IntPtr hMenu, UInt32 uFlags, int x, int y, IntPtr hWnd, IntPtr tpmParams);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);



        /// <summary>
        /// Standard Win32 message and flag values for the P/Invoke calls above. Most are kept for
        /// completeness, and the shown code uses only a few of them.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x112;
        public const int WM_CLOSE = 0x10;

        public const UInt32 TPM_RETURNCMD = 0x0100;

        private const UInt32 MF_INSERT = 0x00000000;
        private const UInt32 MF_CHANGE = 0x00000080;
        private const UInt32 MF_APPEND = 0x00000100;
        private const UInt32 MF_DELETE = 0x00000200;
        private const UInt32 MF_REMOVE = 0x00001000;

        private const UInt32 MF_BYCOMMAND = 0x00000000;
        private const UInt32 MF_BYPOSITION = 0x00000400;

        private const UInt32 MF_SEPARATOR = 0x00000800;

        private const UInt32 MF_ENABLED = 0x00000000;
        private const UInt32 MF_GRAYED = 0x00000001;
        private const UInt32 MF_DISABLED = 0x00000002;

        private const UInt32 MF_UNCHECKED = 0x00000000;
        private const UInt32 MF_CHECKED = 0x00000008;
        private const UInt32 MF_USECHECKBITMAPS = 0x00000200;

        private const UInt32 MF_STRING = 0x00000000;
        private const UInt32 MF_BITMAP = 0x00000004;
        private const UInt32 MF_OWNERDRAW = 0x00000100;

        private const UInt32 MF_POPUP = 0x00000010;
        private const UInt32 MF_MENUBARBREAK = 0x00000020;
        private const UInt32 MF_MENUBREAK = 0x00000040;
        
        private const uint SC_SIZE = 0xF000;
        private const uint SC_MOVE = 0xF010;
        private const uint SC_MINIMIZE = 0xF020;
        private const uint SC_MAXIMIZE = 0xF030;
        private const uint SC_NEXTWINDOW = 0xF040;
        private const uint SC_PREVWINDOW = 0xF050;
        private const uint SC_CLOSE = 0xF060;
        private const uint SC_RESTORE = 0xF120;

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        private const int WM_SHOWWINDOW = 0x18;

        /// <summary>
        /// Interval in milliseconds for the two scroll timers declared in the Settings region (10
        /// ms).
        /// </summary>
        private const double c_dScrollInterval = 10d;
        private const double c_dScrollStep = 3d;

        /// <summary>
        /// Returns IntPtr.Zero and never sets handled, so every message, WM_SYSCOMMAND included,
        /// goes on to default processing.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND)
            {
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// A double-click on the logo closes the window. A single click opens the system menu just
        /// below the title bar.
        /// </summary>
        private void TitleBarLogo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                this.Close();
            }
            else
            {
                // Restore is greyed out in the normal state and enabled when maximized or
                // minimized, so the menu offers only a state change that can happen.
                IntPtr hMenu = GetSystemMenu(this.Handle, false);
                if (this.WindowState == WindowState.Normal)
                {
                    EnableMenuItem(hMenu, SC_RESTORE, MF_DISABLED);
                }
                else
                {
                    EnableMenuItem(hMenu, SC_RESTORE, MF_ENABLED);
                }

                // "ShowWindowSystemMenu"
                UInt32 menuId = TrackPopupMenuEx(hMenu, TPM_RETURNCMD, (int)(Left + SystemParameters.ResizeFrameVerticalBorderWidth), (int)(Top + SystemParameters.ResizeFrameHorizontalBorderHeight + Border_Top.ActualHeight), Handle, IntPtr.Zero);
                // With TPM_RETURNCMD the menu returns the chosen command id instead of sending it.
                // Zero means the menu was dismissed with no choice, so nothing is sent.
                if (menuId == 0)
                    return;
                // Posts the chosen SC_ command as WM_SYSCOMMAND so that default window handling
                // carries out the move, size, close or restore.
                PostMessage(Handle, WM_SYSCOMMAND, new IntPtr(menuId), IntPtr.Zero);

            }

        }

        /// <summary>
        /// A double-click on the title bar toggles maximized and normal. A press without a
        /// double-click starts a drag, which stands in for the missing standard caption.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                Command_ToggleWindowState(sender, null);
                return;
            }
            else if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Swaps the caption button image so it shows restore while maximized and maximize
        /// otherwise. It is hooked to StateChanged in the constructor.
        /// </summary>
        private void Window1_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                caption_Maximize.Source = new BitmapImage(new Uri("pack://application:,,,/Images/TitleBar/btn_restore.png")); 
            }
            else
            {
                caption_Maximize.Source = new BitmapImage(new Uri("pack://application:,,,/Images/TitleBar/btn_Maximize.png")); 
            }
        }

        /// <summary>
        /// From maximized this goes back to normal. From normal or minimized it goes through
        /// Command_Maximize, so the style handling there always applies.
        /// </summary>
        private void Command_ToggleWindowState(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                return;
            }
            else
            {
                Command_Maximize(sender, e);
            }
            return;

        }

        /// <summary>
        /// The style is ToolWindow only while the state changes and ends as None, so the window
        /// stays borderless when maximized.
        /// </summary>
        private void Command_Maximize(object sender, RoutedEventArgs e)
        {
            WindowStyle = WindowStyle.ToolWindow;
            WindowState = System.Windows.WindowState.Maximized;
            WindowStyle = WindowStyle.None;
        }

        private void Command_Minimize(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
            return;
        }

        /// <summary>
        /// True only for the length of the synchronous Close call made from Command_Close. Code run
        /// during that close, such as Closing handlers, can use it to tell a caption-button close
        /// from other closes.
        /// </summary>
        public bool m_bClosing = false;

        private void Command_Close(object sender, RoutedEventArgs e)
        {
            m_bClosing = true;
            Close();
            m_bClosing = false;
        }

        /// <summary>
        /// Opens the help topic "Help" in the current UI culture through the shared AppHelper
        /// instance.
        /// </summary>
        private void Command_Help(object sender, RoutedEventArgs e)
        {
            AppHelper.Instance.CallHelp(CultureInfo.CurrentUICulture, "Help");
        }

        /// <summary>
        /// Opens the settings overlay. Like the other overlays, it disables and blurs grid_Main,
        /// hides the mini player's video surface and dims both corner logos. btnSettingsOK_Click
        /// undoes all of this.
        /// </summary>
        private void Command_Settings(object sender, RoutedEventArgs e)
        {
            blurControl(this.grid_Main);
            border_Settings.Visibility = System.Windows.Visibility.Visible;
            if (sEVideoConverter.contrMiniPlayer.Visibility == System.Windows.Visibility.Visible)
            {
                sEVideoConverter.contrMiniPlayer.borderPlayerVideoDisplay.Visibility = Visibility.Hidden;
            }
            image_LogoBottomLeft.Opacity = 0.2;
            image_LogoBottomRight.Opacity = 0.2;
        }

        /// <summary>
        /// Toggles the sender button's context menu. It anchors the menu to the button first so the
        /// menu opens at the button.
        /// </summary>
        private void Command_ContextMenu(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button.ContextMenu != null)
            {
                button.ContextMenu.PlacementTarget = button;
                if (button.ContextMenu.IsOpen)
                {
                    button.ContextMenu.IsOpen = false;
                }
                else
                {
                    button.ContextMenu.IsOpen = true;
                }
            }
        }

        private void Command_About(object sender, RoutedEventArgs e)
        {
            showAboutBox();
        }

        private void Command_BuyNow(object sender, RoutedEventArgs e)
        {
            // Passes the window handle and menu item 2 to the API. The cast result is stored but
            // not examined.
            AshInet2Api.AinetResult ainetResult = (AshInet2Api.AinetResult)AshInet2Api.ainet_ProcessMenuItem(this.Handle, 2);
        }

        /// <summary>
        /// Last non-minimized state, written by Window_LayoutUpdated and read by Activate to decide
        /// what a restore returns to.
        /// </summary>
        public WindowState PreviousWindowState { get; private set; }


        /// <summary>
        /// Builds a new WindowInteropHelper on each read. The value is IntPtr.Zero until the native
        /// window exists, so callers here run only from Loaded or later UI events.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return new WindowInteropHelper(this).Handle;
            }
        }


        /// <summary>
        /// Five audio formats. Each gets a tile image Images/Profiles/&lt;name&gt;.png and a
        /// profile file &lt;name&gt;.xml under ProfilePath.
        /// </summary>
        public string[] AudioProfiles = new string[5] { "MP3", "AAC", "OGG", "WMA", "WAV" };
        private string m_sProfilePath = null;
        /// <summary>
        /// Per-user profile folder, set in the constructor to
        /// ApplicationData\&lt;company&gt;\&lt;product&gt;\Profiles\Audio.
        /// </summary>
        public string ProfilePath
        {
            get { return m_sProfilePath; }
            set { m_sProfilePath = value; }
        }

        /// <summary>
        /// backgroundBrushes gets one brush per colour in backColors, 15 in all. backColors is also
        /// indexed by tile position for the hover fade.
        /// </summary>
        private SolidColorBrush[] backgroundBrushes;
        private System.Windows.Media.Color[] backColors;
        private List<ucCategoryItem> categoryItemList;

        /// <summary>
        /// Defaults that the constructor overwrites with values read from the assembly attributes.
        /// </summary>
        private string m_sCompanyName = "Sample Software";
        private string m_sProductName = "Audio Converter 2";
        private string m_sFullProductTitle = "Sample Audio Converter 2";
        private string m_sCopyright = "© 2007-2013 Sample Software";
        private string m_sCurVersion = "1.0.13.304";

        /// <summary>
        /// Tile index set on mouse enter and used by the fade-in timer to choose its colour.
        /// </summary>
        private int m_nSenderIndex;



        /// <summary>
        /// Adds WS_SYSMENU to the native style bits. It runs on Loaded because the handle does not
        /// exist before that. This lets the system menu used by the logo click work on the
        /// borderless window.
        /// </summary>
        private void Window1_AddSystemMenu(object sender, RoutedEventArgs e)
        {
            SetWindowLong(Handle, GWL_STYLE, GetWindowLong(Handle, GWL_STYLE) | WS_SYSMENU);
        }

        /// <summary>
        /// Order matters: InitializeComponent must run before any named element is touched, and the
        /// assembly attributes must be read before the paths and registry key that are built from
        /// company and product names.
        /// </summary>
        public Window1()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this language view model.
            this.DataContext = new LanguageViewModel();

            backgroundBrushes = new SolidColorBrush[15];
            backColors = new System.Windows.Media.Color[] {System.Windows.Media.Colors.Red,
                System.Windows.Media.Colors.Blue,
                System.Windows.Media.Colors.Yellow,
                System.Windows.Media.Colors.Pink,
                System.Windows.Media.Colors.YellowGreen,
                System.Windows.Media.Colors.Silver,
                System.Windows.Media.Colors.Green,
                System.Windows.Media.Colors.SkyBlue,
                System.Windows.Media.Colors.Sienna,
                System.Windows.Media.Colors.Orange,
                System.Windows.Media.Colors.Olive,
                System.Windows.Media.Colors.Tan,
                System.Windows.Media.Colors.Turquoise,
                System.Windows.Media.Colors.Violet,
                System.Windows.Media.Colors.Beige
            };

            this.Loaded += new System.Windows.RoutedEventHandler(Window1_AddSystemMenu);

            StateChanged += Window1_StateChanged;

            // Each attribute is read from the executing assembly. Title becomes the short product
            // name used in paths, and Product becomes the visible title text.
            AssemblyTitleAttribute titleAttr = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            m_sProductName = titleAttr.Title;

            AssemblyProductAttribute productAttr = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
            m_sFullProductTitle = productAttr.Product;
            txtProduct.Text = m_sFullProductTitle;

            AssemblyCompanyAttribute companyAttr = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute));
            m_sCompanyName = companyAttr.Company;

            AssemblyCopyrightAttribute cr = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
            m_sCopyright = cr.Copyright;

            m_sCurVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Profiles ship under the machine-wide CommonApplicationData folder and are used from
            // the per-user ApplicationData folder. For example,
            // <common>\<company>\<product>\Profiles\Audio is copied to
            // <roaming>\<company>\<product>\Profiles\Audio.
            string sCommonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string sProfileSourcePath = sCommonApplicationData + "\\" + m_sCompanyName + "\\" + m_sProductName + "\\Profiles\\Audio";
            m_sProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + m_sCompanyName + "\\" + m_sProductName + "\\Profiles\\Audio";
  
            // Settings file path: ApplicationData\<company>\<product>\settings.xml. serialize
            // writes it at close and deserialize reads it on load.
            m_sSettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            m_sSettingsPath += string.Format("\\{0}\\{1}\\settings.xml", m_sCompanyName, m_sProductName);

            // Copies only files that are missing or older in the user folder, so changes the user
            // made to a copy survive until a newer shipped file replaces them.
            // Directory.CreateDirectory also creates the parent folders, so the settings folder
            // exists after this call.
            CopyNewerFiles(sProfileSourcePath, m_sProfilePath, "*.xml");

            // get FlvFinder version
            CFlvFinder flvFinder = new CFlvFinder();
            txtBlk_VideoSitesVersion.Text = flvFinder.Version;

            txtCopyright.Text = m_sCopyright;

            // Registry path under the current user, built from the same company and product names
            // as the file paths.
            g_sAppRegKey = "Software\\" + m_sCompanyName + "\\" + m_sProductName;



            // Gives the download control a reference back to this window.
            sEVideoConverter.uc_Download.MainWindow = this;


            // Fills one brush per colour. backColors has 15 entries, which matches the 15 slots of
            // backgroundBrushes.
            for (int i = 0; i < backColors.Length; i++)
            {
                backgroundBrushes[i] = new SolidColorBrush(backColors[i]);
            }

            String imagePath = "pack://application:,,,/Images/";
            BackgroundImage.Source = new BitmapImage(new Uri(imagePath + "Main/Background.png"));
            Logo.Source = new BitmapImage(new Uri(imagePath + "Main/ProductCaption.png"));

            // The left scroll arrow shows its left-pointing triangle with a right border line. The
            // right arrow mirrors it.
            sEMenu.imageLeftArrow.TriangleLeft.Visibility = System.Windows.Visibility.Visible;
            sEMenu.imageLeftArrow.TriangleRight.Visibility = System.Windows.Visibility.Hidden;
            sEMenu.imageLeftArrow.border.BorderThickness = new System.Windows.Thickness(0d, 0d, 1d, 0d);

            sEMenu.imageRightArrow.TriangleLeft.Visibility = System.Windows.Visibility.Hidden;
            sEMenu.imageRightArrow.TriangleRight.Visibility = System.Windows.Visibility.Visible;
            sEMenu.imageRightArrow.border.BorderThickness = new System.Windows.Thickness(1d, 0d, 0d, 0d);

            foreach (string sAudioProfile in AudioProfiles)
            {
                ucCategoryItem newItem = new ucCategoryItem(imagePath + "Profiles\\" + sAudioProfile + ".png", sAudioProfile, this);
                newItem.MouseEnter += new System.Windows.Input.MouseEventHandler(SEMenuItem_MouseEnter);
                newItem.MouseLeave += new System.Windows.Input.MouseEventHandler(this.categoryItem_MouseLeave);
                newItem.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(catItem_MouseLeftButtonUp);
                sEMenu.addControl(newItem);
            }

            // Added after Window1_AddSystemMenu, so on Loaded the style bits change before the API
            // initializes with the handle.
            this.Loaded += new System.Windows.RoutedEventHandler(InitializeINET_API);

            // A language switch rebuilds the caption menus and first pushes the new language to
            // the API.
            TranslationManager.Instance.LanguageChanged += new EventHandler(Instance_LanguageChanged);

            // AutoReset false makes each fade timer fire once per Start.
            m_rectFadeInTimer.AutoReset = false;
            m_rectFadeOutTimer.AutoReset = false;
            m_rectFadeInTimer.Elapsed += new ElapsedEventHandler(m_rectFadeInTimer_Elapsed);
            m_rectFadeOutTimer.Elapsed += new ElapsedEventHandler(m_rectFadeOutTimer_Elapsed);

            // The converter's back button and the updater's No and Back buttons are wired here
            // because they sit inside child controls.
            sEVideoConverter.btn_NavigateBack.Click += new RoutedEventHandler(btn_NavigateBack_Click);
            sE_Updater.btn_InstallUpdateNo.Click += new RoutedEventHandler(btn_InstallUpdateNo_Click);

            sE_Updater.btn_NoUpdateFoundBack.Click += new RoutedEventHandler(btn_NoUpdateFoundBack_Click);
        }

        private void Instance_LanguageChanged(object sender, EventArgs e)
        {
            BuildContextMenus(true);
        }

        /// <summary>
        /// Builds a profile from the tile's name. For tile "AAC" that is Category and Name "AAC"
        /// and XmlPath &lt;ProfilePath&gt;\AAC.xml. The profile is then handed to
        /// OnDeviceButtonClicked.
        /// </summary>
        private void catItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var categoryItem = sender as ucCategoryItem;
            if (this.CheckAccess())
            {
                Profile profile = new Profile();
                profile.Category = categoryItem.CategoryName;
                profile.Name = categoryItem.CategoryName;
                profile.XmlPath =  ProfilePath + "\\" + categoryItem.CategoryName + ".xml";
                this.OnDeviceButtonClicked(profile);
            }
            else
            {
                // Called off the UI thread, the handler posts itself back to the dispatcher with
                // the same arguments and returns.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new MouseButtonEventHandler(catItem_MouseLeftButtonUp), sender, e);
            }
        }

        /// <summary>
        /// Same start-up sequence as the RoutedEventArgs overload below, without building the
        /// context menus.
        /// </summary>
        private void InitializeINET_API(object sender, EventArgs e)
        {
            string sCurrentLanguageName = TranslationManager.Instance.CurrentLanguage.Name;
            if (AshInet2Api.Initialize(this.Handle, sCurrentLanguageName) == false)
            {
                App.Current.Shutdown(WM_CLOSE);
            }
            else
            {
                // Start all checks
                if (!AshInet2Api.StartAllChecks())
                {
                    App.Current.Shutdown(WM_CLOSE);
                }
            }
        }

        /// <summary>
        /// Runs on Loaded. It initializes the API with the window handle and current language name,
        /// then starts its checks. If either step fails, the application shuts down with WM_CLOSE's
        /// value as exit code. The context menus are built only when both steps succeed.
        /// </summary>
        private void InitializeINET_API(object sender, RoutedEventArgs e)
        {
            string sCurrentLanguageName = TranslationManager.Instance.CurrentLanguage.Name;
            if (AshInet2Api.Initialize(this.Handle, sCurrentLanguageName) == false)
            {
                App.Current.Shutdown(WM_CLOSE);
            }
            else
            {
                // Start all checks
                if (!AshInet2Api.StartAllChecks())
                {
                    App.Current.Shutdown(WM_CLOSE);
                }
                else
                BuildContextMenus();
            }

            
        }

        /// <summary>
        /// Called with bLanguageChanged true from Instance_LanguageChanged. The API's language is
        /// updated first so the menus it returns come back in the new language.
        /// </summary>
        private void BuildContextMenus(bool bLanguageChanged = false)
        {
            if (bLanguageChanged)
            {
                AshInet2Api.SetLanguage(TranslationManager.Instance.CurrentLanguage.Name.ToString());
            }

            // Build context menus for buttons

            // Internet menu
            button_CaptionInternet.ContextMenu = AshInet2Api.GetMenu(AshInet2Api.AinetMenuType.MyAshampoo);
            // An empty menu from the API hides the Internet caption button entirely. Otherwise the
            // menu is styled to open below the button, white on transparent.
            if (button_CaptionInternet.ContextMenu.Items.Count == 0)
            {
                button_CaptionInternet.Visibility = Visibility.Collapsed;
            }
            else
            {
                button_CaptionInternet.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                button_CaptionInternet.ContextMenu.PlacementTarget = button_CaptionInternet;
                button_CaptionInternet.ContextMenu.Background = System.Windows.Media.Brushes.Transparent;
                button_CaptionInternet.ContextMenu.Foreground = System.Windows.Media.Brushes.White;
            }


            // Buy Now -> Only for test-Version
            int nRet = AshInet2Api.ainet_RegistrationManagerIsFullVersion();
            // The Buy Now button is collapsed only when the API reports FULL_LICENSE_KEY. Any
            // other result leaves its visibility as it was.
            switch (nRet)
            {
                case (int)AshInet2Api.AinetResult.FULL_LICENSE_KEY:
                    button_CaptionBuyNow.Visibility = Visibility.Collapsed;
                    break;
            }


            // Appends the API's settings menu to the Internet button's context menu. The returned
            // menu is kept only in a local.
            ContextMenu ContextMenuRac = AshInet2Api.AddMenu2ContextMenu(button_CaptionInternet.ContextMenu, AshInet2Api.AinetMenuType.Settings);
        }

        private void Window_LayoutUpdated(object sender, EventArgs eventArgs)
        {
            // Records the state after each layout pass for Activate to restore to; a minimized
            // window keeps the state it was minimized from.
            if (WindowState != System.Windows.WindowState.Minimized)
                PreviousWindowState = WindowState;
        }

        // Paths already handed to the converter: OnActivated passes the same command line at
        // every activation.
        private List<string> m_lstAppendedArgs = new List<string>();

        /// <summary>
        /// For example, args {"app.exe", "a.mp3", "a.mp3", "missing.mp3"} loads a.mp3 once and
        /// skips missing.mp3.
        /// </summary>
        public void ApendArgs(string[] args)
        {
            if (args == null)
                return;

            // The first argument is the program path itself.
            for (int i = 1; i < args.Length; i++)
            {
                if (!File.Exists(args[i]) || m_lstAppendedArgs.Contains(args[i]))
                    continue;
                m_lstAppendedArgs.Add(args[i]);
                sEVideoConverter.loadFileAndAddToList(args[i]);
            }
        }

        /// <summary>
        /// Returns the result of the base Activate. Only a minimized window is restored, and only
        /// when the caller asks for it.
        /// </summary>
        public bool Activate(bool restoreIfMinimized)
        {
            if (restoreIfMinimized && this.WindowState == System.Windows.WindowState.Minimized)
            {
                // Any recorded state other than Normal restores to Maximized.
                this.WindowState = PreviousWindowState == System.Windows.WindowState.Normal ? System.Windows.WindowState.Normal : System.Windows.WindowState.Maximized;
            }
            return base.Activate();
        }

        #region tiles

        #region SEMenu

        #region ScrollBlock

        /// <summary>
        /// The updater's two ways out, Back after no update was found and No to installing, both
        /// close the update overlay the same way.
        /// </summary>
        private void btn_NoUpdateFoundBack_Click(object sender, RoutedEventArgs e)
        {
            hideUpdateBorder();
        }

        private void btn_InstallUpdateNo_Click(object sender, RoutedEventArgs e)
        {
            hideUpdateBorder();
        }

        #endregion ScrollBlock

        #endregion SEMenu

        /// <summary>
        /// Switches from the tile menu to the converter page, loaded with the profile's XML path
        /// and name. The corner logos stay dimmed while the converter page is shown, and
        /// btn_NavigateBack_Click brightens them again.
        /// </summary>
        public void OnDeviceButtonClicked(Profile profile)
        {
            sEVideoConverter.stdProfilePath = profile.XmlPath;
            sEVideoConverter.txt_ProfileTitle.Text = profile.Name;
            sEMenu.Visibility = System.Windows.Visibility.Hidden;
            sEVideoConverter.Visibility = System.Windows.Visibility.Visible;
            image_LogoBottomLeft.Opacity = 0.2;
            image_LogoBottomRight.Opacity = 0.2;
        }

        #region videoConverter

        /// <summary>
        /// Does nothing while the tile menu is shown. From the converter's main dialog it returns
        /// to the tile menu. From the downloader, advanced settings or progress dialog it stays in
        /// the converter and goes back to its main grid.
        /// </summary>
        private void btn_NavigateBack_Click(object sender, RoutedEventArgs e)
        {
            if (sEMenu.Visibility == System.Windows.Visibility.Visible) return;

            switch (sEVideoConverter.getCurrentDialog())
            {
                // Leaving the converter also hides its progress and advanced settings panels, so
                // they are not open when a profile is picked again.
                case CurrentDialog.Converter:
                    sEVideoConverter.border_Progress.Visibility = System.Windows.Visibility.Hidden;

                    sEVideoConverter.border_AdvancedSettings.Visibility = System.Windows.Visibility.Hidden;

                    sEVideoConverter.Visibility = System.Windows.Visibility.Hidden;
                    image_LogoBottomLeft.Opacity = 1d;
                    image_LogoBottomRight.Opacity = 1d;
                    sEMenu.Visibility = System.Windows.Visibility.Visible;
                    break;
                case CurrentDialog.Downloader:
                    sEVideoConverter.border_Progress.Visibility = System.Windows.Visibility.Hidden;

                    sEVideoConverter.border_AdvancedSettings.Visibility = System.Windows.Visibility.Hidden;

                    sEVideoConverter.grid_Download.Visibility = System.Windows.Visibility.Hidden;
                    sEVideoConverter.grid_Main.Visibility = System.Windows.Visibility.Visible;
                    break;
                case CurrentDialog.AdvancedSettings:
                    sEVideoConverter.border_Progress.Visibility = System.Windows.Visibility.Hidden;

                    sEVideoConverter.border_AdvancedSettings.Visibility = System.Windows.Visibility.Hidden;

                    sEVideoConverter.grid_Download.Visibility = System.Windows.Visibility.Hidden;
                    sEVideoConverter.grid_Main.Visibility = System.Windows.Visibility.Visible;
                    break;
                case CurrentDialog.Progress:
                    sEVideoConverter.border_Progress.Visibility = System.Windows.Visibility.Hidden;

                    sEVideoConverter.border_AdvancedSettings.Visibility = System.Windows.Visibility.Hidden;

                    sEVideoConverter.grid_Download.Visibility = System.Windows.Visibility.Hidden;
                    sEVideoConverter.grid_Main.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        #endregion videoConverter

        #endregion tiles

        /// <summary>
        /// Builds one Profile and one tile per *.xml file in the folder. It throws
        /// MissingComponentException when the folder is missing or holds no XML files.
        /// categoryItemList is replaced on each call, and each tile is also added to sEMenu.
        /// </summary>
        public Profile[] loadProfilesFromPath(string sProfilePath)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(sProfilePath);
            if (!dirInfo.Exists)
            {
                throw new MissingComponentException(sProfilePath, ActionType.OfferRepairAndOrUpdateFromBugreport);
            }
            FileInfo[] aXmlFiles = dirInfo.GetFiles("*.xml");
            if (aXmlFiles.Length == 0)
            {
                throw new MissingComponentException("Profiles in " + sProfilePath, ActionType.OfferRepairAndOrUpdateFromBugreport);
            }
            Profile[] aProfiles = new Profile[aXmlFiles.Length];

            categoryItemList = new List<ucCategoryItem>();

            for (int iFile = 0; iFile < aXmlFiles.Length; iFile++)
            {
                FileInfo aFile = aXmlFiles[iFile];
                string sPath = sProfilePath + "\\" + aFile.Name;
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops external DTDs and entities in the profile files from being
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(sPath);
                XmlElement xmlRoot = xmlDoc.DocumentElement;

                XmlNode xNode = null;

                Profile profile = new Profile();

                profile.XmlPath = sPath;

                string sTagLanguage;
                string sValueName = "LanguageId";
                // The language tag comes from HKCU\Software\<company>\<product>, value LanguageId.
                // A missing key or value makes the chain throw, the catch falls back to "en", and
                // the whole read repeats for each file.
                string sRegKey = string.Format("Software\\{0}\\{1}", m_sCompanyName, m_sProductName);
                RegistryKey regKeyMyCompanyProduct;

                try
                {
                    using (regKeyMyCompanyProduct = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sRegKey))//HKEY_CURRENT_USER
                        sTagLanguage = regKeyMyCompanyProduct.GetValue(sValueName).ToString();
                }
                catch
                {
                    sTagLanguage = "en";
                }

                string sName = "";
                // Each attribute follows the same pattern. The language-specific node is tried
                // first, for example m_CmDevice/sMetaTags/de/@sProfileName. A missing node makes
                // SelectSingleNode return null and .Value throw, and the catch repeats the lookup
                // under "en". If "en" is missing too, the exception leaves the method.
                try
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/" + sTagLanguage + "/@sProfileName");
                    sName = xNode.Value;
                }
                catch
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/en" + "/@sProfileName");
                    sName = xNode.Value;
                }
                profile.Name = sName;

                string sEngCategory = "";
                // The try and catch here use the same English path, so a missing English category
                // throws from the catch.
                try
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/en" + "/@sProfileCategory");
                    sEngCategory = xNode.Value;
                }
                catch
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/en" + "/@sProfileCategory");
                    sEngCategory = xNode.Value;
                }

                string sCat = "";
                try
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/" + sTagLanguage + "/@sProfileCategory");
                    sCat = xNode.Value;
                }
                catch
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/en" + "/@sProfileCategory");
                    sCat = xNode.Value;
                }
                profile.Category = sCat;

                // Brand and Device
                string sBrand = "";
                try
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/" + sTagLanguage + "/@sDeviceManufacturer");
                    sBrand = xNode.Value;
                }
                catch
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/en" + "/@sDeviceManufacturer");
                    sBrand = xNode.Value;
                }

                string sDevice = "";
                try
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/" + sTagLanguage + "/@sDeviceName");
                    sDevice = xNode.Value;
                }
                catch
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/en" + "/@sDeviceName");
                    sDevice = xNode.Value;
                }

                string sProfileDescription = "";
                try
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/" + sTagLanguage + "/@sProfileDescription");
                    sProfileDescription = xNode.Value;
                }
                catch
                {
                    xNode = xmlRoot.SelectSingleNode("m_CmDevice/sMetaTags/en" + "/@sProfileDescription");
                    sProfileDescription = xNode.Value;
                }

                // IDS_DLG_T4_DETAILS takes brand, device, category and description as placeholders
                // 0 to 3.
                string sDesc = string.Format(TranslationManager.Instance.GetString("IDS_DLG_T4_DETAILS"), sBrand, sDevice, sCat, sProfileDescription);
                profile.Description = sDesc;

                // The tile image is looked up by the localized profile name, and each tile carries
                // its profile through AddDevice.
                ucCategoryItem categoryItem = new ucCategoryItem(@"pack://application:,,,/Images/Profiles/" + sName + ".png", sName, this);
                
                categoryItem.MouseEnter += new System.Windows.Input.MouseEventHandler(SEMenuItem_MouseEnter);
                categoryItem.MouseLeave += new System.Windows.Input.MouseEventHandler(this.categoryItem_MouseLeave);
                categoryItem.AddDevice(profile);
                sEMenu.addControl(categoryItem);
                categoryItemList.Add(categoryItem);


                aProfiles[iFile] = profile;
            }

            return aProfiles;
        }

        /// <summary>
        /// Keeps the mini player's video surface matched to the window's new size.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            sEVideoConverter.contrMiniPlayer.ResizePlayerWindow();
        }

        /// <summary>
        /// Starts the URL as a process, which the shell opens with its default handler. Any failure
        /// to start is swallowed, so a failed open shows nothing.
        /// </summary>
        private void GoToWebPage(string WebUrl)
        {
            Process MyProcess = new Process();
            MyProcess.StartInfo.FileName = WebUrl;
            try
            {
                MyProcess.Start();
            }
            catch { }
        }


        /// <summary>
        /// Restores the settings saved by serialize at the last close, including window size and
        /// position.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            deserialize();
        }

        /// <summary>
        /// Fills in the display version from the API before showing the About overlay with the
        /// shared blur-and-dim treatment.
        /// </summary>
        private void showAboutBox()
        {
            txtBlk_ProductVersion.Text = AshInet2Api.GetProductDisplayVersion();
            blurControl(this.grid_Main);
            border_AboutBox.Visibility = System.Windows.Visibility.Visible;
            if (sEVideoConverter.contrMiniPlayer.Visibility == System.Windows.Visibility.Visible)
            {
                sEVideoConverter.contrMiniPlayer.borderPlayerVideoDisplay.Visibility = Visibility.Hidden;
            }
            image_LogoBottomLeft.Opacity = 0.2;
            image_LogoBottomRight.Opacity = 0.2;
        }

        /// <summary>
        /// Reverses showAboutBox. The logos return to full opacity only on the tile menu, because
        /// the converter page keeps them dimmed. On the converter page the mini player's video
        /// surface is shown again if the player is visible.
        /// </summary>
        private void hideAboutBox()
        {
            border_AboutBox.Visibility = System.Windows.Visibility.Hidden;
            unBlurControl(this.grid_Main);
            if (sEMenu.Visibility == System.Windows.Visibility.Visible)
            {
                image_LogoBottomLeft.Opacity = 1d;
                image_LogoBottomRight.Opacity = 1d;
            }
            else
            {
                if (sEVideoConverter.contrMiniPlayer.Visibility == System.Windows.Visibility.Visible)
                {
                    sEVideoConverter.contrMiniPlayer.borderPlayerVideoDisplay.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Same overlay treatment as the settings and About panels. hideUpdateBorder reverses it,
        /// called from the updater's No and Back buttons.
        /// </summary>
        private void showUpdateBorder()
        {
            blurControl(this.grid_Main);
            border_Update.Visibility = System.Windows.Visibility.Visible;
            if (sEVideoConverter.contrMiniPlayer.Visibility == System.Windows.Visibility.Visible)
            {
                sEVideoConverter.contrMiniPlayer.borderPlayerVideoDisplay.Visibility = Visibility.Hidden;
            }
            image_LogoBottomLeft.Opacity = 0.2;
            image_LogoBottomRight.Opacity = 0.2;
        }

        /// <summary>
        /// Mirrors hideAboutBox for the update overlay.
        /// </summary>
        private void hideUpdateBorder()
        {
            border_Update.Visibility = System.Windows.Visibility.Hidden;
            unBlurControl(this.grid_Main);
            if (sEMenu.Visibility == System.Windows.Visibility.Visible)
            {
                image_LogoBottomLeft.Opacity = 1d;
                image_LogoBottomRight.Opacity = 1d;
            }
            else
            {
                if (sEVideoConverter.contrMiniPlayer.Visibility == System.Windows.Visibility.Visible)
                {
                    sEVideoConverter.contrMiniPlayer.borderPlayerVideoDisplay.Visibility = Visibility.Visible;
                }
            }
        }
        
        private bool checkForUpdate()
        {
            return sE_Updater.checkForUpdates();
        }


        /// <summary>
        /// The update overlay opens whatever checkForUpdate returns. The updater control decides
        /// what the overlay shows.
        /// </summary>
        private void btn_CheckForUpdate_Click(object sender, RoutedEventArgs e)
        {

            checkForUpdate();
            showUpdateBorder();
        }

        private void btnAboutOK_Click(object sender, RoutedEventArgs e)
        {
            hideAboutBox();
        }

        private void btnAboutLink_Click(object sender, RoutedEventArgs e)
        {
            GoToWebPage("http://www.product-site.example");
        }

        #region Settings
        
        /// <summary>
        /// Registry path set in the constructor to Software\&lt;company&gt;\&lt;product&gt;.
        /// </summary>
        public string g_sAppRegKey = null;
        private string m_sSettingsPath = null;
        /// <summary>
        /// Mirrors the automatic update check box. deserialize and serialize keep the two in step.
        /// </summary>
        private bool m_bAutoUpdate = true;
        private System.Timers.Timer m_timerScrollLeft = new System.Timers.Timer(c_dScrollInterval);
        private System.Timers.Timer m_timerScrollRight = new System.Timers.Timer(c_dScrollInterval);
        /// <summary>
        /// Single-shot 500 ms timers for the tile hover colour fade. They raise Elapsed on a
        /// thread-pool thread, so their handlers post back to rectColor's dispatcher.
        /// </summary>
        private System.Timers.Timer m_rectFadeInTimer = new System.Timers.Timer(500);
        private System.Timers.Timer m_rectFadeOutTimer = new System.Timers.Timer(500);

        /// <summary>
        /// Disables input as well as blurring, so the main grid cannot be used while an overlay is
        /// open. Each caller pairs this with unBlurControl.
        /// </summary>
        private void blurControl(UIElement control)
        {
            control.IsEnabled = false;
            control.Opacity = 0.3;
            BlurEffect blur = new BlurEffect();
            blur.Radius = 5d;
            control.Effect = blur;
        }

        /// <summary>
        /// Resets exactly the three properties blurControl changed.
        /// </summary>
        private void unBlurControl(UIElement control)
        {
            control.Opacity = 1d;
            control.Effect = null;
            control.IsEnabled = true;
        }

        /// <summary>
        /// Closes the settings overlay the same way hideAboutBox closes the About panel.
        /// </summary>
        private void btnSettingsOK_Click(object sender, RoutedEventArgs e)
        {
            border_Settings.Visibility = System.Windows.Visibility.Hidden;
            unBlurControl(this.grid_Main);
            if (sEMenu.Visibility == System.Windows.Visibility.Visible)
            {
                image_LogoBottomLeft.Opacity = 1d;
                image_LogoBottomRight.Opacity = 1d;
            }
            else
            {
                if (sEVideoConverter.contrMiniPlayer.Visibility == System.Windows.Visibility.Visible)
                {
                    sEVideoConverter.contrMiniPlayer.borderPlayerVideoDisplay.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// A CancelEventHandler, so it can be attached to a cancellable event. It shows a Yes/No
        /// restart question, sets Cancel so the event's action is stopped, and leaves the decision
        /// to the two button handlers.
        /// </summary>
        public void Window_AskForRestartAfterUpdate(object sender, CancelEventArgs e)
        {
            if (this.CheckAccess())
            {
                // These subscriptions are removed by the No handler. The Yes handler ends the
                // process.
                sEMessageBox.button_Yes.Click += new System.Windows.RoutedEventHandler(button_AskForRestartAfterUpdate_Yes_Click);
                sEMessageBox.button_No.Click += new System.Windows.RoutedEventHandler(button_AskForRestartAfterUpdate_No_Click);

                blurControl(this.grid_Main);
                image_LogoBottomLeft.Opacity = 0.2;
                image_LogoBottomRight.Opacity = 0.2;

                sEMessageBox.showMessageBox(TranslationManager.Instance.GetString("IDS_DLG_T0_APPLICATION_NAME"),
                    TranslationManager.Instance.GetString("IDS_MSG_Q0_RESTART_AFTER_COMPONENT_UPDATE"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcons.Question
                    );

                e.Cancel = true;
            }
            else
            {
                // Called off the UI thread, the handler posts itself to the dispatcher with the
                // same sender and arguments.
                this.Dispatcher.BeginInvoke(new CancelEventHandler(Window_AskForRestartAfterUpdate), sender, e);
            }
        }

        private void button_AskForRestartAfterUpdate_No_Click(object sender, RoutedEventArgs e)
        {
            // Removal with a new delegate works because delegates with the same target and method
            // compare equal.
            sEMessageBox.button_No.Click -= new System.Windows.RoutedEventHandler(button_AskForRestartAfterUpdate_No_Click);
            sEMessageBox.button_Yes.Click -= new System.Windows.RoutedEventHandler(button_AskForRestartAfterUpdate_Yes_Click);

            sEMessageBox.Visibility = System.Windows.Visibility.Hidden;
            unBlurControl(this.grid_Main);

            if (sEMenu.Visibility == System.Windows.Visibility.Visible)
            {
                image_LogoBottomLeft.Opacity = 1d;
                image_LogoBottomRight.Opacity = 1d;
            }
        }

        /// <summary>
        /// bConverting is cleared so a close during restart does not bring up the conversion
        /// prompt. Application.Restart starts a new instance and Environment.Exit then ends this
        /// process with code 0.
        /// </summary>
        private void button_AskForRestartAfterUpdate_Yes_Click(object sender, RoutedEventArgs e)
        {
            sEVideoConverter.bConverting = false;
            System.Windows.Forms.Application.Restart();
            Environment.Exit(0);
        }

        /// <summary>
        /// While a conversion runs, this shows the abort question instead of closing. When no
        /// conversion runs, or after Yes cleared the flag, the settings are saved and then the API
        /// is shut down with the window handle.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (sEVideoConverter.bConverting == true)
            {
                // This method adds new Yes and No handlers each time it shows the prompt, and the
                // No handler removes them.
                sEMessageBox.button_Yes.Click += new System.Windows.RoutedEventHandler(button_QuitDuringConversion_Yes_Click);
                sEMessageBox.button_No.Click += new System.Windows.RoutedEventHandler(button_QuitDuringConversion_No_Click);

                blurControl(this.grid_Main);
                image_LogoBottomLeft.Opacity = 0.2;
                image_LogoBottomRight.Opacity = 0.2;

                sEMessageBox.showMessageBox(TranslationManager.Instance.GetString("IDS_DLG_T0_APPLICATION_NAME"),
                    TranslationManager.Instance.GetString("IDS_MSG_Q0_ABORT_CONVERSION"),
                    MessageBoxButtons.YesNo, MessageBoxIcons.Question);

                // Cancelling keeps the window open, with the API still running; the close is tried
                // again from the Yes handler.
                e.Cancel = true;
                return;
            }
            else
            {
                // save last prefs
                serialize();
            }

            // The handle is still valid during Closing, so it can be passed to the API's shutdown.
            var Safety = new WindowInteropHelper(this);
            IntPtr MainHandle = Safety.Handle;
            AshInet2Api.ainet_Shutdown(MainHandle);
        }

        /// <summary>
        /// Declines the abort. It removes both handlers and removes the overlay, and the conversion
        /// keeps going with the window open.
        /// </summary>
        private void button_QuitDuringConversion_No_Click(object sender, RoutedEventArgs e)
        {
            sEMessageBox.button_No.Click -= new System.Windows.RoutedEventHandler(button_QuitDuringConversion_No_Click);
            sEMessageBox.button_Yes.Click -= new System.Windows.RoutedEventHandler(button_QuitDuringConversion_Yes_Click);

            sEMessageBox.Visibility = System.Windows.Visibility.Hidden;
            unBlurControl(this.grid_Main);

            if (sEMenu.Visibility == System.Windows.Visibility.Visible)
            {
                image_LogoBottomLeft.Opacity = 1d;
                image_LogoBottomRight.Opacity = 1d;
            }
        }

        /// <summary>
        /// Clears the conversion flag and calls Close again, so Window_Closing now takes the saving
        /// path.
        /// </summary>
        private void button_QuitDuringConversion_Yes_Click(object sender, RoutedEventArgs e)
        {
            sEVideoConverter.bConverting = false;
            this.Close();
        }

        /// <summary>
        /// Collects the settings check boxes, window bounds and state, the conversion and download
        /// folders, and the player flag into a Serialization object. It writes them as XML to
        /// m_sSettingsPath.
        /// </summary>
        private void serialize()
        {
            m_bAutoUpdate = checkBox_SettingsCheckForUpdates.IsChecked.Value;

            Serialization serialization = new Serialization();
            serialization.AutoUpdate = m_bAutoUpdate;
            serialization.KeepScreenSizeAndLocation = checkBox_SettingsKeepScreenSizeAndPosition.IsChecked.Value;
            serialization.WindowHeight = this.ActualHeight;
            serialization.WindowLeft = this.Left;
            serialization.WindowState = WindowState;
            serialization.WindowTop = this.Top;
            serialization.WindowWidth = this.ActualWidth;
            serialization.ConversionTargetPath = sEVideoConverter.TextboxConvertPath.Text;
            serialization.DownloadTargetPath = sEVideoConverter.uc_Download.txtBox_DownloadPath.Text;
            serialization.PlayerCountTimeUp = sEVideoConverter.contrMiniPlayer.m_bPlayerCountTimeUp;

            XmlSerializer xmlSerialize = new XmlSerializer(typeof(Serialization));
            // FileMode.Create overwrites any earlier file. The folder already exists because the
            // constructor's CopyNewerFiles created it.
            FileStream fileXml = new FileStream(m_sSettingsPath, FileMode.Create);
            xmlSerialize.Serialize(fileXml, serialization);
            fileXml.Close();
        }

        private void deserialize()
        {
            FileStream fileXml = null;
            Serialization serialization;
            try
            {
                // Any failure to open or read the file, as on a first run or with a corrupt file,
                // leaves the defaults: keep size and position on, automatic updates on.
                fileXml = new FileStream(m_sSettingsPath, FileMode.Open);
                XmlSerializer xmlSerialize = new XmlSerializer(typeof(Serialization));
                serialization = (Serialization)xmlSerialize.Deserialize(fileXml);
            }
            catch
            {
                if (fileXml != null)
                    fileXml.Close();
                checkBox_SettingsKeepScreenSizeAndPosition.IsChecked = true;

                m_bAutoUpdate = true;
                checkBox_SettingsCheckForUpdates.IsChecked = m_bAutoUpdate;
                return;
            }

            fileXml.Close();

            // A file that reads without error restores both check boxes, the two target folders
            // and the player flag.
            checkBox_SettingsKeepScreenSizeAndPosition.IsChecked = serialization.KeepScreenSizeAndLocation;

            m_bAutoUpdate = serialization.AutoUpdate;
            checkBox_SettingsCheckForUpdates.IsChecked = m_bAutoUpdate;

            sEVideoConverter.TextboxConvertPath.Text = serialization.ConversionTargetPath;
            sEVideoConverter.uc_Download.txtBox_DownloadPath.Text = serialization.DownloadTargetPath;
            sEVideoConverter.contrMiniPlayer.m_bPlayerCountTimeUp = serialization.PlayerCountTimeUp;

            // Bounds are applied only when the user chose to keep them. A saved maximized state
            // maximizes the window and skips the stored size and position. Any other saved state,
            // minimized included, applies the stored width, height, left and top.
            if (serialization.KeepScreenSizeAndLocation)
            {
                if (serialization.WindowState == WindowState.Maximized)
                {
                    Command_Maximize(this, null);
                    return;
                }
                else
                {
                    this.Width = serialization.WindowWidth;
                    this.Height = serialization.WindowHeight;
                    this.Left = serialization.WindowLeft;
                    this.Top = serialization.WindowTop;
                }
            }
        }

        /// <summary>
        /// An image whose context menu holds exactly one item with a command runs that command
        /// directly, with a null parameter and no CanExecute check. A menu with any other item
        /// count, or one item without a command, is opened instead.
        /// </summary>
        private void btn_Menu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var image = sender as Image;
            if ((image != null) && (image.ContextMenu != null))
            {
                if (image.ContextMenu.Items.Count == 1)
                {
                    System.Windows.Controls.MenuItem item = image.ContextMenu.Items[0] as System.Windows.Controls.MenuItem;
                    if (item.Command != null)
                    {
                        item.Command.Execute(null);
                        return;
                    }
                }
                image.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Copies files matching the pattern from source to target and returns how many were
        /// copied. The target folder, with any missing parents, is created first.
        /// </summary>
        private int CopyNewerFiles(string sSourceFolder, string sTargetFolder, string sSearchPattern = "*.xml")
        {
            int iCount = 0;

            if (!Directory.Exists(sTargetFolder))
            {
                Directory.CreateDirectory(sTargetFolder);
            }

            FileInfo[] fis_Home;

            DirectoryInfo di_Home = new DirectoryInfo(sSourceFolder);
            // A missing or unreadable source folder makes GetFiles throw, and the method returns 0
            // with nothing copied.
            try
            {
                fis_Home = di_Home.GetFiles(sSearchPattern);
            }
            catch
            {
                return iCount;
            }

            foreach (FileInfo fi_Home in fis_Home)
            {
                FileInfo fi_Src = new FileInfo(fi_Home.FullName);

                if (fi_Src.Exists)
                {
                    // check target version
                    FileInfo fi_Trg = new FileInfo(sTargetFolder + "\\" + fi_Home.Name);

                    // A file is copied when the target lacks it or the source was written later.
                    // For example, a source saved at 10:05 replaces a target saved at 10:00, and
                    // one saved at 09:55 does not.
                    if (!fi_Trg.Exists || fi_Src.LastWriteTime > fi_Trg.LastWriteTime)
                    {
                        File.Copy(fi_Home.FullName, sTargetFolder + "\\" + fi_Home.Name, true);
                            
                        iCount++;
                    }
                }
            }

            return iCount;
        }

        /// <summary>
        /// Animates the highlight rectangle's brush to transparent over 0.5 s. The Fill must be an
        /// unfrozen SolidColorBrush, because WPF does not animate frozen brushes.
        /// </summary>
        private void m_rectFadeOutTimer_Elapsed(object sender, EventArgs e)
        {
            if (rectColor.CheckAccess() == true)
            {   
                rectColor.Fill.BeginAnimation(SolidColorBrush.ColorProperty,
                    new ColorAnimation(Colors.Transparent,
                    new Duration(TimeSpan.FromSeconds(0.5))));
            }
            else
            {
                rectColor.Dispatcher.BeginInvoke(new ElapsedEventHandler(m_rectFadeOutTimer_Elapsed), sender, e);
            }
        }

        /// <summary>
        /// Animates the highlight to the hovered tile's colour over 0.5 s. For example, the third
        /// tile has index 2 and fades to Yellow. Tile positions map onto the 15 colours of
        /// backColors.
        /// </summary>
        private void m_rectFadeInTimer_Elapsed(object sender, EventArgs e)
        {

            if (rectColor.CheckAccess() == true)
            {
                rectColor.Fill.BeginAnimation(SolidColorBrush.ColorProperty,
                    new ColorAnimation(backColors[m_nSenderIndex],
                    new Duration(TimeSpan.FromSeconds(0.5))));
            }
            else
            {
                rectColor.Dispatcher.BeginInvoke(new ElapsedEventHandler(m_rectFadeInTimer_Elapsed), sender, e);
            }
        }

        /// <summary>
        /// Leaving a tile cancels any fade that has not started yet.
        /// </summary>
        private void categoryItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_rectFadeOutTimer.Stop();
            m_rectFadeInTimer.Stop();
        }

        /// <summary>
        /// Records the hovered tile's position among sEMenu's layout children for the fade-in
        /// colour. It stops both timers so a fade queued for the previous tile does not fire, then
        /// shows the highlight rectangle.
        /// </summary>
        private void SEMenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_nSenderIndex = sEMenu.LayoutRoot.Children.IndexOf((UIElement)sender);

            m_rectFadeInTimer.Stop();
            m_rectFadeOutTimer.Stop();

            rectColor.Visibility = Visibility.Visible;
        }

        #endregion Settings
    }
}
