/*
 * Declares the four delegate types and their argument classes for the MediaConverter start, stop,
 * progress and error events. Each argument class stores what its constructor receives in readonly
 * fields and exposes it only through getters, so every handler of one raised event reads the same
 * values. The start arguments carry nothing, stop carries one code, error a code and a text, and
 * progress thirteen values.
 */
using System;

namespace HDX4MediaConverter
{
    //---------------------------------------------------------------------
    // Delegates of the MediaConverter events
    //---------------------------------------------------------------------
    public delegate void MediaConverterStartEventHandler(object sender, MediaConverterStartEventArgs e);
    public delegate void MediaConverterStopEventHandler(object sender, MediaConverterStopEventArgs e);
    public delegate void MediaConverterProgressEventHandler(object sender, MediaConverterProgressEventArgs e);
    public delegate void MediaConverterErrorEventHandler(object sender, MediaConverterErrorEventArgs e);

    //---------------------------------------------------------------------
    // Event arguments: the engine's values, unchanged
    //---------------------------------------------------------------------
    public class MediaConverterStartEventArgs : EventArgs
    {
        /// <summary>
        /// Carries no data, because the event itself is the whole message.
        /// </summary>
        public MediaConverterStartEventArgs()
        {
        }
    }

    public class MediaConverterStopEventArgs : EventArgs
    {
        private readonly int m_hrCode;

        /// <summary>
        /// The code is stored as given, with no check or translation.
        /// </summary>
        public MediaConverterStopEventArgs(int hrCode)
        {
            m_hrCode = hrCode;
        }

        public int hrCode
        {
            get { return m_hrCode; }
        }
    }

    public class MediaConverterProgressEventArgs : EventArgs
    {
        private readonly int m_lJobsProgress;
        private readonly int m_lJobProgress;
        private readonly int m_lSegmentProgress;
        private readonly int m_lJobNumber;
        private readonly int m_lJobsCount;
        /// <summary>
        /// Both sizes are long, so values beyond the int range of the other fields still fit.
        /// </summary>
        private readonly long m_llDestFileSize;
        private readonly long m_llFullDestSize;
        private readonly string m_bstrcDestFileName;
        private readonly string m_bstrSourceFileName;
        /// <summary>
        /// The two source flags are ints, not bools, so a handler must test them against zero.
        /// </summary>
        private readonly int m_bIsMediaFile;
        private readonly int m_bIsDVD;
        private readonly int m_lPassIndex;
        private readonly int m_lTotalPassNumber;

        /// <summary>
        /// The parameters are positional and most of them share the int type, so a call that swaps
        /// two of them still compiles; keep their order the same as the fields.
        /// </summary>
        public MediaConverterProgressEventArgs(int lJobsProgress, int lJobProgress, int lSegmentProgress, int lJobNumber, int lJobsCount,
                                               long llDestFileSize, long llFullDestSize, string bstrcDestFileName, string bstrSourceFileName,
                                               int bIsMediaFile, int bIsDVD, int lPassIndex, int lTotalPassNumber)
        {
            m_lJobsProgress = lJobsProgress;
            m_lJobProgress = lJobProgress;
            m_lSegmentProgress = lSegmentProgress;
            m_lJobNumber = lJobNumber;
            m_lJobsCount = lJobsCount;
            m_llDestFileSize = llDestFileSize;
            m_llFullDestSize = llFullDestSize;
            m_bstrcDestFileName = bstrcDestFileName;
            m_bstrSourceFileName = bstrSourceFileName;
            m_bIsMediaFile = bIsMediaFile;
            m_bIsDVD = bIsDVD;
            m_lPassIndex = lPassIndex;
            m_lTotalPassNumber = lTotalPassNumber;
        }

        // Progress indicators.
        public int lJobsProgress { get { return m_lJobsProgress; } }
        public int lJobProgress { get { return m_lJobProgress; } }
        public int lSegmentProgress { get { return m_lSegmentProgress; } }
        // Number of current job and jobs count.
        public int lJobNumber { get { return m_lJobNumber; } }
        public int lJobsCount { get { return m_lJobsCount; } }
        // Destination file size, and its approximate size when the conversion is completed.
        public long llDestFileSize { get { return m_llDestFileSize; } }
        public long llFullDestSize { get { return m_llFullDestSize; } }
        public string bstrcDestFileName { get { return m_bstrcDestFileName; } }
        public string bstrSourceFileName { get { return m_bstrSourceFileName; } }
        // Source is media file / DVD.
        public int bIsMediaFile { get { return m_bIsMediaFile; } }
        public int bIsDVD { get { return m_bIsDVD; } }
        public int lPassIndex { get { return m_lPassIndex; } }
        public int lTotalPassNumber { get { return m_lTotalPassNumber; } }
    }

    public class MediaConverterErrorEventArgs : EventArgs
    {
        private readonly int m_hrCode;
        private readonly string m_strDescription;

        /// <summary>
        /// Neither value is checked, so strDescription is null or empty whenever the caller passes
        /// that.
        /// </summary>
        public MediaConverterErrorEventArgs(int hrCode, string strDescription)
        {
            m_hrCode = hrCode;
            m_strDescription = strDescription;
        }

        public int hrCode
        {
            get { return m_hrCode; }
        }

        public string strDescription
        {
            get { return m_strDescription; }
        }
    }
}
