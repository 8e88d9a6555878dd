/*
 * Looks up one id for German and for French and expects the German text from its file and the
 * English text for French.
 */
using System.Globalization;
using Ralbevel.Localization;
using Xunit;

namespace FentaRen.Tests
{
    public class TranslationTests
    {
        [Fact]
        public void XmlResourceManager_ReadsShippedFiles_AndFallsBackToEnglish()
        {
            // made as XMLTranslationProvider makes it; reads translation\FentaRen_<culture>.xml
            XmlResourceManager resourceManager = new XmlResourceManager("Resources", typeof(XMLTranslationProvider).Assembly, typeof(XmlResourceSet));

            // Both lookups use the same id, so only the culture decides which text comes back.
            Assert.Equal("Fertig", resourceManager.GetString("IDS_DLG_T0_INFO_DONE", new CultureInfo("de-DE")));
            // there is no French file
            Assert.Equal("Done", resourceManager.GetString("IDS_DLG_T0_INFO_DONE", new CultureInfo("fr-FR")));
        }
    }
}
