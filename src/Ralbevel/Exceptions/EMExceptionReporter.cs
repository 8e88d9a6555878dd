#region using
using System;
using System.Diagnostics;
using System.Windows.Forms;
#endregion
namespace Ralbevel.Exceptions
{
    /// <summary>
    /// Reports an exception nothing else caught: a trace line with the whole exception and a
    /// message box with its message. The exception may be null (UnhandledExceptionEventArgs
    /// can carry a non-Exception object).
    /// </summary>
    public class EMExceptionReporter
    {
        public EMExceptionReporter(Exception ex)
        {
            Trace.WriteLine("#### UNHANDLED EXCEPTION: " + ex);

            string sMessage = (ex != null) ? ex.Message : "An unknown error occurred.";
            MessageBox.Show(sMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
