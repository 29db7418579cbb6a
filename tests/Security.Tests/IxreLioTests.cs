/*
 * Tests the IxreLio parts end to end. FormProgress is driven through ShowDialog to secure and
 * restore real files. Symm and SymmIOS_Sens are checked on strings, bytes and streams, and
 * KEventLogger is checked as it rolls over into its backups. Each test instance works in its own
 * temporary folder. That folder holds the resource file whose texts become the dialog's label, and
 * Dispose deletes it together with everything the test wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using IxreLio;
using ResourceMgr;
using Xunit;

namespace Security.Tests
{
    public class IxreLioTests : IDisposable
    {
        private readonly string m_strDir = Path.Combine(Path.GetTempPath(), "ixrelio-" + Guid.NewGuid().ToString("N"));

        public IxreLioTests()
        {
            Directory.CreateDirectory(m_strDir);
            // Writes the resource file that fnRunDialog's KResourceMgr("Test", "en_GB", folder)
            // reads, holding the Securing and Restoring texts that the label assertions expect.
            ResourceMgrTests.fnWrite(Path.Combine(m_strDir, "Test.en_GB.resources"), "Securing", "Securing", "Restoring", "Restoring");
        }

        public void Dispose()
        {
            Directory.Delete(m_strDir, true);
        }

        private string fnPath(string strName)
        {
            return Path.Combine(m_strDir, strName);
        }

        private FormProgress fnRunDialog(int nMode, int nType, string strKey, string strSrc, string strDest, KEventLogger objLogger = null)
        {
            FormProgress objForm = new FormProgress();
            objForm.Mode = nMode;
            objForm.Type = nType;
            objForm.Key = strKey;
            objForm.SourceFile = strSrc;
            objForm.DestinationFile = strDest;
            objForm.Email = "user@example.org";
            objForm.Message = "report.pdf";
            objForm.ResourceMgr = new KResourceMgr("Test", "en_GB", m_strDir);
            objForm.Logger = objLogger;
            objForm.ShowDialog();
            return objForm;
        }

        [Fact]
        public void SecuringWritesTheHeaderAndRsaBlocks()
        {
            RSACryptoServiceProvider objRsa = new RSACryptoServiceProvider(1024);
            byte[] baPlain = Encoding.UTF8.GetBytes(new string('x', 300));
            File.WriteAllBytes(fnPath("plain.bin"), baPlain);

            // Type 7 is an arbitrary value, chosen so the header check below can tell that it is
            // written back unchanged.
            FormProgress objForm = fnRunDialog(0, 7, objRsa.ToXmlString(false), fnPath("plain.bin"), fnPath("secured.bin"));

            Assert.Equal(0, objForm.Result);
            Assert.Equal("Securing: report.pdf", objForm.Controls.OfType<Label>().Single().Text);
            using (BinaryReader objReader = new BinaryReader(File.OpenRead(fnPath("secured.bin"))))
            {
                // Header layout as read here: the 5-byte sign, then the e-mail and the message as
                // Int32-length-prefixed UTF-8. After them come the type, one further Int32 that is
                // not checked, and an Int64 giving the length of the encrypted blocks.
                Assert.Equal(5, objReader.ReadBytes(5).Length);
                Assert.Equal("user@example.org", Encoding.UTF8.GetString(objReader.ReadBytes(objReader.ReadInt32())));
                Assert.Equal("report.pdf", Encoding.UTF8.GetString(objReader.ReadBytes(objReader.ReadInt32())));
                Assert.Equal(7, objReader.ReadInt32());
                objReader.ReadInt32();
                // 300 bytes need three blocks of at most 117 bytes, each 128 bytes once encrypted.
                Assert.Equal(3 * 128, objReader.ReadInt64());
                // ReadBytes(1000) asks for more bytes than remain, so getting exactly 384 proves
                // the file ends right after the blocks.
                Assert.Equal(3 * 128, objReader.ReadBytes(1000).Length);
            }
        }

        [Fact]
        public void RestoringGivesBackTheOriginal()
        {
            RSACryptoServiceProvider objRsa = new RSACryptoServiceProvider(1024);
            // 5000 bytes from a seeded Random give the same data on every run. At 117 plain bytes
            // per 1024-bit block, they span 43 blocks, so restoring must join many blocks in
            // order.
            byte[] baPlain = new byte[5000];
            new Random(1).NextBytes(baPlain);
            File.WriteAllBytes(fnPath("plain.bin"), baPlain);
            Assert.Equal(0, fnRunDialog(0, 0, objRsa.ToXmlString(false), fnPath("plain.bin"), fnPath("secured.bin")).Result);

            // Restoring needs the private XML, ToXmlString(true); the public string used for
            // securing would not decrypt.
            FormProgress objForm = fnRunDialog(1, 1, objRsa.ToXmlString(true), fnPath("secured.bin"), fnPath("restored.bin"));

            Assert.Equal(0, objForm.Result);
            Assert.Equal("Restoring: report.pdf", objForm.Controls.OfType<Label>().Single().Text);
            Assert.Equal(baPlain, File.ReadAllBytes(fnPath("restored.bin")));
        }

        [Fact]
        public void RestoringWithAWrongKeyOrNoSourceFailsAndLogs()
        {
            RSACryptoServiceProvider objRsa = new RSACryptoServiceProvider(1024);
            File.WriteAllBytes(fnPath("plain.bin"), new byte[5000]);
            fnRunDialog(0, 0, objRsa.ToXmlString(false), fnPath("plain.bin"), fnPath("secured.bin"));
            KEventLogger objLogger = new KEventLogger(fnPath("error.log"));
            objLogger.FileSizeInKb = 1024;

            // A second, fresh key pair's private part cannot decrypt the blocks, which logs the
            // BlockDecrypt error checked below.
            string strOtherKey = new RSACryptoServiceProvider(1024).ToXmlString(true);
            Assert.Equal(-1, fnRunDialog(1, 1, strOtherKey, fnPath("secured.bin"), fnPath("restored.bin"), objLogger).Result);
            // A source file that does not exist also gives -1, and its name ends up in the log.
            Assert.Equal(-1, fnRunDialog(1, 1, objRsa.ToXmlString(true), fnPath("missing.bin"), fnPath("restored.bin"), objLogger).Result);

            string strLog = File.ReadAllText(fnPath("error.log"));
            // The two spaces follow the severity word, in the same format that fnCheckRollover
            // expects from "Error  first".
            Assert.Contains("Error  In BlockDecrypt", strLog);
            Assert.Contains("missing.bin", strLog);
        }

        [Fact]
        public void SymmRoundTripsAndRejectsAWrongPassword()
        {
            string strCipher = Symm.Encrypt("Geheimer Text äöü", "Passwort1");
            string strPlain;

            Assert.True(Symm.Decrypt(strCipher, "Passwort1", out strPlain));
            Assert.Equal("Geheimer Text äöü", strPlain);
            Assert.False(Symm.Decrypt(strCipher, "Passwort2", out strPlain));
            // On a wrong password the out string is "", not null, which KHelper.Decrypt passes on.
            Assert.Equal("", strPlain);

            DateTime dtToday = DateTime.Today;
            int nDay = dtToday.Day, nMonth = dtToday.Month, nYear = dtToday.Year;
            // Repeats the password formula with int arithmetic, where 3134 / 22 is an integer
            // division. The three numbers are joined as decimal text with no separator, and only
            // the first of them uses the month.
            string strExpected = (nDay * 3134 / 22 + (nYear + 786) + nMonth * nYear).ToString()
                + (nYear * 3134 / 22 + (nDay + 786) + nDay * nYear).ToString()
                + (nYear * 3134 / 22 + (nDay + 786) + nYear * nYear).ToString();
            Assert.Equal(strExpected, Symm.fnGetDynamicPassword());
        }

        [Fact]
        public void SymmIOSSensRoundTripsStringsBytesAndStreams()
        {
            string strPlain;
            Assert.True(SymmIOS_Sens.Decrypt_Sens(SymmIOS_Sens.Encrypt_Sens("Hallo Welt", "pw"), "pw", out strPlain));
            Assert.Equal("Hallo Welt", strPlain);
            // Input that is not Base64 makes Decrypt_Sens return false rather than throw.
            Assert.False(SymmIOS_Sens.Decrypt_Sens("not base64!", "pw", out strPlain));

            // 70000 random bytes from a fixed seed, used both for the byte-array calls and,
            // written to a file, for the stream calls.
            byte[] baPlain = new byte[70000];
            new Random(2).NextBytes(baPlain);
            byte[] baRestored;
            Assert.True(SymmIOS_Sens.Decrypt_Sens(SymmIOS_Sens.Encrypt_Sens(baPlain, "pw"), "pw", out baRestored));
            Assert.Equal(baPlain, baRestored);
            // A wrong password makes the byte overload return false too.
            Assert.False(SymmIOS_Sens.Decrypt_Sens(SymmIOS_Sens.Encrypt_Sens(baPlain, "pw"), "other", out baRestored));

            File.WriteAllBytes(fnPath("plain.bin"), baPlain);
            // The progress counter is passed by ref, and these bounds are all that the test fixes:
            // between 1 and 80 after encrypting, and between 1 and 100 after decrypting.
            int nProgress = 0;
            using (FileStream objSrc = File.OpenRead(fnPath("plain.bin")))
            using (FileStream objSecured = File.Create(fnPath("secured.bin")))
            {
                Assert.True(SymmIOS_Sens.Encrypt_Sens(objSrc, objSecured, "pw", ref nProgress));
            }
            Assert.InRange(nProgress, 1, 80);
            // The counter is reset so the decrypt bounds measure only that run.
            nProgress = 0;
            using (FileStream objSecured = File.OpenRead(fnPath("secured.bin")))
            using (FileStream objPlain = File.Create(fnPath("restored.bin")))
            {
                Assert.True(SymmIOS_Sens.Decrypt_Sens(objSecured, objPlain, "pw", ref nProgress));
            }
            Assert.InRange(nProgress, 1, 100);
            Assert.Equal(baPlain, File.ReadAllBytes(fnPath("restored.bin")));
            using (FileStream objSecured = File.OpenRead(fnPath("secured.bin")))
            using (FileStream objPlain = File.Create(fnPath("wrong.bin")))
            {
                // The stream overload also returns false for a wrong password.
                Assert.False(SymmIOS_Sens.Decrypt_Sens(objSecured, objPlain, "other", ref nProgress));
            }
        }

        [Fact]
        public void EventLoggerRollsIntoBackupsAndShiftsThemDown()
        {
            KEventLogger objLogger = new KEventLogger(fnPath("app.log"));
            // A 1 KB limit with two backups kept makes every padded write below roll the file.
            objLogger.FileSizeInKb = 1;
            objLogger.NoOfBackups = 2;
            fnCheckRollover(fnPath("app.log"), (strMessage, nSeverity) => objLogger.fnLog(strMessage, nSeverity));
        }

        /// <summary>
        /// Each write passes 1 KB, so each rolls the file: into Backup1, Backup2, then with two
        /// backups kept the older ones shift down.
        /// </summary>
        internal static void fnCheckRollover(string strLog, Action<string, int> fnLog)
        {
            // 1024 characters make each message alone pass the 1 KB limit.
            string strPadding = new string('.', 1024);

            fnLog("first" + strPadding, KEventLogger.ERROR);
            fnLog("second" + strPadding, KEventLogger.WARNING);
            Assert.Contains("Error  first", File.ReadAllText(strLog + "Backup1.txt"));
            Assert.Contains("Warning  second", File.ReadAllText(strLog + "Backup2.txt"));

            fnLog("third" + strPadding, KEventLogger.INFORMATION);
            // Trace: first goes to Backup1 and second to Backup2. The third write drops first,
            // moves second down into Backup1 and puts third into Backup2, so after the last roll
            // no live file is left.
            Assert.False(File.Exists(strLog));
            Assert.Contains("second", File.ReadAllText(strLog + "Backup1.txt"));
            Assert.Contains("Info  third", File.ReadAllText(strLog + "Backup2.txt"));
        }
    }
}
