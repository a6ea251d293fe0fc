/*
 * Turns an email rule from configuration into a ready-to-send message: recipients, subject, body
 * text and attachment bytes. Each constructor takes one source (a vault alone, one object version,
 * or a list of object versions for a digest) and resolves addresses through EmailAddressParser
 * into de-duplicated sets. With object versions, subject and body text go through
 * ExpandPlaceholderText against that object. Attachments are downloaded in native format into a
 * dictionary keyed by file name, and the EmailBody property turns the collected state into a
 * MimeKit body each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MFiles.VAF.Common;
using MFilesAPI;
using MFilesAPI.Extensions;
using MimeKit;
using NLog;
using Fenleno.ExtensionKit.Common.Email.Config;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using Type = Fenleno.ExtensionKit.Common.Email.Config.Type;

namespace Fenleno.ExtensionKit.Common.Email
{
    public class EmailMessage
    {
        /// <summary>
        /// A dictionary with a KVP. Key = name for the data file and Value = byte[] of data
        /// </summary>
        public Dictionary<string, byte[]> Attachments { get; set; } = new Dictionary<string, byte[]>();

        public HashSet<string> To { get; set; }
        public HashSet<string> CC { get; set; }
        public HashSet<string> BCC { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsBodyHtml { get; set; }

        /// <summary>
        /// The mime entity for use with mailkit
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public MimeEntity EmailBody
        {
            get
            {
                // A new builder is made on every read, so changes to Body, IsBodyHtml or
                // Attachments after construction show up in the next read.
                var builder = new BodyBuilder();

                if (IsBodyHtml)
                {
                    builder.HtmlBody = Body;
                }
                else
                {
                    builder.TextBody = Body;
                }

                // Attachment names are dictionary keys, so each attachment is held under a
                // distinct name.
                foreach (var kvp in Attachments ?? new Dictionary<string, byte[]>())
                {
                    builder.Attachments?.Add(kvp.Key, kvp.Value);
                }

                // With attachments present, MimeKit's builder returns a multipart body; with only
                // text, it returns the single text part.
                return builder.ToMessageBody();
            }
        }

        /// <summary>
        /// Used only to trace each object processed by the digest constructor.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starting with empty sets lets callers add recipients directly and keeps ToString from
        /// joining null sets.
        /// </summary>
        public EmailMessage()
        {
            To = new HashSet<string>();
            CC = new HashSet<string>();
            BCC = new HashSet<string>();
            Subject = null;
            Body = null;
            IsBodyHtml = false;
        }

        /// <summary>
        /// Create an EmailMessage from the specified MFiles Vault and Email Message Config.
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="rule"></param>
        public EmailMessage(Vault vault, Config.EmailMessage rule)
        {
            var sb = new StringBuilder();
            // With no vault, the constructor returns before any property is set, so To, CC, BCC,
            // Subject and Body keep their default values.
            if (vault == null) return;

            // Body parts are appended as written, without placeholder expansion, since there is no
            // object to expand against. IsBodyHtml ends up matching the last part, so parts [HTML,
            // Text] give a plain-text message.
            foreach (var body in rule.EmailBody)
            {
                sb.Append(body?.Body ?? string.Empty);
                IsBodyHtml = body?.BodyType == Config.EmailBodyType.HTML;
            }

            To = ParseAddresses(vault, rule?.To);
            CC = ParseAddresses(vault, rule?.Cc);
            BCC = ParseAddresses(vault, rule?.Bcc);
            Subject = rule?.Subject ?? string.Empty;
            Body = sb.ToString();

            var attachments = rule?.Attachments ?? new List<Config.Attachment>();

            foreach (var attachment in attachments)
            {
                AddAttachment(vault, attachment);
            }
        }

        /// <summary>
        /// Create an EmailMessage from the specified MFiles ObjVerEx and Email Message Config.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="rule"></param>
        public EmailMessage(ObjVerEx obj, Config.EmailMessage rule)
        {
            var sb = new StringBuilder();
            // A missing object or vault leaves the message unfilled, as in the vault overload.
            if (obj?.Vault == null)
            {
                return;
            }

            foreach (var body in rule.EmailBody)
            {
                // Placeholders are expanded against this object version, so a property placeholder
                // in the body becomes that object's value.
                sb.Append(obj.ExpandPlaceholderText(body.Body ?? string.Empty, true, false));
                IsBodyHtml = body?.BodyType == Config.EmailBodyType.HTML;
            }

            To = ParseAddresses(obj, rule?.To);
            CC = ParseAddresses(obj, rule?.Cc);
            BCC = ParseAddresses(obj, rule?.Bcc);
            Subject = obj.ExpandPlaceholderText(rule?.Subject ?? string.Empty, true, false);
            Body = sb.ToString();

            var attachments = rule?.Attachments ?? new List<Config.Attachment>();

            foreach (var attachment in attachments)
            {
                AddAttachment(obj, attachment);
            }
        }

        /// <summary>
        /// Builds one digest message for several objects: recipients and subject come from the
        /// first object, while body parts and attachments are gathered from every object.
        /// </summary>
        public EmailMessage(List<ObjVerEx> objs, Config.EmailMessage rule)
        {
            // Keys are the positions of the body parts in the rule, so each part keeps one builder
            // that collects text across all objects.
            var bodyItems = new Dictionary<int, StringBuilder>();
            // An empty list returns with no properties set.
            if (!objs.Any()) return;

            var count = 0;
            foreach (var obj in objs)
            {
                if (obj?.Vault == null)
                    return;

                Logger.Trace($"Executing digest rule on object {{Obj}}, version {{ObjVer}}.", obj.TryGetObjIDString(), obj.TryGetObjVerString());
                // Only the first object decides recipients and subject, so later objects never
                // change who receives the digest.
                if (count == 0)
                {
                    To = ParseAddresses(obj, rule?.To);
                    CC = ParseAddresses(obj, rule?.Cc);
                    BCC = ParseAddresses(obj, rule?.Bcc);
                    Subject = obj.ExpandPlaceholderText(rule?.Subject ?? string.Empty, true, false);
                }

                SetEmailBody(rule, bodyItems, count, obj);
                GetAttachments(rule, obj);

                count++;
            }

            var sb = new StringBuilder();
            // The parts are joined in dictionary enumeration order. Every key is added while
            // handling the first object, in rule order.
            foreach (var kvp in bodyItems)
            {
                sb.Append(kvp.Value);
            }

            Body = sb.ToString();
        }

        /// <summary>
        /// Static parts are expanded once, from the first object, while dynamic parts are expanded
        /// for each object and appended. For rule parts [Static header, Dynamic line] and objects A
        /// and B, the body becomes header(A), line(A), line(B), each ending with a line break.
        /// </summary>
        private void SetEmailBody(Config.EmailMessage rule, Dictionary<int, StringBuilder> bodyItems, int objCounter, ObjVerEx obj)
        {
            // The index advances for every part, including unknown types, so the keys match the
            // same rule position for every object.
            var i = 0;
            foreach (var body in rule?.EmailBody)
            {
                var bodyString = new StringBuilder();
                switch (body.Type)
                {
                    case Type.Static:
                        if (objCounter == 0)
                            bodyItems.Add(i, bodyString.AppendLine(obj.ExpandPlaceholderText(body.Body ?? string.Empty, true, false)));
                        break;
                    case Type.Dynamic:
                        if (bodyItems.ContainsKey(i))
                        {
                            bodyItems[i].Append(bodyString.AppendLine(obj.ExpandPlaceholderText(body.Body ?? string.Empty, true, false)));
                        }
                        else
                        {
                            bodyItems.Add(i, bodyString.AppendLine(obj.ExpandPlaceholderText(body.Body ?? string.Empty, true, false)));
                        }
                        break;
                    default:
                        break;
                }
                IsBodyHtml = body?.BodyType == Config.EmailBodyType.HTML;
                i++;
            }
        }

        /// <summary>
        /// Called once per digest object, so the same rule can add one set of files per object.
        /// GetUniqueAttachmentName keeps names that repeat from being lost.
        /// </summary>
        private void GetAttachments(Config.EmailMessage rule, ObjVerEx obj)
        {
            var attachments = rule?.Attachments ?? new List<Config.Attachment>();

            foreach (var attachment in attachments)
            {
                AddAttachment(obj, attachment);
            }
        }

        private void AddAttachment(ObjVerEx fromObj, Config.Attachment attachment)
        {
            if (fromObj == null || attachment == null) return;

            // The rule chooses which files to take from the object, and a null result counts as no
            // files.
            var files = attachment.GetSelectedFilesFromMultipleObjects(fromObj) ?? new List<ObjectFile>();

            foreach (var file in files)
            {
                var fileName = file?.GetNameForFileSystem();

                if (fileName == null) return;

                using (var fileStream = new FileDownloadStream(file, fromObj.Vault, MFFileFormat.MFFileFormatNative))
                {
                    // Files are read fully into memory. The name is made unique first, because a
                    // name that is already present would make Dictionary.Add throw.
                    Attachments?.Add(GetUniqueAttachmentName(fileName), StreamHelpers.ToByteArray(fileStream));
                }
            }
        }

        /// <summary>
        /// Returns the name unchanged when it is free. Otherwise it counts up from 2 before the
        /// extension: if "report.pdf" is taken the result is "report (2).pdf", and if that is taken
        /// too, "report (3).pdf".
        /// </summary>
        private string GetUniqueAttachmentName(string fileName)
        {
            if (Attachments == null || !Attachments.ContainsKey(fileName)) return fileName;

            var name = System.IO.Path.GetFileNameWithoutExtension(fileName);
            var extension = System.IO.Path.GetExtension(fileName);
            var n = 2;
            string candidate;
            do
            {
                candidate = $"{name} ({n++}){extension}";
            } while (Attachments.ContainsKey(candidate));

            return candidate;
        }

        /// <summary>
        /// Adds at most one file, the one the rule picks from the vault, under its plain
        /// file-system name.
        /// </summary>
        private void AddAttachment(Vault vault, Config.Attachment attachment)
        {
            if (vault == null || attachment == null) return;

            var mfilesFile = attachment.GetSelectedFile(vault);
            var fileName = mfilesFile?.GetNameForFileSystem();

            if (fileName == null) return;

            using (var fileStream = new FileDownloadStream(mfilesFile, vault, MFFileFormat.MFFileFormatNative))
            {
                if (Attachments == null) return;
                Attachments.Add(fileName, StreamHelpers.ToByteArray(fileStream));
            }
        }

        public override string ToString()
        {
            return $"Subject: {Subject}, TO: {String.Join(", ", To)}, CC: {String.Join(", ", CC)}, BCC: {String.Join(", ", BCC)}";
        }

        public static HashSet<string> ParseAddresses(Vault vault, IEnumerable<DynamicEmailAddress> recipients)
        {
            var dynamicAddresses = recipients?.ToList();
            if (vault == null || recipients == null || !dynamicAddresses.Any())
            {
                return new HashSet<string>();
            }

            var addresses = new List<string>();

            foreach (var recipient in dynamicAddresses)
            {
                addresses.AddRange(EmailAddressParser.GetAddresses(vault, recipient) ?? new HashSet<string>());
            }

            return new HashSet<string>(addresses);
        }

        /// <summary>
        /// Same as the vault overload, except addresses are resolved against the object, so
        /// recipients can come from that object's properties.
        /// </summary>
        public static HashSet<string> ParseAddresses(ObjVerEx obj, IEnumerable<DynamicEmailAddress> recipients)
        {
            var dynamicAddresses = recipients?.ToList();
            if (obj == null || recipients == null || !dynamicAddresses.Any())
            {
                return new HashSet<string>();
            }

            var addresses = new List<string>();

            foreach (var recipient in dynamicAddresses)
            {
                addresses.AddRange(EmailAddressParser.GetAddresses(obj, recipient) ?? new HashSet<string>());
            }

            return new HashSet<string>(addresses);
        }
    }
}
