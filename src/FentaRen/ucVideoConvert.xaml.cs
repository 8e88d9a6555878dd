/*
 * A WPF control that gathers either media files or the titles and chapters of a DVD folder into
 * one of two lists, lets the user preview and trim an entry, and queues each checked entry on a
 * BatchEncoder along with an encoder profile read from the XML file at stdProfilePath. eSourceType
 * records which list was filled last, and the start, cut and stop handlers read only that list.
 * btnStart_Click counts the checked entries and calls ConvertFileList or ConvertDVDList. Each of
 * these finds the next checked entry from iCurConvertIndex, passes this control with the job and
 * calls Run; the public OnConvertProgress and OnConvertStop update the progress view and move on
 * until no checked entry is left. The profile file is shared state: audio choices are written back
 * to it before each entry and when the control is hidden, and read again when it is shown. The cut
 * view and the bitrate calculator work on their own copies and copy results back only on save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using FentaRen;
using FentaRen.VideoFileListData;
using FentaRen.VideoDVDListData;
using Ralbevel.Localization;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Windows.Resources;

namespace FentaRen
{
    public partial class ucVideoConvert : UserControl
    {
        /// <summary>
        /// Tests four panels in a fixed order and reports the first one that is visible. When none
        /// is visible the answer is Converter, the same as for grid_Main. For example, if
        /// grid_Download and border_Progress were both visible, Downloader is returned.
        /// </summary>
        public CurrentDialog getCurrentDialog()
        {
            if (grid_Main.Visibility == System.Windows.Visibility.Visible)
                return CurrentDialog.Converter;
            if (grid_Download.Visibility == System.Windows.Visibility.Visible)
                return CurrentDialog.Downloader;
            if (border_AdvancedSettings.Visibility == System.Windows.Visibility.Visible)
                return CurrentDialog.AdvancedSettings;
            if (border_Progress.Visibility == System.Windows.Visibility.Visible)
                return CurrentDialog.Progress;

            return CurrentDialog.Converter;
        }

        #region ... initialize ...

        public ucVideoConvert()
        {
            InitializeComponent();

            // Every add, move and delete casts ItemsSource to its ObservableCollection.
            listViewVideoFiles.ItemsSource = new ObservableCollection<VideoFileListItem>();
            listViewVideoDVD.ItemsSource = new ObservableCollection<VideoDVDListItem>();

            // create a new encoder
            cEncoder = new BatchEncoder();

            // get folder 'My Documents'
            stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Looks at the last character so the folder ends in exactly one backslash: "C:\Docs"
            // becomes "C:\Docs\", and a path that already ends in "\" is kept. btnPath_Click keeps
            // the target folder in the same trailing-backslash form.
            string sSub = stdUserFolder.Remove(0, stdUserFolder.Length - 1);
            if (sSub == @"\")
            {
                stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                stdUserFolder += @"\";
            }
            // The target folder starts as the user's Documents folder. btnStart_Click creates
            // whatever folder this box names if it does not exist.
            TextboxConvertPath.Text = stdUserFolder;

            // The mini player's own cut button opens the cut view. The cut player's copy of that
            // button is hidden because the cut view is already open when that player is shown.
            contrMiniPlayer.btnPlayerCut.Click += new RoutedEventHandler(btnPlayerCut_Click);
            contrCutPlayer.btnPlayerCut.Visibility = Visibility.Hidden;
        }

        #endregion ... initialize ...


        #region ... member variables ...

        // Converting the audio file
        private BatchEncoder cEncoder;

        /// <summary>
        /// Path of the XML encoder profile, set from outside this control. LoadAudioProfile,
        /// SaveAudioProfile, getQualityLevel and setQualitySlider return early while it is null.
        /// The profile setters and ConvertFileList load it without that check, so it must be set
        /// before a run starts.
        /// </summary>
        public string stdProfilePath = null;

        // wildcards for open and save file dialog
        private MediaReveal cMedia = new MediaReveal();

        /// <summary>
        /// Filter text in OpenFileDialog form: labels and pattern lists are separated by "|", and
        /// patterns by ";". listViewVideoFiles_Drop searches this same text, so an extension added
        /// here is also accepted by drag and drop, as long as it is written in lower case in at
        /// least one pattern list.
        /// </summary>
        private string stdFileFilter = "Supported Files|*.avi;*.asf;*.flv;*.divx;*.wmv;*.mkv;*.mov;*.mpg;*.mpeg;*.ts;*.mp4;*.3gp;*.3g2;*.rm;*.mp3;*.wma;*.ogg;*.flac;*.m4a;*.aac;*.ogm;*.WAV;*.cda|Video Files|*.avi;*.asf;*.flv;*.divx;*.wmv;*.mkv;*.mov;*.mpg;*.mpeg;*.ts;*.mp4;*.3gp;*.3g2;*.rm|Audio Files|*.mp3;*.wma;*.ogg;*.flac;*.m4a;*.aac;*.ogm;*.wav;*.cda|All Files (*.*)|*.*||";        

        // filter settings
        private string g_sExtension = null;
        /// <summary>
        /// Profile XML text and output extension for the entry being queued. SetXMLAudioProfile,
        /// SetXMLVideoProfile and ConvertFileList rebuild both from the profile file just before
        /// AddFile or AddVideoDVD receives them.
        /// </summary>
        private string g_sProfile = null;

        // converter path
        private bool bAppInitialized = false;
        /// <summary>
        /// Documents folder with a trailing backslash. btnPath_Click also uses it as the start
        /// folder when the target box names no existing folder.
        /// </summary>
        private string stdUserFolder = null;
        /// <summary>
        /// Output path that OnConvertProgress last reported for the entry being converted.
        /// OnConvertStop clears it when an entry ends without a cancel, and the finishing branch
        /// deletes the file it names after a cancel.
        /// </summary>
        private string sCurConvertPath = null;

        // converting index
        private int iCurConvertIndex = 0;
        private int iListFileCount = 0;

        // converting state and user cancel
        public bool bConverting = false;
        /// <summary>
        /// Set by btnCancel_Click. While it is true, the next ConvertFileList or ConvertDVDList
        /// call takes the finishing branch instead of queuing another entry. OnConvertStop also
        /// keeps sCurConvertPath, so that branch can delete the partial output.
        /// </summary>
        private bool bConvertCanceled = false;

        // counter for progressbar
        private int iSelectedAll = 0;
        /// <summary>
        /// One-based number of the entry now converting, raised just before each Run.
        /// OnConvertProgress counts iSelectedCur - 1 entries as finished and adds the current
        /// entry's progress.
        /// </summary>
        private int iSelectedCur = 0;
        private double dTimeSpanAllTracksToConvert = 0;

        // converting times
        private DateTime dtConStartTime;
        private DateTime dtConCurTime;

        /// <summary>
        /// Records which of the two lists is current. Opening files, dropping files or calling
        /// addVideoFile sets FILE, and choosing a DVD folder sets DVD. btnStart_Click,
        /// OnConvertStop, the cut view and CalculateValues branch on this value.
        /// </summary>
        private enum eSOURCE_TYPE
        {
            SOURCE_TYPE_NONE = -1,
            SOURCE_TYPE_FILE = 0,
            SOURCE_TYPE_DVD = 1
        }
        private eSOURCE_TYPE eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;

        /// <summary>
        /// Working cut start, stop and length for the cut view, shown as whole seconds.
        /// SwitchToCutPlayer loads them from the selected entry and the set buttons overwrite them.
        /// Only btnSaveCut_Click copies them back to the entry. A value of 0 means unset.
        /// </summary>
        private double m_dStartPosition = 0;
        private double m_dStopPosition = 0;
        private double m_dDuration = 0;


        #endregion ... member variables ...


        #region ... cut player ...
        /// <summary>
        /// Opens the cut view for the selected entry only when the mini player has media loaded and
        /// the cut view is not already open. The mini player is closed first, with any failure
        /// ignored, so that only the cut player holds the media.
        /// </summary>
        private void btnPlayerCut_Click(Object sender, RoutedEventArgs e)
        {
            if (contrMiniPlayer.bMediaLoaded == false)
                return;

            if (border_CutGrid.Visibility == Visibility.Visible)
                return;

            try
            {
                CleanUpPlayer();
            }
            catch
            {
            }

            SwitchToCutPlayer();
        }
        #endregion ... cut player ...

        #region ... Edit Playlist ...

        /// <summary>
        /// Switches to the file list and appends every chosen file to what the list already holds.
        /// The DVD list is hidden but keeps its titles.
        /// </summary>
        private void btnOpenVideoFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Filter = stdFileFilter;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;

                // The preview is closed before the list changes, so it does not keep showing an
                // entry the user has moved away from.
                CleanUpPlayer();
                listViewVideoFiles.Visibility = System.Windows.Visibility.Visible;
                listViewVideoDVD.Visibility = System.Windows.Visibility.Hidden;

                for (int i = 0; i < dlg.FileNames.Length; i++)
                {
                    string sInputFile = dlg.FileNames[i];
                    loadFileAndAddToList(sInputFile);
                }
            }
        }

        /// <summary>
        /// Analyzes one file and appends it as a checked entry. Any exception from the analysis or
        /// from building the item is swallowed. As a result, an unreadable file, or a file name
        /// with no dot, simply does not appear in the list.
        /// </summary>
        public void loadFileAndAddToList(string sInputFile)
        {
            try
            {
                VideoFileListItem m_ListFile = addVideoFile(sInputFile);
                (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>).Add(m_ListFile);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds each dropped path whose extension appears in stdFileFilter and skips the others
        /// without notice. Unlike btnOpenVideoFile_Click, it does not close the player or switch
        /// which list is visible. addVideoFile still sets the source type to FILE.
        /// </summary>
        private void listViewVideoFiles_Drop(object sender, DragEventArgs de)
        {
            if (de.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] fileDrop = (string[])de.Data.GetData(System.Windows.DataFormats.FileDrop);
                for (int i = 0; i < fileDrop.Length; i++)
                {
                    string sInputFile = fileDrop[i];
                    string sFile = sInputFile;
                    // The extension is compared in lower case as a whole pattern of stdFileFilter:
                    // "clip.MKV" checks "*.mkv". A name without a dot makes Remove(0) keep the
                    // whole name.
                    int iPos = sFile.LastIndexOf(".");
                    sFile = "*." + sFile.Remove(0, iPos + 1).ToLower();
                    // Requiring ";" or "|" after the pattern prevents a prefix match: "*.mp" is
                    // not found, because "*.mp;" does not occur even though "*.mp3;" does.
                    if (!stdFileFilter.Contains(sFile + ";") && !stdFileFilter.Contains(sFile + "|"))
                        continue;

                    loadFileAndAddToList(sInputFile);
                }
            }
        }

        /// <summary>
        /// Builds a checked list entry from a path without adding it to the list. The display name
        /// drops the folder and the last extension, and the format is the text after the last dot
        /// in upper case. For example, "C:\v\clip.final.mp4" gives the name "clip.final" and the
        /// format "MP4". Duration, rates, screen size and channels come from cMedia right after
        /// AnalyzeFile.
        /// </summary>
        public VideoFileListItem addVideoFile(string sInputFile)
        {
            eSourceType = eSOURCE_TYPE.SOURCE_TYPE_FILE;
            VideoFileListItem m_ListFile = new VideoFileListItem();
            string sFile = sInputFile.Remove(0, sInputFile.LastIndexOf("\\") + 1);
            sFile = sFile.Remove(sFile.LastIndexOf("."));
            m_ListFile.FileName = sFile;
            string sFormat = sInputFile.Remove(0, sInputFile.LastIndexOf(".") + 1);
            m_ListFile.FileFormat = sFormat.ToUpper();
            m_ListFile.FileLink = sInputFile;
            m_ListFile.IsSelected = true;

            // get file info
            cMedia.AnalyzeFile(sInputFile);
            m_ListFile.FileDuration = cMedia.sFileDuration;
            m_ListFile.Duration = cMedia.lFileDuration;
            m_ListFile.FileBitrate = cMedia.sFileBitrate;
            m_ListFile.FileScreensize = cMedia.sScreenSize;
            m_ListFile.FileFramerate = cMedia.sFramerate;
            m_ListFile.FileChannels = cMedia.sChannels;
            m_ListFile.FileSamplerate = cMedia.sSampleRate;
            m_ListFile.VideoRate = cMedia.sVideoBitrate;
            m_ListFile.AudioRate = cMedia.sAudioBitrate;
            // Files ending in ".xyz" keep the entry's default values for the four metadata fields.
            // All other files copy the artist, title, album and comment that cMedia found.
            if (!sInputFile.ToLower().EndsWith(".xyz"))
            {
                m_ListFile.MetaArtist = cMedia.sMetaArtist;
                m_ListFile.MetaTitle = cMedia.sMetaTitle;
                m_ListFile.MetaAlbum = cMedia.sMetaAlbum;
                m_ListFile.MetaComment = cMedia.sMetaComment;
            }

            return m_ListFile;
        }

        /// <summary>
        /// Shows the clicked entry's cut range in the quick settings and previews the entry in the
        /// mini player. btnSaveCut_Click and btnCancelCut_Click call it with null arguments to
        /// refresh after the cut view closes; this works because neither argument is read.
        /// </summary>
        private void listViewVideoFiles_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int count = listViewVideoFiles.Items.Count;
            if (count <= 0)
                return;
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= count)
                return;

            try
            {
                contrMiniPlayer.ClosePlayerWindow();
            }
            catch
            {
            }

            int iSelected = listViewVideoFiles.SelectedIndex;
            VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSelected];

            // A cut is stored in seconds and each value is truncated for display, so a start of
            // 75.6 shows as "00:01:15". The length uses the absolute difference, so a stop before
            // the start still shows a positive time.
            if (objItem.dCutStopPosition != 0 || objItem.dCutStartPosition != 0)
            {
                txt_QuickSettingsStartPosition.Text = new System.TimeSpan(0, 0, (int)objItem.dCutStartPosition).ToString();
                txt_QuickSettingsStopPosition.Text = new System.TimeSpan(0, 0, (int)objItem.dCutStopPosition).ToString();
                txt_QuickSettingsDuration.Text = new System.TimeSpan(0, 0, (int)(objItem.dCutStopPosition - objItem.dCutStartPosition)).Duration().ToString();
            }
            else
            {
                // With no cut, the start and stop fields are blanked and the length falls back to
                // the file's analyzed duration text.
                txt_QuickSettingsStartPosition.Text = "";
                tbStartTime.Text = "--:--:--";
                txt_QuickSettingsStopPosition.Text = "";
                tbEndTime.Text = "--:--:--";
                tbDurationTime.Text = "";
                txt_QuickSettingsDuration.Text = objItem.FileDuration;
            }

            contrMiniPlayer.miniPlayer_OpenFile(objItem.FileName, objItem.FileLink);
        }

        private void listViewVideoFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
                return;

            // Delete removes only the highlighted entry, by reusing the context-menu handler with
            // null arguments.
            menuDeleteItem_Click(null, null);
        }

        private void menuInformation_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the selected entry's folder through the shell. The link is cut at its last
        /// backslash, so "C:\v\clip.mp4" opens "C:\v".
        /// </summary>
        private void menuOpenPath_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoFiles.Items.Count <= 0)
                return;
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
                return;

            int count = listViewVideoFiles.Items.Count;
            if (count == 0)
                return;

            int iSelected = listViewVideoFiles.SelectedIndex;
            VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSelected];

            // open explorer at file path
            string sLink = objItem.FileLink.Remove(objItem.FileLink.LastIndexOf("\\"));
            System.Diagnostics.Process.Start(sLink);
        }

        /// <summary>
        /// Moves the highlighted entry one place up and highlights it again, so repeated clicks
        /// keep moving the same entry. The first entry stays where it is.
        /// </summary>
        private void menuMoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoFiles.Items.Count <= 0)
                return;
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
                return;

            int count = listViewVideoFiles.Items.Count;
            if (count == 0)
                return;

            int iSelected = listViewVideoFiles.SelectedIndex;
            VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSelected];

            // move up in list
            if (iSelected == 0)
                return;
            (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>).Move(iSelected, iSelected - 1);
            listViewVideoFiles.SelectedIndex = iSelected - 1;
        }

        /// <summary>
        /// Moves the highlighted entry one place down and keeps it highlighted. The last entry
        /// stays where it is.
        /// </summary>
        private void menuMoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoFiles.Items.Count <= 0)
                return;
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
                return;

            int count = listViewVideoFiles.Items.Count;
            if (count == 0)
                return;

            int iSelected = listViewVideoFiles.SelectedIndex;
            VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSelected];

            // move down in list
            if (iSelected == count - 1)
                return;
            (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>).Move(iSelected, iSelected + 1);
            listViewVideoFiles.SelectedIndex = iSelected + 1;
        }

        /// <summary>
        /// Checks only the highlighted entry. IsSelected is the check mark that btnStart_Click and
        /// ConvertFileList use to choose entries; it is not the list's highlight.
        /// </summary>
        private void menuCheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoFiles.Items.Count <= 0)
                return;
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
                return;

            int count = listViewVideoFiles.Items.Count;
            if (count == 0)
                return;

            int iSelected = listViewVideoFiles.SelectedIndex;
            VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSelected];

            // check item
            objItem.IsSelected = true;
        }

        private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoFiles.Items.Count <= 0)
                return;
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
                return;

            int count = listViewVideoFiles.Items.Count;
            if (count == 0)
                return;

            int iSelected = listViewVideoFiles.SelectedIndex;
            VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSelected];

            // uncheck item
            objItem.IsSelected = false;
        }

        /// <summary>
        /// Marks every entry for conversion. menuUncheckAll_Click below clears the same mark on
        /// every entry.
        /// </summary>
        private void menuCheckAll_Click(object sender, RoutedEventArgs e)
        {
            int count = listViewVideoFiles.Items.Count;
            if (count == 0)
                return;

            for (int i = 0; i < count; i++)
            {
                VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[i];
                objItem.IsSelected = true;
            }
        }

        private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            int count = listViewVideoFiles.Items.Count;
            if (count == 0)
                return;

            for (int i = 0; i < count; i++)
            {
                VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[i];
                objItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Removes the highlighted entry and closes the preview, which may have been showing that
        /// entry.
        /// </summary>
        private void menuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoFiles.Items.Count <= 0)
                return;
            if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= listViewVideoFiles.Items.Count)
                return;

            int count = listViewVideoFiles.Items.Count;
            if (count == 0)
                return;

            int iSelected = listViewVideoFiles.SelectedIndex;

            // delete in list
            (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>).RemoveAt(iSelected);
            CleanUpPlayer();
        }

        /// <summary>
        /// Empties the file list and closes the preview.
        /// </summary>
        private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            int count = listViewVideoFiles.Items.Count;
            if (count == 0)
                return;

            (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>).Clear();
            CleanUpPlayer();
        }

        private void menuCutItem_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Replaces the DVD list with the titles of a chosen DVD folder, checks the longest title
        /// that has chapters, and expands or collapses that title's chapter rows. The list is
        /// cleared and shown before the folder is validated. A folder without VIDEO_TS.IFO, or one
        /// with CSS protection, therefore leaves an empty DVD list and no message.
        /// </summary>
        private void btnOpenVideoDVD_Click(object sender, RoutedEventArgs e)
        {
            Ralbevel.Util.EMFolderBrowserDialog dlg = new Ralbevel.Util.EMFolderBrowserDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                eSourceType = eSOURCE_TYPE.SOURCE_TYPE_DVD;

                try
                {
                    (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>).Clear();
                }
                catch
                {
                }

                CleanUpPlayer();
                listViewVideoFiles.Visibility = System.Windows.Visibility.Hidden;
                listViewVideoDVD.Visibility = System.Windows.Visibility.Visible;

                string sDVD = dlg.SelectedPath;
                // Accepts either the VIDEO_TS folder itself or its parent. "D:\" becomes
                // "D:\VIDEO_TS\VIDEO_TS.IFO", and "D:\VIDEO_TS" also becomes
                // "D:\VIDEO_TS\VIDEO_TS.IFO".
                if (!sDVD.EndsWith(@"\"))
                {
                    sDVD += @"\";
                }

                if (sDVD.EndsWith(@"VIDEO_TS\"))
                {
                    if (File.Exists(sDVD + @"VIDEO_TS.IFO"))
                    {
                        sDVD += @"VIDEO_TS.IFO";
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    if (File.Exists(sDVD + @"VIDEO_TS\VIDEO_TS.IFO"))
                    {
                        sDVD += @"VIDEO_TS\VIDEO_TS.IFO";
                    }
                    else
                    {
                        return;
                    }
                }

                // stop on a CSS protected disc
                bool bCSS = cMedia.IsCSS(sDVD);
                if (bCSS)
                {
                    return;
                }

                // The list is read back right after this call, which receives this control, so the
                // rows come from the analysis. An empty list ends the handler here.
                cMedia.AnalyzeVideoDVD(this, sDVD);

                int count = listViewVideoDVD.Items.Count;
                if (count <= 0)
                    return;

                // Picks the main title. Rows with no chapters are skipped, and a duration equal to
                // the best so far replaces it: for durations 100, 300 and 300, the last row wins.
                // If no row has chapters, row 0 is used.
                long lLongest = 0;
                int iMainMovie = 0;
                for (int i = 0; i < count; i++)
                {
                    VideoDVDListItem objItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[i];
                    if (objItem.iNumberOfChapters <= 0)
                        continue;
                    if (objItem.lDuration < lLongest)
                        continue;
                    lLongest = objItem.lDuration;
                    iMainMovie = i;
                }

                VideoDVDListItem objTitle = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iMainMovie];
                objTitle.IsSelected = true;

                // A title's chapters are taken to be the rows right after it, so chapter i is at
                // the title's index plus i plus 1. Each chapter's visibility is flipped. TitleNode
                // shows "+" when the last chapter ended up collapsed and "-" when it ended up
                // visible.
                bool bChapterToggle = false;
                for (int i = 0; i < objTitle.iNumberOfChapters; i++)
                {
                    VideoDVDListItem objChapter = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iMainMovie + i + 1];
                    if (objChapter.Visibility == System.Windows.Visibility.Visible)
                    {
                        objChapter.Visibility = System.Windows.Visibility.Collapsed;
                        bChapterToggle = true;
                    }
                    else
                    {
                        objChapter.Visibility = System.Windows.Visibility.Visible;
                        bChapterToggle = false;
                    }
                }
                if (bChapterToggle)
                {
                    objTitle.TitleNode = "+";
                }
                else
                {
                    objTitle.TitleNode = "-";
                }
            }
        }

        /// <summary>
        /// Shows the clicked row's cut range and previews its title from its start time, using the
        /// stream IDs for the chosen audio and subpicture. If the row has chapters, it toggles them
        /// as btnOpenVideoDVD_Click does. Closing the cut view reruns this handler, so that also
        /// flips the chapters of a highlighted title.
        /// </summary>
        private void listViewVideoDVD_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int count = listViewVideoDVD.Items.Count;
            if (count <= 0)
                return;
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= count)
                return;

            int iSelected = listViewVideoDVD.SelectedIndex;
            VideoDVDListItem objItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSelected];

            if (objItem.dCutStopPosition != 0 || objItem.dCutStartPosition != 0)
            {
                txt_QuickSettingsStartPosition.Text = new System.TimeSpan(0, 0, (int)objItem.dCutStartPosition).ToString();
                txt_QuickSettingsStopPosition.Text = new System.TimeSpan(0, 0, (int)objItem.dCutStopPosition).ToString();
                txt_QuickSettingsDuration.Text = new System.TimeSpan(0, 0, (int)(objItem.dCutStopPosition - objItem.dCutStartPosition)).Duration().ToString();
            }
            else
            {
                // With no cut, all three fields show "-" rather than the title's length.
                txt_QuickSettingsStartPosition.Text = "-";
                txt_QuickSettingsStopPosition.Text = "-";
                txt_QuickSettingsDuration.Text = "-";
            }

            // lStartTime is divided by 10000000 before it reaches the player. ConvertDVDList uses
            // the same division for a title's start and end.
            contrMiniPlayer.miniPlayer_OpenDVD(objItem.FileLink, objItem.iTitle, (int)objItem.ColLanguageIDs[objItem.iSelectedLanguage], (int)objItem.ColSubpictureIDs[objItem.iSelectedSubpicture], objItem.lStartTime / 10000000);

            if (objItem.iNumberOfChapters <= 0)
                return;

            bool bChapterToggle = false;
            for (int i = 0; i < objItem.iNumberOfChapters; i++)
            {
                VideoDVDListItem objChapter = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSelected + i + 1];
                if (objChapter.Visibility == System.Windows.Visibility.Visible)
                {
                    objChapter.Visibility = System.Windows.Visibility.Collapsed;
                    bChapterToggle = true;
                }
                else
                {
                    objChapter.Visibility = System.Windows.Visibility.Visible;
                    bChapterToggle = false;
                }
            }
            if (bChapterToggle)
            {
                objItem.TitleNode = "+";
            }
            else
            {
                objItem.TitleNode = "-";
            }
        }


        private void listViewVideoDVD_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
                return;

            // Delete on the DVD list clears the whole list, not just the highlighted row, because
            // DVDItemDelete_Click removes every row.
            DVDItemDelete_Click(null, null);
        }

        private void menuDVDInformation_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the folder that holds the highlighted row's file link, cut at its last backslash.
        /// </summary>
        private void menuDVDOpenPath_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoDVD.Items.Count <= 0)
                return;
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
                return;

            int count = listViewVideoDVD.Items.Count;
            if (count == 0)
                return;

            int iSelected = listViewVideoDVD.SelectedIndex;
            VideoDVDListItem objItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSelected];

            // open explorer at file path
            string sLink = objItem.FileLink.Remove(objItem.FileLink.LastIndexOf("\\"));
            System.Diagnostics.Process.Start(sLink);
        }

        /// <summary>
        /// Checks the highlighted title or chapter row. ConvertDVDList converts every checked row,
        /// chapter rows included.
        /// </summary>
        private void menuDVDCheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoDVD.Items.Count <= 0)
                return;
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
                return;

            int count = listViewVideoDVD.Items.Count;
            if (count == 0)
                return;

            int iSelected = listViewVideoDVD.SelectedIndex;
            VideoDVDListItem objItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSelected];

            // check item
            objItem.IsSelected = true;
        }

        private void menuDVDUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewVideoDVD.Items.Count <= 0)
                return;
            if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= listViewVideoDVD.Items.Count)
                return;

            int count = listViewVideoDVD.Items.Count;
            if (count == 0)
                return;

            int iSelected = listViewVideoDVD.SelectedIndex;
            VideoDVDListItem objItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSelected];

            // uncheck item
            objItem.IsSelected = false;
        }

        /// <summary>
        /// Checks every DVD row, titles and chapters alike.
        /// </summary>
        private void menuDVDCheckAll_Click(object sender, RoutedEventArgs e)
        {
            int count = listViewVideoDVD.Items.Count;
            if (count == 0)
                return;

            for (int i = 0; i < count; i++)
            {
                VideoDVDListItem objItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[i];
                objItem.IsSelected = true;
            }
        }

        private void menuDVDUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            int count = listViewVideoDVD.Items.Count;
            if (count == 0)
                return;

            for (int i = 0; i < count; i++)
            {
                VideoDVDListItem objItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[i];
                objItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Clears every DVD row and closes the preview.
        /// </summary>
        private void DVDItemDelete_Click(object sender, RoutedEventArgs e)
        {
            int count = listViewVideoDVD.Items.Count;
            if (count == 0)
                return;

            (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>).Clear();

            CleanUpPlayer();
        }

        private void menuCutDVDItem_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion ... Edit Playlist ...


        #region ... Audio Profile ...

        /// <summary>
        /// Fills the bitrate and sample-rate combo boxes and the channel choice from the first
        /// encoder under m_CmFile/m_CmAudio/vEncoders in the profile file. Each setting keeps its
        /// choices in a ";"-separated vlValues attribute and the chosen index in lUserChoice.
        /// </summary>
        private void LoadAudioProfile()
        {
            if (stdProfilePath == null)
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(stdProfilePath);
            XmlElement currElem = xmlDocument.DocumentElement;
            XmlNode xmlNode = null;

            xmlNode = currElem.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            // A vEncoders element must exist at this path. The check below handles only one that
            // has no child.
            xmlNode = xmlNode.FirstChild;

            if (xmlNode == null)
                return;

            combo_AudioBitrate.Items.Clear();
            string sDefaultBitrate = null;
            int iDefaultBitrate = 0;
            try
            {
                // If the attribute is missing, reading Value throws. The catch leaves the string
                // null, and Convert.ToInt32 turns null into 0, so an absent lUserChoice selects
                // the first value.
                sDefaultBitrate = xmlNode.SelectSingleNode("vBitrate/@lDeafultValue").Value;
            }
            catch
            {
            }

            iDefaultBitrate = System.Convert.ToInt32(sDefaultBitrate, 10);

            string sUserBitrate = null;
            int iUserBitrate = 0;
            try
            {
                sUserBitrate = xmlNode.SelectSingleNode("vBitrate/@lUserChoice").Value;
            }
            catch
            {
            }

            iUserBitrate = System.Convert.ToInt32(sUserBitrate, 10);

            string sValuesBitrate = null;
            try
            {
                sValuesBitrate = xmlNode.SelectSingleNode("vBitrate/@vlValues").Value;
                // Empty parts are dropped, so "64;128;192;" yields three items. A stored index
                // past the end selects the middle item: with three items, 3 / 2 = 1 selects "128".
                // A missing vlValues attribute lands in the catch and hides the row.
                string[] arrValues = sValuesBitrate.Split(new char[] { ';' });
                foreach (string sSub in arrValues)
                {
                    if (sSub.Length > 0)
                    {
                        combo_AudioBitrate.Items.Add(sSub);
                    }
                }
                if (iUserBitrate < combo_AudioBitrate.Items.Count)
                {
                    combo_AudioBitrate.SelectedIndex = iUserBitrate;
                }
                else
                {
                    combo_AudioBitrate.SelectedIndex = combo_AudioBitrate.Items.Count / 2;
                }
            }
            catch
            {
                stack_AudioBitrate.Visibility = Visibility.Collapsed;
            }
            // With one value the row is shown but locked; with none it is hidden.
            if (combo_AudioBitrate.Items.Count < 1)
            {
                // Hide the stack
                stack_AudioBitrate.Visibility = Visibility.Collapsed;
            }
            else if (combo_AudioBitrate.Items.Count == 1)
            {
                // Show the stack and disable the combo box
                stack_AudioBitrate.Visibility = Visibility.Visible;
                combo_AudioBitrate.IsEnabled = false;
            }
            else
            {
                // Show the stack
                stack_AudioBitrate.Visibility = Visibility.Visible;
                combo_AudioBitrate.IsEnabled = true;
            }

            combo_AudioSamplerate.Items.Clear();
            string sDefaultSamplerate = null;
            int iDefaultSamplerate = 0;
            try
            {
                sDefaultSamplerate = xmlNode.SelectSingleNode("vSampletrate/@lDeafultValue").Value;
            }
            catch
            {
            }

            iDefaultSamplerate = System.Convert.ToInt32(sDefaultSamplerate, 10);

            string sUserSamplerate = null;
            int iUserSamplerate = 0;
            try
            {
                sUserSamplerate = xmlNode.SelectSingleNode("vSampletrate/@lUserChoice").Value;
            }
            catch
            {
            }

            iUserSamplerate = System.Convert.ToInt32(sUserSamplerate, 10);

            string sValuesSamplerate = null;
            try
            {
                sValuesSamplerate = xmlNode.SelectSingleNode("vSampletrate/@vlValues").Value;
                string[] arrValues = sValuesSamplerate.Split(new char[] { ';' });
                foreach (string sSub in arrValues)
                {
                    if (sSub.Length > 0)
                    {
                        combo_AudioSamplerate.Items.Add(sSub);
                    }
                }
                if (iUserSamplerate < combo_AudioSamplerate.Items.Count)
                {
                    combo_AudioSamplerate.SelectedIndex = iUserSamplerate;
                }
                else
                {
                    combo_AudioSamplerate.SelectedIndex = combo_AudioSamplerate.Items.Count / 2;
                }
            }
            catch
            {
                stack_AudioSamplerate.Visibility = Visibility.Collapsed;
            }
            // Same visibility rule as for the bitrate row: hidden when empty, locked with one
            // value, editable with more.
            if (combo_AudioSamplerate.Items.Count < 1)
            {
                // Hide the stack
                stack_AudioSamplerate.Visibility = Visibility.Collapsed;
            }
            else if (combo_AudioSamplerate.Items.Count == 1)
            {
                // Show the stack and disable the combo box
                stack_AudioSamplerate.Visibility = Visibility.Visible;
                combo_AudioSamplerate.IsEnabled = false;
            }
            else
            {
                // Show the stack
                stack_AudioSamplerate.Visibility = Visibility.Visible;
                combo_AudioSamplerate.IsEnabled = true;
            }

            // A stored mode of 0, or a missing attribute (which converts to 0), selects channel
            // index 1; any other mode selects index 0. SaveAudioProfile maps index 1 back to "0"
            // and everything else to "3", so a stored 1 comes back as 3 after one save.
            string sMode = null;
            int iMode = 0;
            try
            {
                sMode = xmlNode.SelectSingleNode("eStereoMode/@dwUserChoice").Value;
            }
            catch
            {
            }
            iMode = System.Convert.ToInt32(sMode, 10);
            if (iMode == 0)
            {
                combo_AudioChannels.SelectedIndex = 1;
            }
            else
            {
                combo_AudioChannels.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Writes the three audio choices back into the profile file as indexes; an empty combo
        /// writes "-1". The document is saved only after all three attributes are set. If any of
        /// them is missing, the exception is swallowed and the file stays as it was.
        /// </summary>
        private void SaveAudioProfile()
        {
            if (stdProfilePath == null)
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(stdProfilePath);
            XmlElement currElem = xmlDocument.DocumentElement;
            XmlNode xmlNode = null;

            xmlNode = currElem.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            xmlNode = xmlNode.FirstChild;

            if (xmlNode == null)
                return;

            try
            {
                xmlNode.SelectSingleNode("vBitrate/@lUserChoice").Value = combo_AudioBitrate.SelectedIndex.ToString();
                xmlNode.SelectSingleNode("vSampletrate/@lUserChoice").Value = combo_AudioSamplerate.SelectedIndex.ToString();
                if (combo_AudioChannels.SelectedIndex == 1)
                {
                    xmlNode.SelectSingleNode("eStereoMode/@dwUserChoice").Value = "0";
                }
                else
                {
                    xmlNode.SelectSingleNode("eStereoMode/@dwUserChoice").Value = "3";
                }

                xmlDocument.Save(stdProfilePath);
            }
            catch (Exception)
            {
            }
        }
        #endregion ... Audio Profile ...


        #region ... File Converting ...

        // this does the real work
        private void SetXMLAudioProfile()
        {
            //Audio
            SaveAudioProfile();

            // Saves the current audio choices, then reloads the profile and applies the
            // comboAudioBitrate, comboSamplerate and comboChannels choices to the in-memory copy
            // only. The result becomes g_sProfile and g_sExtension and is not written to disk.
            // Because g_sProfile is emptied first, an exception below leaves it empty.
            g_sProfile = "";
            // create XML Document
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(stdProfilePath);
            XmlElement currElem = xmlDocument.DocumentElement;

            XmlNode xmlNode = currElem.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            xmlNode = xmlNode.FirstChild;

            XmlNode xmlChannel = null;
            try
            {
                xmlChannel = xmlNode.SelectSingleNode("eStereoMode/@dwUserChoice");
            }
            catch
            {
            }
            if (xmlChannel != null)
            {
                // Channels are written only when comboAudioBitrate has six items, the same
                // condition under which comboChannels_SelectionChanged filters that list. Index 0
                // stores "3" and any other index stores "0".
                if (comboAudioBitrate.Items.Count == 6)
                {
                    if (comboChannels.SelectedIndex == 0)
                    {
                        xmlChannel.Value = "3";
                    }
                    else
                    {
                        xmlChannel.Value = "0";
                    }
                }
            }
            XmlNode xmlSample = null;
            try
            {
                xmlSample = xmlNode.SelectSingleNode("vSampletrate/@lUserChoice");
                if (xmlSample != null)
                {
                    xmlSample.Value = comboSamplerate.SelectedIndex.ToString();
                }
            }
            catch
            {
            }
            // The chosen bitrate index is stored only when the encoder lists vBitrate values.
            XmlNode xmlBitrate = xmlNode.SelectSingleNode("vBitrate/@vlValues");
            XmlNode xmlValueChoice = null;
            if (xmlBitrate != null)
            {
                xmlValueChoice = xmlNode.SelectSingleNode("vBitrate/@lUserChoice");
                xmlValueChoice.Value = comboAudioBitrate.SelectedIndex.ToString();
            }

            //Extension
            string sExtension = null;
            // The output extension comes from m_CmFile/sFileExt/@defValue. The profile must
            // contain it, because Value is read without a check.
            XmlNode xmlExtension = currElem.SelectSingleNode("m_CmFile/sFileExt/@defValue");
            sExtension = xmlExtension.Value;

            g_sProfile = xmlDocument.InnerXml;
            g_sExtension = sExtension;
        }

        // this does the real work
        private void SetXMLVideoProfile()
        {
            //Audio
            SaveAudioProfile();

            // Does the same job as SetXMLAudioProfile for video profiles. The audio choices are
            // saved to disk and the profile is reloaded. The video controls and the audio combos
            // are then applied to the in-memory copy, and its text becomes g_sProfile.
            g_sProfile = "";
            // create XML Document
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;

            xmlDocument.Load(stdProfilePath);
            XmlElement currElem = xmlDocument.DocumentElement;

            XmlNode xmlNode = currElem.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders");
            xmlNode = xmlNode.FirstChild;

            // Setting video bitrate 
            int iBitrate = (int)videorateSlider.Value;
            xmlNode.SelectSingleNode("iBitrate/@value").Value = iBitrate.ToString();

            // Setting screensize
            string sScreensize = comboScreensize.Text;
            // A size such as "640 x 480" is split at its first and last spaces, giving width "640"
            // and height "480". Text of three characters or fewer, or with no space after the
            // first character, leaves the stored size unchanged. Parts that are not whole numbers
            // throw out of the method.
            if (sScreensize.Length > 3)
            {
                if (sScreensize.IndexOf(" ") > 0)
                {
                    string sWidth = sScreensize.Remove(sScreensize.IndexOf(" "));
                    int iWidth = System.Convert.ToInt32(sWidth, 10);
                    string sHeight = sScreensize.Remove(0, sScreensize.LastIndexOf(" ") + 1);
                    int iHeight = System.Convert.ToInt32(sHeight, 10);
                    xmlNode.SelectSingleNode("iResize_height/@value").Value = iHeight.ToString();
                    xmlNode.SelectSingleNode("iResize_width/@value").Value = iWidth.ToString();
                }
            }

            // Setting Framerate
            double dFramerate = 0.0;
            XmlNode xmlFramerate = currElem.SelectSingleNode("m_CmFile/dFrameRate/@value");
            if (xmlFramerate != null)
            {
                string sFramerate = comboFramerate.Text;
                // A decimal comma becomes a point, so "29,97" is stored as "29.97".
                xmlFramerate.Value = sFramerate.Replace(",",".");

                string sFrame = string.Format("{0:F3}", dFramerate);
                sFrame += " fps";
            }

            XmlNode xmlAudioNode = currElem.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            if (xmlAudioNode != null)
            {
                // Profiles without an audio encoder list leave xmlAudioNode null. The channel and
                // sample-rate lookups catch that case, but the bitrate lookup below needs the node
                // to exist.
                xmlAudioNode = xmlAudioNode.FirstChild;
            }

            XmlNode xmlChannel = null;
            try
            {
                xmlChannel = xmlAudioNode.SelectSingleNode("eStereoMode/@dwUserChoice");
            }
            catch
            {
            }

            if (xmlChannel != null)
            {
                if (comboAudioBitrate.Items.Count == 6)
                {
                    if (comboChannels.SelectedIndex == 0)
                    {
                        xmlChannel.Value = "3";
                    }
                    else
                    {
                        xmlChannel.Value = "0";
                    }
                }
            }
            try
            {
                XmlNode xmlSample = xmlAudioNode.SelectSingleNode("vSampletrate/@lUserChoice");
                xmlSample.Value = comboSamplerate.SelectedIndex.ToString();
            }
            catch
            {
            }

            XmlNode xmlBitrate = xmlAudioNode.SelectSingleNode("vBitrate/@vlValues");
            XmlNode xmlValueChoice = null;
            if (xmlBitrate != null)
            {
                xmlValueChoice = xmlAudioNode.SelectSingleNode("vBitrate/@lUserChoice");
                xmlValueChoice.Value = comboAudioBitrate.SelectedIndex.ToString();
            }

            // Set Image Enhancement
            XmlNode xmlResizeMode = currElem.SelectSingleNode("m_CmFile/eImageEnhanceMode/@dwUserChoice");
            if (xmlResizeMode != null)
            {
                // Both the enhancement and stretch modes are stored one higher than their combo
                // index, so index 0 becomes "1".
                int iUserChoice = comboResizeMode.SelectedIndex + 1;
                xmlResizeMode.Value = iUserChoice.ToString();
            }

            // Set Image Processing - Stretching
            XmlNode xmlStretch = currElem.SelectSingleNode("m_CmFile/eResizeMode/@dwUserChoice");
            if (xmlStretch != null)
            {
                int iUserChoice = comboStretch.SelectedIndex + 1;
                xmlStretch.Value = iUserChoice.ToString();
            }

            // Set keep resolution
            XmlNode xmlKeepResolution = currElem.SelectSingleNode("m_CmFile/eResizeMode/@dwUserChoice");
            // This reads the same eResizeMode attribute that was just written from comboStretch.
            // Choosing index 0 overwrites that value with "0"; any other choice keeps the stretch
            // value.
            if (xmlKeepResolution != null)
            {
                if (comboKeepResolution.SelectedIndex == 0)
                {
                    xmlKeepResolution.Value = "0";
                }
                else
                {
                    // do nothing
                }
            }

            // Set keep framerate
            XmlNode xmlKeepFramerate = currElem.SelectSingleNode("m_CmFile/bChangeFrameRate/@value");
            // Index 0 stores "0" in bChangeFrameRate, and any other index stores "1".
            if (xmlKeepFramerate != null)
            {
                if (comboKeepFramerate.SelectedIndex == 0)
                {
                    xmlKeepFramerate.Value = "0";
                }
                else
                {
                    xmlKeepFramerate.Value = "1";
                }
            }

            // Set split size, we need to know the exact size of the 
            // output file to be sure it's enough for the most complex 
            // part of the movie we need to take 70% of what user wants.
            if (comboSplitSize.SelectedIndex != 0)
            {
                // For example, a choice of "700" is stored as (int)(700 * 0.7) = 490, and
                // hrChangeable is set to "1". Index 0 leaves the profile's split setting as it is.
                // Text that is not a whole number throws.
                int iVal = Convert.ToInt32(comboSplitSize.Text, 10);
                iVal = (int)(iVal * 0.7);

                XmlNode xmlSplitsize = currElem.SelectSingleNode("m_CmFile/llSplittingSize/@value");
                if (xmlSplitsize != null)
                {
                    xmlSplitsize.Value = iVal.ToString();
                }
                XmlNode xmlSplitChanged = currElem.SelectSingleNode("m_CmFile/llSplittingSize/@hrChangeable");
                if (xmlSplitChanged != null)
                {
                    xmlSplitChanged.Value = "1";
                }
            }

            string sExtension = null;
            XmlNode xmlExtension = currElem.SelectSingleNode("m_CmFile/sFileExt/@defValue");
            sExtension = xmlExtension.Value;

            g_sProfile = xmlDocument.InnerXml;
            g_sExtension = sExtension;
        }

        /// <summary>
        /// Starts a run over the checked entries of the current list. The buttons and progress
        /// fields are reset before the counts are known. Starting with an empty list, or with
        /// nothing checked, therefore only changes those fields and returns without switching
        /// views.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (bConverting)
                return;

            // create directory if fail
            if (!Directory.Exists(TextboxConvertPath.Text))
            {
                // A missing target folder is created, so a new folder name typed into the box is
                // accepted.
                Directory.CreateDirectory(TextboxConvertPath.Text);
            }

            // target folder exists
            if (!Directory.Exists(TextboxConvertPath.Text))
            {
                MessageBox.Show(TranslationManager.Instance.GetString("IDS_MSG_T0_INVALID_PATH"), TranslationManager.Instance.GetString("IDS_DLG_T0_APPLICATION_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Only Cancel is offered while a run is active. The finishing branch of
            // ConvertFileList or ConvertDVDList swaps the two buttons back.
            btnDone.Visibility = System.Windows.Visibility.Hidden;
            btnCancel.Visibility = System.Windows.Visibility.Visible;

            // Initialize the progress values.
            txtConvertFile.Text = "";
            txtConvertFormat.Text = "";
            txtConvertSettings.Text = "";
            txtConvertAll.Text = "0 %";
            progConvertCur.Value = 0;
            progConvertAll.Value = 0;

            // Initialize the counter variables.
            int count = 0;
            // The count comes from the list of the current source type and is stored in
            // iListFileCount.
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
                count = listViewVideoFiles.Items.Count;
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
                count = listViewVideoDVD.Items.Count;
            if (count <= 0)
                return;

            txtConvertStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_INFO_WORKING");
            iSelectedAll = 0;
            iSelectedCur = 0;

            dTimeSpanAllTracksToConvert = 0;

            this.sCurConvertPath = null;

            this.iListFileCount = count;
            this.iCurConvertIndex = 0;

            // For files, the checked entries are counted for the progress bar and their lengths
            // are summed: a cut from 30 to 90 adds 60, and an uncut entry adds its full Duration.
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                for (int i = 0; i < listViewVideoFiles.Items.Count; i++)
                {
                    if ((listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[i].IsSelected)
                    {
                        iSelectedAll++;

                        double dCutDuration = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[i].dCutStopPosition - (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[i].dCutStartPosition;
                        if (dCutDuration > 0)
                        {
                            dTimeSpanAllTracksToConvert += dCutDuration;
                        }
                        else
                        {
                            dTimeSpanAllTracksToConvert += (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[i].Duration;
                        }
                    }
                }
                if (iSelectedAll <= 0)
                    return;

                // bConverting is set before the first entry is queued, so a second click returns
                // at the top while this run is active.
                this.bConverting = true;
                this.bConvertCanceled = false;
                this.ConvertFileList();
            }

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                for (int i = 0; i < listViewVideoDVD.Items.Count; i++)
                {
                    if ((listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[i].IsSelected)
                    {
                        // Every checked DVD row counts, titles and chapters alike.
                        iSelectedAll++;
                    }
                }
                if (iSelectedAll <= 0)
                    return;

                this.bConverting = true;
                this.bConvertCanceled = false;
                this.ConvertDVDList();
            }

            // The start time is read after the first entry has been queued and Run has been
            // called. OnConvertProgress measures elapsed time from it.
            dtConStartTime = DateTime.Now;
            txtConvertStartTime.Text = dtConStartTime.ToLongTimeString();

            // The preview is closed and the progress view replaces the main grid. The back button
            // stays disabled until the finishing branch runs.
            CleanUpPlayer();

            grid_Main.Visibility = System.Windows.Visibility.Hidden;
            border_Progress.Visibility = System.Windows.Visibility.Visible;

            btn_NavigateBack.IsEnabled = false;
        }

        /// <summary>
        /// Lets the user pick a writable target folder. The dialog starts at the current target if
        /// it exists, otherwise at Documents. The choice is stored with a trailing backslash, so
        /// "C:\Out" becomes "C:\Out\".
        /// </summary>
        private void btnPath_Click(object sender, RoutedEventArgs e)
        {
            Ralbevel.Util.EMFolderBrowserDialog dlg = new Ralbevel.Util.EMFolderBrowserDialog();
            dlg.DirectoryMustHaveWriteAccess = true;
            dlg.RootFolder = Environment.SpecialFolder.Desktop;
            if (Directory.Exists(TextboxConvertPath.Text))
            {
                dlg.SelectedPath = TextboxConvertPath.Text;
            }
            else
            {
                dlg.SelectedPath = stdUserFolder;
            }
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string strFolderName = dlg.SelectedPath;
                string sSub = strFolderName.Remove(0, strFolderName.Length - 1);
                if (sSub != @"\")
                {
                    strFolderName += @"\";
                }
                TextboxConvertPath.Text = strFolderName;
            }
        }

        /// <summary>
        /// Saves the audio choices to the profile on each change, but only after the Loaded handler
        /// has set bAppInitialized; earlier changes are ignored.
        /// </summary>
        private void qualitySlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (!bAppInitialized)
                return;

            SaveAudioProfile();
        }

        /// <summary>
        /// Swaps the main grid for the advanced settings panel, which getCurrentDialog then reports
        /// as AdvancedSettings.
        /// </summary>
        private void btnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            grid_Main.Visibility = System.Windows.Visibility.Hidden;
            border_AdvancedSettings.Visibility = System.Windows.Visibility.Visible;
        }

        private void btnSaveAdvanced_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCancelAdvanced_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion ... File Converting ...


        #region ... Converting ...

        /// <summary>
        /// Reloads the audio choices from the profile file, discarding unsaved changes in the audio
        /// combos.
        /// </summary>
        private void btnDefaultSettings_Click(object sender, RoutedEventArgs e)
        {
            LoadAudioProfile();
        }


        // this does the real work
        private void ConvertFileList()
        {
            // Queues and starts the next checked file, or finishes the run when none is left or a
            // cancel is pending. It is called from btnStart_Click and again from OnConvertStop
            // after each entry, with iCurConvertIndex marking where the scan resumes. The audio
            // choices are saved first and the profile is sent exactly as it is on disk, so unlike
            // ConvertDVDList no video settings are applied.
            SaveAudioProfile();

            // find next file to convert
            bool bFound = false;
            // The scan stops at the first checked entry at or after iCurConvertIndex, or one past
            // the end. Both of these exits are breaks.
            while (!bFound)
            {
                if(listViewVideoFiles.Items.Count <= iCurConvertIndex)
                    break;
                if ((listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iCurConvertIndex].IsSelected)
                    break;
                iCurConvertIndex++;
            }

            if (listViewVideoFiles.Items.Count > iCurConvertIndex && bConvertCanceled == false)
            {
                VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iCurConvertIndex];

                // Prepare the encoding job for the input file.

                // process the profile
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(stdProfilePath);
                XmlElement currElem = xmlDocument.DocumentElement;
                string sExtension = null;
                XmlNode xmlExtension = currElem.SelectSingleNode("m_CmFile/sFileExt/@defValue");
                sExtension = xmlExtension.Value;
                g_sProfile = xmlDocument.InnerXml;
                g_sExtension = sExtension;

                bConvertCanceled = false;
                // for files
                string sName = objItem.FileLink;
                // A cut with a start but no stop runs to the end: start 30 and stop 0 on an entry
                // with Duration 600 becomes 30 to 600. The new stop is also stored in the entry.
                if (objItem.dCutStartPosition != 0 && objItem.dCutStopPosition == 0)
                {
                    objItem.dCutStopPosition = objItem.Duration;
                }
                // The job carries the entry's cut range and metadata and this control. The three
                // numbers after the profile are the same for every file.
                cEncoder.AddFile(this, objItem.FileLink, objItem.FileName, TextboxConvertPath.Text, g_sExtension, g_sProfile, -1, 0, -1, objItem.dCutStartPosition, objItem.dCutStopPosition, objItem.MetaTitle, objItem.MetaArtist, objItem.MetaAlbum, objItem.MetaComment);
                txtConvertFile.Text = sName;
                txtConvertFormat.Text = g_sExtension.ToUpper();
                txtConvertSettings.Text = string.Format("{0} {1}", TranslationManager.Instance.GetString("IDS_DLG_LU_DETAILS_BITRATE"), combo_AudioBitrate.Text);
                // The entry is counted before Run, so OnConvertProgress treats iSelectedCur - 1
                // entries as finished.
                iSelectedCur++;

                // and go!
                try
                {
                    // Exceptions from Run are swallowed, and the progress view keeps the values
                    // set above.
                    this.cEncoder.Run();
                }
                catch
                {
                }
            }
            else
            {
                // Reset everything
                iCurConvertIndex = 0;
                iSelectedAll = 0;
                iSelectedCur = 0;
                progConvertCur.Value = 0;
                progConvertAll.Value = 1000;
                txtConvertStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_INFO_DONE");
                txtConvertFile.Text = "-";
                txtConvertStopTime.Text = "00:00:00";
                txtConvertAll.Text = "100 %";

                btnDone.Visibility = System.Windows.Visibility.Visible;
                btnCancel.Visibility = System.Windows.Visibility.Hidden;

                btn_NavigateBack.IsEnabled = true;

                // After a cancel, the output last reported by OnConvertProgress for the cancelled
                // item is removed; none is when that item reported no progress.
                if (bConvertCanceled)
                {
                    bConvertCanceled = false;
                    if (sCurConvertPath != null)
                        File.Delete(sCurConvertPath);
                }
                this.sCurConvertPath = null;
                this.bConverting = false;

                // When the shutdown box is checked, Windows is told to shut down at once, closing
                // running programs by force (-s shut down, -f force, -t 0 no delay).
                bool? bShutdown = checkBoxShutdown.IsChecked;
                if (bShutdown.GetValueOrDefault() == true)
                {
                    System.Diagnostics.Process.Start("Shutdown", "-s -f -t 0");
                }
            }
        }

        // this does the real work
        private void ConvertDVDList()
        {
            // find next file to convert
            bool bFound = false;
            // Performs the same role as ConvertFileList for DVD rows and is entered the same way,
            // from btnStart_Click and OnConvertStop. The scan resumes at iCurConvertIndex and
            // stops at the first checked row, whether a title or a chapter.
            while (!bFound)
            {
                if (listViewVideoDVD.Items.Count <= iCurConvertIndex)
                    break;
                if ((listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iCurConvertIndex].IsSelected)
                    break;
                iCurConvertIndex++;
            }

            if (listViewVideoDVD.Items.Count > iCurConvertIndex && bConvertCanceled == false)
            {
                VideoDVDListItem objItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iCurConvertIndex];

                // get datas from dvd-code
                FileInfo fiTitleFile = new FileInfo(objItem.FileLink);
                // A title whose IFO file is gone is skipped: OnConvertStop moves on to the next
                // checked title, or to the finishing branch.
                if (!fiTitleFile.Exists)
                {
                    OnConvertStop();
                    return;
                }

                // Both setters rebuild g_sProfile and g_sExtension from the file on disk. The
                // video one, which applies the audio settings too, runs last, so its result is
                // what AddVideoDVD receives.
                SetXMLAudioProfile();
                SetXMLVideoProfile();
                bConvertCanceled = false;
                double dStart = 0;
                double dStop = 0;
                // A row without chapters is converted by time: lStartTime 50000000 and lDuration
                // 300000000 give 5 and 35 after dividing by 10000000. A row with chapters is sent
                // as 0 to -1.
                if (objItem.iNumberOfChapters == 0)
                {
                    dStart = objItem.lStartTime / 10000000;
                    dStop = (objItem.lStartTime + objItem.lDuration) / 10000000;
                }
                else
                {
                    dStart = 0;
                    dStop = -1;
                }
                // The selected audio and subpicture indexes are turned into the stream IDs the row
                // keeps. The row's own cut range is passed as well.
                int iAudio = (int)objItem.ColLanguageIDs[objItem.iSelectedLanguage];
                int iSubpicture = (int)objItem.ColSubpictureIDs[objItem.iSelectedSubpicture];
                cEncoder.AddVideoDVD(this, objItem.FileLink, objItem.iTitle, TextboxConvertPath.Text, dStart, dStop, iAudio, iSubpicture, objItem.FileName, g_sExtension, g_sProfile, objItem.dCutStartPosition, objItem.dCutStopPosition);
                txtConvertFile.Text = objItem.FileName;
                txtConvertFormat.Text = g_sExtension.ToUpper();
                txtConvertSettings.Text = string.Format("{0} {1}", TranslationManager.Instance.GetString("IDS_DLG_LU_DETAILS_BITRATE"), combo_AudioBitrate.Text);
                iSelectedCur++;

                try
                {
                    this.cEncoder.Run();
                }
                catch
                {
                }
            }
            else
            {
                // Reset everything
                iCurConvertIndex = 0;
                // Unlike the file branch, the overall bar ends at 0, and the file, format,
                // settings and time fields are cleared.
                iSelectedAll = 0;
                iSelectedCur = 0;
                progConvertCur.Value = 0;
                progConvertAll.Value = 0;
                txtConvertStatus.Text = TranslationManager.Instance.GetString("IDS_DLG_T0_INFO_DONE");
                txtConvertFile.Text = "";
                txtConvertFormat.Text = "";
                txtConvertSettings.Text = "";
                txtConvertAll.Text = "100 %";

                btnDone.Visibility = System.Windows.Visibility.Visible;
                btnCancel.Visibility = System.Windows.Visibility.Hidden;

                btn_NavigateBack.IsEnabled = true;

                if (bConvertCanceled)
                {
                    bConvertCanceled = false;
                    if (sCurConvertPath != null)
                        File.Delete(sCurConvertPath);
                }
                this.sCurConvertPath = null;
                this.bConverting = false;

                txtConvertStartTime.Text = "--:--:--";
                txtConvertStopTime.Text = "--:--:--";

                bool? bShutdown = checkBoxShutdown.IsChecked;
                if (bShutdown.GetValueOrDefault() == true)
                {
                    System.Diagnostics.Process.Start("Shutdown", "-s -f -t 0");
                }
            }
        }

        /// <summary>
        /// Updates both progress bars and the remaining time. The overall bar spans 100 points per
        /// checked entry, which assumes each entry reports 0 to 100. With three entries and the
        /// second at 50, Maximum is 300, Value is 150 and the text reads 50 %.
        /// </summary>
        public void OnConvertProgress(int iProgressValue, string outputfile)
        {
            // This is the only place sCurConvertPath gets a path during a run; OnConvertStop
            // clears it once an item finishes. The finishing branch of
            // ConvertFileList/ConvertDVDList deletes this path after a cancel.
            this.sCurConvertPath = outputfile;

            string sFileName = outputfile.Remove(0, outputfile.LastIndexOf("\\") + 1);
            if (sFileName.Length > 50)
            {
                sFileName = sFileName.Remove(50);
                sFileName += "...";
            }

            // set progress of actual track
            progConvertCur.Value = iProgressValue;

            // set progress of all tracks
            progConvertAll.Minimum = 0;
            progConvertAll.Maximum = iSelectedAll * 100;
            progConvertAll.Value = (iSelectedCur - 1) * 100 + iProgressValue;
            int iPercent = (int)(progConvertAll.Value / iSelectedAll);
            txtConvertAll.Text = iPercent + " %";

            // calculate remaining time
                dtConCurTime = DateTime.Now;

                // calculate time of passed
                TimeSpan tsConvertTime = dtConCurTime - dtConStartTime;
                Double dTimeSpanConvertTime = tsConvertTime.TotalSeconds;

                // calculate percent complete
                Double dPercentComplete = (progConvertAll.Value / iSelectedAll);

                // calculate time left to convert
                if (dPercentComplete > 0)
                {
                    // The remaining time scales elapsed time by the share still to do: 120 seconds
                    // at 40 % gives 120 / 40 * 60 = 180 seconds, shown as "00:03:00". At 0 % the
                    // previous estimate is left unchanged.
                    Double dSecLeft = (dTimeSpanConvertTime / dPercentComplete) * (100 - dPercentComplete);
                    txtConvertStopTime.Text = new System.TimeSpan(0, 0, (int)dSecLeft).ToString();
                }
        }

        /// <summary>
        /// Moves the run on after an entry ends. It resets the current bar, advances
        /// iCurConvertIndex past the entry and calls the converter for the current source type,
        /// which queues the next checked entry or finishes. ConvertDVDList also calls it directly
        /// to skip a title whose file is missing.
        /// </summary>
        public void OnConvertStop()
        {
            progConvertCur.Value = 0;

            if (bConvertCanceled == false)
            {
                // this item's output is finished, so a cancel of the next one must not delete it
                this.sCurConvertPath = null;
            }
            this.iCurConvertIndex++;

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
                this.ConvertFileList();

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
                this.ConvertDVDList();
        }

        #endregion ... Converting ...


        #region .. done buttons ..
        /// <summary>
        /// Opens the target folder in the shell. A failure, such as a folder that does not exist,
        /// is ignored.
        /// </summary>
        private void btnOpenTargetFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(TextboxConvertPath.Text);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marks the run as cancelled, aborts the encoder and returns to the main grid at once. The
        /// finishing branch, reached on the next ConvertFileList or ConvertDVDList call, deletes
        /// the output last reported for the aborted entry.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            bConverting = false;
            bConvertCanceled = true;
            cEncoder.Abort();

            // switch to controls
            grid_Main.Visibility = System.Windows.Visibility.Visible;
            border_Progress.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Ends the progress view after a finished run and shows the main grid again.
        /// </summary>
        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // status of the conversion
            bConverting = false;

            // switch to controls
            grid_Main.Visibility = System.Windows.Visibility.Visible;
            border_Progress.Visibility = System.Windows.Visibility.Hidden;
        }
        #endregion

        // clean up the media player
        public void CleanUpPlayer()
        {
            // Closes the mini player and blanks the quick cut fields. Callers use it before the
            // list or the view changes, so the preview does not outlive the entry it showed.
            contrMiniPlayer.ClosePlayerWindow();

            txt_QuickSettingsStartPosition.Text = "-";
            txt_QuickSettingsStopPosition.Text = "-";
            txt_QuickSettingsDuration.Text = "-";
        }

        /// <summary>
        /// Swaps the main grid for the download grid, which getCurrentDialog then reports as
        /// Downloader.
        /// </summary>
        private void btn_Download_Click(object sender, RoutedEventArgs e)
        {
            grid_Main.Visibility = System.Windows.Visibility.Hidden;

            grid_Download.Visibility = System.Windows.Visibility.Visible;
        }

        #region .. advanced settings ..
        /// <summary>
        /// Opens the bitrate calculator, seeded from the video bitrate slider. Mode 0 takes a file
        /// size and derives the bitrate; mode 1 does the reverse. Size per minute is (bitrate +
        /// audio) / 8 * 60 / 1024, multiplied by calcTimeSlider. For example, video 1000 and audio
        /// 128 give 1128 / 8 * 60 / 1024 ≈ 8.26, and a duration of 90 gives 743 after truncation. A
        /// non-numeric audio bitrate returns before the calculator is shown.
        /// </summary>
        private void btnShowCalculator_Click(object sender, RoutedEventArgs e)
        {
            if (comboCalculate.SelectedIndex == 0)
            {
                calcBitrateSlider.IsEnabled = false;
                calcFilesizeSlider.IsEnabled = true;
                stackEstBitrate.Visibility = System.Windows.Visibility.Visible;
                stackEstFilesize.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                calcFilesizeSlider.IsEnabled = false;
                calcBitrateSlider.IsEnabled = true;
                stackEstBitrate.Visibility = System.Windows.Visibility.Collapsed;
                stackEstFilesize.Visibility = System.Windows.Visibility.Visible;
            }
            // The calculator's bitrate slider copies the video slider's limits and value each time
            // it opens.
            calcBitrateSlider.Minimum = videorateSlider.Minimum;
            calcBitrateSlider.Maximum = videorateSlider.Maximum;
            calcBitrateSlider.Value = videorateSlider.Value;

            // Audio bitrate
            int iAudioBitrate = 0;
            try
            {
                iAudioBitrate = System.Convert.ToInt32(comboAudioBitrate.Text, 10);
            }
            catch
            {
                return;
            }

            // Duration
            int iDuration = (int)calcTimeSlider.Value;

            // calc minimum
            double dMin = (videorateSlider.Minimum + iAudioBitrate) / 8.0 * 60.0 / 1024.0;
            // calc maximum
            double dMax = (videorateSlider.Maximum + iAudioBitrate) / 8.0 * 60.0 / 1024.0;
            // calc value
            double dVal = (videorateSlider.Value + iAudioBitrate) / 8.0 * 60.0 / 1024.0;

            calcFilesizeSlider.Minimum = (int)(dMin * iDuration);
            calcFilesizeSlider.Maximum = (int)(dMax * iDuration);
            calcFilesizeSlider.Value = (int)(dVal * iDuration);

            border_Calculator.Visibility = System.Windows.Visibility.Visible;
            // The settings behind the calculator stay dimmed until Cancel or Save restores full
            // opacity.
            grid_AdvancedMain.Opacity = 0.1;
        }

        /// <summary>
        /// Saves the audio choices to the profile on each format change after Loaded.
        /// </summary>
        private void comboFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!bAppInitialized)
                return;

            SaveAudioProfile();
        }

        /// <summary>
        /// Acts only after Loaded, when the bitrate combo is enabled and has six items. Index 1
        /// shows bitrate items 3 to 5 and selects item 4. Any other index shows items 0 to 2 and
        /// selects item 1.
        /// </summary>
        private void comboChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!bAppInitialized)
                return;

            // channel is disabled
            if (!comboAudioBitrate.IsEnabled)
                return;

            // no ogg with mp3
            if (comboAudioBitrate.Items.Count != 6)
                return;

            // stereo selected => value range is 32 - 320
            if (comboChannels.SelectedIndex == 1)
            {
                (comboAudioBitrate.Items[0] as ComboBoxItem).Visibility = Visibility.Collapsed;
                (comboAudioBitrate.Items[1] as ComboBoxItem).Visibility = Visibility.Collapsed;
                (comboAudioBitrate.Items[2] as ComboBoxItem).Visibility = Visibility.Collapsed;
                (comboAudioBitrate.Items[3] as ComboBoxItem).Visibility = Visibility.Visible;
                (comboAudioBitrate.Items[4] as ComboBoxItem).Visibility = Visibility.Visible;
                (comboAudioBitrate.Items[5] as ComboBoxItem).Visibility = Visibility.Visible;
                comboAudioBitrate.SelectedIndex = 4;
            }
            // mono selected => value range is 26 - 224
            else
            {
                (comboAudioBitrate.Items[0] as ComboBoxItem).Visibility = Visibility.Visible;
                (comboAudioBitrate.Items[1] as ComboBoxItem).Visibility = Visibility.Visible;
                (comboAudioBitrate.Items[2] as ComboBoxItem).Visibility = Visibility.Visible;
                (comboAudioBitrate.Items[3] as ComboBoxItem).Visibility = Visibility.Collapsed;
                (comboAudioBitrate.Items[4] as ComboBoxItem).Visibility = Visibility.Collapsed;
                (comboAudioBitrate.Items[5] as ComboBoxItem).Visibility = Visibility.Collapsed;
                comboAudioBitrate.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Keeping the original resolution (index 0) disables the size, stretch and enhancement
        /// choices; any other choice enables them.
        /// </summary>
        private void comboKeepResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!bAppInitialized)
                return;

            if (comboKeepResolution.SelectedIndex == 0)
            {
                comboScreensize.IsEnabled = false;
                comboStretch.IsEnabled = false;
                comboResizeMode.IsEnabled = false;
            }
            else
            {
                comboScreensize.IsEnabled = true;
                comboStretch.IsEnabled = true;
                comboResizeMode.IsEnabled = true;
            }
        }

        /// <summary>
        /// Keeping the original frame rate (index 0) disables the frame-rate choice.
        /// </summary>
        private void comboKeepFramerate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!bAppInitialized)
                return;

            if (comboKeepFramerate.SelectedIndex == 0)
            {
                comboFramerate.IsEnabled = false;
            }
            else
            {
                comboFramerate.IsEnabled = true;
            }
        }
        #endregion ... advanced settings ...

        #region .. calculator ..
        /// <summary>
        /// Closes the calculator without touching videorateSlider.
        /// </summary>
        private void btnCalculateCancel_Click(object sender, RoutedEventArgs e)
        {
            grid_AdvancedMain.Opacity = 1.0;
            border_Calculator.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Copies the calculator's bitrate into the video bitrate slider that SetXMLVideoProfile
        /// reads, then closes the calculator.
        /// </summary>
        private void btnCalculateSave_Click(object sender, RoutedEventArgs e)
        {
            videorateSlider.Value = calcBitrateSlider.Value;

            grid_AdvancedMain.Opacity = 1.0;
            border_Calculator.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Switches which slider is the input, shows the matching estimate, and recalculates at
        /// once.
        /// </summary>
        private void comboCalculate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!bAppInitialized)
                return;

            if (comboCalculate.SelectedIndex == 0)
            {
                calcBitrateSlider.IsEnabled = false;
                calcFilesizeSlider.IsEnabled = true;
                stackEstBitrate.Visibility = System.Windows.Visibility.Visible;
                stackEstFilesize.Visibility = System.Windows.Visibility.Collapsed;
                CalculateBirateValues();
            }
            else
            {
                calcFilesizeSlider.IsEnabled = false;
                calcBitrateSlider.IsEnabled = true;
                stackEstBitrate.Visibility = System.Windows.Visibility.Collapsed;
                stackEstFilesize.Visibility = System.Windows.Visibility.Visible;
                CalculateBirateValues();
            }
        }

        /// <summary>
        /// In mode 0 this slider is an output set by CalculateBirateValues. Returning here keeps
        /// that change from starting another calculation.
        /// </summary>
        private void calcBitrateSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (comboCalculate.SelectedIndex == 0)
                return;

            CalculateBirateValues();
        }

        /// <summary>
        /// In mode 1 the file-size slider is the output, so its changes are ignored for the same
        /// reason.
        /// </summary>
        private void calcFilesizeSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (comboCalculate.SelectedIndex == 1)
                return;

            CalculateBirateValues();
        }

        private void calcTimeSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            CalculateBirateValues();
        }

        /// <summary>
        /// Recomputes the derived slider while the calculator is open. Mode 0 reverses the size
        /// formula: 743 over a duration of 90 gives 743 / 90 / 60 * 8 * 1024 - 128 ≈ 999 after
        /// truncation, one below the 1000 that produced it. Mode 1 resets the file-size slider's
        /// range and value from the bitrate slider. A non-numeric audio bitrate leaves everything
        /// unchanged.
        /// </summary>
        private void CalculateBirateValues()
        {
            if (border_Calculator.Visibility != System.Windows.Visibility.Visible)
                return;

            int iAudioBitrate = 0;
            try
            {
                iAudioBitrate = System.Convert.ToInt32(comboAudioBitrate.Text, 10);
            }
            catch
            {
                return;
            }
            int iDuration = (int)calcTimeSlider.Value;
            if (comboCalculate.SelectedIndex == 0)
            {
                double dBitrate = calcFilesizeSlider.Value / (float)iDuration / 60.0f * 8.0f * 1024.0f - iAudioBitrate;

                calcBitrateSlider.Value = (int)dBitrate;
            }
            else
            {
                // calc minimum
                double dMin = (calcBitrateSlider.Minimum + iAudioBitrate) / 8.0 * 60.0 / 1024.0;
                // calc maximum
                double dMax = (calcBitrateSlider.Maximum + iAudioBitrate) / 8.0 * 60.0 / 1024.0;
                // calc value
                double dVal = (calcBitrateSlider.Value + iAudioBitrate) / 8.0 * 60.0 / 1024.0;

                calcFilesizeSlider.Minimum = (int)(dMin * iDuration);
                calcFilesizeSlider.Maximum = (int)(dMax * iDuration);
                calcFilesizeSlider.Value = (int)(dVal * iDuration);
            }
        }
        //--- end functions for the bitrate calculator
        #endregion ... calculator ...


        #region .. sets to last selected track and re-opens the cut grid ..
        public void SwitchToCutPlayer()
        {
            // Opens the cut view on the highlighted entry of the current list. It blurs and
            // disables the main grid, copies the entry's cut into the working fields, refreshes
            // the time labels and opens the entry in the cut player. Nothing happens when no entry
            // is highlighted.
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                int count = listViewVideoFiles.Items.Count;
                if (count <= 0)
                    return;
                if (listViewVideoFiles.SelectedIndex < 0 || listViewVideoFiles.SelectedIndex >= count)
                    return;

                blurControl(grid_Main);
                border_CutGrid.Visibility = Visibility.Visible;

                // close the player
                try
                {
                    contrCutPlayer.ClosePlayerWindow();
                }
                catch
                {
                }

                int iSelected = listViewVideoFiles.SelectedIndex;
                VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSelected];

                // calculate values for slider
                m_dStartPosition = objItem.dCutStartPosition;
                // These working copies are changed by the set buttons and written back only by
                // btnSaveCut_Click.
                m_dStopPosition = objItem.dCutStopPosition;
                CalculateValues();

                contrCutPlayer.miniPlayer_OpenFile(objItem.FileName, objItem.FileLink);
            }

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                int count = listViewVideoDVD.Items.Count;
                if (count <= 0)
                    return;
                if (listViewVideoDVD.SelectedIndex < 0 || listViewVideoDVD.SelectedIndex >= count)
                    return;

                blurControl(grid_Main);
                border_CutGrid.Visibility = Visibility.Visible;

                // close the player
                try
                {
                    contrCutPlayer.ClosePlayerWindow();
                }
                catch
                {
                }

                int iSelected = listViewVideoDVD.SelectedIndex;
                VideoDVDListItem objItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSelected];

                // calculate values for slider
                m_dStartPosition = objItem.dCutStartPosition;
                m_dStopPosition = objItem.dCutStopPosition;
                CalculateValues();

                contrCutPlayer.miniPlayer_OpenDVD(objItem.FileLink, objItem.iTitle, (int)objItem.ColLanguageIDs[objItem.iSelectedLanguage], (int)objItem.ColSubpictureIDs[objItem.iSelectedSubpicture], objItem.lStartTime / 10000000);
            }
        }
        #endregion ... sets to last selected track and re-opens the cut grid ...


        #region .. setting start and stop times and values..
        /// <summary>
        /// Takes the cut player's current position as the start and refreshes the labels.
        /// </summary>
        private void btnSetStart_Click(object sender, RoutedEventArgs e)
        {
            m_dStartPosition = contrCutPlayer.GetCurrentPosistion();

            CalculateValues();
        }

        /// <summary>
        /// Takes the cut player's current position as the stop and refreshes the labels.
        /// </summary>
        private void btnSetStop_Click(object sender, RoutedEventArgs e)
        {
            m_dStopPosition = contrCutPlayer.GetCurrentPosistion();

            CalculateValues();
        }

        /// <summary>
        /// Refreshes the cut view's start, stop and length labels and the quick settings from the
        /// working positions. A stop of 0 is replaced by the entry's full duration: start 30 with
        /// no stop on a 600-second entry becomes 30 to 600, length 570, shown as "00:09:30". A
        /// start of 0 leaves the start labels as they were. A stop before the start shows the
        /// length as "--:--:--".
        /// </summary>
        private void CalculateValues()
        {
            int iSelected = 0;
            double dDuration = 0;
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                // The highlighted entry is read, so a highlight must exist. SwitchToCutPlayer
                // checks this before its first call.
                iSelected = listViewVideoFiles.SelectedIndex;
                VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSelected];
                dDuration = objItem.Duration;
            }
            else if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_DVD)
            {
                iSelected = listViewVideoDVD.SelectedIndex;
                VideoDVDListItem objItem = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSelected];
                dDuration = objItem.Duration;
            }
            else
            {
                tbDurationTime.Text = "--:--:--";
                txt_QuickSettingsStartPosition.Text = "-";
                txt_QuickSettingsStopPosition.Text = "-";
                txt_QuickSettingsDuration.Text = "-";
                return;
            }

            if (m_dStartPosition > 0)
            {
                string sStart = new System.TimeSpan(0, 0, (int)m_dStartPosition).ToString();
                tbStartTime.Text = sStart;
                txt_QuickSettingsStartPosition.Text = sStart;
            }

            if (m_dStopPosition == 0)
            {
                m_dStopPosition = dDuration;
            }

            if (m_dStopPosition > 0)
            {
                string sStop = new System.TimeSpan(0, 0, (int)m_dStopPosition).ToString();
                tbEndTime.Text = sStop;
                txt_QuickSettingsStopPosition.Text = sStop;
            }

            if (m_dStartPosition > 0 || m_dStopPosition > 0)
            {
                if (m_dStopPosition > 0)
                {
                    m_dDuration = m_dStopPosition - m_dStartPosition;
                }
                else
                {
                    m_dDuration = dDuration - m_dStartPosition;
                }

                if (m_dDuration > 0)
                {
                    string sDuration = new System.TimeSpan(0, 0, (int)m_dDuration).ToString();
                    tbDurationTime.Text = sDuration;
                    txt_QuickSettingsDuration.Text = sDuration;
                }
                else
                {
                    tbDurationTime.Text = "--:--:--";
                }
            }
            else
            {
                string sDuration = new System.TimeSpan(0, 0, (int)dDuration).ToString();
                tbDurationTime.Text = sDuration;
                txt_QuickSettingsDuration.Text = sDuration;
            }
        }
        #endregion ... setting start and stop times and values..
 
        #region .. save - cancel - reset ..
        /// <summary>
        /// Stores the working cut in the highlighted entry when either position is set, then closes
        /// the cut view and refreshes by rerunning the list's click handler. Because
        /// CalculateValues fills an unset stop with the full duration, an unset stop is stored as
        /// that duration rather than 0.
        /// </summary>
        private void btnSaveCut_Click(object sender, RoutedEventArgs e)
        {
            if (m_dStartPosition > 0 || m_dStopPosition > 0)
            {
                int iSelected;
                if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
                {
                    try
                    {
                        iSelected = listViewVideoFiles.SelectedIndex;
                        VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSelected];
                        objItem.dCutStopPosition = m_dStopPosition;
                        objItem.dCutStartPosition = m_dStartPosition;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        iSelected = listViewVideoDVD.SelectedIndex;
                        VideoDVDListItem objChapter = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSelected];
                        objChapter.dCutStopPosition = m_dStopPosition;
                        objChapter.dCutStartPosition = m_dStartPosition;
                    }
                    catch
                    {
                    }
                }
            }

            border_CutGrid.Visibility = Visibility.Hidden;
            unBlurControl(grid_Main);

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                // Rerunning the click handler with null arguments refreshes the quick fields and
                // reopens the mini player on the entry.
                listViewVideoFiles_MouseLeftButtonUp(null, null);
            }
            else
            {
                listViewVideoDVD_MouseLeftButtonUp(null, null);
            }
        }

        /// <summary>
        /// Closes the cut view and leaves the entry's stored cut unchanged. SwitchToCutPlayer
        /// reloads the working positions from the entry the next time it runs.
        /// </summary>
        private void btnCancelCut_Click(object sender, RoutedEventArgs e)
        {
            border_CutGrid.Visibility = Visibility.Hidden;
            unBlurControl(grid_Main);

            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                listViewVideoFiles_MouseLeftButtonUp(null, null);
            }
            else
            {
                listViewVideoDVD_MouseLeftButtonUp(null, null);
            }
        }

        /// <summary>
        /// Clears the working positions and the highlighted entry's stored cut at once, without
        /// closing the cut view. A missing highlight is ignored by the catch.
        /// </summary>
        private void btnResetCut_Click(object sender, RoutedEventArgs e)
        {
            tbStartTime.Text = "--:--:--";
            tbEndTime.Text = "--:--:--";
            tbDurationTime.Text = "--:--:--";
            m_dStartPosition = 0;
            m_dStopPosition = 0;
            m_dDuration = 0;

            int iSelected;
            if (eSourceType == eSOURCE_TYPE.SOURCE_TYPE_FILE)
            {
                try
                {
                    iSelected = listViewVideoFiles.SelectedIndex;
                    VideoFileListItem objItem = (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListItem>)[iSelected];
                    objItem.dCutStopPosition = 0;
                    objItem.dCutStartPosition = 0;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    iSelected = listViewVideoDVD.SelectedIndex;
                    VideoDVDListItem objChapter = (listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListItem>)[iSelected];
                    objChapter.dCutStopPosition = 0;
                    objChapter.dCutStartPosition = 0;
                }
                catch
                {
                }
            }
        }
        #endregion ... save - cancel - reset ...


        // get the quality level of the profile
        private int getQualityLevel()
        {
            // Returns 1 when there is no profile. Otherwise it returns the integer at
            // m_CmDevice/iQualityLevel/@value, which must exist.
            if (stdProfilePath == null)
                return 1;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(stdProfilePath);
            XmlElement currElem = xmlDocument.DocumentElement;
            XmlNode xmlNode = null;

            xmlNode = currElem.SelectSingleNode("m_CmDevice/iQualityLevel/@value");

            int iQualityLevel = System.Convert.ToInt32(xmlNode.Value);

            return iQualityLevel;
        }

        /// <summary>
        /// Marks the control as ready. Change handlers that test bAppInitialized act only from this
        /// point on.
        /// </summary>
        private void ucSEVideoConvert_Loaded(Object sender, RoutedEventArgs e)
        {
            bAppInitialized = true;
        }

        /// <summary>
        /// Tests the Visibility property rather than the new visible state. Hidden saves the audio
        /// choices to the profile; any other value, Visible or Collapsed, reloads them.
        /// </summary>
        private void ucSEVideoConvert_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == System.Windows.Visibility.Hidden)
            {
                SaveAudioProfile();
            }
            else
            {
                LoadAudioProfile();
            }
        }

        /// <summary>
        /// Writes a quality level into the profile file, truncated to an integer so 2.7 is stored
        /// as "2", and saves at once.
        /// </summary>
        private void setQualitySlider(double dQualityLevel)
        {
            if (stdProfilePath == null)
                return;

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(stdProfilePath);
            XmlElement currElem = xmlDocument.DocumentElement;
            XmlNode xmlNode = null;

            xmlNode = currElem.SelectSingleNode("m_CmDevice/iQualityLevel/@value");
            xmlNode.Value = ((int)dQualityLevel).ToString();

            xmlDocument.Save(stdProfilePath);
        }

        /// <summary>
        /// Disables input to the control and shows it faint and blurred (opacity 0.3, radius 5)
        /// while the cut view is on top. unBlurControl restores all three settings.
        /// </summary>
        private void blurControl(UIElement control)
        {
            control.IsEnabled = false;
            control.Opacity = 0.3;

            BlurEffect myBlurEffect = new BlurEffect();
            myBlurEffect.Radius = 5;
            control.Effect = myBlurEffect;
        }

        private void unBlurControl(UIElement control)
        {
            control.Opacity = 1;
            control.Effect = null;
            control.IsEnabled = true;
        }

        /// <summary>
        /// Asks the cut player to resize its window whenever this control's size changes.
        /// </summary>
        private void contrCutPlayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            contrCutPlayer.ResizePlayerWindow();
        }
    }
}
