/*
 * Exposes the translation manager's languages as a collection view whose current item starts at
 * the current language. The handler is attached after that first move, so only later moves, such
 * as a selection in a bound list, set TranslationManager.Instance.CurrentLanguage.
 */
#region [using]
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using System.Xml.XPath;
#endregion
namespace Ralbevel.Localization
{
    class LanguageViewModel
    {
        // an ICollectionView to show the languages
        public ICollectionView Languages { get; private set; }
        
        public LanguageViewModel()
        {
            Languages = CollectionViewSource.GetDefaultView(TranslationManager.Instance.Languages);
            Languages.MoveCurrentTo(TranslationManager.Instance.CurrentLanguage);
            Languages.CurrentChanged += (s, e) => TranslationManager.Instance.CurrentLanguage = (CultureInfo)Languages.CurrentItem;
        }
    }
}
