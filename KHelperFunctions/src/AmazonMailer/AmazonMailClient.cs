/*
 * Sends one HTML or text message through Amazon SES. SendMail looks up the RegionEndpoint named by
 * Region, builds the request from the sender, recipient, reply-to, subject and body properties,
 * and sends it with the AWSId and AWSSecretKey pair. Every failure, an unknown region included, is
 * caught and becomes -1, with the exception's message left in Error for the caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Amazon;
using Amazon.SimpleEmail;
using Amazon.SimpleEmail.Model;

namespace AmazonMailer
{
    /// <summary>
    /// Sends one message through Amazon SES in Region, a RegionEndpoint name such as "EUWest1".
    /// </summary>
    public class AmazonMailClient
    {
        public AmazonMailClient()
        {
            // Recipients has a private setter and is created here, so callers fill it with Add and
            // it is never null.
            Recipients = new List<string>();
        }

        public string AWSId { get; set; }
        public string AWSSecretKey { get; set; }
        public string Region { get; set; }
        public string FromName { get; set; }
        public string FromEmailID { get; set; }
        public List<string> Recipients { get; private set; }
        public string ReplyTo { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// Returns 0 when SES took the message; otherwise -1 with the reason in Error.
        /// </summary>
        public int SendMail(bool bHTML)
        {
            int nResult = 0;
            try
            {
                // Region must match the name of a public static field of RegionEndpoint exactly:
                // "EUWest1" gives the endpoint whose SystemName is eu-west-1. A null Region is
                // looked up as "" and so also fails with the ArgumentException below, which the
                // catch turns into -1.
                FieldInfo objRegionField = typeof(RegionEndpoint).GetField(Region ?? "", BindingFlags.Public | BindingFlags.Static);
                if (objRegionField == null)
                {
                    throw new ArgumentException("Unknown AWS region " + Region);
                }
                Body objBody = new Body();
                // Only one of Html and Text is filled, so the message carries a single body part,
                // chosen by bHTML.
                if (bHTML)
                {
                    objBody.Html = new Content(Body);
                }
                else
                {
                    objBody.Text = new Content(Body);
                }
                // The source becomes "\"FromName\" <FromEmailID>", the display-name form that
                // shows as the sender in the mail.
                SendEmailRequest objRequest = new SendEmailRequest("\"" + FromName + "\" <" + FromEmailID + ">", new Destination(Recipients), new Message(new Content(Subject), objBody));
                if (!string.IsNullOrEmpty(ReplyTo))
                {
                    objRequest.ReplyToAddresses.Add(ReplyTo);
                }
                using (AmazonSimpleEmailServiceClient objClient = new AmazonSimpleEmailServiceClient(AWSId, AWSSecretKey, (RegionEndpoint)objRegionField.GetValue(null)))
                {
                    objClient.SendEmail(objRequest);
                }
            }
            catch (Exception exp)
            {
                Error = exp.Message;
                nResult = -1;
            }
            return nResult;
        }
    }
}
