using System.Configuration;

namespace ConfigReader
{
    /// <summary>
    /// Reads the running program's .config. A missing entry throws, so that callers such as KMailer
    /// keep their default.
    /// </summary>
    public class ConfigReader
    {
        public static string fnReadWebConfigData(string strKey)
        {
            string strValue = ConfigurationManager.AppSettings[strKey];
            if (strValue == null)
            {
                throw new ConfigurationErrorsException("No appSettings entry " + strKey);
            }
            return strValue;
        }

        public static string fnReadConnectionString(string strName)
        {
            ConnectionStringSettings objConnection = ConfigurationManager.ConnectionStrings[strName];
            if (objConnection == null)
            {
                throw new ConfigurationErrorsException("No connectionStrings entry " + strName);
            }
            return objConnection.ConnectionString;
        }
    }
}
