/*
 * Checks a downloaded ini file for a newer build of a DLL that sits under the program's common
 * application data folder. Init has to run first: it sets that folder, the local ini path, the
 * server URL and the line ID, and it reads the installed version. The second Init overload
 * replaces that version with one the caller supplies. UpdateCheck fetches the ini through
 * DownloadUpdateIni and compares every line carrying the ID with the installed version, using
 * ConvertVersionToInt. It reports the outcome through the three public flags, sUpdateUrl and
 * ServerDllVersion, then deletes the ini.
 */
using System;
using System.Net;
using System.IO;
using System.Diagnostics;


namespace EMUpdateClass
{
    class CDLLUpdate
    { 
        // always open to public
        public bool bOldVersionFound = false;
        /// <summary>
        /// Set when a matching ini line has exactly the installed version. Like the other two
        /// flags, it is only ever set to true in this class, so it stays set across later
        /// UpdateCheck calls on the same instance.
        /// </summary>
        public bool bCurVersionFound = false;
        /// <summary>
        /// Set when a matching ini line is newer than the installed version; sUpdateUrl then holds
        /// the URL of the highest such line.
        /// </summary>
        public bool bNewVersionFound = false;
        public string sUpdateUrl = null;

        #region private Variablen
        private string sUpdateIniUrl = null;
        private string sUpdateIniID = null; 
        private string sUpdateIniPath = null;
        private string sPath = null;
        private string sCurrentDllVersion = null;
        private string m_sServerDllVersion = "0.0.0.0";
        #endregion

        #region Properties
        public string ServerDllVersion
        {
            get
            {
                return m_sServerDllVersion;
            }
        }
        #endregion Properties


        // init
        public void Init(string sAppManufacturer, string sAppName, string sAppUpdateIniUrl, string sAppUpdateIniID)
        {
            // set pathes
            sPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + sAppManufacturer + "\\" + sAppName;

            DirectoryInfo df = new DirectoryInfo(sPath);
            try
            {
                if (!df.Exists)
                    df.Create();
            }
            catch
            {
            }

            sUpdateIniPath = sPath + "\\" + sAppName + " DLLUpdate.ini";
            sUpdateIniUrl = sAppUpdateIniUrl;
            sUpdateIniID = sAppUpdateIniID;

            // read version
            string filepathname = sPath + "\\HDX4VideoSites.dll";
            try
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(filepathname);
                sCurrentDllVersion = fvi.FileVersion;
            }
            catch
            {
                sCurrentDllVersion = "1.0.0.0";
            }
        }
        // init with the installed version handed in, as the program update does
        public void Init(string sAppManufacturer, string sAppName, string sAppUpdateIniUrl, string sAppUpdateIniID, string sAppCurrentVersion)
        {
            // Runs the full Init, including the DLL version read, then replaces that version with
            // the caller's; a null here makes UpdateCheck return false.
            Init(sAppManufacturer, sAppName, sAppUpdateIniUrl, sAppUpdateIniID);
            sCurrentDllVersion = sAppCurrentVersion;
        }

        // Check-Update
        // in: void, out: bool
        public bool UpdateCheck()
        {
            // download latest version from Server
            if (!DownloadUpdateIni())
                return false;
            // check for version
            if (sCurrentDllVersion == null)
                return false;

            int iCurMajorVersion = 0;
            int iCurMinorVersion = 0;
            int iCurYearVersion = 0;
            int iCurDateVersion = 0;
            ConvertVersionToInt(sCurrentDllVersion, out iCurMajorVersion, out iCurMinorVersion, out iCurYearVersion, out iCurDateVersion);

            // read ini
            StreamReader rd = new StreamReader(sUpdateIniPath);
            // read oldest version info
            int iServMajorVersion = 0;
            int iServMinorVersion = 0;
            int iServYearVersion = 0;
            int iServDateVersion = 0;
            while (!rd.EndOfStream)
            {
                string sLine = rd.ReadLine();
 
                // Contains is a substring test. Each matching line is read as "ID;version;URL;",
                // and the URL must be followed by a ';'.
                if(sLine.Contains(sUpdateIniID))
                {
                    string sList = sLine.Remove(0, sLine.IndexOf(";")+1);
                    m_sServerDllVersion = sList.Remove(sList.IndexOf(";"));
                    
                    // calculate Version
                    int iMajorVersion = 0;
                    int iMinorVersion = 0;
                    int iYearVersion = 0;
                    int iDateVersion = 0;
                    ConvertVersionToInt(m_sServerDllVersion, out iMajorVersion, out iMinorVersion, out iYearVersion, out iDateVersion);


                    // check if version 
                    if (iCurMajorVersion == iMajorVersion && iCurMinorVersion == iMinorVersion && iCurYearVersion == iYearVersion && iCurDateVersion == iDateVersion)
                    {
                        bCurVersionFound = true;
                    }
                    // Compares the four fields in order. A server version that is not greater than
                    // the installed one, equal included, counts as old. Example: installed
                    // 2.1.2011.315 against server 2.1.2010.900 is decided at the third field,
                    // where 2011 > 2010, so the line is old.
                    if (!(iCurMajorVersion < iMajorVersion
                            || (iCurMajorVersion == iMajorVersion && iCurMinorVersion < iMinorVersion)
                            || (iCurMajorVersion == iMajorVersion && iCurMinorVersion == iMinorVersion 
                                    && iCurYearVersion < iYearVersion)
                            || (iCurMajorVersion == iMajorVersion && iCurMinorVersion == iMinorVersion && iCurYearVersion == iYearVersion 
                                    && iCurDateVersion < iDateVersion)))
                        bOldVersionFound = true;
                    else
                    {
                        // check if latest version
                        bNewVersionFound = true;
                        if (iServMajorVersion < iMajorVersion
                        || (iServMajorVersion == iMajorVersion && iServMinorVersion < iMinorVersion)
                        || (iServMajorVersion == iMajorVersion && iServMinorVersion == iMinorVersion && iServYearVersion < iYearVersion)
                        || (iServMajorVersion == iMajorVersion && iServMinorVersion == iMinorVersion && iServYearVersion == iYearVersion && iServDateVersion < iDateVersion))
                        {
                            iServMajorVersion = iMajorVersion;
                            iServMinorVersion = iMinorVersion;
                            iServYearVersion = iYearVersion;
                            iServDateVersion = iDateVersion;

                            // get server url
                            string sUrl = sList;
                            // First drops the version field up to its ';', then cuts the URL at
                            // the next ';'.
                            sUrl = sUrl.Remove(0, sUrl.IndexOf(";") + 1);
                            sUrl = sUrl.Remove(sUrl.IndexOf(";"));
                            // the update is fetched over https, whatever scheme the ini lists
                            if (sUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                                sUrl = "https://" + sUrl.Substring("http://".Length);
                            sUpdateUrl = sUrl;
                        }
                    } // Check if newer version
                } // find SuperEasy Downloader list in Text File
            } // end while
            rd.Close();
            // The method returns true even when no line matched the ID; callers tell the outcomes
            // apart by the flags.
            File.Delete(sUpdateIniPath);

            // succesfull
            return true;
        } // end function
        
        
        // in private function
        //! Download Update ini
        private bool DownloadUpdateIni()
        {
            // download
            WebClient webClient = new WebClient();
            bool bResult = false;
            try
            {
                // Any exception from DownloadFile becomes false: an unreachable server, a null URL
                // when Init has not run, or a target folder that does not exist.
                webClient.DownloadFile(sUpdateIniUrl, sUpdateIniPath);
                bResult = true;
            }
            catch 
            {
                bResult = false;
            }
            return bResult;
        }
    
        //! ConvertVersionToInt
        // in: build string versionname, out: int restriviert int for versionname
        private void ConvertVersionToInt(string sVersion, out int iMajorVersion, out int iMinorVersion, out int iYearVersion, out int iDateVersion)
        {
            // Fields that are not present stay 0, so "3.2" yields 3, 2, 0, 0.
            iMajorVersion = 0;
            iMinorVersion = 0;
            iYearVersion = 0;
            iDateVersion = 0;
            // The 1-based number of the field being read.
            int arrayindex = 1;
            int max = 0;
            string tmp = null;
            for (int i = 0; i < sVersion.Length; i++)
            {
                char c = sVersion[i];
                if (!(c == ',' || c == '.'))
                {
                    // Add character
                    if (arrayindex == 1)
                    {
                        tmp += sVersion[i];
                        // The field text is parsed again after every character, so "315" passes
                        // through 3, 31 and 315; a letter makes Convert.ToInt32 throw a
                        // FormatException.
                        iMajorVersion = Convert.ToInt32(tmp, 10);
                    }
                    if (arrayindex == 2)
                    {
                        tmp += sVersion[i];
                        iMinorVersion = Convert.ToInt32(tmp, 10);
                    }
                    if (arrayindex == 3)
                    {
                        tmp += sVersion[i];
                        iYearVersion = Convert.ToInt32(tmp, 10);
                    }
                    if (arrayindex == 4)
                    {
                        tmp += sVersion[i];
                        iDateVersion = Convert.ToInt32(tmp, 10);
                    }
                    max++;

                    continue;
                }
                // At a '.' or ',' the parser moves to the next field and clears its text.
                // Characters in a fifth or later field match no branch and are skipped.
                arrayindex++;
                max = 0;
                tmp = null;
            }
        }

    } // end class
}
