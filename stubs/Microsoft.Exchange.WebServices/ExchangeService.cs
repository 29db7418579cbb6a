// Stand-in for the Exchange Web Services library (Microsoft.Exchange.WebServices.Data), which
// NuGet does not serve and whose server is not here. It has only the members that
// KHelperFunctions.MailClient and KMailer call. An EmailMessage is delivered by writing it as one
// file into the folder that the service's URL names when that URL is a file: URL; any other URL
// fails like an unreachable server. Where that folder holds accounts.txt, only the credentials of
// one of its "user:password" lines may send, as a server that checks its accounts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum BodyType
    {
        HTML,
        Text
    }

    public class WebCredentials
    {
        public WebCredentials(string strUsername, string strPassword)
        {
            Username = strUsername;
            Password = strPassword;
        }

        public string Username { get; private set; }
        public string Password { get; private set; }
    }

    public class ExchangeService
    {
        public WebCredentials Credentials { get; set; }
        public Uri Url { get; set; }
    }

    public class MessageBody
    {
        public MessageBody(BodyType objBodyType, string strText)
        {
            BodyType = objBodyType;
            Text = strText;
        }

        public BodyType BodyType { get; private set; }
        public string Text { get; private set; }
    }

    public class AttachmentCollection
    {
        internal readonly List<string> m_lstFileNames = new List<string>();

        public void AddFileAttachment(string strFileName)
        {
            m_lstFileNames.Add(strFileName);
        }
    }

    public class EmailMessage
    {
        private readonly ExchangeService m_objService;

        public EmailMessage(ExchangeService objService)
        {
            m_objService = objService;
            ToRecipients = new List<string>();
            BccRecipients = new List<string>();
            Attachments = new AttachmentCollection();
        }

        public List<string> ToRecipients { get; private set; }
        public List<string> BccRecipients { get; private set; }
        public AttachmentCollection Attachments { get; private set; }
        public string Subject { get; set; }
        public MessageBody Body { get; set; }

        public void Send()
        {
            Uri objUrl = m_objService.Url;
            if (objUrl == null || !objUrl.IsFile)
            {
                throw new WebException("Unable to connect to the remote server " + objUrl, WebExceptionStatus.ConnectFailure);
            }
            string strAccounts = Path.Combine(objUrl.LocalPath, "accounts.txt");
            if (File.Exists(strAccounts) && Array.IndexOf(File.ReadAllLines(strAccounts), m_objService.Credentials.Username + ":" + m_objService.Credentials.Password) < 0)
            {
                throw new WebException("The request failed with HTTP status 401: Unauthorized.", WebExceptionStatus.ProtocolError);
            }
            Directory.CreateDirectory(objUrl.LocalPath);
            StringBuilder objMail = new StringBuilder();
            objMail.AppendLine("From: " + m_objService.Credentials.Username);
            objMail.AppendLine("To: " + string.Join(", ", ToRecipients));
            objMail.AppendLine("Bcc: " + string.Join(", ", BccRecipients));
            objMail.AppendLine("Subject: " + Subject);
            objMail.AppendLine("BodyType: " + Body.BodyType);
            objMail.AppendLine("Attachments: " + string.Join(", ", Attachments.m_lstFileNames.ConvertAll(Path.GetFileName)));
            objMail.AppendLine();
            objMail.Append(Body.Text);
            File.WriteAllText(Path.Combine(objUrl.LocalPath, Guid.NewGuid().ToString("N") + ".eml"), objMail.ToString());
        }
    }
}
