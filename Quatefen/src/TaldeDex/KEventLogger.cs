/*
 * Appends timestamped, severity-tagged lines to a text file and rotates the file into numbered
 * backups once it reaches a size limit, with an optional copy to the Windows Application event
 * log. fnLog opens the file on first use and writes under a static lock shared by all instances.
 * After each write it compares the file length with FileSizeInKb × 1024. At that limit it closes
 * the stream, and fnGetBackup either moves the log to the next free BackupN file or, when all
 * NoOfBackups slots are taken, has fnReArrangeBackUpfiles shift them down by one. Dispose releases
 * the file.
 */
using System;
using System.IO;
namespace TaldeDex
{
    public class KEventLogger : IDisposable
    {

        #region Members

        /// <summary>
        /// Static, so the backup count is shared by every instance. fnGetBackup counts it anew from
        /// the backups on disk, so it stays between 0 and NoOfBackups.
        /// </summary>
        static int m_tnBackUpCounter = 0;

        int m_nFileSizeinKB = 0;
        int m_nNoOfBackups = 0;
        string m_strLogFilePath = "";
        FileStream m_oFileStream = null;
        StreamWriter m_oStreamWriter = null;

        /// <summary>
        /// Because this lock is static, every instance serializes its file writes, its rotation and
        /// Dispose on this one object.
        /// </summary>
        public static object m_toLock = new object();

        /// <summary>
        /// The values 1, 2 and 4 equal EventLogEntryType Error, Warning and Information, which
        /// LogEvent relies on when it casts the level.
        /// </summary>
        public static int ERROR             = 1;
        public static int WARNING           = 2;
        public static int INFORMATION       = 4;

        public KEventLogger(string strLogFilePath)
        {
            m_strLogFilePath = strLogFilePath;
            m_oFileStream    = null;
            m_oStreamWriter  = null;
        }
        
        ~KEventLogger()
        {
            if (m_oStreamWriter != null)
            {
                m_oStreamWriter = null; 
            }
        }

        /// <summary>
        /// Closes the file, so a logger built for one message releases it. A later fnLog opens it
        /// again.
        /// </summary>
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
        /// Returns 1 on success and -1 if the event log write throws. The text is prefixed with
        /// "Quatefen : ".
        /// </summary>
        private int LogEvent(string strEventText, int nLevel)
        {
            int nRetVal = 1; 
            try
            {
                using (System.Diagnostics.EventLog oLogger = new System.Diagnostics.EventLog())
                {
                    // With Source "Application", WriteEntry posts to the Application event log.
                    // Any exception from the write becomes the -1 result.
                    oLogger.Source = "Application";
                    strEventText = "Quatefen : " + strEventText; 
                    oLogger.WriteEntry(strEventText, (System.Diagnostics.EventLogEntryType)nLevel);
                }
            }
            catch (Exception)
            {
                nRetVal = -1; 
            }
            return nRetVal;
        }

        public static int LogEventStatic(string strEventText, int nLevel)
        {
            int nRetVal = 1;
            try
            {
                using (System.Diagnostics.EventLog oLogger = new System.Diagnostics.EventLog())
                {
                    oLogger.Source = "Application";
                    strEventText = "Quatefen : " + strEventText;
                    oLogger.WriteEntry(strEventText, (System.Diagnostics.EventLogEntryType)nLevel);
                }
            }
            catch (Exception)
            {
                nRetVal = -1;
            }
            return nRetVal;
        }

        public void fnLog(string strMessage, int nSeverity, bool bLogEvent = false, Exception objExcp = null)
        {
            FileInfo oFileInfo = null;
            try
            {
                long nMaxLength = 0;
                string strSeverity = "Info";

                lock (m_toLock)
                {
                    // The stream is opened lazily and opened again after rotation or Dispose sets
                    // it to null. Append creates the file if it is absent, and FileShare.ReadWrite
                    // lets other handles read or write the file at the same time.
                    if (m_oFileStream == null)
                    {
                        m_oFileStream = new FileStream(m_strLogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        m_oStreamWriter = new StreamWriter(m_oFileStream);
                        // AutoFlush pushes each Write through to the file without an explicit
                        // Flush.
                        m_oStreamWriter.AutoFlush = true;
                    }
                     
                    // A thread without a name adds nothing, so the line then starts with two
                    // spaces.
                    m_oStreamWriter.Write(System.Threading.Thread.CurrentThread.Name + "  ");
                    // Each line holds the thread name, the local time with a separate millisecond
                    // field, the severity and the message, separated by two spaces.
                    m_oStreamWriter.Write(System.DateTime.Now.ToString() + ":" + System.DateTime.Now.Millisecond.ToString() + "  ");
                    // Only 1 and 2 change the label, so 4 and every other code are written as
                    // Info.
                    if (nSeverity == ERROR)
                    {
                        strSeverity = "Error";
                    }
                    if (nSeverity == WARNING)
                    {
                        strSeverity = "Warning";
                    }
                    m_oStreamWriter.Write(strSeverity + "  ");
                    if (objExcp != null)
                    {
                        // Only the stack trace is appended, not the exception's message or type.
                        strMessage = strMessage + " Stack Trace = " + objExcp.StackTrace; 
                    }
                    m_oStreamWriter.Write(strMessage);
                    m_oStreamWriter.WriteLine("   ");
                    if (bLogEvent)
                    {
                        LogEvent(strMessage, nSeverity); 
                    }
 
                    oFileInfo = new FileInfo(m_strLogFilePath);

                    // The size check runs after the write, so a file can pass the limit by its
                    // last message. With FileSizeInKb 2048 the limit is 2,097,152 bytes.
                    nMaxLength = fnGetMaxLengthOfFile();

                    if (nMaxLength <= oFileInfo.Length)
                    {
                        // The stream must be closed before fnGetBackup copies and deletes the
                        // file. The nulls make the next fnLog open a fresh one.
                        m_oFileStream.Close();
                        m_oFileStream = null;
                        m_oStreamWriter = null;

                        fnGetBackup(oFileInfo);
                    } 
                }
            }
            catch (Exception ex)
            {
                ex.ToString(); 
            }
            finally
            {
                oFileInfo = null; 
            }
        }
        private void fnGetBackup(FileInfo oFileInfo)
        {
            try
            {
                // This counts consecutive backups on disk, starting at Backup1. Example: log path
                // app.log with app.logBackup1.txt and app.logBackup2.txt present gives 2, and this
                // write then goes to app.logBackup3.txt.
                m_tnBackUpCounter = 0;
                while (m_tnBackUpCounter < m_nNoOfBackups && File.Exists(m_strLogFilePath + "Backup" + (m_tnBackUpCounter + 1).ToString() + ".txt"))
                {
                    m_tnBackUpCounter++;
                }
                // When all NoOfBackups slots are full, the oldest backup is dropped by shifting
                // the files instead of adding a new number.
                if (m_tnBackUpCounter == m_nNoOfBackups)
                {
                    fnReArrangeBackUpfiles(oFileInfo);
                }
                else
                {
                    m_tnBackUpCounter++;
                    string strFilePath = m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt";
                    if (System.IO.File.Exists(strFilePath))
                    {
                        System.IO.File.Delete(strFilePath);
                    }
                    // Copying and then deleting empties the live path, so the next fnLog starts a
                    // new file.
                    oFileInfo.CopyTo(strFilePath);
                    oFileInfo.Delete();
                }
            }
            catch (Exception ex)
            {
                ex.ToString(); 
            }
        }

        private void fnReArrangeBackUpfiles(FileInfo oFileInfo)
        {
            try
            {
                // Example with NoOfBackups 3: Backup2 overwrites Backup1, Backup3 overwrites
                // Backup2, and the log then becomes Backup3, so the lowest number holds the oldest
                // kept file.
                m_tnBackUpCounter = 1;
                while (m_tnBackUpCounter < m_nNoOfBackups)
                {
                    File.Copy(m_strLogFilePath + "Backup" + (m_tnBackUpCounter + 1).ToString() + ".txt", m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt", true);
                    m_tnBackUpCounter++;
                }
                File.Copy(m_strLogFilePath, m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt", true);
                oFileInfo.Delete(); 
            }
            catch (Exception ex)
            {
                ex.ToString(); 
            }
        }

        private long fnGetMaxLengthOfFile()
        {
            long nMaxLength = 0;
            try
            {
                // If FileSizeInKb is left at 0, the limit is 0 and each write triggers rotation.
                // The 2,097,152 fallback is used only if this multiplication throws.
                nMaxLength = 1024 * m_nFileSizeinKB;
            }
            catch (Exception ex)
            {
                 ex.ToString();
                 nMaxLength = 2097152;//2MB
            } 
            return nMaxLength;

        }

        #endregion

        #region properties

        public int NoOfBackups
        {
            get { return m_nNoOfBackups; }
            set { m_nNoOfBackups = value; }
        }

        public int FileSizeInKb
        {
            get { return m_nFileSizeinKB; }
            set { m_nFileSizeinKB = value;}
        } 

        public string LogFilePath
        {
            get { return m_strLogFilePath; }
            set { m_strLogFilePath = value; }
        }

        #endregion
        
    }
} 
