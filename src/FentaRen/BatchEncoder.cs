/*
 * Queues media conversion jobs on a licensed in-process COM converter engine and passes its
 * progress to a ucVideoConvert control. The constructor creates the engine through IClassFactory2
 * and subscribes to its events. Each Add method builds one job (an unused output path, a profile,
 * an optional cut range and the streams to keep) and queues it. Run starts the queued batch and
 * Abort asks the engine to stop. Progress and stop events are posted to the dispatcher of the
 * control passed to the latest Add call, while bAbortConvert and bErrorConvert record how a run
 * ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Path = System.IO.Path;



namespace FentaRen
{
    public partial class BatchEncoder
    {
        // Import Functions
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, PreserveSig = false, EntryPoint = "CoGetClassObject", ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private extern static object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, CLSCTX dwClsContext,
                                              IntPtr pServerInfo, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);


        #region Global variables
        /// <summary>
        /// The control that receives the progress and stop callbacks. Every Add call overwrites it,
        /// so the control passed last receives the events for the whole batch.
        /// </summary>
        private ucVideoConvert converterWindow = null;

        // my global Variables
        private HDX4MediaConverter2.CHDX4MediaConverterImpl oBatchEncoder = null;

        /// <summary>
        /// Cleared by Run and set by Abort.
        /// </summary>
        public bool bAbortConvert = false;
        /// <summary>
        /// Set only when EncRun throws; errors the engine reports through OnError leave it
        /// untouched.
        /// </summary>
        public bool bErrorConvert = false;
        public string sCurrentInputFile = null;
        public int iCurrentConvertIndex = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// The engine is created right away, so construction throws if the COM class factory cannot
        /// be obtained.
        /// </summary>
        public BatchEncoder()
        {
            // initializing the BatchEncoder
            InitializeBatchEncoder();
        }
        #endregion
        #region Add Files

        
        //! Add audio file to convert 
        // IN: ctrl, inputfile, filename, outputpath, fileextension, profilestring, cutstart(located in ... sec), cutstop (located in ... sec)
        // OUT: void 
        public void AddVideoFile(ucVideoConvert ctrl, string inputfile, string filename, string outputpath, string fileextension, string profilestring, double cutstart, double cutstop)
        {
            converterWindow = ctrl;

            // If "song.mp3" exists, the names "song_0001.mp3", "song_0002.mp3" and so on are tried
            // until a free one is found.
            string path = Path.Combine(outputpath, filename + "." + fileextension);
            FileInfo f = new FileInfo(path);
            int run = 0;
            while (f.Exists)
            {
                run++;
                path = Path.Combine(outputpath, filename + String.Format("_{0:0000}", run) + "." + fileextension);
                f = new FileInfo(path);
            }

            // create batchjob
            HDX4MediaConverter2.CHDX4MediaConverterJobImpl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();

            oJob.SetProfile(profilestring);

            double cutInPointInSec = 0.0;
            double cutOutPointInSec = -1.0;
            // A cut range is used only when the stop is positive and after the start. Otherwise
            // the job runs from 0 to -1, which means the whole input; for example, a start of 10
            // and a stop of 5 is ignored.
            if (cutstop > 0.0 && (cutstop - cutstart > 0.0))
            {
                cutInPointInSec = cutstart;
                cutOutPointInSec = cutstop;
            }
            // iTunes exit bug constraint: to satisfy iTunes limitations on .m4r output file encoding length;
            // with no cut range (out point -1) the first 30 seconds are taken
            if (fileextension.Contains("m4r"))
            {
                // Example: a range of 12 to 60 becomes 12 to 42, no range becomes 0 to 30, and a
                // range of 12 to 30 is kept.
                if (cutOutPointInSec < 0.0 || cutOutPointInSec - 30.0 > cutInPointInSec)
                {
                    cutOutPointInSec = cutInPointInSec + 30.0;
                }
            }

            FileInfo finfo = new FileInfo(inputfile);
            string extinfo = finfo.Extension;
            if (extinfo.Contains("cda"))
            {
                string tmp = inputfile;
                // The track number is taken from the text between the last "Track" and the last
                // '.', so "D:\Track05.cda" gives 5, which is passed as the zero-based 4; text that
                // is not a number makes Convert.ToInt32 throw.
                tmp = tmp.Remove(0, tmp.LastIndexOf("Track") + 5);
                tmp = tmp.Remove(tmp.LastIndexOf("."));

                int track = Convert.ToInt32(tmp, 10);

                oJob.CreateAudioCDJob(path, inputfile, track - 1, cutInPointInSec, cutOutPointInSec);
            }
            else
            {
                oJob.CreateFileJob(path, inputfile, cutInPointInSec, cutOutPointInSec);
            }

            // meta info
            oJob.ClearMetaInfo();

            // Only stream 0 is kept, as an audio stream, with no metadata and no video stream.
            oJob.AddAudioStream(0, 0);

            // add job to the global batchencoder
            try
            {
                // An AddJob failure is swallowed, so the job is dropped and the caller gets no
                // sign of it.
                oBatchEncoder.AddJob(oJob);
            }
            catch
            {
            }
        }

        
        //! Add file to convert
        // IN: ctrl, inputfile, filename, outputpath, fileextension, profilestring, videostream, audiostream, subtitlestream, cutstart(located in ... sec), cutstop (located in ... sec),
        //     metatitle, metaartist, metaalbum, metacomment
        // OUT: void 
        public void AddFile(ucVideoConvert ctrl, string inputfile, string filename, string outputpath, 
                             string fileextension, string profilestring, int videostream, int audiostream, int subtitlestream, 
                             double cutstart, double cutstop, string metatitle, string metaartist, string metaalbum, string metacomment)
        {
            converterWindow = ctrl;

            string path = Path.Combine(outputpath, filename + "." + fileextension);
            FileInfo f = new FileInfo(path);
            int run = 0;
            while (f.Exists)
            {
                run++;
                path = Path.Combine(outputpath, filename + String.Format("_{0:0000}", run) + "." + fileextension);
                f = new FileInfo(path);
            }

            // create batchjob
            HDX4MediaConverter2.CHDX4MediaConverterJobImpl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();

            oJob.SetProfile(profilestring);

            double cutInPointInSec = 0.0;
            double cutOutPointInSec = -1.0;
            if (cutstop > 0.0 && (cutstop - cutstart > 0.0))
            {
                cutInPointInSec = cutstart;
                cutOutPointInSec = cutstop;
            }
            // iTunes exit bug constraint: to satisfy iTunes limitations on .m4r output file encoding length;
            // with no cut range (out point -1) the first 30 seconds are taken
            if (fileextension.Contains("m4r"))
            {
                if (cutOutPointInSec < 0.0 || cutOutPointInSec - 30.0 > cutInPointInSec)
                {
                    cutOutPointInSec = cutInPointInSec + 30.0;
                }
            }

            FileInfo finfo = new FileInfo(inputfile);
            string extinfo = finfo.Extension;
            if (extinfo.Contains("cda"))
            {
                string tmp = inputfile;
                tmp = tmp.Remove(0, tmp.LastIndexOf("Track") + 5);
                tmp = tmp.Remove(tmp.LastIndexOf("."));

                int track = Convert.ToInt32(tmp, 10);

                oJob.CreateAudioCDJob(path, inputfile, track - 1, cutInPointInSec, cutOutPointInSec);
            }
            else
            {
                oJob.CreateFileJob(path, inputfile, cutInPointInSec, cutOutPointInSec);
            }

            // meta info
            oJob.ClearMetaInfo();
            // Only non-null tags are written, after ClearMetaInfo has emptied any earlier ones.
            if (metatitle != null)     oJob.AddMetaInfo("title", metatitle);
            if (metaartist != null)    oJob.AddMetaInfo("artist", metaartist);
            if (metaalbum != null)     oJob.AddMetaInfo("album", metaalbum);
            if (metacomment != null)   oJob.AddMetaInfo("comment", metacomment);

            // A negative stream index leaves that kind of stream out of the output; 0 or above
            // selects that stream.
            if (videostream >= 0)
            {
                oJob.AddVideoStream(videostream, 0);
            }
            if (audiostream >= 0)
            {
                oJob.AddAudioStream(audiostream, 0);
            }
            if (subtitlestream >= 0)
            {
                oJob.AddSubpictureStream(subtitlestream, 0);
            }

            // add job to the global batchencoder
            try
            {
                oBatchEncoder.AddJob(oJob);
            }
            catch
            {
            }


        }

        //! Add DVD to convert
        // IN: ctrl, inputpath, title, outputpath, start, stop, langIndex, subpicIndex, filename, fileextension, profilestring, cutstart(located in ... sec), cutstop (located in ... sec)
        // out: void
        public void AddVideoDVD(ucVideoConvert ctrl, string inputpath, int title, string outputpath, double start, double stop, int langIndex, int subpicIndex, string filename, string fileextension, string profilestring, double cutstart, double cutstop)
        {
            converterWindow = ctrl;

            string path = Path.Combine(outputpath, filename + "." + fileextension);
            FileInfo f = new FileInfo(path);
            int run = 0;
            while (f.Exists)
            {
                run++;
                // Unlike the file methods, the suffix here is a space and an unpadded number, so
                // "movie.mp4" gives way to "movie 1.mp4".
                path = Path.Combine(outputpath, filename + " " + run + "." + fileextension);
                f = new FileInfo(path);
            }

            // create batchjob
            HDX4MediaConverter2.CHDX4MediaConverterJobImpl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();

            oJob.SetProfile(profilestring);

            // The title's own start and stop are the default; a valid cut range replaces them. No
            // 30-second limit applies on this path.
            double cutInPointInSec = start;
            double cutOutPointInSec = stop;
            if (cutstop > 0.0 && (cutstop - cutstart > 0.0))
            {
                cutInPointInSec = cutstart;
                cutOutPointInSec = cutstop;
            }


            oJob.CreateDVDJob(path, inputpath, title, cutInPointInSec, cutOutPointInSec);



            // A negative index adds no audio or subpicture stream.
            if (langIndex >= 0)
                oJob.AddAudioStream(langIndex, 0);
            if (subpicIndex >= 0)
                oJob.AddSubpictureStream(subpicIndex, 0);


            // add job to the global batchencoder
            try
            {
                oBatchEncoder.AddJob(oJob);
            }
            catch
            {
            }
        }
        #endregion

        #region Batch Encoder Functions
        //! Run the Batch Encoder
        public void Run()
        {
            // Both flags are cleared so that the results of an earlier run do not carry over.
            bAbortConvert = false;
            bErrorConvert = false;
            try
            {
                oBatchEncoder.EncRun();
            }
            catch
            {
                // a run that fails to start is an error, and the control still sees it stop
                bErrorConvert = true;
                OnBatchEncoderStop(0);
            }
        }

        //! Abort 
        public void Abort()
        {
            // The flag is set before EncStop so it already holds when the engine's stop event
            // arrives; EncStop failures are ignored.
            bAbortConvert = true;
            try
            {
                oBatchEncoder.EncStop();
            }
            catch
            {
            }
        }

        #region HDX4MediaConverter CallBack Fuctions
        /// <summary>
        /// Subscribed but empty, so engine errors reach neither bErrorConvert nor the control.
        /// </summary>
        public void OnBatchEncoderError(Int32 hrCode, string strDescription)
        {
        }


        /// <summary>
        /// Subscribed but empty; the start event has no effect.
        /// </summary>
        public void OnBatchEncoderStart()
        {
        }
        #endregion 
        #endregion 

        #region ComponentInit.cs Funktionen
        //! Create the licensed converter engine and subscribe to its events
        private void InitializeBatchEncoder()
        {
            string sLicKey = null;
            string sSeed = null;
            string sKey = null;
            IClassFactory2 oFactory = null;

            // With PreserveSig = false, a failing HRESULT from CoGetClassObject becomes an
            // exception. The engine's in-process class factory is requested as IClassFactory2 so
            // that a licensed instance can be created.
            oFactory = CoGetClassObject(typeof(HDX4MediaConverter2.CHDX4MediaConverterImplClass).GUID,
                CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;
            // Asks the factory for its runtime license key; COM requires the reserved argument to
            // be 0.
            sLicKey = oFactory.RequestLicKey(0);

            sSeed = "{LICENSE-SEED-PLACEHOLDER}";
            // LicenseKey.Build combines the seed with the factory's key, and its result is the key
            // passed to CreateInstanceLic.
            sKey = LicenseKey.Build(sSeed, sLicKey);

            // Null outer and reserved pointers mean no aggregation. The as cast leaves
            // oBatchEncoder null if the object is of another type.
            oBatchEncoder = oFactory.CreateInstanceLic(null, null,
                typeof(HDX4MediaConverter2.CHDX4MediaConverterImpl).GUID, sKey) as HDX4MediaConverter2.CHDX4MediaConverterImpl;

            oBatchEncoder.OnStart += new HDX4MediaConverter2.OnStartEventHandler(OnBatchEncoderStart);
            oBatchEncoder.OnError += new HDX4MediaConverter2.OnErrorEventHandler(OnBatchEncoderError);
            oBatchEncoder.OnProgress += new HDX4MediaConverter2.OnProgressEventHandler(OnBatchEncoderProgress);
            // Stop fires for a finished, aborted or failed batch alike, and OnBatchEncoderStop
            // handles them all the same way.
            oBatchEncoder.OnStop += new HDX4MediaConverter2.OnStopEventHandler(OnBatchEncoderStop);
        }

        // The engine raises its events on its own thread, so progress and stop reach the control
        // through its dispatcher. converterWindow is set by the Add methods, before Run.
        private void OnBatchEncoderProgress(int lJobsProgress, int lJobProgress, int lSegmentProgress, int lJobNumber, int lJobsCount,
                                            long llDestFileSize, long llFullDestSize, string bstrcDestFileName, string bstrSourceFileName,
                                            int bIsMediaFile, int bIsDVD, int lPassIndex, int lTotalPassNumber)
        {
            // lJobProgress: progress of the current job in percent
            converterWindow.Dispatcher.BeginInvoke(new Action<int, string>(converterWindow.OnConvertProgress), lJobProgress, bstrcDestFileName);
        }

        /// <summary>
        /// hrCode is not passed on, so every outcome ends in the same OnConvertStop call. Run also
        /// calls this with 0 when EncRun throws.
        /// </summary>
        private void OnBatchEncoderStop(int hrCode)
        {
            converterWindow.Dispatcher.BeginInvoke(new Action(converterWindow.OnConvertStop));
        }

        /// <summary>
        /// Mirrors the COM CLSCTX flags; only CLSCTX_INPROC_SERVER is used, which loads the engine
        /// into this process.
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
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER

        }

        /// <summary>
        /// Managed declaration of COM's IClassFactory2. COM calls by vtable slot, so the methods
        /// must stay in this order, with the inherited IClassFactory methods first.
        /// </summary>
        [ComImport]
        [GuidAttribute("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            Object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] Object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);
            void LockServer(int fLock);
            IntPtr GetLicInfo();
            [return: MarshalAs(UnmanagedType.BStr)]
            String RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);
            [return: MarshalAs(UnmanagedType.Interface)]
            Object CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)] Object pUnkOuter, [In, MarshalAs(UnmanagedType.Interface)] Object pUnkReserved, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In, MarshalAs(UnmanagedType.BStr)] String bstrKey);
        }
        #endregion
    }
}
