/*
 * Tests KMailer, KHelper and Attributes against a MySQL mailqueue table and file-URL outbox
 * folders. fnSendEmail either queues a row with the password encrypted or, when told to or when
 * the queue cannot take the row, sends at once. fnSendEmailDirectly picks Exchange or Amazon SES
 * from its server argument. Process-wide state that the tests change, an environment variable and
 * a Settings entry, is reset in Dispose so that later tests start clean.
 */
using System;
using System.Configuration;
using System.IO;
using AmazonMailer;
using cronHybridUpdater.Properties;
using KHelperFunctions;
using MySql.Data.MySqlClient;
using Xunit;

namespace Security.Tests
{
    public class KHelperFunctionsTests : IDisposable
    {
        private readonly string m_strDir = Path.Combine(Path.GetTempPath(), "khelper-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The outbox is the folder behind the strServerUrl appSetting, the same file URL that the
        /// queued rows below record as serverurl.
        /// </summary>
        private readonly string m_strOutbox = new Uri(ConfigurationManager.AppSettings["strServerUrl"]).LocalPath;

        public KHelperFunctionsTests()
        {
            Directory.CreateDirectory(m_strDir);
            if (Directory.Exists(m_strOutbox))
            {
                // Clearing the outbox lets the queue test show that nothing was delivered, and
                // lets fnReadSingleMail count only this test's mails.
                Directory.Delete(m_strOutbox, true);
            }
        }

        public void Dispose()
        {
            // Both values are shared by the whole process, so leaving them set would change how
            // later tests send and log.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SES", null);
            Settings.Default["user_logfilepath"] = "";
            Directory.Delete(m_strDir, true);
        }

        private static MySqlConnection fnOpenDatabase()
        {
            // Opens a connection to the "quatefendb" connection string; the caller disposes it.
            MySqlConnection objConnection = new MySqlConnection(ConfigurationManager.ConnectionStrings["quatefendb"].ConnectionString);
            objConnection.Open();
            return objConnection;
        }

        private static string fnReadSingleMail(string strFolder)
        {
            // Exactly one mail must be present; deleting it lets the next send in the same test be
            // counted alone again.
            string[] astrMails = Directory.GetFiles(strFolder, "*.eml");
            Assert.Single(astrMails);
            string strMail = File.ReadAllText(astrMails[0]);
            File.Delete(astrMails[0]);
            return strMail;
        }

        [Fact]
        public void SendEmailQueuesTheWrappedMailWithItsPasswordEncrypted()
        {
            string strSubject = "Queued " + Guid.NewGuid().ToString("N");
            // A unique subject lets the query below find this row alone among rows left by earlier
            // runs. "reseller" turns up in the body as the reseller site's Downloads link.
            Assert.True(KMailer.fnSendEmail("to@example.org", strSubject, "<b>Hi</b>", "", "reseller"));

            using (MySqlConnection objConnection = fnOpenDatabase())
            {
                MySqlCommand objCommand = new MySqlCommand("SELECT serverurl, username, pass, body, mailtype FROM mailqueue WHERE subject = @subject", objConnection);
                objCommand.Parameters.AddWithValue("@subject", strSubject);
                using (MySqlDataReader objReader = objCommand.ExecuteReader())
                {
                    Assert.True(objReader.Read());
                    Assert.Equal("file:///tmp/security-tests-outbox/", objReader.GetString(0));
                    Assert.Equal("mailer@example.org", objReader.GetString(1));
                    Assert.NotEqual("secret", objReader.GetString(2));
                    // The stored password decrypts under an empty key, which KHelper maps to its
                    // default key, the one used to store it.
                    Assert.Equal("secret", KHelper.Decrypt(objReader.GetString(2), ""));
                    string strBody = objReader.GetString(3);
                    Assert.StartsWith("<!DOCTYPE", strBody);
                    Assert.Contains("<span style=\"color:#4687ff;font-weight:normal;\">Hi</span>", strBody);
                    Assert.Contains("https://reseller.mailer.example/Downloads", strBody);
                    Assert.EndsWith("</html>", strBody);
                    // mailtype 0 means HTML, as the fnSendEmailDirectly calls below show: 0 gives
                    // BodyType HTML and 1 gives Text.
                    Assert.Equal(0, objReader.GetInt32(4));
                    Assert.False(objReader.Read());
                }
            }
            // A queued mail is not delivered, so the outbox folder was never even created.
            Assert.False(Directory.Exists(m_strOutbox));
        }

        [Fact]
        public void SendEmailSendsAtOnceWhenAskedOrWithoutTheQueue()
        {
            string strAttachment = Path.Combine(m_strDir, "report.txt");
            File.WriteAllText(strAttachment, "data");
            // The recipients are separated by comma, semicolon and pipe, and each separator
            // becomes ", " in the To line. The sixth argument becomes the Bcc, and "Note" is
            // wrapped in PREAMBLE_START tags in front of the body.
            Assert.True(KMailer.fnSendEmail("a@example.org, b@example.org;c@example.org|d@example.org", "Direct", "plain body", "", "", "boss@example.org", "Note",
                bSendEmailDirectly: true, strAttachmentFileName: strAttachment, bSendBCC: true, bHTML: false));
            string strMail = fnReadSingleMail(m_strOutbox);
            Assert.Contains("From: mailer@example.org", strMail);
            Assert.Contains("To: a@example.org, b@example.org, c@example.org, d@example.org", strMail);
            Assert.Contains("Bcc: boss@example.org", strMail);
            Assert.Contains("Attachments: report.txt", strMail);
            Assert.Contains("BodyType: Text", strMail);
            Assert.EndsWith("\n[PREAMBLE_START]Note[/PREAMBLE_START]plain body", strMail);

            using (MySqlConnection objConnection = fnOpenDatabase())
            {
                // Hiding the table makes the queue insert fail, so the mail must go out at once.
                // The finally block restores the table even when the assertion fails.
                new MySqlCommand("RENAME TABLE mailqueue TO mailqueue_hidden", objConnection).ExecuteNonQuery();
                try
                {
                    Assert.True(KMailer.fnSendEmail("e@example.org", "No queue", "<p>x</p>", "", ""));
                }
                finally
                {
                    new MySqlCommand("RENAME TABLE mailqueue_hidden TO mailqueue", objConnection).ExecuteNonQuery();
                }
            }
            strMail = fnReadSingleMail(m_strOutbox);
            Assert.Contains("To: e@example.org", strMail);
            // With no Bcc given, the Bcc line is empty; the line ends are normalised because the
            // stub writes them with AppendLine.
            Assert.Contains("Bcc: \n", strMail.Replace("\r", ""));
            Assert.Contains("BodyType: HTML", strMail);

            // The queue has no place for an attachment, and a row that it refuses (a sender's name
            // over 255 characters) goes out at once with the password that the server checks.
            File.WriteAllText(Path.Combine(m_strOutbox, "accounts.txt"), "mailer@example.org:secret");
            // These sends succeed only because the password decrypts to "secret", the account that
            // accounts.txt now lists.
            Assert.True(KMailer.fnSendEmail("f@example.org", "Attached", "<p>x</p>", "", "", strAttachmentFileName: strAttachment));
            Assert.Contains("Attachments: report.txt", fnReadSingleMail(m_strOutbox));
            Assert.True(KMailer.fnSendEmail("g@example.org", "Refused", "<p>x</p>", "", "", strSendersName: new string('n', 300)));
            Assert.Contains("To: g@example.org", fnReadSingleMail(m_strOutbox));
        }

        [Fact]
        public void SendEmailDirectlyDeliversThroughExchangeOrAmazon()
        {
            string strExchange = Path.Combine(m_strDir, "exchange");
            // The server is the folder's file URI with a trailing slash, so the Exchange stub
            // writes into that folder. The password is passed encrypted with the default key, and
            // 0 asks for an HTML body.
            Assert.True(KMailer.fnSendEmailDirectly("x@example.org;y@example.org", "Row", "<p>row</p>", new Uri(strExchange + "/").AbsoluteUri, "mailer", KHelper.Encrypt("pw", ""), 0, "Sender", "reply@example.org"));
            string strMail = fnReadSingleMail(strExchange);
            Assert.Contains("To: x@example.org, y@example.org", strMail);
            Assert.Contains("BodyType: HTML", strMail);
            // An https URL cannot be reached, so the direct send returns false instead of
            // throwing.
            Assert.False(KMailer.fnSendEmailDirectly("x@example.org", "Row", "body", "https://mail.example.org/EWS/Exchange.asmx", "mailer", KHelper.Encrypt("pw", ""), 0, "Sender", "reply@example.org"));

            string strSes = Path.Combine(m_strDir, "ses");
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SES", new Uri(strSes + "/").AbsoluteUri);
            // "AMAZON|EUWest1" selects SES in the region named after the pipe. The sender becomes
            // the fixed notifications address shown below, and 1 asks for a text body.
            Assert.True(KMailer.fnSendEmailDirectly("z@example.org", "SES", "text body", "AMAZON|EUWest1", "AKID", KHelper.Encrypt("key", ""), 1, "Quatefen", "reply@example.org"));
            strMail = fnReadSingleMail(strSes);
            Assert.Contains("From: \"Quatefen\" <notifications@mailer.example>", strMail);
            Assert.Contains("Reply-To: reply@example.org", strMail);
            Assert.Contains("Region: eu-west-1", strMail);
            Assert.Contains("BodyType: Text", strMail);

            Settings.Default["user_logfilepath"] = Path.Combine(m_strDir, "mail.log");
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SES", null);
            // With the endpoint unset, SES fails. The exception message is logged at Info into the
            // file that user_logfilepath names, and false is returned.
            Assert.False(KMailer.fnSendEmailDirectly("z@example.org", "SES", "body", "AMAZON|EUWest1", "AKID", KHelper.Encrypt("key", ""), 0, "Quatefen", "reply@example.org"));
            Assert.Contains("Info  Unable to connect to email.eu-west-1.amazonaws.com", File.ReadAllText(Path.Combine(m_strDir, "mail.log")));
        }

        [Fact]
        public void AttributesSetResetAndGetSingleFlags()
        {
            Attributes objAttributes = new Attributes(Attributes.ATTRIBUTES.HIDE_ADD_ROLES_BUTTON);
            objAttributes.fnSetAttribute(Attributes.ATTRIBUTES.RIGHTS_ALLOW_PORTAL_ACCESS);
            objAttributes.fnSetAttribute(Attributes.ATTRIBUTES.CORPORATE_USER_ADDONS_ALLOW_GROUP_DEFINITION_AU);
            // Setting three flags adds their bit values, which gives this sum.
            Assert.Equal(2 + 4 + 1048576, objAttributes.AttributeValue);

            objAttributes.fnResetAttribute(Attributes.ATTRIBUTES.RIGHTS_ALLOW_PORTAL_ACCESS);
            objAttributes.fnResetAttribute(Attributes.ATTRIBUTES.PREVENT_PROFILE_CHANGE);
            // Resetting PREVENT_PROFILE_CHANGE, which was never set, leaves the value unchanged;
            // only the portal flag's 4 is removed.
            Assert.Equal(2 + 1048576, objAttributes.AttributeValue);
            Assert.False(objAttributes.fnGetAttribute(Attributes.ATTRIBUTES.RIGHTS_ALLOW_PORTAL_ACCESS));
            Assert.True(objAttributes.fnGetAttribute(Attributes.ATTRIBUTES.HIDE_ADD_ROLES_BUTTON));
        }
    }
}
