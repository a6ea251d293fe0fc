/*
 * Declares five enums for email settings: body format, static versus dynamic, body versus
 * attachment, and single versus separate emails.
 */
using MFiles.VAF.Configuration;
using System;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    public enum EmailBodyType { PlainText, HTML }

    public enum Type { Static, Dynamic }

    public enum EmailPart { Body, Attachment }

    public enum EmailType { SingleEmail, SeparateEmails }

    public enum EmailSendToType { SingleEmail, SeparateEmails }
}
