using TaldeDex;
using System;

namespace Quatefen.CodeBehindNameSpace
{
    public class CodeBehind
    {
        public static int ERROR = 1; 
        public static int WARNING = 2;
        public static int INFO = 4;
        /// <summary>
        /// Severity uses the same codes as KEventLogger: 1 error, 2 warning, 4 info. Every
        /// exception is swallowed so logging never fails the caller.
        /// </summary>
        public static void fnLogToFile(string strMessage, int nSeverity = 4, string strSessionID = "NO SESSION", Exception objExcp = null, bool bAuditable = false)
        {
            try
            {
                bool bEnableSysLog = false;
                bool bEnableLogging = cronHybridUpdater.Properties.Settings.Default.user_enablelogging;
                string strLogFilePath = cronHybridUpdater.Properties.Settings.Default.user_logfilepath; 
                // user_enablelogging False or an empty or missing path turns off file logging. A new
                // logger is built per call, so the file is opened, written and released each time.
                if (bEnableLogging && !string.IsNullOrEmpty(strLogFilePath))
                { 
                    using (KEventLogger oLogger = new KEventLogger(strLogFilePath))
                    {
                        // 2048 KB gives a limit of 1024 * 2048 = 2,097,152 bytes before the file
                        // rolls over.
                        oLogger.FileSizeInKb = 2048;
                        oLogger.NoOfBackups = 100;
                        oLogger.fnLog(strMessage, nSeverity, false, objExcp); 
                    }
                }
                if (bEnableSysLog)
                {
                    TalbeTra.SysLogger.fnLog(strMessage,nSeverity,strSessionID,objExcp,bAuditable); 
                }
            }
            catch (Exception) { }
        }
    }
} 
