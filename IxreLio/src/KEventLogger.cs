/*
 * Appends severity-tagged lines to one log file, can copy each message to the Windows Application
 * event log, and rolls the file into numbered backups once it reaches a size limit. fnLog opens
 * the file on first use under a static lock shared by every instance, writes the line, and then
 * compares the file's length with fnGetMaxLengthOfFile. At the limit it closes the stream and
 * calls fnGetBackup, which either copies the file to the next free Backup number or has
 * fnReArrangeBackUpfiles shift the older backups down. FileSizeInKb and NoOfBackups start at 0, so
 * set them before logging. Failures while writing the file reach the caller, and a later fnLog
 * after Dispose opens the file again.
 */
using System;
using System.IO;
using System.Resources;
using System.Diagnostics;
using System.Windows.Forms;

namespace IxreLio
{
    public class KEventLogger : IDisposable
    {
        /// <summary>
        /// These values match EventLogEntryType (Error 1, Warning 2, Information 4), so the cast in
        /// LogEvent maps them directly.
        /// </summary>
        public static int ERROR = 1;
        public static int WARNING = 2;
        public static int INFORMATION = 4;

        private int m_nFileSizeinKB;
        private int m_nNoOfBackups;
        private string m_strLogFilePath;
        private FileStream m_oFileStream;
        private StreamWriter m_oStreamWriter;       
        /// <summary>
        /// Static, so writes from all instances in the process are serialized, not just those
        /// through one object.
        /// </summary>
        static public object m_toLock = new object();

        /// <summary>
        /// Shared by every instance; fnGetBackup counts it again from the backups on disk at each
        /// rollover.
        /// </summary>
        private static int m_tnBackUpCounter = 0;

        public KEventLogger(string strLogFilePath)
        {
            m_strLogFilePath = strLogFilePath;
            m_oFileStream = null;
            m_oStreamWriter = null;
        }

        /// <summary>
        /// Only clears the reference; the file is closed through Dispose.
        /// </summary>
        ~KEventLogger()
        {
            if (m_oStreamWriter != null)
            {
                m_oStreamWriter = null;
            }
        }

        public void Dispose()
        {
            lock (m_toLock)
            {
                if (m_oStreamWriter != null)
                {
                    m_oStreamWriter.Close();
                    m_oStreamWriter = null;
                    m_oFileStream = null;
                }
            }
        }

        /// <summary>
        /// Returns 1 on success and -1 if writing to the event log throws.
        /// </summary>
        private int LogEvent(string strEventText, int nLevel)
        {
            int nResult = 1;
            try
            {
                using (EventLog objLog = new EventLog())
                {
                    objLog.Source = "Application";
                    strEventText = "Quatefen : " + strEventText;
                    objLog.WriteEntry(strEventText, (EventLogEntryType)nLevel);
                }
            }
            catch (Exception)
            {
                nResult = -1;
            }
            return nResult;
        }

        /// <summary>
        /// The same as LogEvent, but usable without building a logger.
        /// </summary>
        public static int LogEventStatic(string strEventText, int nLevel)
        {
            int nResult = 1;
            try
            {
                using (EventLog objLog = new EventLog())
                {
                    objLog.Source = "Application";
                    strEventText = "Quatefen : " + strEventText;
                    objLog.WriteEntry(strEventText, (EventLogEntryType)nLevel);
                }
            }
            catch (Exception)
            {
                nResult = -1;
            }
            return nResult;
        }

        public void fnLog(string strMessage, int nSeverity, bool bLogEvent = false, Exception objExcp = null)
        {
            FileInfo objFileInfo = null;
            long lngFileLength;
            string strSeverity = "Info";
            try
            {
                lock (m_toLock)
                {
                    // Opens lazily, so the first call after construction, Dispose or a rollover
                    // creates or reopens the file; Append keeps earlier content.
                    if (m_oFileStream == null)
                    {
                        m_oFileStream = new FileStream(m_strLogFilePath, FileMode.Append);
                        m_oStreamWriter = new StreamWriter(m_oFileStream);
                        // AutoFlush makes the length check below see the bytes just written.
                        m_oStreamWriter.AutoFlush = true;
                    }

                    m_oStreamWriter.Write(System.Threading.Thread.CurrentThread.Name + "  ");

                    m_oStreamWriter.Write(DateTime.Now.ToString() + "  ");
                    // Any severity other than 1 or 2 is written as "Info".
                    if (nSeverity == KEventLogger.ERROR)
                    {
                        strSeverity = "Error";
                    }
                    else if (nSeverity == KEventLogger.WARNING)
                    {
                        strSeverity = "Warning";
                    }
                    m_oStreamWriter.Write(strSeverity + "  ");

                    // Only the stack trace is added; the exception's message is not written.
                    if (objExcp != null)
                    {
                        strMessage = strMessage + " Stack Trace = " + objExcp.StackTrace;
                    }

                    m_oStreamWriter.Write(strMessage);
                    m_oStreamWriter.WriteLine("   ");

                    // The event log gets the message and stack trace, without the thread name or
                    // time.
                    if (bLogEvent == true)
                    {
                        LogEvent(strMessage, nSeverity);
                    }
                    objFileInfo = new FileInfo(m_strLogFilePath);
                    lngFileLength = fnGetMaxLengthOfFile();

                    // The size is checked after the write, so a file can pass the limit by one
                    // line. The stream is closed first so the file can be copied and deleted.
                    if (lngFileLength <= objFileInfo.Length)
                    {
                        m_oFileStream.Close();
                        m_oFileStream = null;
                        m_oStreamWriter = null;
                        fnGetBackup(objFileInfo);
                    }
                }
            }
            catch(Exception exp)
            {
                throw exp;
            }
            finally
            {
                objFileInfo = null;
            }
        }

        private void fnGetBackup(FileInfo oFileInfo)
        {
            try
            {
                // With NoOfBackups 3 and only Backup1 and Backup2 present, the loop stops at 2,
                // and "app.log" is copied to "app.logBackup3.txt".
                m_tnBackUpCounter = 0;
                while (m_tnBackUpCounter < m_nNoOfBackups && System.IO.File.Exists(m_strLogFilePath + "Backup" + (m_tnBackUpCounter + 1).ToString() + ".txt"))
                {
                    m_tnBackUpCounter++;
                }
                if (m_tnBackUpCounter == m_nNoOfBackups)
                {
                    fnReArrangeBackUpfiles(oFileInfo);
                }
                else
                {
                    m_tnBackUpCounter++;
                    string strBackUpFileName = m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt";
                    if (System.IO.File.Exists(strBackUpFileName) == true)
                    {
                        System.IO.File.Delete(strBackUpFileName);
                    }
                    oFileInfo.CopyTo(strBackUpFileName);
                    // Deleting the file makes the next fnLog start a new one.
                    oFileInfo.Delete();
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        private void fnReArrangeBackUpfiles(FileInfo oFileInfo)
        {
            try
            {
                // With NoOfBackups 3, Backup2 goes over Backup1 and Backup3 over Backup2, and the
                // current file becomes Backup3, so Backup1's old content is lost. With NoOfBackups
                // 0 or 1 the loop is skipped and the file overwrites Backup1.
                m_tnBackUpCounter = 1;
                while (m_tnBackUpCounter < m_nNoOfBackups)
                {
                    System.IO.File.Copy(m_strLogFilePath + "Backup" + (m_tnBackUpCounter + 1).ToString() + ".txt",
                                        m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt", true);
                    m_tnBackUpCounter++;
                }
                System.IO.File.Copy(m_strLogFilePath, m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt", true);
                oFileInfo.Delete();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        private long fnGetMaxLengthOfFile()
        {
            try
            {
                // KB to bytes: 2048 gives 2,097,152. A FileSizeInKb of 0 makes the limit 0, so the
                // file rolls over after every write.
                return 1024 * m_nFileSizeinKB;
            }
            catch(Exception exp)
            {
                throw exp;
            }
        }

        public int NoOfBackups
        {
            get { return m_nNoOfBackups; }
            set { m_nNoOfBackups = value; }
        }
        public int FileSizeInKb
        {
            get { return m_nFileSizeinKB; }
            set { m_nFileSizeinKB = value; }
        }
        public string LogFilePath
        {
            get { return m_strLogFilePath; }
            // The size check and backup names read this path each time, while an already open
            // stream keeps writing to the file it opened.
            set { m_strLogFilePath = value; }
        }
    }
}
