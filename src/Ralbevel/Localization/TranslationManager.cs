#region using
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
#endregion
namespace Ralbevel.Localization
{
    /// <summary>
    /// The program's one place for translated texts and the current language.
    /// </summary>
    public class TranslationManager
    {
        private static readonly TranslationManager m_instance = new TranslationManager();

        private ITranslationProvider m_translationProvider = null;
        private CultureInfo m_currentLanguage = null;

        public event EventHandler LanguageChanged;

        private TranslationManager()
        {
        }

        public static TranslationManager Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Setting a provider makes its language that matches the UI culture the current
        /// language, else en-US when it has that, else its first one.
        /// </summary>
        public ITranslationProvider TranslationProvider
        {
            get { return m_translationProvider; }
            set
            {
                m_translationProvider = value;
                if (m_translationProvider != null && m_translationProvider.Languages.Count > 0)
                {
                    CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
                    CultureInfo language = m_translationProvider.Languages.FirstOrDefault(c => c.Name == uiCulture.Name)
                        ?? m_translationProvider.Languages.FirstOrDefault(c => c.Name == "en-US");
                    CurrentLanguage = language ?? m_translationProvider.Languages[0];
                }
            }
        }

        /// <summary>
        /// The language of the texts. Setting it makes it the UI culture of this thread, which
        /// the provider's ResourceManager reads, and raises LanguageChanged.
        /// </summary>
        public CultureInfo CurrentLanguage
        {
            get { return m_currentLanguage ?? Thread.CurrentThread.CurrentUICulture; }
            set
            {
                m_currentLanguage = value;
                Thread.CurrentThread.CurrentUICulture = value;
                if (LanguageChanged != null)
                {
                    LanguageChanged(this, EventArgs.Empty);
                }
            }
        }

        // the provider's languages, none without a provider
        public IEnumerable<CultureInfo> Languages
        {
            get
            {
                if (m_translationProvider == null)
                {
                    return new CultureInfo[0];
                }
                return m_translationProvider.Languages;
            }
        }

        /// <summary>
        /// The text for the key in the current language, or the key itself when there is none.
        /// </summary>
        public string GetString(string key)
        {
            if (m_translationProvider == null)
            {
                return key;
            }
            string sText = m_translationProvider.Translate(key) as string;
            return sText ?? key;
        }
    }
}
