/*
 * Sends a report by email through the configured outgoing mail server. The message is built from
 * the source object when one is set, otherwise from the vault, together with the settings; an HTML
 * report becomes the message body, and any other format is attached as "Report." plus the
 * extension.
 */
using System;
using System.IO;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Common.Email;
using Fenleno.ExtensionKit.Common.Email.MailServers;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Destination.Email;

namespace Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Email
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
    public EmailDataExporter(OutgoingMailServer server, EmailExportDestination settings, MFilesAPI.Vault vault) : base(vault)
    {
      Server = server;
      Settings = settings;
    }
    protected override string ExportFromStream(Stream data, string extension)
    {
      if (data == null) return null;
      EmailMessage message = CreateEmailMessage(data, extension);

      // The message is built before this check, so the stream is already read when no server is
      // set.
      if (Server == null)
        throw new Exception("Mail server not configured.");
      Server.Send(message);

      return message?.Body;
    }
    private EmailMessage CreateEmailMessage(Stream data, string extension)
    {
      EmailMessage message = Source == null ? new EmailMessage(Vault, Settings) :  new EmailMessage(Source, Settings);
      // Case-insensitive match; a null extension takes the attachment path.
      if (extension?.ToLower() == "html")
      {
        message.Body = StreamHelpers.ToString(data);
        message.IsBodyHtml = true;
        return message;
      }
      if (message.Attachments == null) message.Attachments = new System.Collections.Generic.Dictionary<string, byte[]>();
      // An existing attachment with the same name is replaced.
      message.Attachments[$"Report.{extension}"] = StreamHelpers.ToByteArray(data);
      return message;
    }
  }
}
