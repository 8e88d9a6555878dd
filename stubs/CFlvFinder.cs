// STAND-IN for VideoSites.CFlvFinder, the vendor's video-sites library, which finds the video
// behind a portal page and cannot be had here. This small replacement reads the page itself and
// takes the first video link it names: a <video> or <source> src, or an og:video meta tag. It knows
// no portal in particular, so pages that build their player by script give no link.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace VideoSites
{
    /// <summary>
    /// Finds the video link and title of a web page. GetFLVVideoUrl fills sFLVVideoUrl,
    /// sFLVVideoTitle and FileExtension, and keeps the page's cookies in g_cookies for the download
    /// that follows.
    /// </summary>
    public class CFlvFinder
    {
        // The user agent the download client sends, so page and video are asked for alike.
        private const string c_sUserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";

        private static readonly Regex s_regexTitle = new Regex(@"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex s_regexTag = new Regex(@"<(video|source|meta)\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex s_regexOgVideo = new Regex(@"^og:video(:url|:secure_url)?$", RegexOptions.IgnoreCase);

        public string sFLVVideoTitle = null;
        public string sFLVVideoUrl = null;
        public CookieContainer g_cookies = null;
        public bool bEnableMp4 = false;

        private string m_sFileExtension = String.Empty;

        /// <summary>
        /// The extension of the found link, with its dot (".flv"); empty when none was found or
        /// the link has none.
        /// </summary>
        public string FileExtension
        {
            get { return m_sFileExtension; }
        }

        /// <summary>
        /// The version of this stand-in assembly.
        /// </summary>
        public string Version
        {
            get { return typeof(CFlvFinder).Assembly.GetName().Version.ToString(); }
        }

        public void Init(string companyName, string productName)
        {
            // The stand-in asks no vendor server, so it needs neither name.
        }

        /// <summary>
        /// Downloads the page and looks for its video link. An .mp4 link is taken only when
        /// bEnableMp4 is set. Returns false when the page can't be read or holds no video link.
        /// </summary>
        public bool GetFLVVideoUrl(string url)
        {
            sFLVVideoTitle = null;
            sFLVVideoUrl = null;
            m_sFileExtension = String.Empty;
            g_cookies = new CookieContainer();

            string sPage;
            Uri uriPage;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.CookieContainer = g_cookies;
                request.UserAgent = c_sUserAgent;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // Links are relative to the address the page came from after any redirect.
                    uriPage = response.ResponseUri;
                    sPage = reader.ReadToEnd();
                }
            }
            catch
            {
                return false;
            }

            foreach (Match tag in s_regexTag.Matches(sPage))
            {
                string sLink;
                if (tag.Groups[1].Value.Equals("meta", StringComparison.OrdinalIgnoreCase))
                {
                    string sProperty = GetAttribute(tag.Value, "property") ?? GetAttribute(tag.Value, "name");
                    if (sProperty == null || !s_regexOgVideo.IsMatch(sProperty.Trim()))
                        continue;
                    sLink = GetAttribute(tag.Value, "content");
                }
                else
                {
                    sLink = GetAttribute(tag.Value, "src");
                }

                Uri uriVideo;
                if (sLink == null || !Uri.TryCreate(uriPage, WebUtility.HtmlDecode(sLink).Trim(), out uriVideo))
                    continue;
                if (uriVideo.Scheme != Uri.UriSchemeHttp && uriVideo.Scheme != Uri.UriSchemeHttps)
                    continue;

                string sExtension = Path.GetExtension(uriVideo.AbsolutePath);
                if (!bEnableMp4 && sExtension.Equals(".mp4", StringComparison.OrdinalIgnoreCase))
                    continue;

                sFLVVideoUrl = uriVideo.AbsoluteUri;
                m_sFileExtension = sExtension;

                // The page title names the video, its runs of white space made one space as a
                // browser shows it; a page without one gives the link's file name.
                Match title = s_regexTitle.Match(sPage);
                sFLVVideoTitle = title.Success ? Regex.Replace(WebUtility.HtmlDecode(title.Groups[1].Value), @"\s+", " ").Trim() : String.Empty;
                if (sFLVVideoTitle.Length == 0)
                    sFLVVideoTitle = Path.GetFileNameWithoutExtension(uriVideo.AbsolutePath);
                return true;
            }

            return false;
        }

        // The value of one attribute of an HTML tag, quoted or not; null when the tag has none.
        private static string GetAttribute(string sTag, string sName)
        {
            Match value = Regex.Match(sTag, @"(?<![\w-])" + sName + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s""'>]+))", RegexOptions.IgnoreCase);
            if (!value.Success)
                return null;
            if (value.Groups[1].Success)
                return value.Groups[1].Value;
            if (value.Groups[2].Success)
                return value.Groups[2].Value;
            return value.Groups[3].Value;
        }
    }
}
