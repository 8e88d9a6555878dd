using System.Collections;
using System.ComponentModel;
using System.Windows;

namespace FentaRen.VideoDVDListData
{
    /// <summary>
    /// One row of the converter's DVD list (listViewVideoDVD), filled by
    /// MediaReveal.AnalyzeVideoDVD: a title row (iChapter -1) followed by its chapter rows. The
    /// check box is bound to IsSelected, the first column to TitleNode ("+" closed, "-" open) and
    /// the row's ListViewItem.Visibility to Visibility; the converter changes these three while
    /// the row is shown, so they raise PropertyChanged.
    /// </summary>
    public class VideoDVDListItem : INotifyPropertyChanged
    {
        private bool m_bIsSelected = false;
        private string m_sTitleNode = null;
        private Visibility m_Visibility = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;

        public VideoDVDListItem()
        {
        }

        public string FileName { get; set; }
        public string MetaTitle { get; set; }
        public string FileDuration { get; set; }
        // title rows: 100-ns units; chapter rows: seconds
        public long Duration { get; set; }
        // 100-ns units
        public long lDuration { get; set; }
        // chapter start (0 for a title row), 100-ns units
        public long lStartTime { get; set; }
        // path to VIDEO_TS.IFO
        public string FileLink { get; set; }
        // zero-based title index
        public int iTitle { get; set; }
        public int iNumberOfChapters { get; set; }
        // zero-based chapter index, -1 for a title row
        public int iChapter { get; set; }

        // parallel lists: entry 0 is "-" with ID -1 (no stream)
        public ArrayList ColLanguages { get; set; }
        public ArrayList ColSubpictures { get; set; }
        public ArrayList ColLanguageIDs { get; set; }
        public ArrayList ColSubpictureIDs { get; set; }
        public int iSelectedLanguage { get; set; }
        public int iSelectedSubpicture { get; set; }

        public string FileScreensize { get; set; }
        public string FileFramerate { get; set; }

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

        public string TitleNode
        {
            get { return m_sTitleNode; }
            set
            {
                m_sTitleNode = value;
                OnPropertyChanged("TitleNode");
            }
        }

        public Visibility Visibility
        {
            get { return m_Visibility; }
            set
            {
                m_Visibility = value;
                OnPropertyChanged("Visibility");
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
