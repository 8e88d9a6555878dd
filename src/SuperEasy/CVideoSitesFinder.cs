using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace SuperEasy
{
    /// <summary>
    /// Checks the update ini for a newer video-sites DLL and downloads it beside the installed one,
    /// which it replaces only once the download is complete. RaiseUpdatedEvent is raised on the
    /// calling thread, and only after a successful download.
    /// </summary>
    public class CVideoSitesFinder
    {
        // the program update's ini lists the DLL under its own id
        const string c_sUpdateId = "videosites_dll";

        public event EventHandler<CancelEventArgs> RaiseUpdatedEvent;

        public void CheckVideoSitesDLL(string sCompanyName, string sProductName)
        {
            EMUpdateClass.CDLLUpdate dllUpdate = new EMUpdateClass.CDLLUpdate();
            dllUpdate.Init(sCompanyName, sProductName, FentaRen.ucUpdater.c_sUpdateIniUrl, c_sUpdateId);

            if (!dllUpdate.UpdateCheck() || !dllUpdate.bNewVersionFound)
                return;

            // the same file whose version CDLLUpdate.Init reads
            string sDllPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + sCompanyName + "\\" + sProductName + "\\HDX4VideoSites.dll";
            string sDownloadPath = sDllPath + ".download";
            try
            {
                WebClient webClient = new WebClient();
                webClient.DownloadFile(dllUpdate.sUpdateUrl, sDownloadPath);
                File.Copy(sDownloadPath, sDllPath, true);
                File.Delete(sDownloadPath);
            }
            catch
            {
                // the installed DLL stays as it was
                File.Delete(sDownloadPath);
                return;
            }

            EventHandler<CancelEventArgs> handler = RaiseUpdatedEvent;
            if (handler != null)
                handler(this, new CancelEventArgs());
        }
    }
}
