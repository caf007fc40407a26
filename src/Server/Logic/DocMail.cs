using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using SelraNia.Common.Entities;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// Sends documents by mail as Web.config's mailSettings say. They are read here, since Mono's
    /// SmtpClient reads only their network part; a relative pickup directory lies under the data
    /// directory (App_Data).
    /// </summary>
    public static class DocMail
    {
        /// <summary>
        /// Read once: a change to Web.config restarts the application.
        /// </summary>
        private static readonly SmtpSection settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");

        /// <summary>
        /// The document's subject and description, after the comment, to the principals with an
        /// e-mail address; false when none has one.
        /// </summary>
        public static bool Send(Doc doc, long[] principalIDs, string comment)
        {
            using (MailMessage message = new MailMessage())
            using (SmtpClient client = new SmtpClient(settings.Network.Host, settings.Network.Port))
            {
                foreach (Principal principal in PrincipalCache.GetPrincipals(principalIDs))
                {
                    if (principal.EmailPrimary != string.Empty)
                    {
                        message.To.Add(principal.EmailPrimary);
                    }
                }
                if (message.To.Count == 0)
                {
                    return false;
                }
                message.From = new MailAddress(settings.From);
                message.Subject = doc.Data.ABDocs[0].IsSubjectNull() ? string.Empty : doc.Data.ABDocs[0].Subject;
                message.Body = (comment ?? string.Empty) + "<hr/>" + (doc.Data.ABDocs[0].IsDescriptionHTMLNull() ? string.Empty : doc.Data.ABDocs[0].DescriptionHTML);
                message.IsBodyHtml = true;
                client.DeliveryMethod = settings.DeliveryMethod;
                if (settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    client.PickupDirectoryLocation = Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? string.Empty,
                        settings.SpecifiedPickupDirectory.PickupDirectoryLocation);
                    Directory.CreateDirectory(client.PickupDirectoryLocation);
                }
                client.Send(message);
                return true;
            }
        }
    }
}
