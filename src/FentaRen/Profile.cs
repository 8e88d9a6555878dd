/*
 * Holds one profile's name, category, description and XML file path as plain strings. Nothing
 * checks or converts these values, so each stays null until it is assigned.
 */
namespace FentaRen
{
    public class Profile
    {
        private string m_sProfileName;
        private string m_sProfileXmlPath;
        private string m_sCategory;
        private string m_sDescription;
        


        public Profile()
        {
        }

        public string Description
        {
            get { return m_sDescription; }
            set { m_sDescription = value; }
        }

        public string Category
        {
            get { return m_sCategory; }
            set { m_sCategory = value; }
        }

        public string Name
        {
            get { return m_sProfileName; }
            set { m_sProfileName = value; }
        }

        public string XmlPath
        {
            get { return m_sProfileXmlPath; }
            set { m_sProfileXmlPath = value; }
        }

        /// <summary>
        /// Returns the name, so a list control that shows an item through ToString displays the
        /// profile's name. Returns null while Name is unset.
        /// </summary>
        public override string ToString()
        {
            return m_sProfileName;
        }
    }
}
