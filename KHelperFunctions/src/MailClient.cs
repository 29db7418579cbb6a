/*
 * Sends one message through Exchange Web Services. SendMail builds an ExchangeService from
 * ServerUrl, Username and Password. It then copies the recipient, Bcc and attachment lists, the
 * subject and the typed body onto an EmailMessage and sends it. Any exception gives -1 with no
 * reason kept, unlike AmazonMailClient, which keeps one in Error.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace KHelperFunctions
{
    /// <summary>
    /// Sends one message through Exchange Web Services at ServerUrl with Username and Password.
    /// </summary>
    public class MailClient
    {
        public MailClient()
        {
            // The three lists are created here and have private setters, so callers add to them
            // and they are never null.
            Recipients = new List<string>();
            BccRecipients = new List<string>();
            Attachments = new List<string>();
        }

        public string ServerUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public List<string> Recipients { get; private set; }
        public List<string> BccRecipients { get; private set; }
        public List<string> Attachments { get; private set; }
        public string Subject { get; set; }
        public BodyType BodyType { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// Returns 0 when the server took the message, -1 when sending failed.
        /// </summary>
        public int SendMail()
        {
            int nResult = 0;
            try
            {
                ExchangeService objService = new ExchangeService();
                objService.Credentials = new WebCredentials(Username, Password);
                // new Uri throws on a relative or malformed ServerUrl, which the catch turns into
                // -1 before anything is sent.
                objService.Url = new Uri(ServerUrl);

                EmailMessage objMessage = new EmailMessage(objService);
                objMessage.ToRecipients.AddRange(Recipients);
                objMessage.BccRecipients.AddRange(BccRecipients);
                foreach (string strFileName in Attachments)
                {
                    // Attachments holds file paths, and each one is attached by its path.
                    objMessage.Attachments.AddFileAttachment(strFileName);
                }
                objMessage.Subject = Subject;
                objMessage.Body = new MessageBody(BodyType, Body);
                objMessage.Send();
            }
            catch (Exception)
            {
                nResult = -1;
            }
            return nResult;
        }
    }
}
