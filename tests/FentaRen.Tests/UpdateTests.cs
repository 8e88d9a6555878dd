/*
 * Tests the program update check, the video-sites DLL update and the cookie-keeping web client
 * against HTTP servers run inside the test process on the loopback address. Each test starts a
 * LoopbackServer whose responder lambda picks the body, status and headers for each request. A
 * background thread answers requests until Dispose closes the listener at the end of the using
 * block. The video-sites test also routes a fixed https update-server prefix to the loopback
 * server through UpdateServerRedirect, whose static sBaseUrl must be set before the check runs.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EMUpdateClass;
using FentaRen;
using SuperEasy;
using Xunit;

namespace FentaRen.Tests
{
    /// <summary>
    /// Serves each request on 127.0.0.1 with the text the test's responder returns; the
    /// responder may set headers and the status on the response.
    /// </summary>
    internal class LoopbackServer : IDisposable
    {
        private HttpListener m_listener = new HttpListener();
        /// <summary>
        /// Ends in a slash, as HttpListener prefixes must, so tests append paths such as
        /// "update.ini" directly.
        /// </summary>
        public string sBaseUrl;

        public LoopbackServer(Func<HttpListenerRequest, HttpListenerResponse, string> responder)
        {
            int iPort = FreePort();
            sBaseUrl = "http://127.0.0.1:" + iPort + "/";
            m_listener.Prefixes.Add(sBaseUrl);
            m_listener.Start();
            // Requests are served one at a time on this single thread, so a responder never runs
            // concurrently with itself.
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (m_listener.IsListening)
                    {
                        // GetContext blocks until a request arrives; closing the listener in
                        // Dispose makes the blocked call fail, which ends the loop through the
                        // catch below.
                        HttpListenerContext context = m_listener.GetContext();
                        // The responder runs before any byte is written, so the status code and
                        // headers it sets are still sent.
                        byte[] body = Encoding.UTF8.GetBytes(responder(context.Request, context.Response));
                        // With the length set before writing, the body is sent whole rather than
                        // chunked.
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            });
            // As a background thread it does not keep the process alive if it is still blocked in
            // GetContext.
            thread.IsBackground = true;
            thread.Start();
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the probe is stopped so the
            // listener can take the port, or so nothing answers on it, as NoAnswerFailsTheCheck
            // needs.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int iPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return iPort;
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }

    /// <summary>
    /// Hands the requests for the update server's https addresses to a loopback server in plain
    /// http; RegisterPrefix holds for the whole process, so it is registered once.
    /// </summary>
    internal class UpdateServerRedirect : IWebRequestCreate
    {
        /// <summary>
        /// Create reads this each time a request is made, so it must be set before the redirected
        /// address is fetched.
        /// </summary>
        public static string sBaseUrl;

        static UpdateServerRedirect()
        {
            // From here on, WebRequest.Create for any URL under this prefix calls Create below.
            WebRequest.RegisterPrefix("https://www.update-server.example/", new UpdateServerRedirect());
        }

        public WebRequest Create(Uri uri)
        {
            return WebRequest.Create(sBaseUrl + uri.PathAndQuery.Substring(1));
        }
    }

    public class UpdateTests
    {
        private const string c_sCompany = "FentaRen Tests";
        private const string c_sProduct = "Update Check";
        /// <summary>
        /// The ini lines served below are matched by this id in their first field.
        /// </summary>
        private const string c_sId = "videoconverter_2";

        // The program update as ucUpdater.checkForUpdates calls it.
        private static CDLLUpdate CheckAgainst(string sIniUrl, string sThisVersion, out bool bResult)
        {
            CDLLUpdate checkUpdate = new CDLLUpdate();
            // Init must come before UpdateCheck; bResult tells whether the check completed, apart
            // from whether a newer version was found.
            checkUpdate.Init(c_sCompany, c_sProduct, sIniUrl, c_sId, sThisVersion);
            bResult = checkUpdate.UpdateCheck();
            return checkUpdate;
        }

        private static LoopbackServer ServeIni(string sIni)
        {
            return new LoopbackServer((request, response) => sIni);
        }

        [Fact]
        public void NewerServerVersionIsFoundWithItsAddress()
        {
            string sIni = "other_product;9.9.9.9;http://127.0.0.1/other.exe;\r\n"
                        + c_sId + ";1.0.14.101;http://127.0.0.1/setup_1.0.14.101.exe;\r\n";
            using (LoopbackServer server = ServeIni(sIni))
            {
                bool bResult;
                CDLLUpdate checkUpdate = CheckAgainst(server.sBaseUrl + "update.ini", "1.0.13.304", out bResult);

                Assert.True(bResult);
                Assert.True(checkUpdate.bNewVersionFound);
                Assert.Equal("1.0.14.101", checkUpdate.ServerDllVersion);
                // the ini's http link is fetched over https
                Assert.Equal("https://127.0.0.1/setup_1.0.14.101.exe", checkUpdate.sUpdateUrl);
            }
        }

        [Fact]
        public void SameServerVersionIsNoUpdate()
        {
            // Same version on the server as installed: the current version is found, nothing is
            // newer, so no update URL is set.
            using (LoopbackServer server = ServeIni(c_sId + ";1.0.13.304;http://127.0.0.1/setup.exe;\r\n"))
            {
                bool bResult;
                CDLLUpdate checkUpdate = CheckAgainst(server.sBaseUrl + "update.ini", "1.0.13.304", out bResult);

                Assert.True(bResult);
                Assert.True(checkUpdate.bCurVersionFound);
                Assert.False(checkUpdate.bNewVersionFound);
                Assert.Null(checkUpdate.sUpdateUrl);
            }
        }

        [Fact]
        public void NoAnswerFailsTheCheck()
        {
            bool bResult;
            // Nothing listens on this port, so the request is refused and the check is expected to
            // return false rather than throw.
            CDLLUpdate checkUpdate = CheckAgainst("http://127.0.0.1:" + LoopbackServer.FreePort() + "/update.ini", "1.0.13.304", out bResult);

            Assert.False(bResult);
            Assert.False(checkUpdate.bNewVersionFound);
        }

        // The video-sites DLL update as the download view runs it, its update server's https
        // addresses handed to the loopback server: a failed download keeps the installed DLL, a
        // newer one replaces it.
        [Fact]
        public void VideoSitesDllIsReplacedOnlyByACompleteDownload()
        {
            const string c_sDllCompany = "FentaRen Tests VideoSites";
            // The DLL is expected under CommonApplicationData, then the company folder, then the
            // product folder.
            string sCompanyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), c_sDllCompany);
            string sDllPath = Path.Combine(sCompanyPath, c_sProduct, "HDX4VideoSites.dll");
            bool bDllServed = false;
            using (LoopbackServer server = new LoopbackServer((request, response) =>
            {
                // The ini points the DLL at the redirected https prefix, so its download goes
                // through UpdateServerRedirect to this server.
                if (request.Url.AbsolutePath.EndsWith(".ini"))
                    return "videosites_dll;2.0.0.0;http://www.update-server.example/HDX4VideoSites.dll;\r\n";
                // While bDllServed is false the DLL request gets a 404, standing for a failed
                // download.
                if (!bDllServed)
                    response.StatusCode = 404;
                return "new video-sites DLL";
            }))
            {
                try
                {
                    UpdateServerRedirect.sBaseUrl = server.sBaseUrl;
                    // an installed DLL of version 1.0.0.0
                    Directory.CreateDirectory(Path.GetDirectoryName(sDllPath));
                    File.Copy(typeof(VideoSites.CFlvFinder).Assembly.Location, sDllPath);
                    byte[] installedDll = File.ReadAllBytes(sDllPath);
                    CVideoSitesFinder finder = new CVideoSitesFinder();
                    int iUpdated = 0;
                    finder.RaiseUpdatedEvent += (sender, args) => iUpdated++;

                    // The 404 must leave the installed file byte for byte unchanged and raise no
                    // update event.
                    finder.CheckVideoSitesDLL(c_sDllCompany, c_sProduct);
                    Assert.Equal(installedDll, File.ReadAllBytes(sDllPath));
                    Assert.Equal(0, iUpdated);

                    bDllServed = true;
                    // Now the download succeeds, so the file holds the served text and the event
                    // fires once.
                    finder.CheckVideoSitesDLL(c_sDllCompany, c_sProduct);
                    Assert.Equal("new video-sites DLL", File.ReadAllText(sDllPath));
                    Assert.Equal(1, iUpdated);
                }
                finally
                {
                    // Removed even when an assertion fails, so the next run's File.Copy finds no
                    // DLL in the way.
                    if (Directory.Exists(sCompanyPath))
                        Directory.Delete(sCompanyPath, true);
                }
            }
        }

        [Fact]
        public void HttpWebClientSendsTheCookieOfOneResponseWithTheNext()
        {
            string sCookieSeen = null;
            using (LoopbackServer server = new LoopbackServer((request, response) =>
            {
                // The first request sets the cookie; the second records the Cookie header that
                // came back with it.
                if (request.Url.AbsolutePath == "/page")
                {
                    response.AppendHeader("Set-Cookie", "session=abc123; Path=/");
                    return "page";
                }
                sCookieSeen = request.Headers["Cookie"];
                return "video";
            }))
            {
                HttpWebClient client = new HttpWebClient();
                client.DownloadString(server.sBaseUrl + "page");
                client.DownloadString(server.sBaseUrl + "video");

                // Only name=value is sent back; the Path attribute stays with the client's cookie.
                Assert.Equal("session=abc123", sCookieSeen);
            }
        }
    }
}
