/*
 * A WPF control that turns a video page URL into a local file. The OK button validates the URL,
 * locks the inputs and hands the URL to bgWorkerLinkParser. That worker asks flvFinder for the
 * direct video URL and title, and on success the control suggests a file name and target path. The
 * Download button starts an HttpWebClient that writes to a unique path, sharing flvFinder's
 * cookies. Its completion callback either deletes the partial file or passes the finished clip to
 * the main window's converter. MainWindow must be assigned before the control loads, because
 * loading and download completion both dereference it.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;

using FentaRen;
using VideoSites;

using HDX4VideoSitesWatcher;
using SuperEasy;

namespace FentaRen
{
    /// <summary>
    /// Interaktionslogik für grid_DownloadControl.xaml
    /// </summary>
    ///

    public partial class grid_DownloadControl : UserControl
    {
        /// <summary>
        /// Start pages for the site links. Each textBlock_*Link_MouseUp handler below opens one of
        /// them through goToWebPage.
        /// </summary>
        const string c_sYouTubeUrl = "http://www.youtube.com/";
        const string c_sGoogleVideoUrl = "http://video.google.com/";
        const string c_sMyVideoUrl = "http://www.myvideo.de/";
        const string c_sClipFishUrl = "http://www.clipfish.com/";
        const string c_sVideUUrl = "http://www.videu.com/";
        const string c_sIFilmUrl = "http://www.ifilm.com/";
        const string c_sSpikeUrl = "http://www.spike.com/";
        const string c_sDailyMotionUrl = "http://www.dailymotion.com/";
        const string c_sBlipTvUrl = "http://blip.tv/";
        const string c_sMetacafeUrl = "http://www.metacafe.com/";
        const string c_sSevenloadUrl = "http://www.sevenload.com/";
        const string c_sMySpaceUrl = "http://www.myspace.com/";
        const string c_sYahooLink = "http://video.yahoo.com/";
        const string c_sVeohLink = "http://www.veoh.com/";
        const string c_sNicoLink = "http://www.nicovideo.jp";


        /// <summary>
        /// Filled in the constructor from the executing assembly's attributes, then passed to
        /// flvFinder.Init, CheckVideoPortals and CheckVideoSitesDLL.
        /// </summary>
        private string m_sProductName = string.Empty;
        private string m_sFullProductTitle = string.Empty;
        private string m_sCompanyName = string.Empty;

        /// <summary>
        /// Null until the MainWindow property is set. It is dereferenced in the update event, in
        /// uc_DownloadGrid_Loaded and in DownloadFileCompletedCallback, so the owner has to set it
        /// first.
        /// </summary>
        private Window1 mainWindow = null;

        /// <summary>
        /// The same instance serves IsPortalDownloadable in loadUrl and CheckVideoPortals on the
        /// load-time worker.
        /// </summary>
        private HDX4VideoSitesWatcher.CVideoSitesWatcher m_videoSitesWatcher = new HDX4VideoSitesWatcher.CVideoSitesWatcher();

        /// <summary>
        /// Holds the results of the last GetFLVVideoUrl call (video URL, title, extension,
        /// cookies). getFileName and downloadVideo read them later, so a download always uses
        /// whatever the most recent parse left behind.
        /// </summary>
        VideoSites.CFlvFinder flvFinder = new VideoSites.CFlvFinder();
        /// <summary>
        /// A single worker whose handlers are wired once in the constructor. loadUrl only starts it
        /// when it is idle.
        /// </summary>
        private BackgroundWorker bgWorkerLinkParser = new BackgroundWorker();

        public bool g_bDllUpdateFound = false;

        public Window1 MainWindow
        {
            get { return mainWindow; }
            set { mainWindow = value; }
        }

        /// <summary>
        /// Set by cancelDownload and read and cleared by DownloadFileCompletedCallback, so a
        /// cancelled download is cleaned up the same way as a failed one.
        /// </summary>
        bool bDownloadCancelled = false;
        /// <summary>
        /// Full path of the file being downloaded. downloadVideo sets it, the completion callback
        /// deletes or loads that file, and a successful completion empties it.
        /// </summary>
        string m_sDownloadFilePath = "";
        /// <summary>
        /// Target folder. txtBox_DownloadPath_TextChanged updates it, and so does each successful
        /// download. downloadVideo creates it if it is missing.
        /// </summary>
        string m_sDownloadPath = "";

        /// <summary>
        /// Created in the constructor. Its update event is forwarded to the main window.
        /// </summary>
        CVideoSitesFinder m_dllUpdateCheck = null;

        //***************************************
        // Constructor
        //***************************************
        public grid_DownloadControl()
        {
            // Must run first, because the rest of the constructor writes to named controls from
            // the XAML.
            InitializeComponent();


            //***************************************
            // get Producs information
            //***************************************
            AssemblyTitleAttribute titleAttrib;
            AssemblyProductAttribute fullProductAttrib;
            AssemblyCompanyAttribute companyAttrib;

            Assembly asm = Assembly.GetExecutingAssembly();

            // Requires the assembly to carry title, product and company attributes. These three
            // strings identify the application to the finder, the portal watcher and the update
            // check.
            titleAttrib = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute));
            m_sProductName = titleAttrib.Title;

            fullProductAttrib = (AssemblyProductAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyProductAttribute));
            m_sFullProductTitle = fullProductAttrib.Product;

            companyAttrib = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyCompanyAttribute));
            m_sCompanyName = companyAttrib.Company;
            //***************************************

            flvFinder.Init(m_sCompanyName, m_sProductName);
            // Wired once here, so repeated loadUrl calls never attach duplicate handlers.
            bgWorkerLinkParser.DoWork += new DoWorkEventHandler(bgWorkerLinkParser_DoWork);
            bgWorkerLinkParser.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorkerLinkParser_RunWorkerCompleted);

            m_dllUpdateCheck = new CVideoSitesFinder();
            m_dllUpdateCheck.RaiseUpdatedEvent += new EventHandler<CancelEventArgs>(m_dllUpdateCheck_RaiseUpdatedEvent);

            DirectoryInfo dirInfo = new DirectoryInfo(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
            // The default folder swaps the last segment of the Personal folder for "Videos", e.g.
            // C:\Users\Name\Documents becomes C:\Users\Name\Videos.
            txtBox_DownloadPath.Text = dirInfo.FullName.Replace(dirInfo.Name, "Videos");


            // **************************************
            // Disable website links
            // **************************************
            textBlock_VideULink.Visibility = System.Windows.Visibility.Collapsed;
            // These links start collapsed, so their click handlers cannot be reached until
            // something makes them visible.
            textBlock_GoogleVideoLink.Visibility = System.Windows.Visibility.Collapsed;
            textBlock_SpikeLink.Visibility = System.Windows.Visibility.Collapsed;
            textBlock_MySpaceLink.Visibility = System.Windows.Visibility.Collapsed;
            textBlock_BlipTvLink.Visibility = System.Windows.Visibility.Collapsed;
            textBlock_NicoLink.Visibility = System.Windows.Visibility.Collapsed;

        }

        //***************************************
        // dll has been updated
        //***************************************
        void m_dllUpdateCheck_RaiseUpdatedEvent(object sender, CancelEventArgs e)
        {
            // Passes the sender and the CancelEventArgs through unchanged, so the main window
            // decides about a restart.
            mainWindow.Window_AskForRestartAfterUpdate(sender, e);
        }


        //***************************************
        // glocal 'OK' button
        //***************************************
        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            loadUrl();
        }


        //***************************************
        // load url
        //***************************************
        private void loadUrl()
        {
            // Three gates are checked in order: a well-formed URL, a portal the watcher accepts,
            // and non-empty text. Any failure returns silently with all controls still enabled.
            if (!CVideoSitesWatcher.IsUrlValid(txtBox_DownloadUrl.Text))
            {
                return;
            }


            if (!m_videoSitesWatcher.IsPortalDownloadable(txtBox_DownloadUrl.Text))
            {
                return;
            }



            if (txtBox_DownloadUrl.Text.Equals(String.Empty))
            {
                return;
            }



            // The inputs are locked while the parse runs, so the URL and the folder cannot change
            // underneath it. The filename box is only unlocked again on a successful parse.
            btn_Ok.IsEnabled = false;
            txtBox_DownloadUrl.IsEnabled = false;
            txtBox_DownloadPath.IsEnabled = false;
            txtBox_Filename.IsEnabled = false;
            
            btn_SelectPath.IsEnabled = false;

            // Acts as a busy indicator until bgWorkerLinkParser_RunWorkerCompleted clears it.
            progBar_DownloadProgress.IsIndeterminate = true;
           

            // thread call; the URL is read here, on the text box's own thread
            if (!bgWorkerLinkParser.IsBusy)
                bgWorkerLinkParser.RunWorkerAsync(txtBox_DownloadUrl.Text);
        }


        //***************************************
        // background worker based on url entered
        //***************************************
        private void bgWorkerLinkParser_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker's thread with the URL that loadUrl read from the text box. An
            // exception reaches bgWorkerLinkParser_RunWorkerCompleted as e.Error.
            string sUrl = (string)e.Argument;
            // Runs on the worker thread and fills flvFinder's fields as a side effect. If the call
            // throws, bUrlFound keeps its old value, which is why the completion handler checks
            // e.Error first.
            bUrlFound = flvFinder.GetFLVVideoUrl(sUrl);

        }


        /// <summary>
        /// Written by the worker and read on the UI thread only after RunWorkerCompleted, so no
        /// lock is involved.
        /// </summary>
        bool bUrlFound = false;

        //***************************************
        // on completed of link check
        //***************************************
        private void bgWorkerLinkParser_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The inputs are unlocked whatever the outcome. The filename box and the Download
            // button are only enabled on success.
            progBar_DownloadProgress.IsIndeterminate = false;
            btn_Ok.IsEnabled = true;
            txtBox_DownloadUrl.IsEnabled = true;
            txtBox_DownloadPath.IsEnabled = true;
            btn_SelectPath.IsEnabled = true;
            
            //***************************************
            // on success
            //***************************************
            if (e.Error == null && bUrlFound)
            {
                txtBox_Filename.IsEnabled = true;
                // Example: folder C:\Videos, a cleaned title "Clip" and a FileExtension of ".flv"
                // give C:\Videos\Clip.flv.
                txtBox_Filename.Text = getFileName();
                txtBox_TargetFilePath.Text = Path.Combine(m_sDownloadPath, txtBox_Filename.Text + flvFinder.FileExtension);

                // Download only becomes possible after a successful parse, so downloadVideo
                // normally finds flvFinder filled.
                btn_Download.IsEnabled = true;
            }

        }

        //***************************************
        // clean up the video title for use as file name
        //***************************************
        public string getFileName()
        {
            // Takes the title from the last parse and strips the characters Windows forbids in
            // file names, plus newlines and tabs.
            string retVal = flvFinder.sFLVVideoTitle;

            retVal = retVal.Replace("\\", "");
            retVal = retVal.Replace("/", "");
            retVal = retVal.Replace("|", "");
            retVal = retVal.Replace(":", "");
            retVal = retVal.Replace("*", "");
            retVal = retVal.Replace("?", "");
            retVal = retVal.Replace("<", "");
            retVal = retVal.Replace(">", "");
            retVal = retVal.Replace("\"", "");
            retVal = retVal.Replace("\n", "");
            retVal = retVal.Replace("\t", "");
            // Trimming happens before entities are expanded, e.g. "Caf&auml; | Teil 1?" becomes
            // "Cafae  Teil 1", and the double space stays.
            retVal = retVal.Trim();

            // Only these seven named entities are mapped to two-letter forms. Any other entity
            // stays as literal text, since '&' and ';' are legal in file names.
            retVal = retVal.Replace("&auml;", "ae");
            retVal = retVal.Replace("&Auml;", "Ae");
            retVal = retVal.Replace("&ouml;", "oe");
            retVal = retVal.Replace("&Ouml;", "Oe");
            retVal = retVal.Replace("&uuml;", "ue");
            retVal = retVal.Replace("&Uuml;", "Ue");
            retVal = retVal.Replace("&szlig;", "ss");


            return retVal;

        }


        //***************************************
        // select path button
        //***************************************
        private void btn_SelectPath_Click(object sender, RoutedEventArgs e)
        {

            // *****************************
            // open dialog
            // *****************************
            Ralbevel.Util.EMFolderBrowserDialog dlg = new Ralbevel.Util.EMFolderBrowserDialog();
            // The dialog starts at the current folder if it exists, otherwise at the Personal
            // folder.
            dlg.DirectoryMustHaveWriteAccess = true;
            dlg.RootFolder = Environment.SpecialFolder.Desktop;

            // select path
            if (Directory.Exists(txtBox_DownloadPath.Text))
                dlg.SelectedPath = txtBox_DownloadPath.Text;
            else
                dlg.SelectedPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);


            // The result is a Windows Forms DialogResult. Anything but OK, including closing the
            // dialog, leaves the path box unchanged.
            System.Windows.Forms.DialogResult dlgResult = dlg.ShowDialog();

            if (dlgResult != System.Windows.Forms.DialogResult.OK)
                return;

            txtBox_DownloadPath.Text = dlg.SelectedPath;

        }


        //***************************************
        // download button
        //***************************************
        private void btn_Download_Click(object sender, RoutedEventArgs e)
        {
            // The bool result is ignored here. A failed start shows only as the controls unlocking
            // again.
            downloadVideo();
        }


        //***************************************
        // update progress bar
        //***************************************
        void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // WebClient may raise progress events off the UI thread. If so, the same handler is
            // posted to the bar's dispatcher with the same arguments, and that second call takes
            // the first branch.
            if (progBar_DownloadProgress.CheckAccess())
            {
                progBar_DownloadProgress.Value = e.ProgressPercentage;
            }
            else
                progBar_DownloadProgress.Dispatcher.BeginInvoke(new DownloadProgressChangedEventHandler(DownloadProgressCallback), new object[] { sender, e });

        }


        //***************************************
        // enable all controls after dl is complete
        //***************************************
        void DownloadFileCompletedCallback(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Runs first on every outcome, so Cancel is swapped back for Download and the bar
            // returns to 0.
            setDownloadingMode(false);

            if (bDownloadCancelled || e.Error != null)
            {
                // The partial file is deleted on cancel or failure. URL and name are kept, so the
                // same clip can be started again.
                bDownloadCancelled = false;

                // Cleanup
                if (System.IO.File.Exists(m_sDownloadFilePath))
                {
                    System.IO.File.Delete(m_sDownloadFilePath);
                }
            }
            else
            {
                // load clip into converter
                if (m_sDownloadFilePath.Length > 0)
                {
                    FileInfo dlInfo = new FileInfo(m_sDownloadFilePath);
                    if (dlInfo.Exists && dlInfo.Length > 0)
                    {
                        // add clip to converter list
                        mainWindow.sEVideoConverter.loadFileAndAddToList(m_sDownloadFilePath);
                        // switch to converter list
                        mainWindow.sEVideoConverter.grid_Download.Visibility = System.Windows.Visibility.Hidden;
                        // The converter receives the file and its main grid replaces the download
                        // grid, so the user sees the new clip at once.
                        mainWindow.sEVideoConverter.grid_Main.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                // The form is reset for the next URL. The folder is re-read from its box so the
                // next target path starts from it.
                m_sDownloadFilePath = "";
                m_sDownloadPath = txtBox_DownloadPath.Text;
                txtBox_DownloadUrl.Text = "";
                txtBox_Filename.Text = "";
                txtBox_TargetFilePath.Text = "";
            }
        }

        /// <summary>
        /// Replaced by each downloadVideo call. It stays null until the first download, and
        /// cancelDownload acts on the latest instance.
        /// </summary>
        HttpWebClient VideoDownloadClient;



        //***************************************
        // start the download
        //***************************************
        public bool downloadVideo()
        {
            // The UI switches to downloading mode before anything can fail. The catch block below
            // switches it back.
            setDownloadingMode(true);

            // A new client per download, so each client carries exactly one set of progress and
            // completion handlers.
            VideoDownloadClient = new HttpWebClient();


            VideoDownloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);
            VideoDownloadClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadFileCompletedCallback);


            // Sends a browser-style user-agent with the file request.
            VideoDownloadClient.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)");

            if (flvFinder.g_cookies != null)
            {
                // Shares the cookies collected while parsing. HttpWebClient.GetWebRequest attaches
                // this container to every request it creates, so the download carries the same
                // session.
                VideoDownloadClient.Cookies = flvFinder.g_cookies;
            }


            // The cast needs IsChecked to be true or false, not null.
            flvFinder.bEnableMp4 = (bool)checkBox_EnableMp4.IsChecked;


            //***************************************
            // Download
            //***************************************
            String sTargetVideoFile = txtBox_Filename.Text;


            bool bSuccess = false;

            // A path the file system rejects, or a URL the download cannot start from, unlocks
            // the controls again.
            try
            {
                // folder
                if (!System.IO.Directory.Exists(m_sDownloadPath))
                {
                    // CreateDirectory also creates any missing parent folders. An empty
                    // m_sDownloadPath makes it throw, and the catch then restores the controls.
                    System.IO.Directory.CreateDirectory(m_sDownloadPath);
                }


                // Example: C:\Videos plus "Clip" plus ".flv" gives C:\Videos\Clip.flv.
                m_sDownloadFilePath = System.IO.Path.Combine(m_sDownloadPath, sTargetVideoFile + flvFinder.FileExtension);

                FileInfo dlFileInfo = new FileInfo(m_sDownloadFilePath);
                int i = 0;
                // Numbers the name until it is free. If Clip.flv exists it tries Clip_0001.flv,
                // then Clip_0002.flv, and so on, padded to four digits.
                while (dlFileInfo.Exists)
                {
                    i++;
                    m_sDownloadFilePath = System.IO.Path.Combine(m_sDownloadPath, sTargetVideoFile + string.Format("_{0:0000}", (i)) + flvFinder.FileExtension);
                    dlFileInfo = new FileInfo(m_sDownloadFilePath);
                }

                // The box shows the final unique path, and DownloadFileAsync writes to exactly
                // that text.
                txtBox_TargetFilePath.Text = m_sDownloadFilePath;

                // download file async
                string sUrl = null;
                // Appending to null yields the finder's URL, or "" if it is null. In that case the
                // Uri constructor throws and the catch unlocks the controls.
                sUrl += flvFinder.sFLVVideoUrl;
                System.Uri downloadUri = new System.Uri(sUrl);

                // Returns immediately. Progress and the result arrive through the two callbacks
                // wired above.
                VideoDownloadClient.DownloadFileAsync(downloadUri, txtBox_TargetFilePath.Text);
                m_sDownloadFilePath = txtBox_TargetFilePath.Text;
                bSuccess = true;
            }
            catch
            {
                // Nothing was started, so the UI returns to idle and the caller gets false.
                setDownloadingMode(false);
                bSuccess = false;
            }

            return bSuccess;
        }


        //***************************************
        // switch controls between idle and downloading
        //***************************************
        private void setDownloadingMode(bool bEnable)
        {
            // The bar is reset both when entering and when leaving downloading mode.
            progBar_DownloadProgress.Value = 0;

            // Every input is locked while downloading and unlocked afterwards, including the
            // filename box.
            txtBox_DownloadUrl.IsEnabled = !bEnable;
            txtBox_DownloadPath.IsEnabled = !bEnable;
            txtBox_Filename.IsEnabled = !bEnable;
            btn_Ok.IsEnabled = !bEnable;
            btn_SelectPath.IsEnabled = !bEnable;

            if (bEnable)
            {
                btn_Download.Visibility = Visibility.Hidden;
                btn_Cancel.Visibility = Visibility.Visible;
                // Focus moves to Cancel, which is the only active button during a download.
                btn_Cancel.Focus();

            }
            else
            {
                btn_Download.Visibility = Visibility.Visible;
                btn_Cancel.Visibility = Visibility.Hidden;

            }
        }


        //***************************************
        // the cancel button
        //***************************************
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            cancelDownload();
        }


        //***************************************
        // cancel download
        //***************************************
        private void cancelDownload()
        {
            // The flag is set before CancelAsync, so the completion callback already sees it. This
            // needs a client to exist, and Cancel is only visible while a download runs.
            bDownloadCancelled = true;
            VideoDownloadClient.CancelAsync();
        }


        //***************************************
        // background worker on grid load
        //***************************************
        BackgroundWorker bgVideoSitesWatcher = new BackgroundWorker();
        private void uc_DownloadGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Skipped in the designer, where no main window is set.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;


            // Determine whether there is a new update available for the dll
            if (mainWindow.checkBox_SettingsCheckForUpdates.IsChecked == true)
            {
                // A fresh worker per load. Its completion handler does nothing, so results arrive
                // only through RaiseUpdatedEvent.
                BackgroundWorker bgVideoSitesUpdate = new BackgroundWorker();
                bgVideoSitesUpdate.DoWork += new DoWorkEventHandler(bgVideoSitesUpdate_DoWork);
                bgVideoSitesUpdate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgVideoSitesUpdate_RunWorkerCompleted);
                bgVideoSitesUpdate.RunWorkerAsync();
            }


            bgVideoSitesWatcher.DoWork += new DoWorkEventHandler(bgVideoSitesWatcher_DoWork);
            bgVideoSitesWatcher.RunWorkerAsync();
        }

        void bgVideoSitesWatcher_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread, on the same watcher object that loadUrl later asks about
            // portals.
            m_videoSitesWatcher.CheckVideoPortals(m_sCompanyName, m_sProductName);
        }

        void bgVideoSitesUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread. An update found here comes back through
            // m_dllUpdateCheck_RaiseUpdatedEvent.
            m_dllUpdateCheck.CheckVideoSitesDLL(m_sCompanyName, m_sProductName);
        }
        void bgVideoSitesUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }


        //***************************************
        // filename changed
        //***************************************
        private void txtBox_Filename_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The same re-post pattern as DownloadProgressCallback keeps the write on the box's
            // dispatcher thread.
            if (txtBox_TargetFilePath.CheckAccess())
            {
                // The preview is built from the stored folder field, not from the folder box.
                // Example: C:\Videos, "My Clip" and ".flv" give C:\Videos\My Clip.flv.
                txtBox_TargetFilePath.Text = Path.Combine(m_sDownloadPath, txtBox_Filename.Text + flvFinder.FileExtension);
            }
            else
                txtBox_TargetFilePath.Dispatcher.BeginInvoke(new TextChangedEventHandler(txtBox_Filename_TextChanged), new object[] { sender, e });

        }

        //***************************************
        // Download path changed
        //***************************************
        private void txtBox_DownloadPath_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (txtBox_TargetFilePath.CheckAccess())
            {
                // Keeps the folder field in step with the box, so downloadVideo uses whatever
                // folder was typed last and creates it if needed.
                m_sDownloadPath = txtBox_DownloadPath.Text;

                txtBox_TargetFilePath.Text = Path.Combine(m_sDownloadPath, txtBox_Filename.Text + flvFinder.FileExtension);
            }
            else
                txtBox_TargetFilePath.Dispatcher.BeginInvoke(new TextChangedEventHandler(txtBox_DownloadPath_TextChanged), new object[] { sender, e });

        }

        //***************************************
        // enable MpFour downloads changed
        //***************************************
        private void checkBox_EnableMp4_Click(object sender, RoutedEventArgs e)
        {
            flvFinder.bEnableMp4 = (bool)checkBox_EnableMp4.IsChecked;

            // Parses the URL again with the new setting. If the URL fails loadUrl's checks, only
            // the flag changes.
            loadUrl();
        }



        // *******************************************
        // hyperlink click on website name
        // *******************************************
        private void textBlock_NicoLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Each link handler below passes its site's constant to goToWebPage.
            goToWebPage(c_sNicoLink);
        }

        private void textBlock_VeohLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sVeohLink);
        }

        private void textBlock_YahooVideoLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sYahooLink);
        }

        private void textBlock_BlipTvLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sBlipTvUrl);
        }

        private void textBlock_MetacafeLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sMetacafeUrl);
        }

        private void textBlock_DailymotionLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sDailyMotionUrl);
        }

        private void textBlock_VideULink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sVideUUrl);
        }

        private void textBlock_ClipfishLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sClipFishUrl);
        }

        private void textBlock_MyVideoLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sMyVideoUrl);
        }

        private void textBlock_SevenloadLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sSevenloadUrl);
        }

        private void textBlock_MySpaceLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sMySpaceUrl);
        }

        private void textBlock_SpikeLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sSpikeUrl);
        }

        private void textBlock_GoogleVideoLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sGoogleVideoUrl);
        }

        private void textBlock_YouTubeLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            goToWebPage(c_sYouTubeUrl);
        }


        //***************************************
        // go to webpage
        //***************************************
        private void goToWebPage(string WebUrl)
        {
            System.Diagnostics.Process linkProc = new System.Diagnostics.Process();
            // The URL is used as the file to start, so the system opens it with its registered
            // handler.
            linkProc.StartInfo.FileName = WebUrl;

            try
            {
                // Any exception from Start, such as having no handler for the URL, is swallowed,
                // so a link click never disturbs the control.
                linkProc.Start();
            }
            catch
            { }
        }

    }
}
