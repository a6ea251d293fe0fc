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
            // A null body means nothing to report, so no message is built or sent.
            if (body == null) { return; }
            var emailMessage = CreateEmailMessage(vault, settings, body, source);
            // The cast throws if the config is not an outgoing mail server config.
            var outgoingMailServer = new OutgoingMailServer((OutgoingMailServerConfig)serverConfig);
            
            outgoingMailServer.Send(emailMessage, false);
        }
        private static EmailMessage CreateEmailMessage(Vault vault, EmailReportSettings settings, string body, ObjVerEx source = null)
        {
            // With a source object the message is linked to it; otherwise it is built from the
            // vault alone.
            var emailMessage = source is null ? new EmailMessage(vault, settings) : new EmailMessage(source, settings);
            emailMessage.Body = body;
            // Report bodies are always sent as HTML, so callers must pass HTML-safe text.
            emailMessage.IsBodyHtml = true;
            return emailMessage;
        }
    }
}
