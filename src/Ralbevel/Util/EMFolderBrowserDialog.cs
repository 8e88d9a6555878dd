/*
 * ShowDialog reruns the wrapped picker in a loop and lets HasWriteAccess judge each OK answer, so
 * the flag set through DirectoryMustHaveWriteAccess is the only state deciding whether a pick is
 * probed.
 */
#region using
using System;
using System.IO;
using System.Windows.Forms;
using Ralbevel.Localization;
#endregion
namespace Ralbevel.Util
{
    /// <summary>
    /// The WinForms folder picker; with DirectoryMustHaveWriteAccess set, a folder the user
    /// cannot write to is refused with a message and the picker opens again.
    /// </summary>
    public class EMFolderBrowserDialog
    {
        private readonly FolderBrowserDialog m_dialog = new FolderBrowserDialog();
        /// <summary>
        /// False by default, so ShowDialog returns the picker's first result without probing it.
        /// </summary>
        private bool m_bDirectoryMustHaveWriteAccess = false;

        public string SelectedPath
        {
            get { return m_dialog.SelectedPath; }
            set { m_dialog.SelectedPath = value; }
        }

        public Environment.SpecialFolder RootFolder
        {
            set { m_dialog.RootFolder = value; }
        }

        public bool DirectoryMustHaveWriteAccess
        {
            set { m_bDirectoryMustHaveWriteAccess = value; }
        }

        public DialogResult ShowDialog()
        {
            while (true)
            {
                DialogResult result = m_dialog.ShowDialog();
                // The probe runs only for OK with the flag set, and Cancel returns at once. A
                // refused folder stays in SelectedPath, so the reopened picker starts there.
                if (result != DialogResult.OK || !m_bDirectoryMustHaveWriteAccess || HasWriteAccess(m_dialog.SelectedPath))
                {
                    return result;
                }
                MessageBox.Show(String.Format(TranslationManager.Instance.GetString("IDS_MSG_T0_NO_WRITE_ACCESS"), m_dialog.SelectedPath),
                    TranslationManager.Instance.GetString("IDS_DLG_T0_APPLICATION_NAME"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // tries to create (and at once delete) a file in the folder
        private static bool HasWriteAccess(string sPath)
        {
            try
            {
                string sTestFile = Path.Combine(sPath, Path.GetRandomFileName());
                // CreateNew throws if a file of that random name already exists, which counts as
                // no access. DeleteOnClose removes the file when the empty using block disposes
                // the stream, so a passed probe leaves nothing behind.
                using (FileStream fs = new FileStream(sTestFile, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch
            {
                // Any exception, such as a missing folder or denied access, means no write access.
                return false;
            }
        }
    }
}
