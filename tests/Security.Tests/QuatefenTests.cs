/*
 * Tests three logging paths against a temporary folder that is unique to each test: a static file
 * logger, a rolling event logger and a syslog sender. The constructor creates the folder and
 * points the shared user_logfilepath setting at a log inside it. Dispose clears that setting and
 * deletes the folder. The syslog test reads its UDP port from the Log4Net config in the test
 * output folder, then listens on loopback for the datagrams.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using cronHybridUpdater.Properties;
using Quatefen.CodeBehindNameSpace;
using TalbeTra;
using TaldeDex;
using Xunit;

namespace Security.Tests
{
    public class QuatefenTests : IDisposable
    {
        /// <summary>
        /// The Guid suffix gives each test instance its own folder, so files left by one test
        /// cannot satisfy another's asserts.
        /// </summary>
        private readonly string m_strDir = Path.Combine(Path.GetTempPath(), "quatefen-" + Guid.NewGuid().ToString("N"));

        public QuatefenTests()
        {
            Directory.CreateDirectory(m_strDir);
            Settings.Default["user_logfilepath"] = Path.Combine(m_strDir, "quatefen.log");
        }

        public void Dispose()
        {
            // Clearing the setting first keeps the shared setting from pointing into the folder
            // that the next line deletes.
            Settings.Default["user_logfilepath"] = "";
            Directory.Delete(m_strDir, true);
        }

        [Fact]
        public void LogToFileWritesTheSeverityAndNeverThrows()
        {
            CodeBehind.fnLogToFile("disk full", CodeBehind.WARNING);
            // The file is released after each message, so it opens without sharing.
            using (FileStream objFile = new FileStream(Settings.Default.user_logfilepath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Contains("Warning  disk full", new StreamReader(objFile).ReadToEnd());
            }

            // Neither a path under a folder that does not exist nor an empty path may throw or
            // create a file, so the top folder still holds only the first log.
            Settings.Default["user_logfilepath"] = Path.Combine(m_strDir, "missing", "quatefen.log");
            CodeBehind.fnLogToFile("lost");
            Settings.Default["user_logfilepath"] = "";
            CodeBehind.fnLogToFile("nowhere");
            Assert.Single(Directory.GetFiles(m_strDir));
        }

        [Fact]
        public void EventLoggerRollsIntoBackupsAndSwallowsErrors()
        {
            KEventLogger objLogger = new KEventLogger(Path.Combine(m_strDir, "app.log"));
            // A 1 KB limit and two backups make rollover happen after a few messages, written
            // through the delegate handed to the check.
            objLogger.FileSizeInKb = 1;
            objLogger.NoOfBackups = 2;
            IxreLioTests.fnCheckRollover(Path.Combine(m_strDir, "app.log"), (strMessage, nSeverity) => objLogger.fnLog(strMessage, nSeverity));

            // This test passes only if logging into a missing folder returns without throwing.
            new KEventLogger(Path.Combine(m_strDir, "missing", "app.log")).fnLog("lost", KEventLogger.ERROR);
        }

        [Fact]
        public void SysLoggerSendsEachSeverityAndAuditsToTheListener()
        {
            string strConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log4Net.config.xml");
            XmlDocument objConfig = new XmlDocument();
            objConfig.Load(strConfig);
            int nPort = int.Parse(objConfig.SelectSingleNode("//remotePort/@value").Value);
            Settings.Default["appliancefolder"] = AppDomain.CurrentDomain.BaseDirectory;

            using (UdpClient objListener = new UdpClient(new IPEndPoint(IPAddress.Loopback, nPort)))
            {
                // With a 5 second timeout, Receive throws rather than hangs when an expected
                // datagram never arrives.
                objListener.Client.ReceiveTimeout = 5000;
                SysLogger.fnInitialize();
                Assert.Contains("Syslog Initialized From File:", File.ReadAllText(Settings.Default.user_logfilepath));

                // No datagram may come from this level-3 message, since the first one received
                // must be hello.
                SysLogger.fnLog("dropped", 3, "S1");
                SysLogger.fnLog("hello", CodeBehind.INFO, "S1");
                // With the audit flag set, two datagrams are sent: user facility <12> (1*8+4) and
                // audit <108> (13*8+4).
                SysLogger.fnLog("changed", CodeBehind.WARNING, "S1", null, true);
                SysLogger.fnLog("failed", CodeBehind.ERROR, "S1");

                // PRI is facility * 8 + severity: user is 1, audit 13; error 3, warning 4, info 6.
                string[] astrExpected = { "<14>", "hello", "<12>", "changed", "<108>", "changed", "<11>", "failed" };
                // The array holds pairs of PRI prefix and message text, read in the order they
                // were sent.
                for (int i = 0; i < astrExpected.Length; i += 2)
                {
                    IPEndPoint objFrom = null;
                    string strDatagram = Encoding.UTF8.GetString(objListener.Receive(ref objFrom));
                    Assert.StartsWith(astrExpected[i], strDatagram);
                    Assert.Contains("SESSION ID:S1 " + astrExpected[i + 1], strDatagram);
                }
            }
        }
    }
}
