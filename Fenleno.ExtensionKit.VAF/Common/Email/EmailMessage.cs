using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using MimeKit;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using System.Collections.Generic;
using System.Linq;
using Config = Fenleno.ExtensionKit.VAF.Config;

namespace Fenleno.ExtensionKit.VAF.Common.Email
{
    /// <summary>
    /// Represents an email message that can be sent.<br />
    /// Implementation of the action is outside of the scope of this object.
    /// </summary>
    public class EmailMessage
    {
        /// <summary>
        /// Email message attachments
        /// </summary>
        public Dictionary<string, byte[]> Attachments { get; set; }

        /// <summary>
        /// Email recipients to which the message should be sent
        /// </summary>
        public HashSet<string> To { get; set; }

        /// <summary>
        /// Email recipients to which a visible copy should be sent
        /// </summary>
        public HashSet<string> CC { get; set; }

        /// <summary>
        /// Email recipients to which a hidden copy should be sent
        /// </summary>
        public HashSet<string> BCC { get; set; }

        /// <summary>
        /// Email message subject
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Email message body
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Specifies whether or not the body is HTML.
        /// </summary>
        public bool IsBodyHtml { get; set; }

        /// <summary>
        /// Represents the email message's body.
        /// </summary>
        [JsonIgnore]
        public MimeEntity EmailBody
        {
            get
            {
                // The body is rebuilt from the current properties on every read, so changes to
                // Body, IsBodyHtml or Attachments after construction are reflected in the next
                // message built.
                var emailBody = new BodyBuilder();
                if (IsBodyHtml)
                {
                    emailBody.HtmlBody = Body;
                }
                else
                {
                    emailBody.TextBody = Body;
                }

                // A null Attachments collection is treated as empty, so a message without
                // attachments still produces a valid body.
                foreach (var attachment in Attachments ?? new Dictionary<string, byte[]>())
                {
                    emailBody.Attachments?.Add(attachment.Key, attachment.Value);
                }

                return emailBody.ToMessageBody();
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="vault">Vault instance used to resolve mapped users and internal email domains</param>
        /// <param name="rule">Email notification rule that you want to create the message from</param>
        public EmailMessage(Vault vault, Config.Email.EmailMessage rule)
        {
            // Attachments is created before the vault check so that EmailBody can still be read
            // when construction stops early.
            Attachments = new Dictionary<string, byte[]>();

            // With no vault, To, CC and BCC stay null and only the empty attachment collection is
            // set.
            if (vault is null)
                return;

            To = ParseAddresses(vault, rule?.To);
            CC = ParseAddresses(vault, rule?.Cc);
            BCC = ParseAddresses(vault, rule?.Bcc);
            // A missing rule yields an empty subject and body rather than null.
            Subject = rule?.Subject ?? string.Empty;
            Body = rule?.Body ?? string.Empty;

            // Any body type other than HTML, including a missing rule, is sent as plain text.
            IsBodyHtml = (rule?.BodyType == Config.Email.EmailBodyType.HTML);

            foreach (var attachment in rule?.Attachments ?? new List<Config.Email.Attachment>())
            {
                AddAttachment(vault, attachment);
            }
        }

        /// <summary>
        /// Constructor that accepts an ObjVerEx object to resolve configured recipients and files.
        /// </summary>
        /// <param name="obj">Object used to resolve configured recipients and files, and for expanding the Subject and Body</param>
        /// <param name="rule">Email notification rule that you want to create the message from</param>
        public EmailMessage(ObjVerEx obj, Config.Email.EmailMessage rule)
        {
            Attachments = new Dictionary<string, byte[]>();

            // Without a vault nothing can be resolved, so the object is left with only an empty
            // attachment collection.
            if (obj?.Vault is null)
                return;

            To = ParseAddresses(obj, rule?.To);
            CC = ParseAddresses(obj, rule?.Cc);
            BCC = ParseAddresses(obj, rule?.Bcc);
            // Placeholders are expanded against the object, so the subject and body reflect that
            // object's current property values.
            Subject = obj.ExpandPlaceholderText(rule?.Subject ?? string.Empty, true, false);
            Body = obj.ExpandPlaceholderText(rule?.Body ?? string.Empty, true, false);

            IsBodyHtml = (rule?.BodyType == Config.Email.EmailBodyType.HTML);

            foreach (var attachment in rule?.Attachments ?? new List<Config.Email.Attachment>())
            {
                AddAttachment(obj, attachment);
            }
        }

        /// <summary>
        /// Adds an attachment to the outgoing message's attachments collection
        /// </summary>
        /// <param name="fromObj">File used to resolve configured attachment</param>
        /// <param name="attachment">Configured attachment</param>
        private void AddAttachment(ObjVerEx fromObj, Config.Email.Attachment attachment)
        {
            if (fromObj is null || attachment is null)
                return;

            // The zero passed here is the same in both attachment overloads; a null result is
            // treated as having no files.
            var objectFiles = attachment.GetSelectedFiles(fromObj, 0) ?? new List<ObjectFile>();

            foreach (var file in objectFiles)
            {
                var fileName = file?.GetNameForFileSystem();

                // The first file without a usable name ends the whole loop, so any files listed
                // after it are not attached.
                if (fileName is null)
                    return;

                using (var fileStream = new FileDownloadStream(file, fromObj.Vault, MFFileFormat.MFFileFormatNative))
                {
                    // Attachments are keyed by file name, so Dictionary.Add throws if two selected
                    // files share a name.
                    Attachments?.Add(fileName, fileStream.ToByteArray());
                }
            }
        }

        /// <summary>
        /// Adds an attachment to the outgoing message's attachments collection
        /// </summary>
        /// <param name="vault">Vault instance used to resolve configured attachment</param>
        /// <param name="attachment">Configured attachment</param>
        private void AddAttachment(Vault vault, Config.Email.Attachment attachment)
        {
            if (vault is null || attachment is null)
                return;

            // Only a single file is resolved here, unlike the object-based overload, which can
            // attach several.
            var objectFile = attachment.GetSelectedFile(vault, 0);
            var fileName = objectFile?.GetNameForFileSystem();

            if (fileName is null)
                return;

            using (var fileStream = new FileDownloadStream(objectFile, vault, MFFileFormat.MFFileFormatNative))
            {
                Attachments?.Add(fileName, fileStream.ToByteArray());
            }
        }

        public override string ToString()
        {
            // String.Join throws on a null collection, so this only works after a constructor that
            // got past its null check.
            return $"Subject: {Subject}, TO: {string.Join(", ", To)}, CC: {string.Join(", ", CC)}, BCC: {string.Join(", ", BCC)}";
        }

        /// <summary>
        /// Retrieve a complete list of email addresses for all provided <see cref="Config.Email.Recipient" />
        /// </summary>
        /// <param name="vault">Vault instance that the recipients were configured in</param>
        /// <param name="recipients">Configured recipients to retrieve the list of email addresses from</param>
        /// <returns>List of all email addresses in the recipients collection</returns>
        public static HashSet<string> ParseAddresses(Vault vault, IEnumerable<Config.Email.Recipient> recipients)
        {
            var recipientList = recipients?.ToList();
            // Any null input or an empty recipient list gives an empty set rather than null, so
            // callers can enumerate the result directly.
            if (vault is null || recipients is null || !recipientList.Any())
                return new HashSet<string>();

            var emailAddresses = new List<string>();

            foreach (var recipient in recipientList)
            {
                emailAddresses.AddRange(EmailAddressParser.GetAddresses(vault, recipient) ?? new HashSet<string>());
            }
            // Collecting into a HashSet removes addresses repeated across recipients, e.g. a user
            // listed directly and also through a group is mailed once.
            return new HashSet<string>(emailAddresses);
        }

        /// <summary>
        /// Retrieve a complete list of email addresses for all provided <see cref="Config.Email.Recipient" />
        /// </summary>
        /// <param name="obj">Represents the file that the configuration is being executed in context of</param>
        /// <param name="recipients">Configured recipients to retrieve the list of email addresses from</param>
        /// <returns>List of all email addresses in the recipients collection</returns>
        public static HashSet<string> ParseAddresses(ObjVerEx obj, IEnumerable<Config.Email.Recipient> recipients)
        {
            var recipientList = recipients?.ToList();
            if (obj is null || recipients is null || !recipientList.Any())
                return new HashSet<string>();

            var emailAddresses = new List<string>();

            foreach (var recipient in recipientList)
            {
                emailAddresses.AddRange(EmailAddressParser.GetAddresses(obj, recipient) ?? new HashSet<string>());
            }

            // The same address resolved from several recipients appears only once in the result.
            return new HashSet<string>(emailAddresses);
        }
    }
}
