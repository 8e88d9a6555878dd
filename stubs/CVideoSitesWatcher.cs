// STAND-IN for HDX4VideoSitesWatcher.CVideoSitesWatcher, the vendor's portal watcher, which cannot
// be had here. The real component asks the vendor's server which video portals can be downloaded
// from. There is no such server, so this stand-in asks nobody: CheckVideoPortals does nothing, and
// every valid address counts as downloadable.
using System;

namespace HDX4VideoSitesWatcher
{
    public class CVideoSitesWatcher
    {
        /// <summary>
        /// True for a well-formed absolute http or https address.
        /// </summary>
        public static bool IsUrlValid(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// No portal list from the vendor's server: every valid address is downloadable.
        /// </summary>
        public bool IsPortalDownloadable(string url)
        {
            return IsUrlValid(url);
        }

        /// <summary>
        /// Would fetch the portal list from the vendor's server; there is none, so it does nothing.
        /// </summary>
        public void CheckVideoPortals(string companyName, string productName)
        {
        }
    }
}
