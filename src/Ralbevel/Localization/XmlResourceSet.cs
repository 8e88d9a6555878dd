#region using
using System.Resources;
using System.Xml;
#endregion
namespace Ralbevel.Localization
{
    /// <summary>
    /// The texts of one translation file:
    /// &lt;Translation Language="de-DE"&gt;&lt;String Key="..." Value="..." /&gt;...&lt;/Translation&gt;
    /// </summary>
    public class XmlResourceSet : ResourceSet
    {
        public XmlResourceSet(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            foreach (XmlElement element in doc.DocumentElement.SelectNodes("String"))
            {
                Table[element.GetAttribute("Key")] = element.GetAttribute("Value");
            }
        }
    }
}
