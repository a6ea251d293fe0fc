/*
 * Sends an exported report by email through a configured outgoing mail server, building the
 * message from the settings against either the source object or the vault. HTML output becomes the
 * message body, and every other format is attached as Report.<extension>. The result is the
 * message body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.Email.MailServers;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Config.Email;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.Destination.Email;
using Vault = MFilesAPI.Vault;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataExporters.Email
{
    public class EmailDataExporter : DataExporter
    {
        public OutgoingMailServer Server { get; set; }
        public EmailExportDestination Settings { get; set; }

        public EmailDataExporter(OutgoingMailServer server, EmailExportDestination settings, ObjVerEx source) : base(source)
        {
            Server = server;
            Settings = settings;
        }

        public EmailDataExporter(OutgoingMailServer server, EmailExportDestination settings, Vault vault) : base(vault)
        {
            Server = server;
            Settings = settings;
        }

        protected override string ExportFromStream(Stream data, string extension)
        {
            if (data == null)
            {
                return null;
            }

            // The message is built before the server check, so a missing server is reported only
            // after the stream has been read.
            var message = CreateEmailMessage(data, extension);
            
            if (Server == null)
            {
                throw new Exception("Mail server not configured.");
            }

            Server.Send(message, false);

            return message?.Body;
        }

        private Common.Email.EmailMessage CreateEmailMessage
        (
            Stream data,
            string extension
        )
        {
            var message = Source == null
                ? new Common.Email.EmailMessage(this.Vault, (EmailMessage)Settings)
                : new Common.Email.EmailMessage(Source, (EmailMessage)Settings);

            // The extension is lowercased, so "HTML" and "html" both become the body; a null
            // extension falls to the attachment branch.
            switch (extension?.ToLower())
            {
                case "html":
                    message.Body = StreamHelpers.ToString(data);
                    message.IsBodyHtml = true;
                    return message;
                
                default:
                    break;
            }

            if (message.Attachments == null)
            {
                message.Attachments = new Dictionary<string, byte[]>();
            }

            // Indexer assignment replaces any attachment of the same name already set from the
            // settings instead of throwing; for example, extension "xlsx" gives the key
            // "Report.xlsx".
            message.Attachments[$"Report.{extension}"] = data.ToByteArray();
            
            return message;
        }
    }
}
