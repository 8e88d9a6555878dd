using System.ComponentModel;

namespace FentaRen.VideoFileListData
{
    /// <summary>
    /// One row of the converter's file list (listViewVideoFiles). The check box is bound to
    /// IsSelected, the columns to FileName, FileFormat and FileDuration. Only IsSelected changes
    /// after the row is in the list, so only IsSelected raises PropertyChanged.
    /// </summary>
    public class VideoFileListItem : INotifyPropertyChanged
    {
        private bool m_bIsSelected = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public VideoFileListItem()
        {
        }

        public string FileName { get; set; }
        public string FileFormat { get; set; }
        // full path of the input file
        public string FileLink { get; set; }
        public string FileDuration { get; set; }
        // length as MediaReveal reports it (lFileDuration), in seconds
        public double Duration { get; set; }

        public string FileBitrate { get; set; }
        public string FileScreensize { get; set; }
        public string FileFramerate { get; set; }
        public string FileChannels { get; set; }
        public string FileSamplerate { get; set; }
        public string VideoRate { get; set; }
        public string AudioRate { get; set; }

        public string MetaArtist { get; set; }
        public string MetaTitle { get; set; }
        public string MetaAlbum { get; set; }
        public string MetaComment { get; set; }

        // cut positions in seconds; both 0 means no cut
        public double dCutStartPosition { get; set; }
        public double dCutStopPosition { get; set; }

        public bool IsSelected
        {
            get { return m_bIsSelected; }
            set
            {
                m_bIsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private void OnPropertyChanged(string sPropertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }
    }
}
