// STAND-IN for HDX4MediaRevealLib, the type library of the vendor's media analysis engine (a COM
// server), which cannot be had here. MediaReveal.cs reaches the engine only through COM
// activation, so this file holds declarations only: the interfaces, enums and struct it uses, and
// the class whose GUID names the engine. The GUIDs are of this stand-in's own making.
using System.Runtime.InteropServices;

namespace HDX4MediaRevealLib
{
    #region Enums
    public enum EMR_OPEN_MODE
    {
        EMOM_NORMAL,
        EMOM_DVD
    }

    public enum EMR_OPEN_SPEED
    {
        EMOS_NORMAL
    }

    public enum EMR_DRM_STATUS
    {
        EMD_0UNPROTECTED,
        EMD_ITUNES_PROTECTED,
        EMD_ITUNES_FREE,
        EMD_WM9_PROTECTED,
        EMD_WM9_FREE,
        EMD_WM10_PROTECTED,
        EMD_WM10_FREE,
        EMD_DIVX6_PROTECTED,
        EMD_DIVX6_FREE,
        EMD_CSS_PROTECTED,
        EMD_CSS_FREE,
        EMD_CSS_REGION
    }

    public enum EMR_TAG_NAME
    {
        EMTN_AUTHOR,
        EMTN_TITLE,
        EMTN_ALBUM,
        EMTN_COMMENT,
        EMTN_TRACK_NUM
    }

    public enum EMR_DVD_AUDIO_FORMAT
    {
        EA_DOLBY_AC3,
        EA_DTS,
        EA_LPCM,
        EA_MPEG1,
        EA_MPEG1_DRC,
        EA_MPEG2,
        EA_MPEG2_DRC,
        EA_SDDS,
        EA_TYPE_UNKNOWN
    }
    #endregion

    /// <summary>
    /// One DVD chapter; both values in 100-ns units.
    /// </summary>
    public struct MR_CHAPTER_DESCRIPTION
    {
        public long llDuration;
        public long llStartTime;
    }

    #region Interfaces
    /// <summary>
    /// The engine. Its GUID is the interface id asked for when the engine is created.
    /// </summary>
    [Guid("75F8FE4F-D4EB-47A8-99D3-FF28BB9C9BBD")]
    public interface IMediaReveal
    {
        void Open(string path, EMR_OPEN_MODE mode, EMR_OPEN_SPEED speed);
        void GetDRMStatus(out EMR_DRM_STATUS status);
        void GetDuration(out long duration100ns);
        void GetAverageBitrate(out uint bitsPerSecond);
        void GetNumberOfTitles(out uint count);
        void GetTitleStreamsInfo(uint title, out IMediaRevealStreamsInfo info);
        // "Commnet" (sic) is the name the callers use.
        void GetCommnet(out IMediaRevealComment comment);
    }

    public interface IMediaRevealStreamsInfo
    {
        void GetVideoStreamInfo(uint index, out IMediaRevealVideoStreamDescription desc);
        void GetAudioStreamsInfo(uint index, out IMediaRevealAudioStreamDescription desc);
        void GetSubpictureStreamInfo(uint index, out IMediaRevealSubpictureStreamDescription desc);
        void GetChaptersInfo(uint chapter, out MR_CHAPTER_DESCRIPTION desc);
        void GetNumberOfAudioStreams(out uint count);
        void GetNumberOfSubpictureStreams(out uint count);
        void GetNumberOfChapters(out uint count);
    }

    public interface IMediaRevealVideoStreamDescription
    {
        // "Farme" (sic) is the name the callers use.
        void GetFarmeSize(out int width, out int height);
        void GetFramerate(out double fps);
        void GetBitrate(out uint bitsPerSecond);
        void GetLength(out long length100ns);
    }

    public interface IMediaRevealAudioStreamDescription
    {
        void GetBitrate(out uint bitsPerSecond);
        void GetNumberOfChannels(out uint channels);
        void GetSamplesPerSec(out uint samplesPerSec);
        void GetBitsPerSample(out uint bits);
        void GetMSLocateID(out uint lcid);
        void GetAudioFormat(out EMR_DVD_AUDIO_FORMAT format);
        void GetStreamID(out uint id);
    }

    public interface IMediaRevealSubpictureStreamDescription
    {
        void GetMSLocateID(out uint lcid);
        void GetStreamID(out uint id);
    }

    public interface IMediaRevealComment
    {
        void GetCommentsCount(out uint count);
        void GetComment(uint index, out string name, out EMR_TAG_NAME tag);
        string GetCommentByTagTypeName(EMR_TAG_NAME tag);
    }
    #endregion

    /// <summary>
    /// The engine class. Only its GUID is used, as the class id for COM activation.
    /// </summary>
    [Guid("3B70777E-4602-4379-94B7-850AC58839A0")]
    public class CMediaRevealImplClass
    {
    }
}
