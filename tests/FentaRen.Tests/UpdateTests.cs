using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EMUpdateClass;
using FentaRen;
using Xunit;

namespace FentaRen.Tests
{
    /// <summary>
    /// Serves each request on 127.0.0.1 with the text the test's responder returns; the
    /// responder may set headers on the response.
    /// </summary>
    internal class LoopbackServer : IDisposable
    {
        private HttpListener m_listener = new HttpListener();
        public string sBaseUrl;

        public LoopbackServer(Func<HttpListenerRequest, HttpListenerResponse, string> responder)
        {
            sBaseUrl = "http://127.0.0.1:" + FreePort() + "/";
            m_listener.Prefixes.Add(sBaseUrl);
            m_listener.Start();
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (m_listener.IsListening)
                    {
                        HttpListenerContext context = m_listener.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes(responder(context.Request, context.Response));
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
            thread.IsBackground = true;
            thread.Start();
        }

        public static int FreePort()
        {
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

    public class UpdateTests
    {
        private const string c_sCompany = "FentaRen Tests";
        private const string c_sProduct = "Update Check";
        private const string c_sId = "videoconverter_2";

        // The program update as ucUpdater.checkForUpdates calls it.
        private static CDLLUpdate CheckAgainst(string sIniUrl, string sThisVersion, out bool bResult)
        {
            CDLLUpdate checkUpdate = new CDLLUpdate();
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
                Assert.Equal("http://127.0.0.1/setup_1.0.14.101.exe", checkUpdate.sUpdateUrl);
            }
        }

        [Fact]
        public void SameServerVersionIsNoUpdate()
        {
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
            CDLLUpdate checkUpdate = CheckAgainst("http://127.0.0.1:" + LoopbackServer.FreePort() + "/update.ini", "1.0.13.304", out bResult);

            Assert.False(bResult);
            Assert.False(checkUpdate.bNewVersionFound);
        }

        [Fact]
        public void HttpWebClientSendsTheCookieOfOneResponseWithTheNext()
        {
            string sCookieSeen = null;
            using (LoopbackServer server = new LoopbackServer((request, response) =>
            {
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

                Assert.Equal("session=abc123", sCookieSeen);
            }
        }
    }
}
