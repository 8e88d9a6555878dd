/*
 * A WPF control that checks whether a newer build of the running application is offered, shows the
 * outcome, and downloads and launches the installer. checkForUpdates fills the version and size
 * fields and picks which grid is visible. The Yes button then starts an asynchronous download,
 * whose progress and completion events are marshalled back to the UI thread. Once the download
 * succeeds, the install button runs the file and shuts the application down. The update URL and
 * the local file path are held in fields so that later button handlers can use them.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Net;

using System.Reflection;
using System.Diagnostics;

namespace FentaRen
{
    /// <summary>
    /// Interaction logic for ucUpdater.xaml
    /// </summary>
    public partial class ucUpdater : UserControl
    {
        /// <summary>
        /// Filled by checkForUpdates and later read by downloadUpdate, so a download needs a
        /// successful check first.
        /// </summary>
        string m_sUrlNewVersion = "";
        string m_sCompanyName = "SolveVel Software";
        string m_sProductName = "Audio Converter 2";
        string m_sFullProductTitle = "SolveVel Audio Converter 2";
        string m_sThisVersion = "1.0.0.0";
        string m_sLatestVersion = "1.0.0.0";
        string m_sFileSizeNewVersion = "";
        /// <summary>
        /// Set when a download starts and read by the install button, so it always names the most
        /// recent download target.
        /// </summary>
        string m_sUpdateFilePath = "";


        internal const string c_sUpdateIniUrl = "https://www.update-server.example/software/update.ini";
        const string c_sUpdateId     = "videoconverter_2";

        public ucUpdater()
        {
            // The assembly attributes read below overwrite the field defaults, so the defaults
            // only matter if this constructor is skipped.
            InitializeComponent();

            // read assembly title
            AssemblyTitleAttribute titleAttribute =
                  (AssemblyTitleAttribute)AssemblyTitleAttribute.GetCustomAttribute(
                      Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            m_sProductName = titleAttribute.Title;


            // read assembly full product name
            AssemblyProductAttribute fullProductAttribute =
                  (AssemblyProductAttribute)AssemblyProductAttribute.GetCustomAttribute(
                      Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
            m_sFullProductTitle = fullProductAttribute.Product;

            // read assembly company name
            AssemblyCompanyAttribute companyAttribute =
                  (AssemblyCompanyAttribute)AssemblyCompanyAttribute.GetCustomAttribute(
                  Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute));
            m_sCompanyName = companyAttribute.Company;

            // set differnt text boxes
            m_sThisVersion = txtBlock_ThisVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        }

        private WebClient m_webClient;
        /// <summary>
        /// Returns false when UpdateCheck fails, and otherwise returns bNewVersionFound, so true
        /// means that a newer version is available.
        /// </summary>
        public bool checkForUpdates()
        {
            EMUpdateClass.CDLLUpdate checkUpdate = new EMUpdateClass.CDLLUpdate();
            checkUpdate.Init(m_sCompanyName, m_sProductName, c_sUpdateIniUrl, c_sUpdateId, m_sThisVersion);

            bool bUpdateCheck = checkUpdate.UpdateCheck();
            // If the check fails, the fields and grids keep their previous state.
            if (bUpdateCheck)
            {
                m_sLatestVersion = checkUpdate.ServerDllVersion;
                txtBlock_LatestVersion.Text = m_sLatestVersion;

                m_sUrlNewVersion = checkUpdate.sUpdateUrl;

                bUpdateCheck = checkUpdate.bNewVersionFound;
                if (bUpdateCheck)
                {
                    grid_NoUpdateFound.Visibility = Visibility.Hidden;
                    grid_UpdateFound.Visibility = Visibility.Visible;

                    // A HEAD request fetches only the headers, so ContentLength gives the
                    // installer's size without downloading it.
                    WebRequest req = WebRequest.Create(checkUpdate.sUpdateUrl);
                    req.Method = "HEAD";
                    try
                    {
                        System.Net.WebResponse resp = req.GetResponse();
                        double nBytes = resp.ContentLength;
                        // Dividing by 1024 twice converts bytes to MB; for example, 5,242,880
                        // bytes becomes "5 MB".
                        nBytes /= 1024.0;
                        nBytes /= 1024.0;
                        m_sFileSizeNewVersion = String.Format("{0:0.##} MB", nBytes);
                        resp.Close();
                    }
                    catch { };

                    txtBlock_UpdateFilesize.Text = m_sFileSizeNewVersion;
                }
                else
                {
                    grid_UpdateFound.Visibility = Visibility.Hidden;
                    grid_NoUpdateFound.Visibility = Visibility.Visible;
                }

            }
            return bUpdateCheck;
        }


        private void btn_InstallUpdateYes_Click(object sender, RoutedEventArgs e)
        {
            downloadUpdate();
        }

        DateTime m_DownloadStart;
        /// <summary>
        /// Each call creates a new WebClient stored in m_webClient, which the cancel button and the
        /// completion handler then use.
        /// </summary>
        private void downloadUpdate()
        {
            showProgress();

            m_webClient = new System.Net.WebClient();
            m_webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
            m_webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;

            m_DownloadStart = DateTime.Now;
            // GetTempFileName creates a unique .tmp file, and swapping the extension gives the
            // .exe path that Process.Start later runs.
            m_sUpdateFilePath = System.IO.Path.GetTempFileName().Replace(".tmp", ".exe");
            m_webClient.DownloadFileAsync(new Uri(m_sUrlNewVersion), m_sUpdateFilePath);

            txtBlock_UpdateFound.Visibility = Visibility.Hidden;
            stack_UpdateBtnYesNo.Visibility = Visibility.Hidden;
            btn_CancelDownload.Visibility = Visibility.Visible;
        }

        private void showProgress()
        {
            progressBar_UpdateDownloadProgress.Value = 0.0;
            txtBlock_UpdateDownloadDone.Text = "";
            txtBlock_UpdateDownloadToDo.Text = "";
            txtBlock_UpdateDownloadTimeRemaining.Text = "";

            grid_UpdateProgress.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Completion is handled only on the UI thread; a call from any other thread re-posts this
        /// same method through the Dispatcher.
        /// </summary>
        private void webClient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (grid_UpdateProgress.CheckAccess())
            {
                grid_UpdateProgress.Visibility = Visibility.Hidden;
                // Disposal is safe here because a new client is created for every download.
                m_webClient.Dispose();
                // a failed download is offered again like a cancelled one, never installed
                if (e.Cancelled || e.Error != null)
                {
                    btn_CancelDownload.Visibility = Visibility.Hidden;
                    txtBlock_UpdateFound.Visibility = Visibility.Visible;
                    stack_UpdateBtnYesNo.Visibility = Visibility.Visible;
                }
                else
                {
                    btn_CancelDownload.Visibility = Visibility.Hidden;
                    btn_UpdateInstall.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // BeginInvoke queues the call without blocking the download thread.
                grid_UpdateProgress.Dispatcher.BeginInvoke(new System.ComponentModel.AsyncCompletedEventHandler(webClient_DownloadFileCompleted), sender, e);
            }
        }

        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (grid_UpdateProgress.CheckAccess())
            {
                // Elapsed time since the start gives the average speed used for the remaining-time
                // estimate.
                var span = DateTime.Now.Subtract(m_DownloadStart);

                progressBar_UpdateDownloadProgress.Value = e.ProgressPercentage;

                long nBytesToDo = e.TotalBytesToReceive - e.BytesReceived;
                txtBlock_UpdateDownloadDone.Text = String.Format("{0:0.#} / {1:0.#} MB",
                    BytesToMb(e.BytesReceived), BytesToMb(e.TotalBytesToReceive));

                txtBlock_UpdateDownloadToDo.Text = String.Format("{0:0.#} / {1:0.#} MB",
                    BytesToMb(nBytesToDo), BytesToMb(e.TotalBytesToReceive));

                // For example, 2,097,152 bytes in 4,000 ms is about 524.3 bytes/ms, so 6,291,456
                // bytes left takes 12,000 ms and shows "0:12".
                double bytesPerms = e.BytesReceived / span.TotalMilliseconds;
                // When no bytes have arrived yet, the rate is zero or NaN, so the estimate is
                // skipped and the old text remains.
                if (bytesPerms > 0)
                {
                    double dMsToDo = nBytesToDo / bytesPerms;

                    TimeSpan remainingSpan = TimeSpan.FromMilliseconds(dMsToDo);
                    // Whole minutes come from TotalMinutes, so a wait of over an hour shows as,
                    // for example, "75:03".
                    txtBlock_UpdateDownloadTimeRemaining.Text = String.Format("{0:0}:{1:00}",
                        Math.Floor(remainingSpan.TotalMinutes), remainingSpan.Seconds);
                }
            }
            else
            {
                grid_UpdateProgress.Dispatcher.BeginInvoke(new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged), sender, e);
            }
        }

        /// <summary>
        /// For example, 1,572,864 bytes gives 1.5.
        /// </summary>
        private double BytesToMb(long nBytes)
        {
            double tmp = nBytes / 1024.0;
            tmp /= 1024.0;
            return tmp;
        }

        private void btn_CancelDownload_Click(object sender, RoutedEventArgs e)
        {
            // The cancellation arrives in webClient_DownloadFileCompleted with Cancelled set,
            // which shows the Yes/No choice again.
            m_webClient.CancelAsync();
        }

        private void btn_UpdateInstall_Click(object sender, RoutedEventArgs e)
        {
            runUpdateAndClose(m_sUpdateFilePath);
        }

        /// <summary>
        /// Shutdown is called only after Process.Start succeeds, so a failed launch shows the error
        /// and keeps the application running.
        /// </summary>
        private void runUpdateAndClose(string sUpdateFilePath)
        {
            Process p = new Process();
            p.StartInfo.FileName = sUpdateFilePath;

            try
            {
                p.Start();
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, m_sFullProductTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
