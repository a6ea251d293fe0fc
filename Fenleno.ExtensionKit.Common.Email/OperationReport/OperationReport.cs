/*
 * Sends an HTML report e-mail through an outgoing mail server built from the environment's server
 * settings. SendReport builds the message with CreateEmailMessage, binding it to the source object
 * when one is given and to the vault otherwise, then sends it once.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment;
using Fenleno.ExtensionKit.Common.Config.Reporting;
using Fenleno.ExtensionKit.Common.Email.MailServers;

namespace Fenleno.ExtensionKit.Common.Email.OperationReport
{
    public static class OperationReport
    {
        public static void SendReport(Vault vault, MailServerConfig serverConfig, string body, EmailReportSettings settings, ObjVerEx source = null)
        {
            // A null body sends nothing and raises no error, while an empty string still sends a
            // message.
            if (body == null) { return; }
            var emailMessage = CreateEmailMessage(vault, settings, body, source);
            // The environment's settings are copied into the e-mail library's config type by their stored names (the enums share their numbers).
            var outgoingMailServer = new OutgoingMailServer(Newtonsoft.Json.JsonConvert.DeserializeObject<Email.Config.OutgoingMailServerConfig>(Newtonsoft.Json.JsonConvert.SerializeObject(serverConfig)));
            
            outgoingMailServer.Send(emailMessage, false);
        }
        private static EmailMessage CreateEmailMessage(Vault vault, EmailReportSettings settings, string body, ObjVerEx source = null)
        {
            var emailMessage = source is null ? new EmailMessage(vault, settings) : new EmailMessage(source, settings);
            emailMessage.Body = body;
            // Callers must pass the body as HTML markup.
            emailMessage.IsBodyHtml = true;
            return emailMessage;
        }
    }
}
