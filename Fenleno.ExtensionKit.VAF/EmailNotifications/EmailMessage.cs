/*
 * Builds an outgoing e-mail from a notification rule and a related object. To, CC and BCC
 * addresses are resolved through EmailAddressParser. Subject and body have their placeholders
 * expanded against the object, and the rule's body type chooses HTML or plain text.
 */
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using MFiles.VAF.Common;
using MimeKit;
using Fenleno.ExtensionKit.VAF.EmailNotifications.Config;

namespace Fenleno.ExtensionKit.VAF.EmailNotifications;

public class EmailMessage
{
    public HashSet<string> To { get; set; }
    public HashSet<string> CC { get; set; }
    public HashSet<string> BCC { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
    public bool IsBodyHtml { get; set; }

    /// <summary>
    /// Rebuilt from Body and IsBodyHtml on each read, so later changes to either are reflected. It
    /// is kept out of JSON serialization.
    /// </summary>
    [JsonIgnore]
    public MimeEntity EmailBody
    {
        get
        {
            var bodyBuilder = new BodyBuilder();
            if (IsBodyHtml)
            {
                bodyBuilder.HtmlBody = Body;
            }
            else
            {
                bodyBuilder.TextBody = Body;
            }

            return bodyBuilder.ToMessageBody();
        }
    }

    /// <summary>
    /// A null rule gives empty address sets, a non-HTML body, and a subject and body expanded from
    /// empty strings.
    /// </summary>
    public EmailMessage(ObjVerEx relatedObj, EmailNotification rule)
    {
        // Parse addresses
        To = ParseAddresses(relatedObj, rule?.To);
        CC = ParseAddresses(relatedObj, rule?.Cc);
        BCC = ParseAddresses(relatedObj, rule?.Bcc);

        // Parse text
        Subject = ParseText(relatedObj, rule?.Subject);
        Body = ParseText(relatedObj, rule?.Body);

        // Parse is message is HTML type
        IsBodyHtml = rule?.BodyType == EmailBodyType.HTML;
    }

    public override string ToString()
    {
        // The body is not included in this text.
        return $"Subject: {Subject}, TO: {string.Join(", ", To)}, CC: {string.Join(", ", CC)}, BCC: {string.Join(", ", BCC)}";
    }


    /// <summary>
    /// Unions the addresses of all recipients, so an address found both directly and through a
    /// group appears once. The default string comparer is case-sensitive, so "A@x" and "a@x" are
    /// both kept.
    /// </summary>
    public static HashSet<string> ParseAddresses(ObjVerEx obj, IEnumerable<Recipient> recipients)
    {
        // Irrelevant to continue
        if (obj == null || recipients == null || !recipients.Any())
        {
            return new HashSet<string>();
        }

        // Collection
        var addresses = new List<string>();

        // Build addresses collection
        foreach (var recipient in recipients)
        {
            addresses.AddRange(EmailAddressParser.GetAddresses(obj, recipient) ?? new HashSet<string>());
        }

        return new HashSet<string>(addresses);
    }

    private static string ParseText(ObjVerEx obj, string text)
    {
        return obj.ExpandPlaceholderText(text ?? string.Empty);
    }
}
