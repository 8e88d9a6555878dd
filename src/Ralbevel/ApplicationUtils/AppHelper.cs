#region using
using System;
using System.Diagnostics;
using System.Globalization;
#endregion
namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// Opens the program's help on the product site.
    /// </summary>
    public class AppHelper
    {
        // {0} culture name (e.g. de-DE), {1} topic
        private const string c_sHelpUrl = "http://www.product-site.example/help/{0}/{1}";

        private static readonly AppHelper m_instance = new AppHelper();

        private AppHelper()
        {
        }

        public static AppHelper Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Opens the help page for the culture and topic in the default browser; a start failure
        /// is ignored.
        /// </summary>
        public void CallHelp(CultureInfo culture, string topic)
        {
            Process process = new Process();
            process.StartInfo.FileName = String.Format(c_sHelpUrl, culture.Name, topic);
            try
            {
                process.Start();
            }
            catch
            {
            }
        }
    }
}
