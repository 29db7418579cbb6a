using System.Resources;

namespace ResourceMgr
{
    public class KResourceMgr
    {
        private string m_strApplicationName = "";
        private string m_strCultureName;
        private string m_strResourceDir = "Resources";
        private ResourceManager m_objResourceMgr;

        public string CultureName
        {
            get { return m_strCultureName; }
            set
            {
                m_strCultureName = value;
                fnUpdateCulture();
            }
        }

        /// <summary>
        /// Contructor for the ResourceManagement.
        /// </summary>
        /// <param name="strApplicationName">Name of the application.
        /// The function needs the informations about the prefix of the
        /// used resx/resource file.</param>
        /// <param name="strCultureName">Optional. Name of the culture, i.e. "de-DE".
        /// "en_GB" by default. An empty name also falls back to "en_GB".</param>
        /// <param name="strDir">Directory where the resource file are located.
        /// By default is should be Resources.</param>
        public KResourceMgr(string strApplicationName, string strCultureName = "en_GB", string strDir = "Resources")
        {
            m_strApplicationName = strApplicationName;

            try
            {
                // Trim throws on a null culture name, and the catch below rethrows it to the
                // caller.
                if ("" != strCultureName.Trim())
                {
                    m_strCultureName = strCultureName;
                }
                else
                {
                    //Standard Wert festlegen
                    m_strCultureName = "en_GB";
                }
                m_strResourceDir = strDir;

                fnUpdateCulture();
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the manager whenever the culture changes, and rewrites m_strCultureName to the
        /// normalised name.
        /// </summary>
        private void fnUpdateCulture()
        {
            string strResourcePath = "";

            // Wenn der ResourceMgr erzeugung wurde entlade ihn
            if (m_objResourceMgr != null)
            {
                m_objResourceMgr = null;
            }

            // Any German or English variant collapses to one file: "de-AT" becomes "de_DE" and
            // "en-US" becomes "en_GB", and both checks run in this order.
            if (m_strCultureName.StartsWith("de", System.StringComparison.OrdinalIgnoreCase))
            {
                m_strCultureName = "de_DE";
            }

            if (m_strCultureName.StartsWith("en", System.StringComparison.OrdinalIgnoreCase))
            {
                m_strCultureName = "en_GB";
            }

            strResourcePath = m_strApplicationName + "." + m_strCultureName;

            // ResourceManager file names use underscores, so "fr-FR" becomes "MyApp.fr_FR" and
            // matches a file such as MyApp.fr_FR.resources.
            strResourcePath = strResourcePath.Replace("-", "_");

            // Erzeuge den ResMgr zu der Kultur
            try
            {
                m_objResourceMgr = ResourceManager.CreateFileBasedResourceManager(strResourcePath, m_strResourceDir, null);

                // GetString throws here when the resource file for this culture is absent, so this
                // probe sends a missing culture into the en_GB fallback below instead of failing
                // at the first real lookup.
                m_objResourceMgr.GetString("VERIFY");
            }
            catch
            {
                // Anwendung im englischen Bereich beschäftigen um GB/US/AUS etc abzudecken.
                strResourcePath = m_strApplicationName + ".en_GB";

                // The fallback reads from the same m_strResourceDir and is not probed, so a missing
                // en_GB file surfaces only at lookup time.
                m_objResourceMgr = ResourceManager.CreateFileBasedResourceManager(strResourcePath, m_strResourceDir, null);
            }
        }

        /// <summary>
        /// Read the string from the ResourceFile e.g. "ParameterLoad"
        /// and return the string "Load Parameter" and format it with the arguments.
        /// </summary>
        /// <param name="strKey">Key for the string.</param>
        /// <param name="lstArguments">Optional. The number of arguments must fit with
        /// the number "%". E.g. if you have "Load parameter '%2' for '%1'" you need 2 argument.
        /// For example "Test.Parameter", "Hallo,"Welt".</param>
        /// <returns>Resource string example "Load parameter for 'x'."</returns>
        public string fnGetResourceString(string strKey, System.Collections.Generic.List<string> lstArguments)
        {
            string strResult = "";

            try
            {
                // A missing key gives the key itself, as in the overload without arguments.
                strResult = m_objResourceMgr.GetString(strKey);
                if (strResult == null)
                {
                    strResult = strKey;
                }

                if (lstArguments != null && lstArguments.Count > 0)
                {
                    for (int intFormat = lstArguments.Count - 1; intFormat >= 0; intFormat--)
                    {
                        // Placeholders are numbered from one, so argument 0 fills "%1". Replacing
                        // in descending order fills "%10" and later before "%1" could match them.
                        strResult = strResult.Replace("%" + (intFormat + 1).ToString(), lstArguments[intFormat]);
                    }
                }
            }
            catch (System.Exception)
            {
                //Auch bei der Fehlersuche Programm zum laufen bringen.
            }

            return strResult;
        }

        /// <summary>
        /// Read the string from the ResourceFile e.g. "ParameterLoad"
        /// and return the string "Load Parameter".
        /// </summary>
        /// <param name="strKey">Key for the string.</param>
        /// <returns>Resource string example "Load parameter".</returns>
        public string fnGetResourceString(string strKey)
        {
            string strResult = "";

            try
            {
                strResult = m_objResourceMgr.GetString(strKey);
            }
            catch
            {
                //Auch bei der Fehlersuche Programm zum laufen bringen.

                strResult = strKey;
            }

            // A missing key gives null and an empty entry gives "", and both return the key itself
            // so the caller always gets visible text.
            if (strResult == null)
            {
                strResult = strKey;
            }
            if ("" == strResult)
            {
                strResult = strKey;
            }
            return strResult;
        }
    }
}
