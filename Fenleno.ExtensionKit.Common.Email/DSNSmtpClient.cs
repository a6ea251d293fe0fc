using MailKit;
using MailKit.Net.Smtp;
using MimeKit;

namespace Fenleno.ExtensionKit.Common.Email
{
    /// <summary>
    /// Overrides of the mailkit client to fix some bugs
    /// </summary>
    public class DSNSmtpClient : SmtpClient
    {
        // De notificatiemogelijkheden kunnen hier gewijzigd worden
        //  Standaard worden er geen notificaties gestuurd
        private readonly DeliveryStatusNotification _DSNMode;
        public DSNSmtpClient(bool notifications = false)
        {
            // Requesting notifications asks for both success and failure reports; otherwise Never
            // is passed, so the server is asked to send no reports at all.
            _DSNMode = notifications ?
                DeliveryStatusNotification.Success | DeliveryStatusNotification.Failure : DeliveryStatusNotification.Never;
        }

        // Deze functie vervangt de functie om een envID te geneneren
        // EnvID kan na het overschrijven invulling bevatten zoals: "<3234f2427:4F90BB00:23B655@Single>"
        protected override string GetEnvelopeId(MimeMessage message)
        {
            if (  message == null)
            {
                return null;
            }

            // The message id becomes the envelope id, so a returned delivery report can be matched
            // to the message that was sent. A message without an id yields no envelope id.
            return message.MessageId;
        }

        // Dit is een DSN parameter met meer flexibiliteit dan de opties die de basic klasse in MailKit aanbied
        // Dit is echter optioneel, dus niet vereist
        protected override DeliveryStatusNotification? GetDeliveryStatusNotifications(MimeMessage message, MailboxAddress mailbox)
        {
            // The same mode applies to every recipient, whatever the message or mailbox.
            return _DSNMode;
        }
    }
}
