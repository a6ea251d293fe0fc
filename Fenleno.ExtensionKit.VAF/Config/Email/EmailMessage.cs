using MFiles.VAF.Configuration;
using System.Collections.Generic;


using System.Runtime.Serialization;



namespace Fenleno.ExtensionKit.VAF.Config.Email
{
  /// <summary>
  /// E-mail message.
  /// </summary>
  [System.Runtime.Serialization.DataContractAttribute()]
  public class EmailMessage
  {
    /// <summary>
    /// Recipient(s) of the e-mail.
    /// </summary>
    [DataMember(Order = 1, Name = "ToRecipients")]
    [JsonConfEditor(Label = "To")]
    public IEnumerable<Recipient> To { get; set; }

    /// <summary>
    /// CC recipient(s) of the e-mail.
    /// </summary>
    [DataMember(Order = 2, Name = "CcRecipients")]
    [JsonConfEditor(Label = "CC")]
    public IEnumerable<Recipient> Cc { get; set; }

    /// <summary>
    /// BCC recipient(s) of the e-mail.
    /// </summary>
    [DataMember(Order = 3, Name = "BccRecipients")]
    [JsonConfEditor(Label = "BCC")]
    public IEnumerable<Recipient> Bcc { get; set; }

    /// <summary>
    /// Subject of the e-mail.
    /// </summary>
    [DataMember(Order = 4)]
    [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = false)]
    public virtual string Subject { get; set; }

    /// <summary>
    /// Content (body) of the e-mail.
    /// </summary>
    [DataMember(Order = 5)]
    [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = false)]
    public virtual string Body { get; set; }

    /// <summary>
    /// How the content (body) is formatted? Is it plain text or some kind of rich text (HTML)?
    /// </summary>
    [DataMember(Order = 6)]
    [JsonConfEditor(DefaultValue = "Plaintext", IsRequired = false)]
    public virtual EmailBodyType BodyType { get; set; }

    /// <summary>
    /// Document file attachments to the e-mail.
    /// </summary>
    [DataMember(Order = 7, Name = "Attachments")]
    [JsonConfEditor(Label = "Attachments", IsRequired = false)]
    public virtual List<Attachment> Attachments { get; set; } = new List<Attachment>();

  }

}
