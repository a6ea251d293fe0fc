/*
 * Extends MailKit's SMTP client so every recipient gets the same delivery status notification
 * setting, fixed at construction, and each message's Message-ID serves as the envelope ID.
 */
using MailKit;
using MailKit.Net.Smtp;
using MimeKit;

namespace Fenleno.ExtensionKit.VAF.Common.Email
{
    public class DSNSmtpClient : SmtpClient
    {
        private readonly DeliveryStatusNotification _dsn;

        public DSNSmtpClient(bool notifications = false)
        {
            // With notifications false the field holds the enum's zero value rather than null.
            _dsn = notifications ? DeliveryStatusNotification.Never | DeliveryStatusNotification.Success : default(DeliveryStatusNotification);
        }

        protected override string GetEnvelopeId(MimeMessage message)
        {
            if (message == null)
            {
                return null;
            }

            return message.MessageId;
        }

        protected override DeliveryStatusNotification? GetDeliveryStatusNotifications(MimeMessage message, MailboxAddress mailbox)
        {
            return _dsn;
        }
    }
}
