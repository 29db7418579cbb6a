using System;

namespace KHelperFunctions
{
    public class KMailManager
    {
        /// <summary>
        /// The manager site's base URL, ending in "/": appSettings strManagerURL, else the public
        /// manager site.
        /// </summary>
        public static string fnGetManagerURL()
        {
            string strManagerURL = "https://manager.mailer.example/";
            try
            {
                strManagerURL = ConfigReader.ConfigReader.fnReadWebConfigData("strManagerURL");
            }
            catch (Exception) { }
            return strManagerURL;
        }
    }
}
