/*
 * Wraps an in-process COM media conversion engine that needs a license key. The constructor gets
 * the engine's class factory through ole32, creates a licensed instance and hooks the engine's
 * four events. Callers queue work with AddVideoFile, AddVideoDVD, AddAudioFile or AddAudioDVD.
 * Each picks an unused output name, then either fills a simple job object for AddJob or, when
 * enhancement or 2D-to-3D is asked for, builds a video filter chain into an XML job for AddJobXML.
 * Run processes the queue and Abort stops it; engine callbacks are re-raised as this class's
 * Start, Stop, Progress and Error events, and bAbortConvert and bErrorConvert record state across
 * a run.
 */
using System;

using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows;

namespace HDX4MediaConverter
{
    public partial class MediaConverter
    {


         /// <summary>
         /// P/Invoke to ole32's CoGetClassObject. With PreserveSig = false, a failing HRESULT is
         /// thrown as an exception rather than returned. The interface pointer comes back as a
         /// managed object, and the caller casts it to the factory interface it asked for by IID.
         /// </summary>
         [DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
    [return: MarshalAs(UnmanagedType.Interface)]
    private static extern object CoGetClassObject(
        [In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
        CLSCTX dwClsContext,
        IntPtr pServerInfo,
        [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        /// <summary>
        /// Context flags for CoGetClassObject, combined bitwise. The composite members OR the
        /// single bits, e.g. CLSCTX_INPROC = 0x1|0x2 = 0x3, CLSCTX_SERVER = 0x1|0x4|0x10 = 0x15 and
        /// CLSCTX_ALL = 0x15|0x2 = 0x17. Only CLSCTX_INPROC_SERVER is used here, so the engine must
        /// be registered as an in-process server.
        /// </summary>
        [FlagsAttribute]
        private enum CLSCTX : uint
        {
            /// <summary>
            /// Single-bit values from here down to CLSCTX_FROM_DEFAULT_CONTEXT; each sits on its
            /// own bit, so any set of them can be ORed without collisions.
            /// </summary>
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
            /// <summary>
            /// Composites are listed after the bits they combine, because a C# enum member can only
            /// refer to members declared before it.
            /// </summary>
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }

        /// <summary>
        /// Managed view of the COM IClassFactory2 interface, bound by the IID in the Guid
        /// attribute. Because it is declared InterfaceIsIUnknown, calls go by vtable slot, so the
        /// five methods must stay in exactly this order: CreateInstance, LockServer, GetLicInfo,
        /// RequestLicKey, CreateInstanceLic. Reordering or inserting a method would call the wrong
        /// native entry.
        /// </summary>
        [ComImport]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            /// <summary>
            /// Unlicensed creation slot inherited from IClassFactory. It is declared only to keep
            /// the slot positions right and is not called here.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            Object CreateInstance(
                [In, MarshalAs(UnmanagedType.Interface)] Object unused,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            /// <summary>
            /// Second IClassFactory slot; not called here.
            /// </summary>
            void LockServer(
                int fLock);

            /// <summary>
            /// Declared to hold its vtable slot between LockServer and RequestLicKey; not called
            /// here.
            /// </summary>
            IntPtr GetLicInfo();

            /// <summary>
            /// Asks the factory for a runtime license key, returned as a BSTR.
            /// InitializeHDX4MediaConverter calls it with 0 for the reserved argument.
            /// </summary>
            [return: MarshalAs(UnmanagedType.BStr)]
            String RequestLicKey(
                [In, MarshalAs(UnmanagedType.U4)] int reserved);

            /// <summary>
            /// Creates an engine instance from the license key string; both outer and reserved
            /// pointers are passed as null by the caller, so the object is not aggregated.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            Object CreateInstanceLic(
                [In, MarshalAs(UnmanagedType.Interface)] Object pUnkOuter,
                [In, MarshalAs(UnmanagedType.Interface)] Object pUnkReserved,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [In, MarshalAs(UnmanagedType.BStr)] String bstrKey);
        }

        /// <summary>
        /// Engine enum values given as raw numbers and cast to the engine's enum types. They are
        /// used only in the enhance branches of AddVideoFile and AddVideoDVD, for creating the
        /// stabilisation and rotator filters and setting their modes.
        /// </summary>
        private const HDX4MediaConverter2.EBEProcessingFilterType VideoRotatorFilterType = (HDX4MediaConverter2.EBEProcessingFilterType)1003;
        private const HDX4MediaConverter2.EBEProcessingFilterType VideoStabilisationFilterType = (HDX4MediaConverter2.EBEProcessingFilterType)1005;
        private const HDX4MediaConverter2.EBEPFStabilisationMode StabilisationMode = (HDX4MediaConverter2.EBEPFStabilisationMode)1;
        /// <summary>
        /// The three rotation constants are picked from the requested angle in the rotator step: 90
        /// or -270 selects RotationMode90, -90 or 270 selects RotationMode270, and 180 or -180
        /// selects RotationMode180.
        /// </summary>
        private const HDX4MediaConverter2.EBEPFRotationMode RotationMode90 = (HDX4MediaConverter2.EBEPFRotationMode)2;
        private const HDX4MediaConverter2.EBEPFRotationMode RotationMode270 = (HDX4MediaConverter2.EBEPFRotationMode)1;
        private const HDX4MediaConverter2.EBEPFRotationMode RotationMode180 = (HDX4MediaConverter2.EBEPFRotationMode)3;
        /// <summary>
        /// One placing mode is passed with every rotation mode.
        /// </summary>
        private const HDX4MediaConverter2.EBEPFRotationPlacingMode RotationPlacingMode = (HDX4MediaConverter2.EBEPFRotationPlacingMode)1;


        /// <summary>
        /// Backing delegates for the four public events below. The custom add/remove accessors
        /// update them, and the private OnHDX4MediaConverter* handlers invoke them. A null field
        /// means no subscribers.
        /// </summary>
        private MediaConverterStartEventHandler OnMediaConverterStartEvent;
        private MediaConverterStopEventHandler OnMediaConverterStopEvent;
        private MediaConverterProgressEventHandler OnMediaConverterProgressEvent;
        private MediaConverterErrorEventHandler OnMediaConverterErrorEvent;

        /// <summary>
        /// The single engine instance, created in the constructor. Every queueing call, Run and
        /// Abort goes through it, so its engine events are raised on whatever thread the engine
        /// uses.
        /// </summary>
        private HDX4MediaConverter2.CHDX4MediaConverterImpl oHDX4MediaConverter = null;

        /// <summary>
        /// Set to true by Abort and reset to false at the start of Run.
        /// </summary>
        public bool bAbortConvert = false;
        /// <summary>
        /// Set to true by OnHDX4MediaConverterError, which is raised by engine errors and by caught
        /// exceptions from AddJob and EncRun. Run resets it to false.
        /// </summary>
        public bool bErrorConvert = false;

        public string sCurrentInputFile = null;
        public int iCurrentConvertIndex = 0;

        //---------------------------------------------------------------------
        // Constructor
        //---------------------------------------------------------------------
    
        public MediaConverter()
        {
            // The engine is created eagerly, so any COM or licensing failure inside
            // InitializeHDX4MediaConverter is thrown out of the constructor and no instance is
            // returned.
            InitializeHDX4MediaConverter();

        }

        //---------------------------------------------------------------------
        // InitializeHDX4MediaConverter()
        //---------------------------------------------------------------------
        /// <summary>
        /// Creates the licensed converter engine through IClassFactory2.CreateInstanceLic, with
        /// the key built as in FentaRen.MediaReveal, and routes its events to the handlers below.
        /// </summary>
        private void InitializeHDX4MediaConverter()
        {
            // All four locals start as null; each is assigned once, in the order factory, factory
            // key, seed, final key.
            string sLicKey = null;
            string sSeed = null;
            string sKey = null;
            IClassFactory2 oFactory = null;

            // Looks up the class object by the CLSID taken from the interop class type's GUID,
            // in-process only, and asks for IClassFactory2 by its IID. The `as` cast yields null
            // if the returned object does not expose that interface, and the next call would then
            // throw NullReferenceException.
            oFactory = CoGetClassObject(typeof(HDX4MediaConverter2.CHDX4MediaConverterImplClass).GUID,
                CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;
            // Asks the factory for its runtime key; 0 fills the reserved argument. The returned
            // string is an input to the key builder below.
            sLicKey = oFactory.RequestLicKey(0);

            // Fixed seed string, combined by FentaRen.LicenseKey.Build with the key from the
            // factory.
            sSeed = "{LICENSE-SEED-PLACEHOLDER}";
            // The key passed to CreateInstanceLic is whatever Build returns for this seed and
            // factory key; if the factory rejects it, CreateInstanceLic fails and the exception
            // leaves the constructor.
            sKey = FentaRen.LicenseKey.Build(sSeed, sLicKey);

            // Requests the instance by the interface type's GUID with no outer object. The `as`
            // cast leaves oHDX4MediaConverter null if the object is not of that interop type.
            oHDX4MediaConverter = oFactory.CreateInstanceLic(null, null,
                typeof(HDX4MediaConverter2.CHDX4MediaConverterImpl).GUID, sKey) as HDX4MediaConverter2.CHDX4MediaConverterImpl;

            // Each engine event is routed to the private handler of the same kind, which builds
            // this class's event args and raises the public event. Jobs added before this point
            // would still run, but their callbacks would not be forwarded; here subscription comes
            // right after creation.
            oHDX4MediaConverter.OnStart += new HDX4MediaConverter2.OnStartEventHandler(OnHDX4MediaConverterStart);
            oHDX4MediaConverter.OnStop += new HDX4MediaConverter2.OnStopEventHandler(OnHDX4MediaConverterStop);
            oHDX4MediaConverter.OnProgress += new HDX4MediaConverter2.OnProgressEventHandler(OnHDX4MediaConverterProgress);
            oHDX4MediaConverter.OnError += new HDX4MediaConverter2.OnErrorEventHandler(OnHDX4MediaConverterError);
        }

        //---------------------------------------------------------------------
        // AddVideoFile()
        //---------------------------------------------------------------------
        public void AddVideoFile(string inputfile, string filename, string outputpath, string fileextension, string profilestring,
                                                    double cutstart, double cutstop, bool bEnhance, int iEnhanceLevel, bool bAutoColor,
                                                    int iAngle, int iStabilizeLevel, int iStabPass, string sStabID,
                                                    bool b2Dto3D, int i3DMode, bool b3DFlip, int i3DBrightness, int i3DDepth, int i3DFrames, bool b3DNoFlow)
        {
            // The name is built by plain concatenation, so outputpath must already end with a path
            // separator. For example, "C:\\out\\" + "clip" + "." + "mp4" gives
            // "C:\\out\\clip.mp4".
            string outputstring = outputpath + filename + "." + fileextension;

            //check for existing file, then add number
            System.IO.FileInfo testfi = new System.IO.FileInfo(outputstring);
            // Numbers the file until the name is unused: with clip.mp4 and clip 1.mp4 already
            // present, the loop ends at "clip 2.mp4". The check runs when the job is queued, not
            // when it is written.
            int filecounter = 0;
            while (testfi.Exists == true)
            {
                filecounter++;
                outputstring = outputpath + filename + " " + filecounter + "." + fileextension;
                // A new FileInfo is made on each pass because FileInfo.Exists is read from cached
                // state and would not reflect the new path.
                testfi = new System.IO.FileInfo(outputstring);
            }

            //cut part
            double cutstartsec = 0;
            // Default range 0 to -1 is passed when no usable cut is given. A cut is taken only
            // when cutstop is positive and after cutstart: start 10 and stop 25 are used, while
            // start 10 and stop 5, or stop 0, fall back to 0 and -1.
            double cutstopsec = -1;
            if (cutstop > 0 && cutstop - cutstart > 0)
            {
                cutstartsec = cutstart;
                cutstopsec = cutstop;
            }

            // Three job paths. With neither enhancement nor 2D-to-3D, a simple job object is
            // queued with AddJob. With 2D-to-3D, the 3D path is taken whatever bEnhance is.
            // Otherwise bEnhance is true and the enhance/stabilise/rotate path runs; both of the
            // last two build an XML job.
            if ((!bEnhance) && (!b2Dto3D))
            {

                // Simple job: the profile is set first, then the file job is created with output,
                // input and cut range, then the first video and first audio streams are chosen by
                // index 0.
                HDX4MediaConverter2.CHDX4MediaConverterJobImpl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();

                oJob.SetProfile(profilestring);
                oJob.CreateFileJob(outputstring, inputfile, cutstartsec, cutstopsec);
                // Stream selection has to follow CreateFileJob, which sets up the job the streams
                // belong to.
                oJob.AddVideoStream(0,0);
                    oJob.AddAudioStream(0,0);
              
                   try
                    {
                        // Any exception from AddJob is reported as an error, as Run reports its own.
                        oHDX4MediaConverter.AddJob(oJob);
                    }

                    catch (Exception ex)
                    {
                        // Exceptions from AddJob do not leave this method: they are reported with
                        // code 0 and the exception message, which also sets bErrorConvert.
                        OnHDX4MediaConverterError(0, ex.Message);
                    }
            }
            else if (b2Dto3D)
            {
                // The second job API is filled in the order input, profile, target name, cut
                // range; the cut uses the same seconds chosen above.
                HDX4MediaConverter2.CHDX4MediaConverterJob2Impl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJob2ImplClass();

                oJob.CreateFileJob(inputfile);
                oJob.LoadProfile(profilestring);
                oJob.SetTargetFileName(outputstring);
                oJob.SelectPart(cutstartsec, cutstopsec);

                // The processor manager creates the video processing chain and each filter added
                // to it. Filters run in the order they are added, here enhancer then 3D.
                HDX4MediaConverter2.HDX4MediaConverterProcessorManager oProcessorManager = new 
                    HDX4MediaConverter2.HDX4MediaConverterProcessorManagerClass();


            
                //---------------------------------------------
                //---- Erste Pipeline für Video    
                //---------------------------------------------
                HDX4MediaConverter2.IHDX4MediaConverterProcessorJob oVideoChain = null;

                // The chain is created for the video stream type and is attached to the job only
                // after all its filters are added.
                oProcessorManager.CreateProcessor(HDX4MediaConverter2.EBEProcessingStreamType.EBEPST_VIDEO, out oVideoChain);

                //Filter "Video Enhancer"
                HDX4MediaConverter2.IHDX4MediaConverterFilter oPFVideoEnhancerJob = null;

                // An enhancer filter is added but set to neutral values below, so in the 3D path
                // it neither balances color nor enhances, whatever bEnhance, iEnhanceLevel or
                // bAutoColor are.
                oProcessorManager.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBEPF_VIDEOENHANCER, out oPFVideoEnhancerJob);

                string strFilterName = null;
                string strFilterDescription = null;
                HDX4MediaConverter2.EBEProcessingFilterType fType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                // Name, description and type are read into locals that are not used afterwards in
                // this branch.
                oPFVideoEnhancerJob.GetDescription(out strFilterName, out strFilterDescription, out fType);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones oPFVideoEnhancerZones = null;

                // Filter settings live in zones: the filter hands out its zone list, one zone is
                // added, and the type-specific settings interface is obtained from it.
                oPFVideoEnhancerJob.GetSettingsZones(out oPFVideoEnhancerZones);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings oPFVideoEnhancerZoneBase = null;

                oPFVideoEnhancerZones.AddZone(0,0,out oPFVideoEnhancerZoneBase);

                HDX4MediaConverter2.EBEProcessingFilterType oEnhancerZoneType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                oPFVideoEnhancerZoneBase.GetID(out oEnhancerZoneType);

                // Explicit cast to the enhancer settings interface; it throws InvalidCastException
                // if the zone does not support that interface.
                HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings oPFVideoEnhancerZone = (HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings)oPFVideoEnhancerZoneBase;

                oPFVideoEnhancerZone.SetAutoColorBalance(false);
                oPFVideoEnhancerZone.SetEnhancementStrength(0);

                oVideoChain.AddFilter(oPFVideoEnhancerJob);

                //Filter "Video 3D"
                HDX4MediaConverter2.IHDX4MediaConverterFilter oPFVideo3DJob = null;

                // The 3D filter follows the same create, describe, add zone, cast sequence as the
                // enhancer.
                oProcessorManager.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBEPF_VIDEO3D, out oPFVideo3DJob);

                string strFilter3DName = null;
                string strFilter3DDescription = null;
                HDX4MediaConverter2.EBEProcessingFilterType fType3D = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                oPFVideo3DJob.GetDescription(out strFilter3DName, out strFilter3DDescription, out fType3D);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones oPFVideo3DZones = null;

                oPFVideo3DJob.GetSettingsZones(out oPFVideo3DZones);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings oPFVideo3DZoneBase = null;

                oPFVideo3DZones.AddZone(0,0,out oPFVideo3DZoneBase);

                HDX4MediaConverter2.EBEProcessingFilterType o3DZoneType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                oPFVideo3DZoneBase.GetID(out o3DZoneType);

                HDX4MediaConverter2.IHDX4MCFVideo3DSettings oPFVideo3DZone = (HDX4MediaConverter2.IHDX4MCFVideo3DSettings)oPFVideo3DZoneBase;

                // i3DMode is cast straight into the engine's 3D mode enum with no range check, so
                // the caller must pass a value the engine accepts.
                oPFVideo3DZone.Set3DMode((HDX4MediaConverter2.EBEPF3DMode)i3DMode);
                oPFVideo3DZone.SetFlip(b3DFlip);
                oPFVideo3DZone.SetBrightness(i3DBrightness);

                oPFVideo3DZone.SetDepthEffect(i3DDepth);
                oPFVideo3DZone.SetFrameOffset(i3DFrames);
                // Feature count starts at 64 and is forced to 0 by any one of: b3DNoFlow,
                // i3DFrames above 1, or i3DDepth outside -10..10. Depth 10, frames 1 and flow on
                // keep 64; depth 12 or frames 2 give 0.
                oPFVideo3DZone.SetFeatureCount(64);

                if (b3DNoFlow) oPFVideo3DZone.SetFeatureCount(0);

                if (i3DFrames > 1) oPFVideo3DZone.SetFeatureCount(0);

                // The two depth checks test the limits separately, so -10 and 10 themselves stay
                // inside the range that keeps 64.
                if (i3DDepth < -10) oPFVideo3DZone.SetFeatureCount(0);
                if (i3DDepth > 10) oPFVideo3DZone.SetFeatureCount(0);

                oVideoChain.AddFilter(oPFVideo3DJob);


                // Attaches the filled chain to video stream 0, selected by index, with no editing.
                oJob.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.EBEST_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBESEM_NONE, oVideoChain);


                //---------------------------------------------
                //---- Erste Pipeline für Audio    
                //---------------------------------------------

                oJob.AddAudioStream(0, HDX4MediaConverter2.EBEStreamIDType.EBEST_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBESEM_NONE, null);

                string strJob = null;

                // The whole job, streams and filter chain included, is serialised to an XML string
                // and queued as text. AddJobXML is not inside a try block, so its exceptions reach
                // the caller, unlike the AddJob path.
                oJob.Get(out strJob);

                oHDX4MediaConverter.AddJobXML(strJob);
            }
            else
            {
                // Enhance path; in this branch bEnhance is always true and b2Dto3D is false. The
                // job is set up exactly as in the 3D branch.
                HDX4MediaConverter2.CHDX4MediaConverterJob2Impl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJob2ImplClass();

                oJob.CreateFileJob(inputfile);
                oJob.LoadProfile(profilestring);
                oJob.SetTargetFileName(outputstring);
                oJob.SelectPart(cutstartsec, cutstopsec);

                HDX4MediaConverter2.HDX4MediaConverterProcessorManager oProcessorManager = new
                    HDX4MediaConverter2.HDX4MediaConverterProcessorManagerClass();

                //---------------------------------------------
                //---- Erste Pipeline für Video    
                //---------------------------------------------
                HDX4MediaConverter2.IHDX4MediaConverterProcessorJob oVideoChain = null;

                oProcessorManager.CreateProcessor(HDX4MediaConverter2.EBEProcessingStreamType.EBEPST_VIDEO, out oVideoChain);

                //Filter "Video Enhancer"
                HDX4MediaConverter2.IHDX4MediaConverterFilter oPFVideoEnhancerJob = null;

                oProcessorManager.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBEPF_VIDEOENHANCER, out oPFVideoEnhancerJob);

                string strFilterName = null;
                string strFilterDescription = null;
                HDX4MediaConverter2.EBEProcessingFilterType fType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                oPFVideoEnhancerJob.GetDescription(out strFilterName, out strFilterDescription, out fType);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones oPFVideoEnhancerZones = null;

                oPFVideoEnhancerJob.GetSettingsZones(out oPFVideoEnhancerZones);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings oPFVideoEnhancerZoneBase = null;

                oPFVideoEnhancerZones.AddZone(0, 0, out oPFVideoEnhancerZoneBase);

                HDX4MediaConverter2.EBEProcessingFilterType oEnhancerZoneType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                oPFVideoEnhancerZoneBase.GetID(out oEnhancerZoneType);

                HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings oPFVideoEnhancerZone = (HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings)oPFVideoEnhancerZoneBase;

                // These first enhancer settings are always overwritten by the if/else below, so
                // the values that take effect depend only on iStabPass.
                oPFVideoEnhancerZone.SetAutoColorBalance(bAutoColor);
                oPFVideoEnhancerZone.SetEnhancementStrength((uint)iEnhanceLevel);

                // Since bEnhance is true here, this comes down to iStabPass != 1: stabilisation
                // pass 1 gets no auto color and strength 0, and any other pass value gets
                // bAutoColor and iEnhanceLevel. iEnhanceLevel is cast to uint, so a negative level
                // would wrap to a large value.
                if (bEnhance && iStabPass != 1)
                {
                    oPFVideoEnhancerZone.SetAutoColorBalance(bAutoColor);
                    oPFVideoEnhancerZone.SetEnhancementStrength((uint)iEnhanceLevel);
                }
                else
                {
                    oPFVideoEnhancerZone.SetAutoColorBalance(false);
                    oPFVideoEnhancerZone.SetEnhancementStrength(0);
                }

                oVideoChain.AddFilter(oPFVideoEnhancerJob);

                //Filter "Video Stabilisation"
                if (iStabilizeLevel > 0)
                {
                    HDX4MediaConverter2.IHDX4MediaConverterFilter oPFVideoStabJob = null;

                    oProcessorManager.CreateFilter(VideoStabilisationFilterType, out oPFVideoStabJob);

                    string strFilterStabName = null;
                    string strFilterStabDescription = null;
                    HDX4MediaConverter2.EBEProcessingFilterType fTypeStab = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                    oPFVideoStabJob.GetDescription(out strFilterStabName, out strFilterStabDescription, out fTypeStab);

                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones oPFVideoStabZones = null;

                    oPFVideoStabJob.GetSettingsZones(out oPFVideoStabZones);

                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings oPFVideoStabZoneBase = null;

                    oPFVideoStabZones.AddZone(0, 0, out oPFVideoStabZoneBase);

                    HDX4MediaConverter2.EBEProcessingFilterType oStabZoneType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                    oPFVideoStabZoneBase.GetID(out oStabZoneType);

                    HDX4MediaConverter2.IHDX4MCFVideoStabilisationSettings oPFVideoStabZone = (HDX4MediaConverter2.IHDX4MCFVideoStabilisationSettings)oPFVideoStabZoneBase;

                    // Pass 1 sets first-pass mode and pass 2 sets second-pass mode. Any other
                    // iStabPass value calls neither, leaving the filter's pass setting as it was
                    // created.
                    if (iStabPass == 1) oPFVideoStabZone.SetSecondPass(false);
                    if (iStabPass == 2) oPFVideoStabZone.SetSecondPass(true);

                    oPFVideoStabZone.SetStabMode(StabilisationMode);
                    // The engine strength is the level minus one, so level 1 maps to enum value 0
                    // and level 3 to 2. There is no upper bound check.
                    oPFVideoStabZone.SetLopassStrength((HDX4MediaConverter2.EBEPFStabilisationStrength)(iStabilizeLevel - 1));
                    // Fixed stabiliser settings: 128 features, no motion drawing, resize on.
                    oPFVideoStabZone.SetFeatureCount(128);
                    oPFVideoStabZone.SetDrawMotion(false);
                    oPFVideoStabZone.SetResize(true);

                    // The temp path is the user's roaming application data folder, then a fixed
                    // subfolder, then the assembly title, then Logs, plus sStabID when it is not
                    // null. The same sStabID gives the same folder, which lets separate pass jobs
                    // find each other's data there.
                    string sStabPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // The executing assembly must carry an AssemblyTitleAttribute; otherwise Title
                    // is read from null and throws.
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
                    sStabPath = sStabPath + "\\Ralbevel Media\\" + titleAttribute.Title + "\\Logs";
                    if (sStabID != null) sStabPath = sStabPath + "\\" + sStabID;

                    System.IO.DirectoryInfo stabDir = new System.IO.DirectoryInfo(sStabPath);
                    try
                    {
                        // Directory creation errors are swallowed, so SetTempPath still receives
                        // the path even if it could not be created.
                        if (!stabDir.Exists) stabDir.Create();
                    }
                    catch
                    {
                    }

                    oPFVideoStabZone.SetTempPath(sStabPath);

                    oVideoChain.AddFilter(oPFVideoStabJob);
                }

                //Filter "Video Rotator"
                if (iAngle != 0 && iStabPass != 1)
                {
                    HDX4MediaConverter2.IHDX4MediaConverterFilter oPFVideoRotatorJob = null;

                    oProcessorManager.CreateFilter(VideoRotatorFilterType, out oPFVideoRotatorJob);

                    string strFilterRotatorName = null;
                    string strFilterRotatorDescription = null;
                    HDX4MediaConverter2.EBEProcessingFilterType fTypeRotator = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                    oPFVideoRotatorJob.GetDescription(out strFilterRotatorName, out strFilterRotatorDescription, out fTypeRotator);

                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones oPFVideoRotatorZones = null;

                    oPFVideoRotatorJob.GetSettingsZones(out oPFVideoRotatorZones);

                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings oPFVideoRotatorZoneBase = null;

                    oPFVideoRotatorZones.AddZone(0, 0, out oPFVideoRotatorZoneBase);

                    HDX4MediaConverter2.EBEProcessingFilterType oRotatorZoneType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                    oPFVideoRotatorZoneBase.GetID(out oRotatorZoneType);

                    HDX4MediaConverter2.IHDX4MCFVideoRotarorSettings oPFVideoRotatorZone = (HDX4MediaConverter2.IHDX4MCFVideoRotarorSettings)oPFVideoRotatorZoneBase;

                    // Only multiples of 90 between -270 and 270 pick a mode. Any other nonzero
                    // angle, such as 45 or 360, still adds the filter but never calls
                    // SetRotationMode.
                    if (iAngle == 90 || iAngle == -270) oPFVideoRotatorZone.SetRotationMode(RotationMode90, RotationPlacingMode);
                    if (iAngle == -90 || iAngle == 270) oPFVideoRotatorZone.SetRotationMode(RotationMode270, RotationPlacingMode);
                    if (iAngle == -180 || iAngle == 180) oPFVideoRotatorZone.SetRotationMode(RotationMode180, RotationPlacingMode);

                    oVideoChain.AddFilter(oPFVideoRotatorJob);
                }

                // The chain now holds the enhancer, then stabilisation if requested, then rotation
                // if requested, and is attached to video stream 0.
                oJob.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.EBEST_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBESEM_NONE, oVideoChain);

                //---------------------------------------------
                //---- Erste Pipeline für Audio    
                //---------------------------------------------
                if (iStabPass != 1)
                {
                    oJob.AddAudioStream(0, HDX4MediaConverter2.EBEStreamIDType.EBEST_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBESEM_NONE, null);
                }

                string strJob = null;

                oJob.Get(out strJob);

                // Queued as XML text; exceptions from AddJobXML propagate to the caller.
                oHDX4MediaConverter.AddJobXML(strJob);
            }

        }

        //---------------------------------------------------------------------
        // AddVideoDVD()
        //---------------------------------------------------------------------
        public void AddVideoDVD(string inputpath, int title, string outputpath, double start, double stop, int langIndex, int subpicIndex,
                                                     string filename, string fileextension, string profilestring, 
                                                    double cutstart, double cutstop, bool bEnhance, int iEnhanceLevel, bool bAutoColor,
                                                     int iAngle, int iStabilizeLevel, int iStabPass, string sStabID,
                                                    bool b2Dto3D, int i3DMode, bool b3DFlip, int i3DBrightness, int i3DDepth, int i3DFrames, bool b3DNoFlow)
        {
            // Output naming works as in AddVideoFile: the name is concatenated onto outputpath,
            // then " 1", " 2" and so on are added until the file does not exist.
            string outputstring = outputpath + filename + "." + fileextension;

             //check for existing file, then add number
            System.IO.FileInfo testfi = new System.IO.FileInfo(outputstring);
            int filecounter = 0;
            while (testfi.Exists == true)
            {
                filecounter++;
                outputstring = outputpath + filename + " " + filecounter + "." + fileextension;
                testfi = new System.IO.FileInfo(outputstring);
            }

            //cut part
            double cutstartsec = start;
            // For a DVD the default range is the caller's title range start..stop rather than
            // 0..-1. A valid cut (cutstop positive and after cutstart) replaces it completely.
            double cutstopsec = stop;
            if (cutstop > 0 && cutstop - cutstart > 0)
            {
                cutstartsec = cutstart;
                cutstopsec = cutstop;
            }


             // The same three-way choice as AddVideoFile, built on DVD jobs.
             if ((!bEnhance) && (!b2Dto3D))
            {
                HDX4MediaConverter2.CHDX4MediaConverterJobImpl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();

                oJob.SetProfile(profilestring);

                 // The DVD job takes output, DVD path, title number and the chosen range in
                 // seconds.
                 oJob.CreateDVDJob(outputstring, inputpath, title, cutstartsec, cutstopsec);

                oJob.AddVideoStream(0, 0);
               // A negative langIndex or subpicIndex leaves that stream out; zero or above selects
               // it in the simple job.
               if (langIndex >= 0) oJob.AddAudioStream(langIndex, 0);
               if (subpicIndex >= 0) oJob.AddSubpictureStream(subpicIndex, 0);

                 try
                    {
                        oHDX4MediaConverter.AddJob(oJob);
                    }

                    catch (Exception ex)
                    {
                        // AddJob failures are reported as an engine error with code 0 instead of
                        // being thrown.
                        OnHDX4MediaConverterError(0, ex.Message);
                    }
            }
            else if (b2Dto3D)
            {

                HDX4MediaConverter2.CHDX4MediaConverterJob2Impl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJob2ImplClass();

                // The XML-job DVD source is the DVD path plus title; profile, target and cut range
                // follow in the same order as for files.
                oJob.CreateDVDJob(inputpath, title);
                oJob.LoadProfile(profilestring);
                oJob.SetTargetFileName(outputstring);
                oJob.SelectPart(cutstartsec, cutstopsec);

                HDX4MediaConverter2.HDX4MediaConverterProcessorManager oProcessorManager = new
                    HDX4MediaConverter2.HDX4MediaConverterProcessorManagerClass();



                //---------------------------------------------
                //---- Erste Pipeline für Video    
                //---------------------------------------------
                HDX4MediaConverter2.IHDX4MediaConverterProcessorJob oVideoChain = null;

                oProcessorManager.CreateProcessor(HDX4MediaConverter2.EBEProcessingStreamType.EBEPST_VIDEO, out oVideoChain);

                //Filter "Video Enhancer"
                HDX4MediaConverter2.IHDX4MediaConverterFilter oPFVideoEnhancerJob = null;

                oProcessorManager.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBEPF_VIDEOENHANCER, out oPFVideoEnhancerJob);

                string strFilterName = null;
                string strFilterDescription = null;
                HDX4MediaConverter2.EBEProcessingFilterType fType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                oPFVideoEnhancerJob.GetDescription(out strFilterName, out strFilterDescription, out fType);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones oPFVideoEnhancerZones = null;

                oPFVideoEnhancerJob.GetSettingsZones(out oPFVideoEnhancerZones);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings oPFVideoEnhancerZoneBase = null;

                oPFVideoEnhancerZones.AddZone(0, 0, out oPFVideoEnhancerZoneBase);

                HDX4MediaConverter2.EBEProcessingFilterType oEnhancerZoneType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                oPFVideoEnhancerZoneBase.GetID(out oEnhancerZoneType);

                HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings oPFVideoEnhancerZone = (HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings)oPFVideoEnhancerZoneBase;

                // Neutral enhancer, as in the file 3D path: bEnhance and its levels have no effect
                // when b2Dto3D is set.
                oPFVideoEnhancerZone.SetAutoColorBalance(false);
                oPFVideoEnhancerZone.SetEnhancementStrength(0);

                oVideoChain.AddFilter(oPFVideoEnhancerJob);

                //Filter "Video 3D"
                HDX4MediaConverter2.IHDX4MediaConverterFilter oPFVideo3DJob = null;

                oProcessorManager.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBEPF_VIDEO3D, out oPFVideo3DJob);

                string strFilter3DName = null;
                string strFilter3DDescription = null;
                HDX4MediaConverter2.EBEProcessingFilterType fType3D = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                oPFVideo3DJob.GetDescription(out strFilter3DName, out strFilter3DDescription, out fType3D);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones oPFVideo3DZones = null;

                oPFVideo3DJob.GetSettingsZones(out oPFVideo3DZones);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings oPFVideo3DZoneBase = null;

                oPFVideo3DZones.AddZone(0, 0, out oPFVideo3DZoneBase);

                HDX4MediaConverter2.EBEProcessingFilterType o3DZoneType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                oPFVideo3DZoneBase.GetID(out o3DZoneType);

                HDX4MediaConverter2.IHDX4MCFVideo3DSettings oPFVideo3DZone = (HDX4MediaConverter2.IHDX4MCFVideo3DSettings)oPFVideo3DZoneBase;

                oPFVideo3DZone.Set3DMode((HDX4MediaConverter2.EBEPF3DMode)i3DMode);
                oPFVideo3DZone.SetFlip(b3DFlip);
                oPFVideo3DZone.SetBrightness(i3DBrightness);

                oPFVideo3DZone.SetDepthEffect(i3DDepth);
                oPFVideo3DZone.SetFrameOffset(i3DFrames);
                // Same feature count rule as the file 3D path: 64 unless flow is off, more than
                // one frame offset, or depth outside -10..10.
                oPFVideo3DZone.SetFeatureCount(64);

                if (b3DNoFlow) oPFVideo3DZone.SetFeatureCount(0);

                if (i3DFrames > 1) oPFVideo3DZone.SetFeatureCount(0);

                if (i3DDepth < -10) oPFVideo3DZone.SetFeatureCount(0);
                if (i3DDepth > 10) oPFVideo3DZone.SetFeatureCount(0);

                oVideoChain.AddFilter(oPFVideo3DJob);


                // Video stream 0 is chosen by index, but audio and subpicture below are chosen by
                // language ID with the same langIndex and subpicIndex values.
                oJob.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.EBEST_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBESEM_NONE, oVideoChain);


                //---------------------------------------------
                //---- Erste Pipeline für Audio    
                //---------------------------------------------
                if (langIndex >= 0) oJob.AddAudioStream((uint)langIndex, HDX4MediaConverter2.EBEStreamIDType.EBEST_LANGUAGE_ID, HDX4MediaConverter2.EBEStreamEditingMode.EBESEM_NONE, null);
                // The uint casts are reached only after the >= 0 checks, so negative indices never
                // wrap.
                if (subpicIndex >= 0) oJob.AddSubpictureStream((uint)subpicIndex, HDX4MediaConverter2.EBEStreamIDType.EBEST_LANGUAGE_ID, HDX4MediaConverter2.EBEStreamEditingMode.EBESEM_NONE, null);

                string strJob = null;

                oJob.Get(out strJob);

                // Exceptions from AddJobXML reach the caller.
                oHDX4MediaConverter.AddJobXML(strJob);
            }
            else
            {
                // DVD enhance path; like the file version, bEnhance is always true here.
                HDX4MediaConverter2.CHDX4MediaConverterJob2Impl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJob2ImplClass();

                oJob.CreateDVDJob(inputpath, title);
                oJob.LoadProfile(profilestring);
                oJob.SetTargetFileName(outputstring);
                oJob.SelectPart(cutstartsec, cutstopsec);

                HDX4MediaConverter2.HDX4MediaConverterProcessorManager oProcessorManager = new
                    HDX4MediaConverter2.HDX4MediaConverterProcessorManagerClass();

                //---------------------------------------------
                //---- Erste Pipeline für Video    
                //---------------------------------------------
                HDX4MediaConverter2.IHDX4MediaConverterProcessorJob oVideoChain = null;

                oProcessorManager.CreateProcessor(HDX4MediaConverter2.EBEProcessingStreamType.EBEPST_VIDEO, out oVideoChain);

                //Filter "Video Enhancer"
                HDX4MediaConverter2.IHDX4MediaConverterFilter oPFVideoEnhancerJob = null;

                oProcessorManager.CreateFilter(HDX4MediaConverter2.EBEProcessingFilterType.EBEPF_VIDEOENHANCER, out oPFVideoEnhancerJob);

                string strFilterName = null;
                string strFilterDescription = null;
                HDX4MediaConverter2.EBEProcessingFilterType fType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                oPFVideoEnhancerJob.GetDescription(out strFilterName, out strFilterDescription, out fType);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones oPFVideoEnhancerZones = null;

                oPFVideoEnhancerJob.GetSettingsZones(out oPFVideoEnhancerZones);

                HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings oPFVideoEnhancerZoneBase = null;

                oPFVideoEnhancerZones.AddZone(0, 0, out oPFVideoEnhancerZoneBase);

                HDX4MediaConverter2.EBEProcessingFilterType oEnhancerZoneType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                oPFVideoEnhancerZoneBase.GetID(out oEnhancerZoneType);

                HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings oPFVideoEnhancerZone = (HDX4MediaConverter2.IHDX4MCFVideoEnhancerSettings)oPFVideoEnhancerZoneBase;

                oPFVideoEnhancerZone.SetAutoColorBalance(bAutoColor);
                // Overwritten by the if/else below, which leaves full enhancement only when
                // iStabPass is not 1.
                oPFVideoEnhancerZone.SetEnhancementStrength((uint)iEnhanceLevel);

                if (bEnhance && iStabPass != 1)
                {
                    oPFVideoEnhancerZone.SetAutoColorBalance(bAutoColor);
                    oPFVideoEnhancerZone.SetEnhancementStrength((uint)iEnhanceLevel);
                }
                else
                {
                    oPFVideoEnhancerZone.SetAutoColorBalance(false);
                    oPFVideoEnhancerZone.SetEnhancementStrength(0);
                }

                oVideoChain.AddFilter(oPFVideoEnhancerJob);

                //Filter "Video Stabilisation"
                if (iStabilizeLevel > 0)
                {
                    HDX4MediaConverter2.IHDX4MediaConverterFilter oPFVideoStabJob = null;

                    oProcessorManager.CreateFilter(VideoStabilisationFilterType, out oPFVideoStabJob);

                    string strFilterStabName = null;
                    string strFilterStabDescription = null;
                    HDX4MediaConverter2.EBEProcessingFilterType fTypeStab = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                    oPFVideoStabJob.GetDescription(out strFilterStabName, out strFilterStabDescription, out fTypeStab);

                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones oPFVideoStabZones = null;

                    oPFVideoStabJob.GetSettingsZones(out oPFVideoStabZones);

                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings oPFVideoStabZoneBase = null;

                    oPFVideoStabZones.AddZone(0, 0, out oPFVideoStabZoneBase);

                    HDX4MediaConverter2.EBEProcessingFilterType oStabZoneType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                    oPFVideoStabZoneBase.GetID(out oStabZoneType);

                    HDX4MediaConverter2.IHDX4MCFVideoStabilisationSettings oPFVideoStabZone = (HDX4MediaConverter2.IHDX4MCFVideoStabilisationSettings)oPFVideoStabZoneBase;

                    // Only pass values 1 and 2 change the second-pass setting.
                    if (iStabPass == 1) oPFVideoStabZone.SetSecondPass(false);
                    if (iStabPass == 2) oPFVideoStabZone.SetSecondPass(true);

                    oPFVideoStabZone.SetStabMode(StabilisationMode);
                    oPFVideoStabZone.SetLopassStrength((HDX4MediaConverter2.EBEPFStabilisationStrength)(iStabilizeLevel - 1));
                    oPFVideoStabZone.SetFeatureCount(128);
                    oPFVideoStabZone.SetDrawMotion(false);
                    oPFVideoStabZone.SetResize(true);

                    string sStabPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
                    // The Logs folder, plus the optional sStabID subfolder, is shared with
                    // AddVideoFile, so file and DVD jobs given the same sStabID use the same temp
                    // path.
                    sStabPath = sStabPath + "\\Ralbevel Media\\" + titleAttribute.Title + "\\Logs";
                    if (sStabID != null) sStabPath = sStabPath + "\\" + sStabID;

                    System.IO.DirectoryInfo stabDir = new System.IO.DirectoryInfo(sStabPath);
                    try
                    {
                        // Any failure to create the folder is ignored.
                        if (!stabDir.Exists) stabDir.Create();
                    }
                    catch
                    {
                    }

                    oPFVideoStabZone.SetTempPath(sStabPath);

                    oVideoChain.AddFilter(oPFVideoStabJob);
                }

                //Filter "Video Rotator"
                if (iAngle != 0 && iStabPass != 1)
                {
                    HDX4MediaConverter2.IHDX4MediaConverterFilter oPFVideoRotatorJob = null;

                    oProcessorManager.CreateFilter(VideoRotatorFilterType, out oPFVideoRotatorJob);

                    string strFilterRotatorName = null;
                    string strFilterRotatorDescription = null;
                    HDX4MediaConverter2.EBEProcessingFilterType fTypeRotator = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                    oPFVideoRotatorJob.GetDescription(out strFilterRotatorName, out strFilterRotatorDescription, out fTypeRotator);

                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettingsZones oPFVideoRotatorZones = null;

                    oPFVideoRotatorJob.GetSettingsZones(out oPFVideoRotatorZones);

                    HDX4MediaConverter2.IHDX4MediaConverterFiltersSettings oPFVideoRotatorZoneBase = null;

                    oPFVideoRotatorZones.AddZone(0, 0, out oPFVideoRotatorZoneBase);

                    HDX4MediaConverter2.EBEProcessingFilterType oRotatorZoneType = unchecked((HDX4MediaConverter2.EBEProcessingFilterType)(-1));

                    oPFVideoRotatorZoneBase.GetID(out oRotatorZoneType);

                    HDX4MediaConverter2.IHDX4MCFVideoRotarorSettings oPFVideoRotatorZone = (HDX4MediaConverter2.IHDX4MCFVideoRotarorSettings)oPFVideoRotatorZoneBase;

                    if (iAngle == 90 || iAngle == -270) oPFVideoRotatorZone.SetRotationMode(RotationMode90, RotationPlacingMode);
                    if (iAngle == -90 || iAngle == 270) oPFVideoRotatorZone.SetRotationMode(RotationMode270, RotationPlacingMode);
                    if (iAngle == -180 || iAngle == 180) oPFVideoRotatorZone.SetRotationMode(RotationMode180, RotationPlacingMode);

                    oVideoChain.AddFilter(oPFVideoRotatorJob);
                }

                // The DVD chain is attached to video stream 0 by index.
                oJob.AddVideoStream(0, HDX4MediaConverter2.EBEStreamIDType.EBEST_INDEX, HDX4MediaConverter2.EBEStreamEditingMode.EBESEM_NONE, oVideoChain);

                //---------------------------------------------
                //---- Erste Pipeline für Audio    
                //---------------------------------------------
                if (iStabPass != 1)
                {
                    if (langIndex >= 0) oJob.AddAudioStream((uint)langIndex, HDX4MediaConverter2.EBEStreamIDType.EBEST_LANGUAGE_ID, HDX4MediaConverter2.EBEStreamEditingMode.EBESEM_NONE, null);
                    if (subpicIndex >= 0) oJob.AddSubpictureStream((uint)subpicIndex, HDX4MediaConverter2.EBEStreamIDType.EBEST_LANGUAGE_ID, HDX4MediaConverter2.EBEStreamEditingMode.EBESEM_NONE, null);
                }

                string strJob = null;

                oJob.Get(out strJob);

                // Serialised and queued as XML; exceptions propagate to the caller.
                oHDX4MediaConverter.AddJobXML(strJob);
            }
        }


        //---------------------------------------------------------------------
        // AddAudioFile()
        //---------------------------------------------------------------------
        public void AddAudioFile(string inputfile, string filename, string outputpath, string fileextension, string profilestring,
                                                    string metatitle, string metaartist, string metaalbum, string metacomment)
        {
             // Output naming follows the same numbered scheme as the video methods.
             string outputstring = outputpath + filename + "." + fileextension ;
           

            //check for existing file, then add number
            System.IO.FileInfo testfi = new System.IO.FileInfo(outputstring);
            int filecounter = 0;
            while (testfi.Exists == true)
            {
                filecounter++;
                outputstring = outputpath + filename + " " + filecounter + "." + fileextension;
                testfi = new System.IO.FileInfo(outputstring);
            }

            // Audio jobs always use the simple job API and AddJob; there is no filter chain.
            HDX4MediaConverter2.CHDX4MediaConverterJobImpl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();

            oJob.SetProfile(profilestring);


                // FileInfo.Extension includes the dot, e.g. ".cda". The Contains check is
                // case-sensitive, so ".CDA" falls to the file-job branch.
                System.IO.FileInfo fi = new System.IO.FileInfo(inputfile);
                String ext = fi.Extension;

                if (ext.Contains("cda"))
                {
                    //Kick drive letter off and get only Track number

                    String sSplit = inputfile;
                    // The track number is the text between the last "Track" and the last dot.
                    // "D:\\Track05.cda" becomes "05.cda", then "05", then 5. If "Track" is absent,
                    // LastIndexOf gives -1, so the first four characters are removed instead.
                    sSplit = sSplit.Remove(0, sSplit.LastIndexOf("Track") + 5);
                    sSplit = sSplit.Remove(sSplit.LastIndexOf("."));
                    // A non-numeric remainder makes Convert.ToInt32 throw FormatException; this is
                    // outside the try block, so it reaches the caller and no job is queued.
                    Int32 trackNumber = System.Convert.ToInt32(sSplit, 10);

                    if (fileextension.Contains("m4r"))
                    {
                        // Track numbers are 1-based in the name and 0-based for the engine:
                        // Track05 is passed as 4. An m4r target limits the range to 0..30 seconds.
                        oJob.CreateAudioCDJob(outputstring, inputfile, trackNumber - 1, 0, 30);
                    }
                    else
                    {
                        // Other targets pass 0..-1, the same default range the video file path
                        // uses when no cut is given.
                        oJob.CreateAudioCDJob(outputstring, inputfile, trackNumber - 1, 0, -1);
                    }
                   
                }

                else
                {
                    if (fileextension.Contains("m4r")) 
                    {
                        // m4r targets take only the first 30 seconds of an ordinary file as well.
                        oJob.CreateFileJob(outputstring, inputfile, 0, 30);
                    }
                    else
                    {
                        oJob.CreateFileJob(outputstring, inputfile, 0, -1);
                    }
                    
                }


                // Only audio stream 0 is selected; no video stream is added.
                oJob.AddAudioStream(0,0);


                   try
                    {
                       oHDX4MediaConverter.AddJob(oJob);
                    }

                    catch (Exception ex)
                    {
                        // Queue failures become an error event with code 0.
                        OnHDX4MediaConverterError(0, ex.Message);
                    }


        }

        //---------------------------------------------------------------------
        // AddAudioDVD()
        //---------------------------------------------------------------------
        public void AddAudioDVD(string inputpath, int title, string outputpath, double start, double stop, int langIndex, int subpicIndex,
                                                     string filename, string fileextension, string profilestring, double cutstart, double cutstop)
        {
            // Output naming is the same numbered scheme.
            string outputstring = outputpath + filename + "." + fileextension ;

            //check for existing file, then add number
            System.IO.FileInfo testfi = new System.IO.FileInfo(outputstring);
            int filecounter = 0;
            while (testfi.Exists == true)
            {
                filecounter++;
                outputstring = outputpath + filename + " " + filecounter + "." + fileextension;
                testfi = new System.IO.FileInfo(outputstring);
            }

             HDX4MediaConverter2.CHDX4MediaConverterJobImpl oJob = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();

            oJob.SetProfile(profilestring);

            //cut part
            double cutstartsec = start;
            // As in AddVideoDVD, the title range is the default and a valid cut replaces it.
            double cutstopsec = stop;
            if (cutstop > 0 && cutstop - cutstart > 0)
            {
                cutstartsec = cutstart;
                cutstopsec = cutstop;
            }

            if (fileextension.Contains("m4r")) 
            {
                // For m4r the range is capped at 30 seconds from its start: 100..200 becomes
                // 100..130, while 100..120 stays as is.
                if (cutstopsec - cutstartsec > 30) cutstopsec = cutstartsec + 30;
            }

           // CreateDVDJob comes after SetProfile and the range calculation, and before stream
           // selection.
           oJob.CreateDVDJob(outputstring, inputpath, title, cutstartsec, cutstopsec);

            // Only audio and subpicture streams are added, each only for a non-negative index;
            // with both negative the job has no selected streams.
            if (langIndex >= 0) oJob.AddAudioStream(langIndex, 0);
            if (subpicIndex >= 0) oJob.AddSubpictureStream(subpicIndex, 0);


            try
                    {
                        oHDX4MediaConverter.AddJob(oJob);
                    }

                    catch (Exception ex)
                    {
                        // Reported the same way as the other AddJob failures.
                        OnHDX4MediaConverterError(0, ex.Message);
                    }


        }


        //---------------------------------------------------------------------
        // Run()
        //---------------------------------------------------------------------
        public void Run()
        {
            // Both flags are cleared before EncRun, so errors and aborts from earlier runs do not
            // carry over.
            bAbortConvert = false;

            bErrorConvert = false;

            try
            {
                // Runs every job queued since the last run through the engine.
                oHDX4MediaConverter.EncRun();
            }

            catch (Exception ex)
            {
                // A start failure raises the error event (setting bErrorConvert) and then a stop
                // event with code 0, so subscribers waiting for a stop still get one.
                OnHDX4MediaConverterError(0, ex.Message);
                OnHDX4MediaConverterStop(0);
            }


        }

        //---------------------------------------------------------------------
        // Abort()
        //---------------------------------------------------------------------
        public void Abort()
        {
            // The flag is set before EncStop, so it is already true if EncStop raises a stop
            // event.
            bAbortConvert = true;
            
            try
            {
                // Errors from EncStop are swallowed, so Abort never throws from the engine.
                oHDX4MediaConverter.EncStop();
            }
            catch
            {
            }
        }


        //---------------------------------------------------------------------
        // OnMediaConverterStart() - Event
        //---------------------------------------------------------------------
        public event MediaConverterStartEventHandler OnMediaConverterStart
        {
            // Lock-free subscribe: read the current list, build a combined list, and publish it
            // with CompareExchange only if the field still holds the list that was read. If
            // another thread changed it first, the loop retries with the newer list, so no
            // concurrent subscription is lost.
            add
            {
                MediaConverterStartEventHandler oldStartHandler;
                MediaConverterStartEventHandler currentStartHandler = OnMediaConverterStartEvent;
                do
                {
                    oldStartHandler = currentStartHandler;
                    MediaConverterStartEventHandler updatedStartHandler = (MediaConverterStartEventHandler)System.Delegate.Combine(oldStartHandler, value);
                    // CompareExchange returns the value it found; equality with oldStartHandler
                    // means this thread's update was the one stored.
                    currentStartHandler = System.Threading.Interlocked.CompareExchange<MediaConverterStartEventHandler>(ref OnMediaConverterStartEvent, updatedStartHandler, oldStartHandler);
                } while (currentStartHandler != oldStartHandler);
            }
            // Unsubscribe uses the same retry loop with Delegate.Remove; removing a handler that
            // is not subscribed leaves the list unchanged, and removing the last one leaves null.
            remove
            {
                MediaConverterStartEventHandler oldStartHandler;
                MediaConverterStartEventHandler currentStartHandler = OnMediaConverterStartEvent;
                do
                {
                    oldStartHandler = currentStartHandler;
                    MediaConverterStartEventHandler updatedStartHandler = (MediaConverterStartEventHandler)System.Delegate.Remove(oldStartHandler, value);
                    currentStartHandler = System.Threading.Interlocked.CompareExchange<MediaConverterStartEventHandler>(ref OnMediaConverterStartEvent, updatedStartHandler, oldStartHandler);
                } while (currentStartHandler != oldStartHandler);
            }
        }
 
        //---------------------------------------------------------------------
        // OnMediaConverterStop() - Event
        //---------------------------------------------------------------------
        public event MediaConverterStopEventHandler OnMediaConverterStop
        {
            // Same compare-and-swap subscription as OnMediaConverterStart, applied to the stop
            // delegate.
            add
            {
                MediaConverterStopEventHandler oldStopHandler;
                MediaConverterStopEventHandler currentStopHandler = OnMediaConverterStopEvent;
                do
                {
                    oldStopHandler = currentStopHandler;
                    MediaConverterStopEventHandler updatedStopHandler = (MediaConverterStopEventHandler)System.Delegate.Combine(oldStopHandler, value);
                    currentStopHandler = System.Threading.Interlocked.CompareExchange<MediaConverterStopEventHandler>(ref OnMediaConverterStopEvent, updatedStopHandler, oldStopHandler);
                } while (currentStopHandler != oldStopHandler);
            }
            // Same retrying removal as for the start event.
            remove
            {
                MediaConverterStopEventHandler oldStopHandler;
                MediaConverterStopEventHandler currentStopHandler = OnMediaConverterStopEvent;
                do
                {
                    oldStopHandler = currentStopHandler;
                    MediaConverterStopEventHandler updatedStopHandler = (MediaConverterStopEventHandler)System.Delegate.Remove(oldStopHandler, value);
                    currentStopHandler = System.Threading.Interlocked.CompareExchange<MediaConverterStopEventHandler>(ref OnMediaConverterStopEvent, updatedStopHandler, oldStopHandler);
                } while (currentStopHandler != oldStopHandler);
            }
        }

        //---------------------------------------------------------------------
        // OnMediaConverterProgress() - Event
        //---------------------------------------------------------------------
        public event MediaConverterProgressEventHandler OnMediaConverterProgress
        {
            // Progress subscribers are added with the same compare-and-swap loop.
            add
            {
                MediaConverterProgressEventHandler oldProgressHandler;
                MediaConverterProgressEventHandler currentProgressHandler = OnMediaConverterProgressEvent;
                do
                {
                    oldProgressHandler = currentProgressHandler;
                    MediaConverterProgressEventHandler updatedProgressHandler = (MediaConverterProgressEventHandler)System.Delegate.Combine(oldProgressHandler, value);
                    currentProgressHandler = System.Threading.Interlocked.CompareExchange<MediaConverterProgressEventHandler>(ref OnMediaConverterProgressEvent, updatedProgressHandler, oldProgressHandler);
                } while (currentProgressHandler != oldProgressHandler);
            }
            // Progress subscribers are removed with the same loop.
            remove
            {
                MediaConverterProgressEventHandler oldProgressHandler;
                MediaConverterProgressEventHandler currentProgressHandler = OnMediaConverterProgressEvent;
                do
                {
                    oldProgressHandler = currentProgressHandler;
                    MediaConverterProgressEventHandler updatedProgressHandler = (MediaConverterProgressEventHandler)System.Delegate.Remove(oldProgressHandler, value);
                    currentProgressHandler = System.Threading.Interlocked.CompareExchange<MediaConverterProgressEventHandler>(ref OnMediaConverterProgressEvent, updatedProgressHandler, oldProgressHandler);
                } while (currentProgressHandler != oldProgressHandler);
            }
        }

        //---------------------------------------------------------------------
        // OnMediaConverterError() - Event
        //---------------------------------------------------------------------
         public event MediaConverterErrorEventHandler OnMediaConverterError
        {
            // Error subscribers are added with the same compare-and-swap loop.
            add
            {
                MediaConverterErrorEventHandler oldErrorHandler;
                MediaConverterErrorEventHandler currentErrorHandler = OnMediaConverterErrorEvent;
                do
                {
                    oldErrorHandler = currentErrorHandler;
                    MediaConverterErrorEventHandler updatedErrorHandler = (MediaConverterErrorEventHandler)System.Delegate.Combine(oldErrorHandler, value);
                    currentErrorHandler = System.Threading.Interlocked.CompareExchange<MediaConverterErrorEventHandler>(ref OnMediaConverterErrorEvent, updatedErrorHandler, oldErrorHandler);
                } while (currentErrorHandler != oldErrorHandler);
            }
            // Error subscribers are removed with the same loop.
            remove
            {
                MediaConverterErrorEventHandler oldErrorHandler;
                MediaConverterErrorEventHandler currentErrorHandler = OnMediaConverterErrorEvent;
                do
                {
                    oldErrorHandler = currentErrorHandler;
                    MediaConverterErrorEventHandler updatedErrorHandler = (MediaConverterErrorEventHandler)System.Delegate.Remove(oldErrorHandler, value);
                    currentErrorHandler = System.Threading.Interlocked.CompareExchange<MediaConverterErrorEventHandler>(ref OnMediaConverterErrorEvent, updatedErrorHandler, oldErrorHandler);
                } while (currentErrorHandler != oldErrorHandler);
            }
        }
    
        //---------------------------------------------------------------------
        // Events
        //---------------------------------------------------------------------
        private void OnHDX4MediaConverterStart()
        {
           
            // Wired to the engine's OnStart. The args carry no data; they only signal that
            // processing began.
            MediaConverterStartEventArgs args = new MediaConverterStartEventArgs();

           
            // The null check skips raising when nobody is subscribed.
            if (OnMediaConverterStartEvent != null)
                OnMediaConverterStartEvent(this, args);
        }

        /// <summary>
        /// Wired to the engine's OnStop and also called by Run with 0 after a failed start; hrCode
        /// is passed through into the args unchanged.
        /// </summary>
        private void OnHDX4MediaConverterStop(int hrCode)
        {
            MediaConverterStopEventArgs args = new MediaConverterStopEventArgs(hrCode);

            if (OnMediaConverterStopEvent != null)
                OnMediaConverterStopEvent(this, args);
        }

        /// <summary>
        /// Wired to the engine's OnProgress. All thirteen values are copied into the args in the
        /// same order, with no scaling or checks.
        /// </summary>
        private void OnHDX4MediaConverterProgress(
            int lJobsProgress, int lJobProgress, int lSegmentProgress, // Progress indicators.
            int lJobNumber, int lJobsCount,                           // Number of current job and jobs count.
            long llDestFileSize,                                // Destination file size.
            long llFullDestSize,                                // Approximate destination file size, when conversion completed.
            String bstrcDestFileName,             // Destination file title.
            String bstrSourceFileName,     // Source file title.
            int bIsMediaFile,                                  // Source is media file.
            int bIsDVD, int lPassIndex, int lTotalPassNumber)
        {
            MediaConverterProgressEventArgs args = new MediaConverterProgressEventArgs(lJobsProgress, lJobProgress, lSegmentProgress,
            lJobNumber, lJobsCount, llDestFileSize, llFullDestSize, bstrcDestFileName, bstrSourceFileName, bIsMediaFile, bIsDVD, lPassIndex, lTotalPassNumber);

            if (OnMediaConverterProgressEvent != null)
                OnMediaConverterProgressEvent(this, args);

        }
        
        /// <summary>
        /// Wired to the engine's OnError and also called with code 0 and an exception message by
        /// the queueing methods and Run.
        /// </summary>
        private void OnHDX4MediaConverterError(int hrCode, string strDescription)
        {


            // The flag is set before subscribers are called, so a handler that reads bErrorConvert
            // already sees true.
            bErrorConvert = true;

            MediaConverterErrorEventArgs args = new MediaConverterErrorEventArgs(hrCode, strDescription);

            if (OnMediaConverterErrorEvent != null)
                OnMediaConverterErrorEvent(this, args);
        }
    }
}
