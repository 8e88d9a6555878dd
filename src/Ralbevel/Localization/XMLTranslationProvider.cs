/*
 * Supplies translated strings from XML resource files and lists the languages they cover. The
 * constructor creates the XmlResourceManager that Translate reads from, then fills the language
 * list from the translation folder under the program's base directory. In design mode only en-US
 * is listed. At run time a missing folder or a folder with no matching files throws
 * MissingComponentException.
 */
#region using
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Ralbevel.Exceptions;
using System.Windows;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
#endregion
namespace Ralbevel.Localization
{
    public class XMLTranslationProvider : ITranslationProvider
    {
        /// <summary>
        /// Static, so FillLanguages runs for one instance at a time even though each instance has
        /// its own list.
        /// </summary>
        private static object m_lock = new object();

        private readonly XmlResourceManager _resourceManager;
        
        #region Private Variablen
        // managing languages
        private List<CultureInfo> languages = new List<CultureInfo>();
        #endregion Private Variablen

        public XMLTranslationProvider(string baseName, Assembly assembly)
        {
            _resourceManager = new XmlResourceManager(baseName, assembly, typeof(XmlResourceSet));
            FillLanguages();
        }

        

        private void FillLanguages()
        {
            lock (m_lock)
            {
                languages.Clear();
                // The default value of IsInDesignModeProperty is true only inside a designer,
                // where the translation folder is not read.
                if ((bool)System.ComponentModel.DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                {
                    // we're in design mode
                    languages.Add(new CultureInfo("en-US"));
                }
                else
                {
                    // find translation
                    var translationFolder = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"translation"));
                    if (!translationFolder.Exists)
                    {
                        Trace.WriteLine(String.Format("#### ERROR: No translation folder found in  '{0}'!!!", AppDomain.CurrentDomain.BaseDirectory));
                        throw new MissingComponentException(translationFolder.FullName, ActionType.OfferRepairAndOrUpdateFromBugreport);
                    }

                    // The name is taken from the assembly that contains this class, not from the
                    // assembly argument, for example "FentaRen_de-DE.xml".
                    var xmlFiles = translationFolder.GetFiles(Assembly.GetExecutingAssembly().GetName().Name + "_??-??.xml");   // only 2 question marks allowed for culture name
                    if (xmlFiles.Length == 0)
                    {
                        Trace.WriteLine(String.Format("No resource XML files found in  {0}!!!", AppDomain.CurrentDomain.BaseDirectory));
                        throw new MissingComponentException("Missing Translation XML", ActionType.OfferRepairAndOrUpdateFromBugreport);
                    }

                    foreach (var f in xmlFiles)
                    {
                        var doc = new XmlDocument();
                        doc.Load(f.FullName);
				        // A file whose root element has no Language attribute makes this line
				        // throw.
				        var sXMLLanguage = doc.DocumentElement.Attributes["Language"].Value;

				        var fn = f.Name;
				        // The five characters after the last '_' are the culture name;
				        // "FentaRen_de-DE.xml" gives "de-DE".
				        var cult = fn.Substring(fn.LastIndexOf("_") + 1, 5);

				        // Check if current culture is the one delivered by filename
				        if (!CultureInfo.GetCultures(CultureTypes.AllCultures).Any(c => c.Name.Equals(sXMLLanguage)) )
				        {
                            // A root Language value that matches no culture name exactly, case
                            // included, is traced and the file is skipped.
                            Trace.WriteLine("LOCALISATION ERROR: " + sXMLLanguage + " is not a valid CultureInfo. Please check " + f.FullName);
                        }
				        else if (String.Compare(cult,sXMLLanguage,true) != 0)
				        {
                            // The filename's culture must equal the Language value, ignoring case;
                            // a mismatch is traced and the file is skipped.
                            Trace.WriteLine("LOCALISATION ERROR: " + sXMLLanguage + " doesn't fit to " + f.FullName);
                        }
                        else languages.Add(new CultureInfo(sXMLLanguage));
                    }
                }
            }
        }

        /// <summary>
        /// Returns whatever GetString gives for the key, which may be null when the key is absent.
        /// </summary>
        public object Translate(string key)
        {
            // this methode directly translates the requested string from the current language
            return _resourceManager.GetString(key);
        }

        /// <summary>
        /// The list itself is returned, not a copy, so callers see and can change the same list.
        /// </summary>
        public IList<CultureInfo> Languages
        {
            get { return languages; }
        }
    }
}
