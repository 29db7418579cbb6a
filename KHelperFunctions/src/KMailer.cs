/*
 * Builds outgoing mail bodies and then either stores each message as a row in a MySQL mailqueue
 * table or sends it at once through MailClient or AmazonMailer.AmazonMailClient. fnSendEmail wraps
 * the caller's HTML in the markup from fnEmailTop and fnEmailBottom, restyles bold and link tags,
 * and reads server and credential settings from configuration. It queues the message unless an
 * attachment, a bcc, an explicit flag, a missing table or a database error forces an immediate
 * send. fnSendEmailDirectly takes the same fields a queue row holds, including the encrypted
 * secret and the "AMAZON|" server prefix, and picks its sending client from that prefix. The
 * fnEmailTopNew and fnEmailBottomNew pair build a second layout whose open tags match each other
 * but not the first pair.
 */
using System;
using System.IO;
using MySql.Data.MySqlClient;
using KHelperFunctions;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
namespace KHelperFunctions
{
    /// <summary>
    /// Holds only static members, and every method works from its parameters, configuration reads
    /// and KMailManager, so no state is shared between calls.
    /// </summary>
    public class KMailer
    {
        /// <summary>
        /// The private constructor stops callers from creating instances, so the class is used only
        /// through its static methods.
        /// </summary>
        private KMailer()
        {
        }
        /// <summary>
        /// Returns true when a mailqueue row is inserted or when MailClient.SendMail returns 0, and
        /// false otherwise. The body is assembled first, outside the try block, so an exception
        /// there, such as one from a null strHtmlBody, reaches the caller instead of becoming
        /// false. On the direct path strEmailID may hold several recipients separated by commas,
        /// semicolons, spaces or pipes, while a queued row stores the string unchanged.
        /// </summary>
        public static bool fnSendEmail(string strEmailID, string strSubject, string strHtmlBody, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText, string strReplyTo = "", string strPreamble = "", string strHelpURL = "", bool bSendEmailDirectly = false, string strAdditionalData = "", string strAttachmentFileName = "", bool bIgnoreHeaderAndFooter = false, bool bSendBCC = false, string strSendersEmailAddress = "notifications@mailer.example", string strSendersName = "Quatefen Security", bool bSendEmailViaAmazon = false, bool bHTML = true, bool bDeleteAttachmentAfterSending = true)
        {
            // Starts false and is set true only after a successful insert or a zero send result,
            // so any exception caught below leaves the method returning false.
            bool bEmailSuccessful = false;
            KMailManager.fnGetManagerURL();
            string strFullBody = "";
            // With bHTML the body may get the standard header and footer. Without it the text is
            // used as given, apart from the preamble markers.
            if (bHTML)
            {

                // An empty strAdditionalData selects full HTML wrapping. A non-empty value skips
                // the header and footer, puts the preamble between markers, and the queue row then
                // carries the additional data.
                if (string.IsNullOrEmpty(strAdditionalData))
                {
                    if (!bIgnoreHeaderAndFooter)
                    {
                        strFullBody = fnEmailTop(strPreamble);
                        // Rewrites exact tags, so "<b>Hi</b>" becomes "<span style=...>Hi</span>"
                        // with a blue, normal-weight style, and "<a href=..." gains a style
                        // attribute. Only the literals "<b>", "<strong>" and "<a " match, so
                        // "<br/>", "<b class=...>" or "<A " stay as they are. The result sits
                        // between fnEmailTop's open paragraph and fnEmailBottom's closing tags.
                        strFullBody += strHtmlBody.Replace("<b>", "<span style=\"color:#4687ff;font-weight:normal;\">").Replace("</b>", "</span>").Replace("<a ", "<a style=\"color:#4687ff;font-weight:normal;\" ")
                            .Replace("<strong>", "<span style=\"color:#4687ff;font-weight:normal;\">").Replace("</strong>", "</span>");
                        strFullBody += fnEmailBottom(strHelpURL, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText);
                    }
                    else
                    {
                        // With bIgnoreHeaderAndFooter, strHtmlBody is used exactly as passed,
                        // without the tag restyling that the other HTML branches apply.
                        strFullBody = strHtmlBody;
                    }
                }
                else
                {
                    // The preamble goes between literal markers instead of fnEmailTop's styled
                    // block, so "Hello" yields "[PREAMBLE_START]Hello[/PREAMBLE_START]" directly
                    // before the body. An empty preamble adds nothing, and strFullBody is then
                    // just the restyled body.
                    if (!string.IsNullOrEmpty(strPreamble))
                    {
                        strFullBody = "[PREAMBLE_START]";
                        strFullBody += strPreamble;
                        strFullBody += "[/PREAMBLE_START]";
                    }
                    strFullBody += strHtmlBody.Replace("<b>", "<span style=\"color:#4687ff;font-weight:normal;\">").Replace("</b>", "</span>").Replace("<a ", "<a style=\"color:#4687ff;font-weight:normal;\" ")
                        .Replace("<strong>", "<span style=\"color:#4687ff;font-weight:normal;\">").Replace("</strong>", "</span>");
                }
            }
            else
            {
                // Plain-text mode uses the same preamble markers as the additional-data branch and
                // appends the body without any tag rewriting.
                if (!string.IsNullOrEmpty(strPreamble))
                {
                    strFullBody = "[PREAMBLE_START]";
                    strFullBody += strPreamble;
                    strFullBody += "[/PREAMBLE_START]";
                }
                strFullBody += strHtmlBody;
            }
            try
            {
                // These literals are the values kept when a configuration read below throws. Each
                // read sits in its own try, so one failing read does not stop the others from
                // loading.
                string strServerUrl = "https://pod51050.outlook.com/EWS/Exchange.asmx";
                string strUserName = "donotreply@mailer.example";
                string strPassword = "YOUR_MAIL_PASSWORD";
                bool bSaveToDatabase = false;
                try
                {
                    strServerUrl = ConfigReader.ConfigReader.fnReadWebConfigData("strServerUrl");
                }
                catch (Exception) { }
                try
                {
                    strUserName = ConfigReader.ConfigReader.fnReadWebConfigData("strUserName");
                }
                catch (Exception) { }
                try
                {
                    strPassword = ConfigReader.ConfigReader.fnReadWebConfigData("strPassword");
                }
                catch (Exception) { }
                // The AWS values are used only when a queued row is built with bSendEmailViaAmazon
                // set. The direct path below never reads them.
                string strAwsID = "YOUR_AWS_ACCESS_KEY_ID";
                string strAwsSecretKey = "YOUR_AWS_SECRET_KEY";
                string strAWSRegion = "EUWest1";
                try
                {
                    strAwsID = ConfigReader.ConfigReader.fnReadWebConfigData("strAwsID");
                }
                catch (Exception) { }
                try
                {
                    strAwsSecretKey = ConfigReader.ConfigReader.fnReadWebConfigData("strAwsSecretKey");
                }
                catch (Exception) { }
                try
                {
                    // The key read here is "strRegion". The value is later appended to "AMAZON|"
                    // in a queued row, so the default gives "AMAZON|EUWest1".
                    strAWSRegion = ConfigReader.ConfigReader.fnReadWebConfigData("strRegion");
                }
                catch (Exception) { }


                // Reset so that only the queue branch below can set it. Leaving it false is what
                // routes the message to the direct send that follows.
                bSaveToDatabase = false;
                // The queue has no place for an attachment or a bcc, so such a mail is sent at once.
                if (!string.IsNullOrEmpty(strAttachmentFileName) || (bSendBCC && !string.IsNullOrEmpty(strReplyTo)))
                {
                    bSendEmailDirectly = true;
                }
                // Queueing is tried first. bSaveToDatabase is set true in advance and cleared when
                // the table is absent or any database step throws, which then falls through to the
                // direct send.
                if (!bSendEmailDirectly)
                {
                    bSaveToDatabase = true;
                    MySqlConnection conn = null;
                    MySqlCommand cmd = null;
                    MySqlDataReader dr = null;
                    try
                    {
                        // If reading the connection string or opening the connection throws, the
                        // catch below clears bSaveToDatabase and the mail is sent directly.
                        string strCon = ConfigReader.ConfigReader.fnReadConnectionString("quatefendb");
                        conn = new MySqlConnection(strCon);
                        conn.Open();
                        // Counts the rows in information_schema.tables that match the schema and
                        // the mailqueue table name, so 0 means the table does not exist and the
                        // mail goes out directly. If the reader returns no row at all,
                        // bSaveToDatabase stays true and the insert is still tried.
                        string sql = "SELECT count(*) as count FROM information_schema.tables WHERE table_schema = 'quatefen' AND table_name = 'mailqueue'";
                        cmd = new MySqlCommand(sql, conn);
                        dr = cmd.ExecuteReader();
                        if(dr.Read())
                        {
                            int iCount = Convert.ToInt32(dr["count"].ToString());
                            if(iCount == 0)
                            {
                                bSaveToDatabase = false;
                            }
                        }
                        // The reader must be closed before the insert runs on the same connection,
                        // because MySql.Data allows only one open reader per connection. The
                        // finally block repeats the check in case an exception skips this step.
                        if (dr != null)
                        {
                            dr.Close();
                            dr = null;
                        }
                        if (bSaveToDatabase)
                        {
                            // The mail password is stored in the pass column in encrypted form,
                            // produced by KHelper.Encrypt.
                            string strEncryptedPassword = KHelper.Encrypt(strPassword, "YOUR_ENCRYPTION_KEY");
                            // The columns and parameters must stay in step. Each of the eleven
                            // placeholders gets exactly one Parameters.Add in the branches below,
                            // and a missing one makes ExecuteNonQuery fail, which sends the
                            // message directly instead.
                            sql = "INSERT INTO mailqueue (`serverurl`,`username`,`pass`,`to`,`subject`,`body`,`created`, `additional_data`, `mailtype`,`reply_to`,`senders_name`) VALUES (@serverurl,@username,@password,@to,@subject,@body,@created,@additional_data,@mailtype,@reply_to,@senders_name)";
                            cmd = new MySqlCommand(sql, conn);
                            // mailtype 0 marks HTML and 1 marks plain text, the same codes
                            // fnSendEmailDirectly tests when choosing the body type.
                            if (bHTML)
                            {
                                cmd.Parameters.Add("@mailtype", MySqlDbType.Int32).Value = 0;
                            }
                            else
                            {
                                cmd.Parameters.Add("@mailtype", MySqlDbType.Int32).Value = 1;
                            }
                            // With additional data the three credential columns are blank strings,
                            // so the row carries only the payload and message fields.
                            // bSendEmailViaAmazon is not consulted in this case.
                            if (!string.IsNullOrEmpty(strAdditionalData))
                            {
                                cmd.Parameters.Add("@serverurl", MySqlDbType.Text).Value = "";
                                cmd.Parameters.Add("@username", MySqlDbType.Text).Value = "";
                                cmd.Parameters.Add("@password", MySqlDbType.Text).Value = "";
                                cmd.Parameters.Add("@additional_data", MySqlDbType.Text).Value = strAdditionalData;
                            }
                            else
                            {
                                // Without additional data the row holds one of two sets of values.
                                // The first is the Exchange server URL, user name and encrypted
                                // password. With bSendEmailViaAmazon it is instead the
                                // "AMAZON|"-prefixed region, the AWS key ID and the encrypted
                                // secret, and that prefix is what fnSendEmailDirectly checks to
                                // choose its client.
                                if (!bSendEmailViaAmazon)
                                {
                                    cmd.Parameters.Add("@serverurl", MySqlDbType.Text).Value = strServerUrl;
                                    cmd.Parameters.Add("@username", MySqlDbType.Text).Value = strUserName;
                                    cmd.Parameters.Add("@password", MySqlDbType.Text).Value = strEncryptedPassword;
                                    cmd.Parameters.Add("@additional_data", MySqlDbType.Text).Value = strAdditionalData;
                                }
                                else
                                {
                                    cmd.Parameters.Add("@serverurl", MySqlDbType.Text).Value = "AMAZON|" + strAWSRegion;
                                    cmd.Parameters.Add("@username", MySqlDbType.Text).Value = strAwsID;
                                    cmd.Parameters.Add("@password", MySqlDbType.Text).Value = KHelper.Encrypt(strAwsSecretKey, "YOUR_ENCRYPTION_KEY");
                                    cmd.Parameters.Add("@additional_data", MySqlDbType.Text).Value = "";
                                }
                            }
                            cmd.Parameters.Add("@to", MySqlDbType.Text).Value = strEmailID;
                            cmd.Parameters.Add("@subject", MySqlDbType.Text).Value = strSubject;
                            cmd.Parameters.Add("@body", MySqlDbType.Text).Value = strFullBody;
                            // The created time is stored in UTC.
                            cmd.Parameters.Add("@created", MySqlDbType.DateTime).Value = DateTime.UtcNow;
                            // The reply_to column receives strSendersEmailAddress. strReplyTo
                            // takes part only as the bcc address on the direct path.
                            cmd.Parameters.Add("@reply_to", MySqlDbType.VarChar).Value = strSendersEmailAddress;
                            cmd.Parameters.Add("@senders_name", MySqlDbType.VarChar).Value = strSendersName;
                            cmd.ExecuteNonQuery();
                            // Success here means the row was inserted. On the queue path nothing
                            // is sent by this method.
                            bEmailSuccessful = true;
                        }
                    }
                    catch (Exception) {
                        // Any database error, including a failed insert, falls back to the direct
                        // send below, so the message still goes out through MailClient.
                        bSaveToDatabase = false;
                    }
                    finally
                    {
                        // Runs on every exit from the try. It closes a reader left open when an
                        // exception came before the first close, then closes the connection.
                        if (dr != null)
                        {
                            dr.Close();
                            dr = null;
                        }
                        if (conn != null)
                        {
                            conn.Close();
                            conn = null;
                        }
                    }
                }
                // Reached in four cases: bSendEmailDirectly was passed true, the attachment or bcc
                // rule set it, the mailqueue table is missing, or a database step threw. This path
                // uses the Exchange settings read above, and bSendEmailViaAmazon plays no part in
                // it.
                if (!bSaveToDatabase)
                {
                    MailClient m = new MailClient();
                    m.ServerUrl = strServerUrl;
                    m.Username = strUserName;
                    m.Password = strPassword;
                    char[] charSeparators = new char[] { ',', ';', ' ', '|' };

                    // RemoveEmptyEntries drops the gaps between mixed separators, so "p, q;;r"
                    // yields "p", "q" and "r". A strEmailID made only of separators gives an empty
                    // list.
                    string[] strRecipientsList = strEmailID.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string strRecipient in strRecipientsList)
                    {
                        m.Recipients.Add(strRecipient);
                    }
                    m.Subject = strSubject;
                    if (bHTML)
                    {
                        m.BodyType = BodyType.HTML;
                    }
                    else
                    {
                        m.BodyType = BodyType.Text;
                    }
                    m.Body = strFullBody;
                    // An attachment path that does not exist is skipped without error, and the
                    // mail is sent without it.
                    if (!string.IsNullOrEmpty(strAttachmentFileName) && File.Exists(strAttachmentFileName))
                    {
                        m.Attachments.Add(strAttachmentFileName);
                    }
                    // strReplyTo becomes a bcc recipient only when bSendBCC is also set.
                    if (bSendBCC && !string.IsNullOrEmpty(strReplyTo))
                    {
                        m.BccRecipients.Add(strReplyTo);
                    }
                    // Only a return value of 0 counts as success. Any other value, or an exception
                    // caught below, leaves the result false.
                    int error = m.SendMail();
                    if (error == 0)
                    {
                        bEmailSuccessful = true;
                    }
                    else
                    {
                        bEmailSuccessful = false;
                    }
                }
            }
            catch (Exception)
            {

            }
            return bEmailSuccessful;
        }
        /// <summary>
        /// Sends one message from the fields a mailqueue row holds, with no header, footer or tag
        /// rewriting. A strServerUrl starting with "AMAZON|" selects AmazonMailer.AmazonMailClient
        /// with the region taken after the pipe. Any other value is passed to MailClient as the
        /// server URL. Exceptions are swallowed and yield false.
        /// </summary>
        public static bool fnSendEmailDirectly(string strEmailID, string strSubject, string strHtmlBody, string strServerUrl, string strUserName, string strPassword, int mailtype, string strSendersName, string strSendersEmailAddress)
        {
            bool bEmailSuccessful = false;
            try
            {
                // The prefix test is case-sensitive, so a value such as "amazon|x" goes to
                // MailClient as a server URL.
                if (!strServerUrl.StartsWith("AMAZON|"))
                {
                    MailClient m = new MailClient();
                    m.ServerUrl = strServerUrl;
                    m.Username = strUserName;
                    // The stored secret arrives encrypted and is decrypted with KHelper.Decrypt
                    // before it is handed to the client.
                    strPassword = KHelper.Decrypt(strPassword, "");
                    m.Password = strPassword;
                    char[] charSeparators = new char[] { ',', ';', ' ', '|' };

                    string[] strRecipientsList = strEmailID.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string strRecipient in strRecipientsList)
                    {
                        m.Recipients.Add(strRecipient);
                    }
                    m.Subject = strSubject;
                    // Only 0 selects HTML. Every other mailtype value, not just 1, sends plain
                    // text.
                    if (mailtype == 0)
                    {
                        m.BodyType = BodyType.HTML;
                    }
                    else
                    {
                        m.BodyType = BodyType.Text;
                    }
                    m.Body = strHtmlBody;
                    int error = m.SendMail();
                    if (error == 0)
                    {
                        bEmailSuccessful = true;
                    }
                    else
                    {
                        bEmailSuccessful = false;
                    }
                }
                else
                {
                    AmazonMailer.AmazonMailClient m = new AmazonMailer.AmazonMailClient();
                    // Because the prefix check passed, the split always has at least two parts.
                    // "AMAZON|EUWest1" gives the region "EUWest1", and "AMAZON|" alone gives an
                    // empty region rather than an index error. A value like "AMAZON|a|b" takes
                    // only "a".
                    string[] splits = strServerUrl.Split(new char[] { '|' });
                    string strAWSRegion = splits[1];
                    m.AWSId = strUserName;
                    m.AWSSecretKey = KHelper.Decrypt(strPassword, "");
                    m.Region = strAWSRegion;
                    m.FromName = strSendersName;
                    // The from address is a fixed literal. strSendersName becomes the display name
                    // and strSendersEmailAddress only the reply-to address.
                    m.FromEmailID = "notifications@mailer.example";
                    char[] charSeparators = new char[] { ',', ';', ' ', '|' };

                    string[] strRecipientsList = strEmailID.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string strRecipient in strRecipientsList)
                    {
                        m.Recipients.Add(strRecipient);
                    }
                    m.ReplyTo = strSendersEmailAddress;
                    m.Subject = strSubject;
                    m.Body = strHtmlBody;
                    int error = 0;
                    // SendMail receives true for HTML, which matches mailtype 0, and false for
                    // every other value.
                    if (mailtype == 0)
                    {
                        error = m.SendMail(true);
                    }
                    else
                    {
                        error = m.SendMail(false);
                    }
                    if (error == 0)
                    {
                        bEmailSuccessful = true;
                    }
                    else
                    {
                        bEmailSuccessful = false;
                        // Only this client's failure is logged, using its Error text. The
                        // MailClient branch above just returns false.
                        KHelper.fnCaptureInfoToLogs(m.Error, false);
                    }
                }
            }
            catch (Exception)
            {

            }
            return bEmailSuccessful;
        }
        /// <summary>
        /// Returns the opening markup: the document head, an optional preamble block, and nested
        /// tables that end in an open paragraph. The output is incomplete HTML and must be followed
        /// by the body and then fnEmailBottom, which closes that paragraph and every table. A null
        /// preamble throws on Trim.
        /// </summary>
        private static string fnEmailTop(string strPreamble = "")
        {
            string msg = "";
            msg += "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">";
            msg += "<html>";
            msg += "<head>";
            msg += "<title>Quatefen</title>";
            msg += "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">";
            msg += "</head>";
            msg += "<body bgcolor=\"#ffffff\" leftmargin=\"0\" topmargin=\"0\" marginwidth=\"0\" marginheight=\"0\">";
            // Trimmed so that a preamble made only of spaces adds no block.
            strPreamble = strPreamble.Trim();
            if (strPreamble != "")
            {
                msg += "    <div align=\"left\" width=\"100%\" style=\"border: none; background-color: #ffffff;text-align: left; padding: 30px;font-family: Helvetica, Arial, sans-serif;font-size: 14px; color: #333333;\" border=\"0\">";
                msg += "    <p>";
                msg += strPreamble;
                msg += "    </p>";
                msg += "    <hr/>";
                msg += "    </div>";
            }
            msg += "    <table align=\"center\" width=\"100%\" style=\"border: none; background-color: #ffffff; text-align: center;padding: 30px;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            msg += "        <tr>";
            msg += "            <td>";
            msg += "                <table align=\"center\" style=\"border: none; text-align: left;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            msg += "                    <tr>";
            msg += "                        <td>";
            msg += "                            <table style=\"border: none;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            msg += "                                <tr>";
            msg += "                                    <td colspan=\"2\">";
            msg += "                                        <table width=\"100%\" style=\"border: none; border-collapse:collapse; font-family: Helvetica, Arial, sans-serif; font-size:18px; color: #000000;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            msg += "\t\t\t\t\t\t\t\t\t\t\t<tr>";
            msg += "\t\t\t\t\t\t\t\t\t\t\t\t<td>";
            msg += "\t\t\t\t\t\t\t\t\t\t\t\t\t<a href=\"http://www.mailer.example\"><img alt=\"Email from Quatefen\" src=\"http://www.mailer.example/required/smalllogo.jpg\"/></a>";
            msg += "\t\t\t\t\t\t\t\t\t\t\t\t</td>";
            msg += "\t\t\t\t\t\t\t\t\t\t\t</tr>";
            msg += "\t\t\t\t\t\t\t\t\t\t</table>";
            msg += "                                    </td>";
            msg += "                                </tr>";
            msg += "                                <tr>";
            msg += "                                    <td style=\"text-align:center;border-bottom: 3px solid #cf3533; border-top: 3px solid #cf3533; background-color: #ffffff;\" valign=\"top\">";
            msg += "                                        <table background=\"#ffffff\" style=\"background-color: #ffffff; border: none; border-collapse:collapse; font-family: Helvetica, Arial, sans-serif; font-size:14px; color: #333333;\" cellpadding=\"0\" cellspacing=\"0\">";
            msg += "                                            <tr>";
            msg += "                                                <td valign=\"top\" style=\"text-align:left;padding: 30px;\">";
            // This paragraph is left open for the caller's body, and fnEmailBottom begins with its
            // closing tag.
            msg += "\t\t\t\t\t\t\t\t\t\t\t\t\t<p>";
            return msg;
        }
        private static string fnEmailBottom(string strHelpURL = "", string strResellerEmailLogoFileName = "", string strResellerURLSubdomainReplacementText = "")
        {
            string strManagerURL = KMailManager.fnGetManagerURL();
            // Every occurrence of "manager" in the returned URL is replaced, not only the first.
            // With replacement text "r1", each "manager" becomes "r1".
            if (strResellerURLSubdomainReplacementText != "")
            {
                strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText);
            }
            string msg = "";
            msg += "                                                    </p>";
            msg += "\t\t\t\t\t\t\t\t\t\t\t\t</td>";
            msg += "                                            </tr>";
            msg += "                                            <tr>";
            msg += "\t                                            <td colspan=\"2\" style=\"text-align:center;\"><span style=\"color:#000000;font-size:10px\">PLEASE DO NOT REPLY TO THIS MAIL. THIS IS AN AUTO GENERATED MAIL AND REPLIES TO THIS EMAIL ID ARE NOT ATTENDED</span><br/><br/></td>";
            msg += "                                            </tr>";
            msg += "                                        </table>";
            msg += "                                    </td>";
            msg += "                                </tr>";
            msg += "                                <tr>";
            msg += "                                    <td colspan=\"2\" style=\"background-color:#f6f6f6; padding:0px 0 10px 0;color:rgb(187,189,191);\">";
            msg += "                                        <table width=\"100%\" cellspacing=\"0\" cellpadding=\"10\" style=\"border: 0; border-collapse:collapse; border: none; border-collapse:collapse; font-family: Helvetica, Arial, sans-serif; font-size:12px; color: #333333;\">";
            msg += "                                            <tr>";
            msg += "                                                <td style=\"width:50%\" valign=\"top\">";
            msg += "                                                    <p style=\"margin:0;padding:0;\">";
            if (strResellerEmailLogoFileName != "")
            {
                // The logo file name is written into the src attribute as given, so it must
                // already be a usable image reference.
                msg += "                                                        <img src=\"" + strResellerEmailLogoFileName + "\"/>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
            }
            if (strHelpURL != "")
            {
                // "Downloads" is appended straight to the manager URL, so any separator must
                // already end the value fnGetManagerURL returns. With a help URL the row reads
                // "Help | Downloads", and without one only Downloads appears.
                msg += "                                                        <a style=\"border:1;color:#cf3533;\"  href=\"" + strHelpURL + "\">Help</a> | <a style=\"border:1;color:#cf3533;\"  href=\"" + strManagerURL + "Downloads\">Downloads</a> ";
            }
            else
            {
                msg += "                                                        <a style=\"border:1;color:#cf3533;\"  href=\"" + strManagerURL + "Downloads\">Downloads</a> ";
            }
            msg += "                                                    </p>";
            msg += "                                                </td>";
            msg += "                                                <td style=\"color:rgb(0,0,0); text-align:right;\"  valign=\"top\">";
            msg += "                                                    <p style=\"margin:0;padding:0\">";
            // The year comes from the UTC clock, so near the turn of the year it can differ from
            // the reader's local year.
            msg += "                                                        Copyright © 2010-" + DateTime.UtcNow.ToString("yyyy") + " Quatefen Limited, All rights reserved<br/><a style=\"border:1;color:#cf3533;\" href=\"http://www.mailer.example\">www.mailer.example</a>";
            msg += "                                                    </p>";
            msg += "                                                </td>";
            msg += "                                            </tr>";
            msg += "                                            ";
            msg += "                                        </table>";
            msg += "                                    </td>";
            msg += "                                </tr>";
            msg += "                            </table>";
            msg += "                        </td>";
            msg += "                    </tr>";
            msg += "                </table>";
            msg += "            </td>";
            msg += "        </tr>";
            msg += "    </table>";
            msg += "</body>";
            msg += "</html>";
            return msg;
        }
        /// <summary>
        /// Builds an alternative header with a title bar and nested tables that ends inside an open
        /// table cell, not an open paragraph. It pairs with fnEmailBottomNew, which starts by
        /// closing that cell. Combining it with fnEmailBottom would leave the tags unbalanced. The
        /// preamble is trimmed and handled as in fnEmailTop.
        /// </summary>
        private static string fnEmailTopNew(string strPreamble = "")
        {
            string msg = "";
            msg += "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">";
            msg += "<html>";
            msg += "<head>";
            msg += "    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=us-ascii\" />";
            msg += "    <title>Quatefen Message</title>";
            msg += "</head>";
            // This string has no closing ">", so the style attribute appended next stays inside
            // the same body tag. The two pieces form valid markup only together.
            msg += "<body bgcolor=\"#ffffff\" leftmargin=\"0\" topmargin=\"0\" marginwidth=\"0\" marginheight=\"0\"";
            msg += "    style=\"text-align: center\">";
            strPreamble = strPreamble.Trim();
            if (strPreamble != "")
            {
                msg += "    <div align=\"left\" width=\"100%\" style=\"border: none; background-color: #ffffff;text-align: left; padding: 30px;font-family: Helvetica, Arial, sans-serif;font-size: 14px; color: #333333;\" border=\"0\">";
                msg += "    <p>";
                msg += strPreamble;
                msg += "    </p>";
                msg += "    <hr/>";
                msg += "    </div><br/><br/>";
            }
            // The style attribute value continues into the next appended string, so these two
            // lines must stay adjacent and in this order.
            msg += "    <table align=\"center\" style=\"border: none; background-color: #ffffff; text-align: center;";
            msg += "        padding: 30px;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            msg += "        <tbody>";
            msg += "            <tr>";
            msg += "                <td>";
            msg += "                    <table align=\"center\" style=\"border: none; width: 100%;\" border=\"0\" cellpadding=\"0\"";
            msg += "                        cellspacing=\"0\">";
            msg += "                        <tbody>";
            msg += "                            <tr>";
            msg += "                                <td style=\"-webkit-border-top-left-radius: 10px; -moz-border-top-left-radius: 10px;";
            msg += "                                    -ms-border-top-left-radius: 10px; border-top-left-radius: 10px; -webkit-border-top-right-radius: 10px;";
            msg += "                                    -moz-border-top-right-radius: 10px; -ms-border-top-right-radius: 10px; border-top-right-radius: 10px;";
            msg += "                                    text-align: center; padding: 5px; background-color: #CF3533; border: none; font-family: Helvetica, Arial, sans-serif;";
            msg += "                                    font-size: 12px; color: #FFFFFF;\">";
            msg += "                                    <b>QUATEFEN MESSAGE</b>";
            msg += "                                </td>";
            msg += "                            </tr>";
            msg += "                            <tr>";
            msg += "                                <td style=\"border: 1px solid #cf3533; background-color: #ffffff;\" align=\"center\"";
            msg += "                                    valign=\"top\">";
            msg += "                                    <table background=\"#ffffff\" style=\"background-color: #ffffff; border: none; border-collapse: collapse;";
            msg += "                                        font-family: Helvetica, Arial, sans-serif; font-size: 12px; color: #333333;\"";
            msg += "                                        cellpadding=\"0\" cellspacing=\"0\">";
            msg += "                                        <tbody>";
            msg += "                                            <tr>";
            msg += "                                                <td valign=\"top\" style=\"padding: 30px; text-align: left;\">";
            return msg;
	}
	private static string fnEmailBottomNew(string strHelpURL = "", string strResellerEmailLogoFileName = "", string strResellerURLSubdomainReplacementText = "")
	{
	    string strManagerURL = KMailManager.fnGetManagerURL();
	    if (strResellerURLSubdomainReplacementText != "")
	    {
	        strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText);
	    }
	    string msg = "";
	    msg += "                                                </td>";
	    msg += "                                            </tr>";
	    msg += "                                        </tbody>";
	    msg += "                                    </table>";
	    msg += "                                </td>";
	    msg += "                            </tr>";
	    msg += "                            <tr>";
	    msg += "                                <td style=\"background-color: #f6f6f6; width: 100%; padding: 0px 0 10px 0; color: rgb(187,189,191);\">";
	    msg += "                                    <table width=\"100%\" cellspacing=\"0\" cellpadding=\"10\" style=\"border: 0; border-collapse: collapse;";
	    msg += "                                        border: none; border-collapse: collapse; font-family: Helvetica, Arial, sans-serif;";
	    msg += "                                        font-size: 12px; color: #333333;\">";
	    msg += "                                        <tbody>";
	    msg += "                                            <tr>";
	    if (strResellerEmailLogoFileName != "")
	    {
	        msg += "                                                <td style=\"width:10%; text-align:left;\" valign=\"top\"><img src=\"" + strResellerEmailLogoFileName + "\"/></td>";
		    msg += "                                                <td style=\"width: 90%; text-align: right\" valign=\"top\">";
		    msg += "                                                    <p style=\"margin: 0; padding: 0;white-space: nowrap\">";
		    msg += "                                                        <a style=\"border: 1; color: #cf3533;\" href=\"https://help.mailer.example\">Help</a>";
		    msg += "                                                        | <a style=\"border: 1; color: #cf3533;\" href=\"http://support.mailer.example\">Support</a>";
		    msg += "                                                        | <a style=\"border: 1; color: #cf3533;\" href=\"https://manager.mailer.example/Downloads\">";
		    msg += "                                                            Downloads</a>";
		    msg += "                                                    </p>";
		    msg += "                                                </td>";
	    }
	    else
	    {
	        msg += "                                                <td style=\"width: 50%; text-align: center\" valign=\"top\">";
		    msg += "                                                    <p style=\"margin: 0; padding: 0;\">";
		    msg += "                                                        <a style=\"border: 1; color: #cf3533;\" href=\"https://help.mailer.example\">Help</a>";
		    msg += "                                                        | <a style=\"border: 1; color: #cf3533;\" href=\"http://support.mailer.example\">Support</a>";
		    msg += "                                                        | <a style=\"border: 1; color: #cf3533;\" href=\"https://manager.mailer.example/Downloads\">";
		    msg += "                                                            Downloads</a>";
		    msg += "                                                    </p>";
		    msg += "                                                </td>";
	    }
	    msg += "                                            </tr>";
	    msg += "                                            <tr>";
	    if (strResellerEmailLogoFileName != "")
	    {
	        msg += "                                                <td colspan=\"2\" valign=\"top\" style=\"width: 100%; color: rgb(0,0,0); text-align: center;\">";
	    }
	    else
	    {
	        msg += "                                                <td valign=\"top\" style=\"width: 100%; color: rgb(0,0,0); text-align: center;\">";
	    }
	    msg += "                                                    <p style=\"margin: 0; padding: 0\">";
	    msg += "                                                        Copyright &copy; 2010-";
	    // The integer year from the UTC clock is appended in its default string form, which closes
	    // the "2010-" range with four digits.
	    msg += DateTime.UtcNow.Year;
	    msg += "&nbsp;Quatefen Limited, All rights reserved<br />Quatefen&reg; is a Registered Trademark of Quatefen Limited, UK<br/>";
	    msg += "                                                        <a style=\"border: 1; color: #cf3533;\" href=\"http://www.mailer.example\">www.mailer.example</a>";
	    msg += "                                                    </p>";
	    msg += "                                                </td>";
	    msg += "                                            </tr>";
	    msg += "                                        </tbody>";
	    msg += "                                    </table>";
	    msg += "                                </td>";
	    msg += "                            </tr>";
	    msg += "                        </tbody>";
	    msg += "                    </table>";
	    msg += "                </td>";
	    msg += "            </tr>";
	    msg += "        </tbody>";
	    msg += "    </table>";
	    msg += "</body>";
	    msg += "</html>";
	    return msg;
	}
    }
}
