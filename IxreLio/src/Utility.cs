/*
 * Logs exceptions through a given event logger or a static fallback, builds the application's
 * folder path under the user's application data folder, and makes sure a directory exists,
 * reporting failure as false instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace IxreLio
{
    class Utility
    {
        public static void fnLogException(KEventLogger objEventLogger, Exception objException, string strFunctionName, string strOtherInfo)
        {
            string tstrLog;
            tstrLog = "In " + strFunctionName + ", Exception : " + objException.Message + "\r\n" + strOtherInfo;
            if (objEventLogger != null)
            {
                // Only this branch passes the exception object itself; the static fallback below
                // logs the text alone.
                objEventLogger.fnLog(tstrLog, KEventLogger.ERROR, true, objException);
            }
            else
            {
                KEventLogger.LogEventStatic(tstrLog, KEventLogger.ERROR);
            }
        }

       static public string fnGetAppBasePath()
        {
            string strDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // The path is only built here, not created; fnCheckDirectory can create it.
            strDir = strDir + "\\" + Constants.APP_NAME;
            return strDir;
        }
        public static bool fnCheckDirectory(string strDirectory)
        {
            bool bSuccess = true;            
            try
            {
                if (!System.IO.Directory.Exists(strDirectory))
                {
                    System.IO.Directory.CreateDirectory(strDirectory);
                }
            }
            catch (Exception ex)
            {
                KEventLogger.LogEventStatic(ex.Message, KEventLogger.ERROR);
                bSuccess = false;
            }
            return bSuccess;
        }
    }
}
