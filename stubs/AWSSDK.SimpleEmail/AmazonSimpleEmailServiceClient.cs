// Stand-in for Amazon SES's client (AWSSDK.SimpleEmail), which NuGet does not serve and whose
// service is not here. It has only the members that AmazonMailer.AmazonMailClient calls, and takes
// the real RegionEndpoint from AWSSDK.Core. A message is delivered by writing it as one file into
// the folder that the environment variable AWS_ENDPOINT_URL_SES names as a file: URL; unset, or
// any other URL, fails like an unreachable service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Amazon.SimpleEmail.Model;

namespace Amazon.SimpleEmail.Model
{
    public class Content
    {
        public Content(string strData)
        {
            Data = strData;
        }

        public string Data { get; private set; }
    }

    public class Body
    {
        public Content Html { get; set; }
        public Content Text { get; set; }
    }

    public class Message
    {
        public Message(Content objSubject, Body objBody)
        {
            Subject = objSubject;
            Body = objBody;
        }

        public Content Subject { get; private set; }
        public Body Body { get; private set; }
    }

    public class Destination
    {
        public Destination(List<string> lstToAddresses)
        {
            ToAddresses = lstToAddresses;
        }

        public List<string> ToAddresses { get; private set; }
    }

    public class SendEmailRequest
    {
        public SendEmailRequest(string strSource, Destination objDestination, Message objMessage)
        {
            Source = strSource;
            Destination = objDestination;
            Message = objMessage;
            ReplyToAddresses = new List<string>();
        }

        public string Source { get; private set; }
        public Destination Destination { get; private set; }
        public Message Message { get; private set; }
        public List<string> ReplyToAddresses { get; private set; }
    }
}

namespace Amazon.SimpleEmail
{
    public class AmazonSimpleEmailServiceClient : IDisposable
    {
        private readonly RegionEndpoint m_objRegion;

        /// <summary>
        /// This stub ignores the key ID and secret, so any credentials can send. The SES client
        /// signs each request with them, and the service refuses a request whose credentials it
        /// does not accept.
        /// </summary>
        public AmazonSimpleEmailServiceClient(string strAccessKeyId, string strSecretAccessKey, RegionEndpoint objRegion)
        {
            m_objRegion = objRegion;
        }

        /// <summary>
        /// Returns nothing in this stub, whereas the SES client returns a SendEmailResponse that
        /// carries the message ID.
        /// </summary>
        public void SendEmail(SendEmailRequest objRequest)
        {
            string strEndpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_SES");
            Uri objUrl;
            if (!Uri.TryCreate(strEndpoint, UriKind.Absolute, out objUrl) || !objUrl.IsFile)
            {
                throw new WebException("Unable to connect to email." + m_objRegion.SystemName + ".amazonaws.com", WebExceptionStatus.ConnectFailure);
            }
            Directory.CreateDirectory(objUrl.LocalPath);
            Body objBody = objRequest.Message.Body;
            StringBuilder objMail = new StringBuilder();
            objMail.AppendLine("From: " + objRequest.Source);
            objMail.AppendLine("To: " + string.Join(", ", objRequest.Destination.ToAddresses));
            objMail.AppendLine("Reply-To: " + string.Join(", ", objRequest.ReplyToAddresses));
            objMail.AppendLine("Region: " + m_objRegion.SystemName);
            objMail.AppendLine("Subject: " + objRequest.Message.Subject.Data);
            objMail.AppendLine("BodyType: " + (objBody.Html != null ? "Html" : "Text"));
            objMail.AppendLine();
            objMail.Append((objBody.Html ?? objBody.Text).Data);
            File.WriteAllText(Path.Combine(objUrl.LocalPath, Guid.NewGuid().ToString("N") + ".eml"), objMail.ToString());
        }

        public void Dispose()
        {
        }
    }
}
