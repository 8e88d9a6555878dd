using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using HDX4MediaRevealLib;
using Xunit;

namespace FentaRen.Tests
{
    /// <summary>
    /// Answers for the media opened last, of those it was given, each with a DRM status and a
    /// length in 100 ns units; opening any other path fails as the engine's Open does. A CD track's
    /// chapter has the length of its media; every other query fails.
    /// </summary>
    internal class FakeMediaEngine : IMediaReveal, IMediaRevealStreamsInfo
    {
        public Dictionary<string, KeyValuePair<EMR_DRM_STATUS, long>> media = new Dictionary<string, KeyValuePair<EMR_DRM_STATUS, long>>();
        private string m_sOpened;

        public void Open(string path, EMR_OPEN_MODE mode, EMR_OPEN_SPEED speed)
        {
            if (!media.ContainsKey(path))
                throw new COMException("cannot open " + path);
            m_sOpened = path;
        }

        public void GetDRMStatus(out EMR_DRM_STATUS status) { status = media[m_sOpened].Key; }
        public void GetDuration(out long duration100ns) { duration100ns = media[m_sOpened].Value; }
        public void GetTitleStreamsInfo(uint title, out IMediaRevealStreamsInfo info) { info = this; }
        public void GetChaptersInfo(uint chapter, out MR_CHAPTER_DESCRIPTION desc)
        {
            desc = new MR_CHAPTER_DESCRIPTION();
            desc.llDuration = media[m_sOpened].Value;
        }

        public void GetAverageBitrate(out uint bitsPerSecond) { throw new COMException(); }
        public void GetNumberOfTitles(out uint count) { throw new COMException(); }
        public void GetCommnet(out IMediaRevealComment comment) { throw new COMException(); }
        public void GetVideoStreamInfo(uint index, out IMediaRevealVideoStreamDescription desc) { throw new COMException(); }
        public void GetAudioStreamsInfo(uint index, out IMediaRevealAudioStreamDescription desc) { throw new COMException(); }
        public void GetSubpictureStreamInfo(uint index, out IMediaRevealSubpictureStreamDescription desc) { throw new COMException(); }
        public void GetNumberOfAudioStreams(out uint count) { throw new COMException(); }
        public void GetNumberOfSubpictureStreams(out uint count) { throw new COMException(); }
        public void GetNumberOfChapters(out uint count) { throw new COMException(); }
    }

    public class MediaRevealTests
    {
        // MediaReveal with the fake in place of the licensed COM engine its constructor creates.
        private static MediaReveal RevealWith(FakeMediaEngine engine)
        {
            MediaReveal reveal = (MediaReveal)FormatterServices.GetUninitializedObject(typeof(MediaReveal));
            typeof(MediaReveal).GetField("oMediaReveal", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reveal, engine);
            return reveal;
        }

        // A file, a DRM check and a CD track, each after media that did open: what cannot be
        // opened reports nothing of that media.
        [Fact]
        public void MediaThatCannotBeOpenedReportsNothingOfTheMediaOpenedBefore()
        {
            FakeMediaEngine engine = new FakeMediaEngine();
            engine.media["song.m4a"] = new KeyValuePair<EMR_DRM_STATUS, long>(EMR_DRM_STATUS.EMD_ITUNES_PROTECTED, 54000000000);
            MediaReveal reveal = RevealWith(engine);

            reveal.AnalyzeFile("song.m4a");
            Assert.Equal("01:30:00", reveal.sFileDuration);
            Assert.Equal("iTunes protected", reveal.sDRM);
            reveal.AnalyzeFile("broken.mp3");
            Assert.Null(reveal.sFileDuration);
            Assert.Equal(0, reveal.lFileDuration);
            Assert.Null(reveal.sDRM);

            Assert.True(reveal.IsDRM("song.m4a"));
            Assert.False(reveal.IsDRM("broken.mp3"));

            reveal.AnalyzeCD("song.m4a", 0);
            Assert.Equal(5400, reveal.lFileDuration);
            Assert.Throws<COMException>(() => reveal.AnalyzeCD("broken.cda", 0));
        }
    }
}
