#region using
using System.Collections.Generic;
using System.Globalization;
#endregion
namespace Ralbevel.Localization
{
    /// <summary>
    /// A source of translated texts, e.g. the XMLTranslationProvider.
    /// </summary>
    public interface ITranslationProvider
    {
        // the text for a key in the current UI culture
        object Translate(string key);

        // the languages the provider has texts for
        IList<CultureInfo> Languages { get; }
    }
}
