#region using
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
#endregion
namespace Ralbevel.Localization
{
    /// <summary>
    /// A ResourceManager that reads its texts from translation\&lt;assembly name&gt;_&lt;culture&gt;.xml
    /// beside the program instead of from embedded resources. A culture without a file falls
    /// back through its parents to en-US.
    /// </summary>
    public class XmlResourceManager : ResourceManager
    {
        // the language of the texts a culture without a file gets
        private const string c_sFallbackLanguage = "en-US";

        private readonly string m_sAssemblyName;
        // resource sets read so far, by culture name of the file
        private readonly Dictionary<string, ResourceSet> m_resourceSets = new Dictionary<string, ResourceSet>();

        public XmlResourceManager(string baseName, Assembly assembly, Type usingResourceSet)
            : base(baseName, assembly, usingResourceSet)
        {
            m_sAssemblyName = assembly.GetName().Name;
        }

        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            // the culture itself, then its parents; the invariant culture at the end stands for en-US
            CultureInfo ci = culture;
            while (true)
            {
                bool bInvariant = ci.Equals(CultureInfo.InvariantCulture);
                ResourceSet rs = GetXmlResourceSet(bInvariant ? c_sFallbackLanguage : ci.Name, createIfNotExists);
                if (rs != null || !tryParents || bInvariant)
                {
                    return rs;
                }
                ci = ci.Parent;
            }
        }

        // the set read from the culture's file, or null when there is no such file
        private ResourceSet GetXmlResourceSet(string sCultureName, bool bCreateIfNotExists)
        {
            lock (m_resourceSets)
            {
                ResourceSet rs;
                if (m_resourceSets.TryGetValue(sCultureName, out rs) || !bCreateIfNotExists)
                {
                    return rs;
                }
                string sFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "translation", m_sAssemblyName + "_" + sCultureName + ".xml");
                if (!File.Exists(sFile))
                {
                    return null;
                }
                rs = (ResourceSet)Activator.CreateInstance(ResourceSetType, sFile);
                m_resourceSets.Add(sCultureName, rs);
                return rs;
            }
        }
    }
}
