/*
 * Sends application messages to log4net, which is configured from Log4Net.config.xml in the
 * appliance folder when that file exists. fnInitialize loads the configuration, and fnLog writes
 * through the single logger it sets up. fnLog prefixes the session ID, holds one static lock and
 * passes the text to fnSysLog, which maps severity codes to log4net levels. An audit message is
 * logged a second time after the first appender's syslog facility is switched to Audit; the
 * facility is then restored.
 */
using System;
using log4net;
using log4net.Appender;
using System.IO;
using TaldeDex;
using Quatefen.CodeBehindNameSpace;

namespace TalbeTra
{
    public class SysLogger
    {
        /// <summary>
        /// Every message goes through the logger named "Quatefen", so its level and appenders come
        /// from whatever configuration fnInitialize loaded.
        /// </summary>
        private readonly static ILog logger = LogManager.GetLogger("Quatefen");
        private readonly static object m_objLock = new object();
        public static void fnInitialize()
        {
            try
            {
                // A missing or empty appliance folder skips the file lookup and uses the default
                // configuration.
                string applicationDir = cronHybridUpdater.Properties.Settings.Default.appliancefolder;
                if (!string.IsNullOrEmpty(applicationDir))
                {
                    if (!applicationDir.EndsWith(@"\"))
                    {
                        applicationDir += @"\";
                    }

                    // Example: the folder C:\App gets a backslash above and yields
                    // C:\App\Log4Net.config.xml.
                    string syslogConfigPath = applicationDir + "Log4Net.config.xml";
                    if (File.Exists(syslogConfigPath))
                    {
                       // ConfigureAndWatch reloads the settings whenever this file changes, so
                       // appender edits take effect without a restart.
                       log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(syslogConfigPath));
                       CodeBehind.fnLogToFile("Syslog Initialized From File:" + syslogConfigPath);
                    }
                    else
                    {
                        // Without the XML file, Configure() reads the log4net section of the
                        // application's own config file.
                        log4net.Config.XmlConfigurator.Configure();
                        CodeBehind.fnLogToFile("Syslog Initialized");
                    }
                }
                else
                {
                    log4net.Config.XmlConfigurator.Configure();
                }
            }
            catch(Exception)
            {

            }
        }

        public static void fnLog(string strMessage, int nSeverity = 4,string strSessionID = "NO SESSION", Exception objExcp = null, bool bIsAudit = false)
        { 
            // One lock for every message, so none is sent while an audit entry has switched the
            // facility.
            lock (m_objLock)
            {
                // Example: session "abc" and message "Started" give "SESSION ID:abc Started".
                string strFinalMessage = "SESSION ID:" + strSessionID+ " " +strMessage;
                fnSysLog(strFinalMessage, nSeverity, strSessionID, objExcp); 

                if (bIsAudit)
                {

                    // The facility is changed on the repository's first appender, which must be a
                    // RemoteSyslogAppender for this cast to succeed.
                    RemoteSyslogAppender oSyslogAppend = (RemoteSyslogAppender)logger.Logger.Repository.GetAppenders()[0];
                    RemoteSyslogAppender.SyslogFacility nOldFacility = oSyslogAppend.Facility; 
                
                    //Audits will be sent to the "audit" facility
                    oSyslogAppend.Facility = RemoteSyslogAppender.SyslogFacility.Audit;

                    // This audit copy is a second send of the same text; the first send above went
                    // out under the normal facility.
                    fnSysLog(strFinalMessage, nSeverity, strSessionID, objExcp); 
                
                    //Reverting it back to the original setting
                    oSyslogAppend.Facility = nOldFacility;
                } 
            }

        }
        private static void fnSysLog(string strFinalMessage, int nSeverity = 4, string strSessionID = "NO SESSION", Exception objExcp = null)
        {
            // The codes match CodeBehind's ERROR, WARNING and INFO. Any other value, such as 3,
            // logs nothing.
            switch (nSeverity)
            {
                case 1:
                    if (objExcp != null)
                    {
                        logger.Error(strFinalMessage, objExcp);
                    }
                    else
                    {
                        logger.Error(strFinalMessage);
                    }
                    break;
                case 2: 
                    if (objExcp != null)
                    {
                        logger.Warn(strFinalMessage, objExcp);
                    }
                    else
                    {
                        logger.Warn(strFinalMessage);
                    }
                    break;
                case 4:  
                    if (objExcp != null)
                    {
                        logger.Info(strFinalMessage, objExcp);
                    }
                    else
                    {
                        logger.Info(strFinalMessage);
                    }
                    break;
                default:
                    //not a valid selection, do nothing
                    break;
            }
        }
    }
}
