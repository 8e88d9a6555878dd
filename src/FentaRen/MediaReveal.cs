/*
 * Wraps one licensed instance of the media analysis component behind IMediaReveal and turns its
 * answers into display strings and numbers. The constructor gets the component's class factory
 * through COM, asks it for a license key, and creates the single instance that every method then
 * shares. Each public method first calls Open on that instance, which replaces whatever media an
 * earlier call opened, so results describe the media of the last successful Open and calls must
 * not overlap. AnalyzeFile and AnalyzeCD write into the public fields, IsDRM and IsCSS only return
 * a flag, and AnalyzeVideoDVD appends one row per title and per chapter to a list view's
 * collection.
 */
using System;

using HDX4MediaRevealLib;

using System.Runtime.InteropServices;

namespace FentaRen
{
    public class MediaReveal
    {
        /// <summary>
        /// Managed view of the COM IClassFactory2 interface named by the Guid attribute; because it
        /// derives from IUnknown only, the methods must stay declared in the interface's vtable
        /// order, and reordering or removing one would make calls land in the wrong slot.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In, MarshalAs(UnmanagedType.Interface)]
                                      object unused, [In, MarshalAs(UnmanagedType.LPStruct)]
                                                         Guid iid);
            void LockServer(int fLock);
            IntPtr GetLicInfo();
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)]
                                         object pUnkOuter,
                                     [In, MarshalAs(UnmanagedType.Interface)]
                                         object pUnkReserved,
                                     [In, MarshalAs(UnmanagedType.LPStruct)]
                                         Guid iid,
                                     [In, MarshalAs(UnmanagedType.BStr)]
                                         string bstrKey);
        }

        /// <summary>
        /// Flags choosing where COM may load the server; the combined members are bitwise ORs of
        /// the single bits, for example CLSCTX_SERVER is 0x1 | 0x4 | 0x10 = 0x15 and CLSCTX_ALL
        /// adds 0x2 for 0x17, while only CLSCTX_INPROC_SERVER is passed below.
        /// </summary>
        [Flags]
        private enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            CLSCTX_INPROC =
                CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER =
                CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER |
                CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }

        /// <summary>
        /// With PreserveSig false a failing HRESULT is raised as an exception and the class object
        /// is returned directly, so the constructor throws when the component's class is not
        /// registered or cannot be loaded in process.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        [return:
        MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject(
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid rclsid, CLSCTX dwClsContext, IntPtr pServerInfo,
            [In, MarshalAs(UnmanagedType.LPStruct)]
            Guid riid);

        /// <summary>
        /// The one component instance that every method opens media on and queries; it is set once,
        /// by the constructor.
        /// </summary>
        private IMediaReveal oMediaReveal = null;

        /// <summary>
        /// Results are kept in pairs: an s-prefixed display text, usually with its unit, and a
        /// numeric value. ResetAll sets them all to null or 0; after an analysis a missing value
        /// shows as an empty string or "-" in the text and 0 in the number.
        /// </summary>
        public string sFileDuration = null;
        public long lFileDuration = 0;
        public string sFileBitrate = null;
        public int iFileBitrate = 0;
        public string sVideoBitrate = null;
        public uint iVideoBitrate = 0;
        public string sAudioBitrate = null;
        public uint iAudioBitrate = 0;
        public string sChannels = null;
        public int iChannels = 0;
        public string sSampleRate = null;
        public int iSampleRate = 0;
        public string sBitsPerSample = null;
        public int iBitsPerSample = 0;
        public string sScreenSize = null;
        public int iWidth = 0;
        public int iHeight = 0;
        public string sFramerate = null;
        public double dFramerate = 0;
        public string sMetaArtist = null;
        public string sMetaTitle = null;
        public string sMetaAlbum = null;
        public string sMetaComment = null;
        public string sMetaTrackNo = null;
        public string sDRM = null;

        /// <summary>
        /// Construction needs the component registered for in-process use; any COM failure while
        /// licensing it propagates out of the constructor.
        /// </summary>
        public MediaReveal()
        {
            this.InitializeMediaReveal();
        }

        /// <summary>
        /// Returns every result field to its initial null or 0, so AnalyzeFile and AnalyzeVideoDVD
        /// never show values from earlier media; AnalyzeCD does not call it.
        /// </summary>
        private void ResetAll()
        {
            this.sFileDuration = null;
            this.lFileDuration = 0;
            this.sFileBitrate = null;
            this.iFileBitrate = 0;
            this.sVideoBitrate = null;
            this.iVideoBitrate = 0;
            this.sAudioBitrate = null;
            this.iAudioBitrate = 0;
            this.sChannels = null;
            this.iChannels = 0;
            this.sSampleRate = null;
            this.iSampleRate = 0;
            this.sBitsPerSample = null;
            this.iBitsPerSample = 0;
            this.sScreenSize = null;
            this.iWidth = 0;
            this.iHeight = 0;
            this.sFramerate = null;
            this.dFramerate = 0;
            this.sMetaArtist = null;
            this.sMetaTitle = null;
            this.sMetaAlbum = null;
            this.sMetaComment = null;
            this.sMetaTrackNo = null;
            this.sDRM = null;
        }

        /// <summary>
        /// Creates the licensed instance in three steps that must stay in this order: get the
        /// IClassFactory2 for the component's class, request its runtime license key, then hand the
        /// key built by LicenseKey.Build from the seed and that key to CreateInstanceLic. If the
        /// factory cast yields null, RequestLicKey throws a NullReferenceException, and a key the
        /// factory refuses surfaces as an exception from CreateInstanceLic.
        /// </summary>
        private void InitializeMediaReveal()
        {
            string sLicKey = null;
            string sSeed = null;
            string sKey = null;
            IClassFactory2 oFactory = null;

            // The server-info pointer is zero because only in-process activation on this machine
            // is requested.
            oFactory =
                CoGetClassObject(typeof (CMediaRevealImplClass).GUID,
                    CLSCTX.CLSCTX_INPROC_SERVER, new IntPtr(),
                    typeof (IClassFactory2).GUID) as IClassFactory2;
            sLicKey = oFactory.RequestLicKey(0);

            sSeed = "{LICENSE-SEED-PLACEHOLDER}";
            sKey = LicenseKey.Build(sSeed, sLicKey);

            // The as cast yields null instead of throwing when the returned object does not
            // implement IMediaReveal, which would leave the field null.
            this.oMediaReveal =
                oFactory.CreateInstanceLic(null, null,
                    typeof (IMediaReveal).GUID, sKey) as IMediaReveal;
        }

        /// <summary>
        /// Reports whether the file carries any DRM marking: every status other than
        /// EMD_0UNPROTECTED counts, so a file reported as EMD_ITUNES_FREE or EMD_WM9_FREE also
        /// returns true. A file that cannot be opened, or whose status query throws, returns false,
        /// and the file opened here stays current for later calls.
        /// </summary>
        public bool IsDRM(string inputfile)
        {
            IMediaReveal mediaReveal = this.oMediaReveal;

            try
            {
                mediaReveal.Open(inputfile, EMR_OPEN_MODE.EMOM_NORMAL,
                    EMR_OPEN_SPEED.EMOS_NORMAL);
            }
            catch
            {
                // the status would be that of the media opened before
                return false;
            }

            // Starts as unprotected so that a failing GetDRMStatus falls through to false.
            EMR_DRM_STATUS drmStatus = EMR_DRM_STATUS.EMD_0UNPROTECTED;

            try
            {
                mediaReveal.GetDRMStatus(out drmStatus);
            }
            catch
            {
            }

            if (drmStatus == EMR_DRM_STATUS.EMD_0UNPROTECTED)
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }

        /// <summary>
        /// Opens the folder in DVD mode and returns true for every status other than
        /// EMD_0UNPROTECTED, including EMD_CSS_FREE. Unlike IsDRM, a failed Open returns true,
        /// while a failing status query still yields false because the status starts as
        /// unprotected.
        /// </summary>
        public bool IsCSS(string folder)
        {
            IMediaReveal mediaReveal = this.oMediaReveal;

            try
            {
                mediaReveal.Open(folder, EMR_OPEN_MODE.EMOM_DVD,
                    EMR_OPEN_SPEED.EMOS_NORMAL);
            }
            catch
            {
                // A folder that cannot be opened as a DVD is reported as protected.
                return true;
            }

            EMR_DRM_STATUS drmStatus = EMR_DRM_STATUS.EMD_0UNPROTECTED;

            try
            {
                mediaReveal.GetDRMStatus(out drmStatus);
            }
            catch
            {
            }

            if (drmStatus == EMR_DRM_STATUS.EMD_0UNPROTECTED)
            {
                return (false);
            }
            else
            {
                return (true);
            }
        }


        /// <summary>
        /// Fills every public field from one file. Only title 0, its first video stream and its
        /// first audio stream are examined. Each query is wrapped separately, so one failing value
        /// leaves the other fields filled. A file that cannot be opened leaves every field null or
        /// 0.
        /// </summary>
        public void AnalyzeFile(string inputfile)
        {
            IMediaReveal mediaReveal = null;

            uint uiCount = 0;
            long llLength = 0;

            IMediaRevealStreamsInfo streamInfo = null;
            IMediaRevealVideoStreamDescription videoInfo = null;
            IMediaRevealAudioStreamDescription audioInfo = null;

            string sText = null;

            IMediaRevealComment mediaComment = null;
            uint commentCount;
            EMR_TAG_NAME tagName;
            string value;

            // Runs before the path check, so even a path that throws leaves the fields cleared.
            this.ResetAll();

            // Throws for a null, empty or malformed path.
            new System.IO.FileInfo(inputfile);

            mediaReveal = this.oMediaReveal;

            try
            {
                mediaReveal.Open(inputfile, EMR_OPEN_MODE.EMOM_NORMAL,
                    EMR_OPEN_SPEED.EMOS_NORMAL);
            }
            catch
            {
                // Nothing is reported for a file that cannot be opened: the queries below would
                // read the media opened before.
                return;
            }

            EMR_DRM_STATUS drmStatus = EMR_DRM_STATUS.EMD_0UNPROTECTED;

            try
            {
                mediaReveal.GetDRMStatus(out drmStatus);
            }
            catch
            {
            }

            // Maps each known status to a label; any status not listed becomes "-", and so does a
            // failed query, because drmStatus keeps its unprotected start value.
            if (drmStatus == EMR_DRM_STATUS.EMD_0UNPROTECTED)
                sText = "-";
            else if (drmStatus == EMR_DRM_STATUS.EMD_ITUNES_PROTECTED)
                sText = "iTunes protected";
            else if (drmStatus == EMR_DRM_STATUS.EMD_ITUNES_FREE)
                sText = "iTunes free";
            else if (drmStatus == EMR_DRM_STATUS.EMD_WM9_PROTECTED)
                sText = "WMF 9 protected";
            else if (drmStatus == EMR_DRM_STATUS.EMD_WM9_FREE)
                sText = "WMF 9 free";
            else if (drmStatus == EMR_DRM_STATUS.EMD_WM10_PROTECTED)
                sText = "WMF 10 protected";
            else if (drmStatus == EMR_DRM_STATUS.EMD_WM10_FREE)
                sText = "WMF 10 free";
            else if (drmStatus == EMR_DRM_STATUS.EMD_DIVX6_PROTECTED)
                sText = "DivX6 protected";
            else if (drmStatus == EMR_DRM_STATUS.EMD_DIVX6_FREE)
                sText = "DivX6 free";
            else if (drmStatus == EMR_DRM_STATUS.EMD_CSS_PROTECTED)
                sText = "css protected";
            else if (drmStatus == EMR_DRM_STATUS.EMD_CSS_FREE)
                sText = "css free";
            else if (drmStatus == EMR_DRM_STATUS.EMD_CSS_REGION)
                sText = "css region";
            else
                sText = "-";
            this.sDRM = sText;

            llLength = 0;

            try
            {
                mediaReveal.GetDuration(out llLength);
            }
            catch
            {
            }

            // The duration is treated as 100-nanosecond units: dividing by 10,000,000 gives whole
            // seconds, truncated. For example 1,234,567,890 becomes 123 seconds, stored as 123 and
            // shown as "00:02:03"; a length of a day or more is shown with a day part, as in
            // "1.02:03:04". A failed or zero query gives an empty string.
            if (llLength > 0)
            {
                llLength /= 10000000;
                this.sFileDuration = new TimeSpan(0, 0, (int) llLength).ToString();
                this.lFileDuration = llLength;
            }
            else
            {
                this.sFileDuration = "";
                this.lFileDuration = 0;
            }

            uiCount = 0;

            try
            {
                mediaReveal.GetAverageBitrate(out uiCount);
            }
            catch
            {
            }

            // Integer division to kbps truncates: 127,999 bit/s gives 127, and any rate under 1000
            // becomes 0 and is reported as missing with an empty string.
            uiCount /= 1000;

            if (uiCount != 0)
            {
                this.sFileBitrate = uiCount.ToString() + " kbps";
                this.iFileBitrate = (int) uiCount;
            }
            else
            {
                this.sFileBitrate = "";
                this.iFileBitrate = 0;
            }

            uiCount = 0;

            try
            {
                mediaReveal.GetNumberOfTitles(out uiCount);
            }
            catch (Exception)
            {
            }

            streamInfo = null;

            // Only title 0 is examined. If this fails, streamInfo stays null and each later stream
            // call throws a NullReferenceException that its own catch swallows, so every video and
            // audio field ends at its empty default.
            try
            {
                mediaReveal.GetTitleStreamsInfo(0, out streamInfo);
            }
            catch (Exception)
            {
            }

            videoInfo = null;

            try
            {
                streamInfo.GetVideoStreamInfo(0, out videoInfo);
            }
            catch (Exception)
            {
            }

            int pWidth = 0;
            int pHeight = 0;
            try
            {
                videoInfo.GetFarmeSize(out pWidth, out pHeight);
            }
            catch
            {
            }

            // Both dimensions must be positive: 1280 and 720 give "1280 x 720", while a failed
            // query leaves 0 and an empty string.
            if (pWidth > 0 && pHeight > 0)
            {
                this.sScreenSize = pWidth.ToString() + " x " + pHeight.ToString();
                this.iWidth = pWidth;
                this.iHeight = pHeight;
            }
            else
            {
                this.sScreenSize = "";
                this.iWidth = 0;
                this.iHeight = 0;
            }

            this.dFramerate = 0;
            try
            {
                videoInfo.GetFramerate(out this.dFramerate);
            }
            catch
            {
            }

            this.iVideoBitrate = 0;

            try
            {
                videoInfo.GetBitrate(out this.iVideoBitrate);
            }
            catch
            {
            }

            // After this division the numeric field holds kbps, not bit/s; a zero rate is shown as
            // "-" rather than the empty string used for the file bitrate.
            if (this.iVideoBitrate != 0)
            {
                this.iVideoBitrate /= 1000;
                this.sVideoBitrate = this.iVideoBitrate.ToString() + " kbps";
            }
            else
            {
                this.sVideoBitrate = "-";
            }

            this.sFramerate = null;

            // A rate of 0 or less leaves sFramerate null rather than empty. F3 always prints three
            // decimals, so 25 becomes "25.000 fps", with the current culture's decimal separator.
            if (this.dFramerate > 0)
            {
                this.sFramerate = string.Format("{0:F3}", this.dFramerate);
                this.sFramerate += " fps";
            }

            audioInfo = null;

            try
            {
                // Only the first audio stream is read; a failure leaves audioInfo null and the
                // audio fields at their defaults, as with the video stream.
                streamInfo.GetAudioStreamsInfo(0, out audioInfo);
            }
            catch (Exception)
            {
            }

            this.iAudioBitrate = 0;

            try
            {
                audioInfo.GetBitrate(out this.iAudioBitrate);
            }
            catch
            {
            }

            if (this.iAudioBitrate != 0)
            {
                this.iAudioBitrate /= 1000;
                this.sAudioBitrate = this.iAudioBitrate.ToString() + " kbps";
            }
            else
            {
                this.sAudioBitrate = "-";
            }

            uiCount = 0;

            try
            {
                audioInfo.GetNumberOfChannels(out uiCount);
            }
            catch
            {
            }

            // Counts get a layout label: 3 is labelled "2.1 (Stereo)" and 6 "5.1 (Surround)"; 7 or
            // more give an empty label while iChannels still holds the count.
            if (uiCount != 0)
            {
                if (uiCount == 1)
                    sText = "1 (Mono)";
                else if (uiCount == 2)
                    sText = "2 (Stereo)";
                else if (uiCount == 3)
                    sText = "2.1 (Stereo)";
                else if (uiCount == 4)
                    sText = "4 (Quadro)";
                else if (uiCount == 5)
                    sText = "5 (Surround)";
                else if (uiCount == 6)
                    sText = "5.1 (Surround)";
                else
                    sText = "";
                this.sChannels = sText;
                this.iChannels = (int) uiCount;
            }
            else
            {
                this.sChannels = "";
                this.iChannels = 0;
            }

            uiCount = 0;

            try
            {
                audioInfo.GetSamplesPerSec(out uiCount);
            }
            catch
            {
            }

            // A rate such as 44100 is shown as "44100 Hz"; 0 from a failed query gives an empty
            // string.
            if (uiCount != 0)
            {
                this.sSampleRate = uiCount.ToString() + " Hz";
                this.iSampleRate = (int) uiCount;
            }
            else
            {
                this.sSampleRate = "";
                this.iSampleRate = 0;
            }

            uiCount = 0;

            try
            {
                audioInfo.GetBitsPerSample(out uiCount);
            }
            catch
            {
            }

            if (uiCount != 0)
            {
                // Bits per sample get no unit text, so 16 is shown as "16".
                this.sBitsPerSample = uiCount.ToString();
                this.iBitsPerSample = (int) uiCount;
            }
            else
            {
                this.sBitsPerSample = "";
                this.iBitsPerSample = 0;
            }

            // Cleared again so only tags of this file can fill them; the checks below read null as
            // "no value yet".
            this.sMetaArtist = null;
            this.sMetaTitle = null;
            this.sMetaAlbum = null;
            this.sMetaComment = null;
            this.sMetaTrackNo = null;

            // One try covers the whole tag loop, so the first failing call, such as a null name
            // from GetComment making ToLower throw, stops reading later tags but keeps those
            // already stored.
            try
            {
                // Uses the field rather than the local; both refer to the same instance.
                oMediaReveal.GetCommnet(out mediaComment);
                mediaComment.GetCommentsCount(out commentCount);

                for (uiCount = 0; uiCount < commentCount; uiCount++)
                {
                    // Each entry gives a tag name text and a tag type; the name is matched without
                    // regard to case, and the value is then fetched by the tag type.
                    mediaComment.GetComment(uiCount, out sText, out tagName);

                    if (sText.ToLower().Equals("artist") || sText.ToLower().Equals("author"))
                    {
                        // Entries named "artist" or "author" both fill the artist. A value under
                        // the standard EMTN_AUTHOR type is taken only while no artist is set, but
                        // one under any other type always overwrites, so a later non-standard
                        // entry wins and a later EMTN_AUTHOR entry cannot replace an earlier
                        // value. Embedded NUL characters are stripped from the stored text.
                        if (tagName != EMR_TAG_NAME.EMTN_AUTHOR ||
                            this.sMetaArtist == null)
                        {
                            value = mediaComment.GetCommentByTagTypeName(tagName);
                            this.sMetaArtist = value.Replace("\0", "");
                        }
                    }
                    else if (sText.ToLower().Equals("title"))
                    {
                        // Same precedence as for the artist, with EMTN_TITLE as the standard type;
                        // the album, comment and track entries below follow it too.
                        if (tagName != EMR_TAG_NAME.EMTN_TITLE ||
                            this.sMetaTitle == null)
                        {
                            value = mediaComment.GetCommentByTagTypeName(tagName);
                            this.sMetaTitle = value.Replace("\0", "");
                        }
                    }
                    else if (sText.ToLower().Equals("album"))
                    {
                        if (tagName != EMR_TAG_NAME.EMTN_ALBUM ||
                            this.sMetaAlbum == null)
                        {
                            value = mediaComment.GetCommentByTagTypeName(tagName);
                            this.sMetaAlbum = value.Replace("\0", "");
                        }
                    }
                    else if (sText.ToLower().Equals("comment"))
                    {
                        if (tagName != EMR_TAG_NAME.EMTN_COMMENT ||
                            this.sMetaComment == null)
                        {
                            value = mediaComment.GetCommentByTagTypeName(tagName);
                            this.sMetaComment = value.Replace("\0", "");
                        }
                    }
                    else if (sText.ToLower().Equals("track"))
                    {
                        if (tagName != EMR_TAG_NAME.EMTN_TRACK_NUM ||
                            this.sMetaTrackNo == null)
                        {
                            value = mediaComment.GetCommentByTagTypeName(tagName);
                            // The track number stays text exactly as the tag gives it, minus NUL
                            // characters, so values such as "3/12" are not parsed.
                            this.sMetaTrackNo = value.Replace("\0", "");
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads one audio CD track as chapter track (zero-based) of title 0. ResetAll is not
        /// called, so fields not assigned here keep their values from earlier calls. Unlike the
        /// other queries, a failure to open and the streams and chapter lookups propagate to the
        /// caller.
        /// </summary>
        public void AnalyzeCD(string inputpath, int track)
        {
            IMediaReveal mediaReveal = this.oMediaReveal;

            try
            {
                mediaReveal.Open(inputpath, EMR_OPEN_MODE.EMOM_DVD,
                    EMR_OPEN_SPEED.EMOS_NORMAL);
            }
            catch
            {
                // fails like the lookups below, rather than reading the media opened before
                throw;
            }

            IMediaRevealStreamsInfo streamInfo;
            // The CD is read as title 0 with its tracks as chapters, so track 0 is the first
            // track; a negative track wraps to a large unsigned index in the cast below.
            mediaReveal.GetTitleStreamsInfo(0, out streamInfo);

            MR_CHAPTER_DESCRIPTION chapterInfo = new MR_CHAPTER_DESCRIPTION();
            streamInfo.GetChaptersInfo((uint) track, out chapterInfo);
            long llLength = chapterInfo.llDuration;

            // Same tick-to-seconds rule as AnalyzeFile, but applied to this chapter's duration
            // only, so sFileDuration describes the selected track.
            if (llLength > 0)
            {
                llLength /= 10000000;
                this.sFileDuration = new TimeSpan(0, 0, (int) llLength).ToString();
                this.lFileDuration = llLength;
            }
            else
            {
                this.sFileDuration = "";
                this.lFileDuration = 0;
            }

            IMediaRevealAudioStreamDescription audioInfo = null;

            try
            {
                // A failure leaves audioInfo null; the audio queries below then throw inside their
                // own try blocks, and the channel, sample rate and bits fields get their empty
                // defaults.
                streamInfo.GetAudioStreamsInfo(0, out audioInfo);
            }
            catch (Exception)
            {
            }

            string sText = null;
            uint uiCount = 0;

            try
            {
                audioInfo.GetNumberOfChannels(out uiCount);
            }
            catch
            {
            }

            // Only 1 and 2 get a label here; any other nonzero count gives an empty label with the
            // count kept in iChannels.
            if (uiCount != 0)
            {
                if (uiCount == 1)
                    sText = "1 (Mono)";
                else if (uiCount == 2)
                    sText = "2 (Stereo)";
                else
                    sText = "";
                this.sChannels = sText;
                this.iChannels = (int) uiCount;
            }
            else
            {
                this.sChannels = "";
                this.iChannels = 0;
            }

            uiCount = 0;

            try
            {
                // The average bitrate is queried on the opened media, not on the chapter, so it is
                // the same for every track.
                mediaReveal.GetAverageBitrate(out uiCount);
            }
            catch
            {
            }

            uiCount /= 1000;

            if (uiCount != 0)
            {
                this.sFileBitrate = uiCount.ToString() + " kbps";
                this.iFileBitrate = (int) uiCount;
            }
            else
            {
                this.sFileBitrate = "";
                this.iFileBitrate = 0;
            }

            uiCount = 0;

            try
            {
                audioInfo.GetSamplesPerSec(out uiCount);
            }
            catch
            {
            }

            if (uiCount != 0)
            {
                this.sSampleRate = uiCount.ToString() + " Hz";
                this.iSampleRate = (int) uiCount;
            }
            else
            {
                this.sSampleRate = "";
                this.iSampleRate = 0;
            }

            uiCount = 0;

            try
            {
                audioInfo.GetBitsPerSample(out uiCount);
            }
            catch
            {
            }

            if (uiCount != 0)
            {
                this.sBitsPerSample = uiCount.ToString();
                this.iBitsPerSample = (int) uiCount;
            }
            else
            {
                this.sBitsPerSample = "";
                this.iBitsPerSample = 0;
            }
        }

        /// <summary>
        /// Opens a DVD folder and appends to ctrl.listViewVideoDVD's ItemsSource one item per
        /// title, each followed by one collapsed item per chapter of that title. ItemsSource must
        /// be an ObservableCollection of VideoDVDListItem, or the Add calls throw a
        /// NullReferenceException. Only the Open is guarded: any other failed query propagates,
        /// leaving the items added so far in the list. The public result fields are cleared but not
        /// filled.
        /// </summary>
        public void AnalyzeVideoDVD(ucVideoConvert ctrl, string folder)
        {
            ucVideoConvert ctrlVideoConvert = ctrl;

            uint cTitles;
            long llLength;
            int iLongestTitle;
            IMediaRevealVideoStreamDescription videoInfo;
            string sDuration = null;

            this.ResetAll();

            IMediaReveal mediaReveal = this.oMediaReveal;

            try
            {
                mediaReveal.Open(folder, EMR_OPEN_MODE.EMOM_DVD,
                    EMR_OPEN_SPEED.EMOS_NORMAL);
            }
            catch
            {
                return;
            }

            mediaReveal.GetNumberOfTitles(out cTitles);

            llLength = 0;
            iLongestTitle = 0;

            // Titles are numbered from 0 in iTitle and in the component calls, and from 1 in the
            // shown names.
            for (int i = 0; i < cTitles; i++)
            {
                IMediaRevealStreamsInfo streamInfo;
                mediaReveal.GetTitleStreamsInfo((uint) i, out streamInfo);
                videoInfo = null;
                streamInfo.GetVideoStreamInfo(0, out videoInfo);

                long lDuration = 0;
                // The title length is kept raw; it is divided by 10,000,000 only for the display
                // text below.
                videoInfo.GetLength(out lDuration);

                double d = 0;
                videoInfo.GetFramerate(out d);
                // Plain ToString, unlike the three-decimal format in AnalyzeFile: 25 gives "25
                // fps" and 29.97 gives "29.97 fps".
                string framerate = d.ToString() + " fps";

                int width = 0;
                int height = 0;
                videoInfo.GetFarmeSize(out width, out height);
                // There is no positivity check here, so zero sizes are shown as "0 x 0".
                string screensize = width.ToString() + " x " + height.ToString();

                // Index into ColLanguages of the audio stream to preselect; 0 points at the "-"
                // entry and stays so when the title has no audio streams.
                int iSelected = 0;

                System.Collections.ArrayList ColLanguages =
                    new System.Collections.ArrayList();
                // Entry 0 is "-" with ID -1, so audio stream k sits at index k + 1 in both lists
                // and the two lists stay aligned.
                ColLanguages.Add("-");

                System.Collections.ArrayList ColLanguageIDs =
                    new System.Collections.ArrayList();
                ColLanguageIDs.Add(-1);

                uint cStreams;
                streamInfo.GetNumberOfAudioStreams(out cStreams);
                System.Globalization.CultureInfo cultInfo = null;
                for (uint k = 0; k < cStreams; k++)
                {
                    IMediaRevealAudioStreamDescription description = null;
                    streamInfo.GetAudioStreamsInfo(k, out description);

                    uint locale;
                    description.GetMSLocateID(out locale);

                    string sLanguage = "";

                    cultInfo = null;
                    try
                    {
                        // CultureInfo throws for a locale ID it does not know; that is caught and
                        // the language name stays empty. A stream whose culture's KeyboardLayoutId
                        // equals the current culture's LCID is selected, and with several matches
                        // the last one wins.
                        cultInfo = new System.Globalization.CultureInfo((int) locale);
                        sLanguage = cultInfo.DisplayName;
                        if (cultInfo.KeyboardLayoutId ==
                            System.Threading.Thread.CurrentThread.CurrentCulture.LCID)
                        {
                            iSelected = ((int) k + 1);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Without a match the first stream is chosen: after stream 0 iSelected is at
                    // least 1, so a later match still overrides it.
                    if (iSelected == 0)
                    {
                        iSelected = (int) k + 1;
                    }

                    EMR_DVD_AUDIO_FORMAT format;
                    description.GetAudioFormat(out format);

                    string sFormat = "";
                    // Formats not listed keep the empty text set above.
                    switch (format)
                    {
                        case EMR_DVD_AUDIO_FORMAT.EA_DOLBY_AC3:
                            sFormat = "AC3";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EA_DTS:
                            sFormat = "DTS";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EA_LPCM:
                            sFormat = "LPCM";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EA_MPEG1:
                            sFormat = "MPEG1";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EA_MPEG1_DRC:
                            sFormat = "MPEG1 DRC";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EA_MPEG2:
                            sFormat = "MPEG2";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EA_MPEG2_DRC:
                            sFormat = "MPEG2 DRC";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EA_SDDS:
                            sFormat = "SDDS";
                            break;
                        case EMR_DVD_AUDIO_FORMAT.EA_TYPE_UNKNOWN:
                            sFormat = "";
                            break;
                    }

                    uint channels;
                    description.GetNumberOfChannels(out channels);

                    // For locale 1033, AC3 and 6 channels this gives "English (United States) AC3
                    // (6)" on an English UI; an unknown locale leaves a leading space, as in " AC3
                    // (6)".
                    sLanguage = sLanguage + " " + sFormat + " (" + channels + ")";

                    ColLanguages.Add(sLanguage);

                    uint streamId;
                    description.GetStreamID(out streamId);
                    // The stream ID is stored at the same index as its label so the two lists can
                    // be read together.
                    ColLanguageIDs.Add((int) streamId);
                }

                cStreams = 0;
                System.Collections.ArrayList ColSubpictures =
                    new System.Collections.ArrayList();
                // Same layout as the audio lists: "-" with ID -1 at index 0 and subpicture stream
                // k at k + 1. No subpicture is preselected.
                ColSubpictures.Add("-");

                System.Collections.ArrayList ColSubpictureIDs =
                    new System.Collections.ArrayList();
                ColSubpictureIDs.Add(-1);

                streamInfo.GetNumberOfSubpictureStreams(out cStreams);

                for (uint k = 0; k < cStreams; k++)
                {
                    IMediaRevealSubpictureStreamDescription description = null;
                    streamInfo.GetSubpictureStreamInfo(k, out description);

                    uint locale;
                    description.GetMSLocateID(out locale);

                    string sLanguage = "";

                    cultInfo = null;
                    try
                    {
                        cultInfo = new System.Globalization.CultureInfo((int) locale);
                        sLanguage = cultInfo.DisplayName;
                    }
                    catch
                    {
                    }

                    ColSubpictures.Add(sLanguage);

                    uint streamId;
                    description.GetStreamID(out streamId);
                    ColSubpictureIDs.Add((int) streamId);
                }

                string drive = folder;
                System.IO.DriveInfo driveInfo = new System.IO.DriveInfo(drive);

                string dirname = null;
                // On an optical drive the disc's volume label names the items; otherwise the name
                // of the folder two levels up is used, so "C:\Rips\MyDisc\VIDEO_TS" gives "Rips".
                // A path with fewer than two parents makes Parent null and the Name read throws.
                if (driveInfo.DriveType == System.IO.DriveType.CDRom)
                {
                    dirname = driveInfo.VolumeLabel;
                }
                else
                {
                    System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(drive);
                    dirInfo = dirInfo.Parent;
                    dirInfo = dirInfo.Parent;
                    dirname = dirInfo.Name;
                }

                // The title item carries the raw title length in both lDuration and Duration, with
                // FileDuration as the seconds text; for 1,234,567,890 that text is "00:02:03".
                FentaRen.VideoDVDListData.VideoDVDListItem listItem =
                    new FentaRen.VideoDVDListData.VideoDVDListItem();
                listItem.FileName = dirname + " Title " + (i + 1);
                listItem.MetaTitle = dirname;

                sDuration = "";
                if (lDuration > 0)
                {
                    sDuration = new TimeSpan(0, 0, (int) (lDuration/10000000)).ToString();
                }
                listItem.lDuration = lDuration;
                listItem.FileDuration = sDuration;
                listItem.Duration = lDuration;
                listItem.FileLink = folder;
                listItem.iTitle = i;

                uint chapters;
                streamInfo.GetNumberOfChapters(out chapters);
                listItem.iNumberOfChapters = (int) chapters;
                // Title items get iChapter -1, while chapter items below get their 0-based chapter
                // index and iNumberOfChapters 0.
                listItem.iChapter = -1;
                listItem.IsSelected = true;
                // All items of one title share the same list objects by reference, so changing a
                // title's lists changes them for its chapter items too.
                listItem.ColLanguages = ColLanguages;
                listItem.ColSubpictures = ColSubpictures;
                listItem.iSelectedLanguage = iSelected;
                listItem.ColLanguageIDs = ColLanguageIDs;
                listItem.ColSubpictureIDs = ColSubpictureIDs;
                listItem.FileScreensize = screensize;
                listItem.FileFramerate = framerate;
                listItem.lStartTime = 0;
                listItem.lDuration = lDuration;
                listItem.TitleNode = "+";
                // IsSelected ends false; the true set above is overwritten.
                listItem.IsSelected = false;

                (ctrlVideoConvert.listViewVideoDVD.ItemsSource as
                    System.Collections.ObjectModel.ObservableCollection
                        <FentaRen.VideoDVDListData.VideoDVDListItem>).Add(
                            listItem);

                if (lDuration > llLength)
                {
                    llLength = lDuration;
                    iLongestTitle = i;
                }

                uint cChapters;
                streamInfo.GetNumberOfChapters(out cChapters);

                // Each chapter becomes its own item after its title, named with a 1-based chapter
                // number, for example "Rips Title 1 - Chapter 3" for j = 2.
                for (uint j = 0; j < cChapters; j++)
                {
                    MR_CHAPTER_DESCRIPTION chapterInfo = new MR_CHAPTER_DESCRIPTION();
                    streamInfo.GetChaptersInfo(j, out chapterInfo);

                    FentaRen.VideoDVDListData.VideoDVDListItem chapterItem =
                        new FentaRen.VideoDVDListData.VideoDVDListItem();
                    chapterItem.FileName = dirname + " Title " + (i + 1) + " - Chapter " +
                                         (j + 1);
                    chapterItem.FileLink = folder;
                    chapterItem.MetaTitle = dirname;

                    // Here Duration gets whole seconds, 123 for a raw 1,234,567,890, while
                    // lDuration keeps the raw chapter length, unlike the title item where both
                    // hold the raw value. Reusing lDuration is harmless because the title
                    // comparison has already run.
                    sDuration = "";
                    lDuration = 0;
                    if (chapterInfo.llDuration > 0)
                    {
                        lDuration = chapterInfo.llDuration/10000000;
                        sDuration = new TimeSpan(0, 0, (int) lDuration).ToString();
                    }
                    chapterItem.FileDuration = sDuration;
                    chapterItem.Duration = lDuration;
                    chapterItem.iTitle = i;
                    chapterItem.iNumberOfChapters = 0;
                    chapterItem.iChapter = (int) j;
                    chapterItem.IsSelected = true;
                    chapterItem.ColLanguages = ColLanguages;
                    chapterItem.ColSubpictures = ColSubpictures;
                    chapterItem.iSelectedLanguage = iSelected;
                    chapterItem.ColLanguageIDs = ColLanguageIDs;
                    chapterItem.ColSubpictureIDs = ColSubpictureIDs;
                    chapterItem.FileScreensize = screensize;
                    chapterItem.FileFramerate = framerate;
                    // The chapter's start is kept in the component's raw units; title items use 0.
                    chapterItem.lStartTime = chapterInfo.llStartTime;
                    chapterItem.lDuration = chapterInfo.llDuration;
                    chapterItem.IsSelected = false;
                    // Chapter items start collapsed, unlike title items, which keep their default
                    // visibility.
                    chapterItem.Visibility = System.Windows.Visibility.Collapsed;

                    (ctrlVideoConvert.listViewVideoDVD.ItemsSource as
                        System.Collections.ObjectModel.ObservableCollection
                            <FentaRen.VideoDVDListData.VideoDVDListItem>).Add(
                                chapterItem);
                }
            }
        }
    }
}
