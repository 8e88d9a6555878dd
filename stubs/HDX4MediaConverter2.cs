// STAND-IN for HDX4MediaConverter2, the type library of the vendor's media conversion engine
// (a COM server), which cannot be had here. The engine is not rebuilt: this file holds only the
// interfaces, enums, delegates and creatable classes that BatchEncoder.cs and MediaConverter.cs
// use. The classes created with new hand their settings to nothing; members with out parameters
// hand back plain stand-in objects. The GUIDs are of this stand-in's own making.
using System;
using System.Runtime.InteropServices;

namespace HDX4MediaConverter2
{
    #region Delegates of the engine's events
    public delegate void OnStartEventHandler();
    public delegate void OnStopEventHandler(int hrCode);
    public delegate void OnProgressEventHandler(int lJobsProgress, int lJobProgress, int lSegmentProgress, int lJobNumber, int lJobsCount,
                                                long llDestFileSize, long llFullDestSize, string bstrcDestFileName, string bstrSourceFileName,
                                                int bIsMediaFile, int bIsDVD, int lPassIndex, int lTotalPassNumber);
    public delegate void OnErrorEventHandler(int hrCode, string strDescription);
    #endregion

    #region Enums
    // Only the named values the callers use; the other values reach the engine as raw casts.
    public enum EBEProcessingFilterType
    {
        EBEPF_VIDEOENHANCER,
        EBEPF_VIDEO3D
    }

    public enum EBEProcessingStreamType
    {
        EBEPST_VIDEO
    }

    public enum EBEStreamIDType
    {
        EBEST_INDEX,
        EBEST_LANGUAGE_ID
    }

    public enum EBEStreamEditingMode
    {
        EBESEM_NONE
    }

    public enum EBEPFStabilisationMode
    {
    }

    public enum EBEPFStabilisationStrength
    {
    }

    public enum EBEPFRotationMode
    {
    }

    public enum EBEPFRotationPlacingMode
    {
    }

    public enum EBEPF3DMode
    {
    }
    #endregion

    #region Converter engine
    /// <summary>
    /// The engine. Its type id is the interface id asked for when the engine is created.
    /// </summary>
    [Guid("AB462120-488C-448F-B021-212FF2BC1090")]
    public interface CHDX4MediaConverterImpl
    {
        void AddJob(CHDX4MediaConverterJobImpl job);
        void AddJobXML(string jobXml);
        void EncRun();
        void EncStop();

        event OnStartEventHandler OnStart;
        event OnStopEventHandler OnStop;
        event OnProgressEventHandler OnProgress;
        event OnErrorEventHandler OnError;
    }

    /// <summary>
    /// The creatable engine class. The program uses only its GUID, as the class id for COM
    /// activation; this stand-in is never activated and never raises an event.
    /// </summary>
    [Guid("234CCDE6-1FC4-47AD-B815-DB0899042C3D")]
    public class CHDX4MediaConverterImplClass : CHDX4MediaConverterImpl
    {
        public void AddJob(CHDX4MediaConverterJobImpl job)
        {
        }

        public void AddJobXML(string jobXml)
        {
        }

        public void EncRun()
        {
        }

        public void EncStop()
        {
        }

        public event OnStartEventHandler OnStart
        {
            add { }
            remove { }
        }

        public event OnStopEventHandler OnStop
        {
            add { }
            remove { }
        }

        public event OnProgressEventHandler OnProgress
        {
            add { }
            remove { }
        }

        public event OnErrorEventHandler OnError
        {
            add { }
            remove { }
        }
    }
    #endregion

    #region Jobs
    public interface CHDX4MediaConverterJobImpl
    {
        void SetProfile(string profileXml);
        void CreateFileJob(string outputFile, string inputFile, double cutInSec, double cutOutSec);
        void CreateAudioCDJob(string outputFile, string inputFile, int trackIndex, double cutInSec, double cutOutSec);
        void CreateDVDJob(string outputFile, string inputPath, int title, double cutInSec, double cutOutSec);
        void ClearMetaInfo();
        void AddMetaInfo(string key, string value);
        void AddVideoStream(int stream, int second);
        void AddAudioStream(int stream, int second);
        void AddSubpictureStream(int stream, int second);
    }

    public class CHDX4MediaConverterJobImplClass : CHDX4MediaConverterJobImpl
    {
        public void SetProfile(string profileXml)
        {
        }

        public void CreateFileJob(string outputFile, string inputFile, double cutInSec, double cutOutSec)
        {
        }

        public void CreateAudioCDJob(string outputFile, string inputFile, int trackIndex, double cutInSec, double cutOutSec)
        {
        }

        public void CreateDVDJob(string outputFile, string inputPath, int title, double cutInSec, double cutOutSec)
        {
        }

        public void ClearMetaInfo()
        {
        }

        public void AddMetaInfo(string key, string value)
        {
        }

        public void AddVideoStream(int stream, int second)
        {
        }

        public void AddAudioStream(int stream, int second)
        {
        }

        public void AddSubpictureStream(int stream, int second)
        {
        }
    }

    public interface CHDX4MediaConverterJob2Impl
    {
        void CreateFileJob(string inputFile);
        void CreateDVDJob(string inputPath, int title);
        void LoadProfile(string profileXml);
        void SetTargetFileName(string outputFile);
        void SelectPart(double startSec, double stopSec);
        void AddVideoStream(uint id, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor);
        void AddAudioStream(uint id, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor);
        void AddSubpictureStream(uint id, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor);
        void Get(out string jobXml);
    }

    public class CHDX4MediaConverterJob2ImplClass : CHDX4MediaConverterJob2Impl
    {
        public void CreateFileJob(string inputFile)
        {
        }

        public void CreateDVDJob(string inputPath, int title)
        {
        }

        public void LoadProfile(string profileXml)
        {
        }

        public void SetTargetFileName(string outputFile)
        {
        }

        public void SelectPart(double startSec, double stopSec)
        {
        }

        public void AddVideoStream(uint id, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor)
        {
        }

        public void AddAudioStream(uint id, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor)
        {
        }

        public void AddSubpictureStream(uint id, EBEStreamIDType idType, EBEStreamEditingMode mode, IHDX4MediaConverterProcessorJob processor)
        {
        }

        // The stand-in keeps no job, so it hands back an empty job text.
        public void Get(out string jobXml)
        {
            jobXml = String.Empty;
        }
    }
    #endregion

    #region Processing chain and filters
    public interface HDX4MediaConverterProcessorManager
    {
        void CreateProcessor(EBEProcessingStreamType type, out IHDX4MediaConverterProcessorJob processor);
        void CreateFilter(EBEProcessingFilterType type, out IHDX4MediaConverterFilter filter);
    }

    public class HDX4MediaConverterProcessorManagerClass : HDX4MediaConverterProcessorManager
    {
        public void CreateProcessor(EBEProcessingStreamType type, out IHDX4MediaConverterProcessorJob processor)
        {
            processor = new HDX4MediaConverterProcessorJobStandIn();
        }

        public void CreateFilter(EBEProcessingFilterType type, out IHDX4MediaConverterFilter filter)
        {
            filter = new HDX4MediaConverterFilterStandIn(type);
        }
    }

    public interface IHDX4MediaConverterProcessorJob
    {
        void AddFilter(IHDX4MediaConverterFilter filter);
    }

    public interface IHDX4MediaConverterFilter
    {
        void GetDescription(out string name, out string description, out EBEProcessingFilterType type);
        void GetSettingsZones(out IHDX4MediaConverterFiltersSettingsZones zones);
    }

    public interface IHDX4MediaConverterFiltersSettingsZones
    {
        void AddZone(int start, int stop, out IHDX4MediaConverterFiltersSettings zone);
    }

    public interface IHDX4MediaConverterFiltersSettings
    {
        void GetID(out EBEProcessingFilterType id);
    }

    public interface IHDX4MCFVideoEnhancerSettings
    {
        void SetAutoColorBalance(bool on);
        void SetEnhancementStrength(uint strength);
    }

    public interface IHDX4MCFVideo3DSettings
    {
        void Set3DMode(EBEPF3DMode mode);
        void SetFlip(bool flip);
        void SetBrightness(int value);
        void SetDepthEffect(int value);
        void SetFrameOffset(int value);
        void SetFeatureCount(int count);
    }

    public interface IHDX4MCFVideoStabilisationSettings
    {
        void SetSecondPass(bool on);
        void SetStabMode(EBEPFStabilisationMode mode);
        void SetLopassStrength(EBEPFStabilisationStrength strength);
        void SetFeatureCount(int count);
        void SetDrawMotion(bool on);
        void SetResize(bool on);
        void SetTempPath(string path);
    }

    // "Rotaror" (sic) is the name the callers use.
    public interface IHDX4MCFVideoRotarorSettings
    {
        void SetRotationMode(EBEPFRotationMode mode, EBEPFRotationPlacingMode placing);
    }

    /// <summary>
    /// Stand-in processing chain: takes filters and keeps nothing.
    /// </summary>
    internal class HDX4MediaConverterProcessorJobStandIn : IHDX4MediaConverterProcessorJob
    {
        public void AddFilter(IHDX4MediaConverterFilter filter)
        {
        }
    }

    /// <summary>
    /// Stand-in filter. One object serves as the filter, its settings zones and its zone settings,
    /// so the callers' casts to the settings interfaces succeed. It keeps only the filter type it
    /// was created for and hands that back; the settings go nowhere.
    /// </summary>
    internal class HDX4MediaConverterFilterStandIn : IHDX4MediaConverterFilter, IHDX4MediaConverterFiltersSettingsZones,
                                                     IHDX4MediaConverterFiltersSettings, IHDX4MCFVideoEnhancerSettings,
                                                     IHDX4MCFVideo3DSettings, IHDX4MCFVideoStabilisationSettings,
                                                     IHDX4MCFVideoRotarorSettings
    {
        private EBEProcessingFilterType m_eType;

        public HDX4MediaConverterFilterStandIn(EBEProcessingFilterType type)
        {
            m_eType = type;
        }

        public void GetDescription(out string name, out string description, out EBEProcessingFilterType type)
        {
            name = String.Empty;
            description = String.Empty;
            type = m_eType;
        }

        public void GetSettingsZones(out IHDX4MediaConverterFiltersSettingsZones zones)
        {
            zones = this;
        }

        public void AddZone(int start, int stop, out IHDX4MediaConverterFiltersSettings zone)
        {
            zone = this;
        }

        public void GetID(out EBEProcessingFilterType id)
        {
            id = m_eType;
        }

        public void SetAutoColorBalance(bool on)
        {
        }

        public void SetEnhancementStrength(uint strength)
        {
        }

        public void Set3DMode(EBEPF3DMode mode)
        {
        }

        public void SetFlip(bool flip)
        {
        }

        public void SetBrightness(int value)
        {
        }

        public void SetDepthEffect(int value)
        {
        }

        public void SetFrameOffset(int value)
        {
        }

        // Serves both the 3D and the stabilisation settings.
        public void SetFeatureCount(int count)
        {
        }

        public void SetSecondPass(bool on)
        {
        }

        public void SetStabMode(EBEPFStabilisationMode mode)
        {
        }

        public void SetLopassStrength(EBEPFStabilisationStrength strength)
        {
        }

        public void SetDrawMotion(bool on)
        {
        }

        public void SetResize(bool on)
        {
        }

        public void SetTempPath(string path)
        {
        }

        public void SetRotationMode(EBEPFRotationMode mode, EBEPFRotationPlacingMode placing)
        {
        }
    }
    #endregion
}
