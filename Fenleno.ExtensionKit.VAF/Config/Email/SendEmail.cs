/*
 * Email settings: the body format, whether objects go in the body or as attachments, one email or
 * separate ones, the protocol for receiving, and how recipients are chosen.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Email
{
    #region Enums
    public enum EmailBodyType {
        PlainText = 0,
        HTML = 1
    }

    public enum EmailPart
    {
        Body = 0,
        Attachment = 1
    }

    public enum EmailSendType
    {
        SingleEmail = 0,
        SeparateEmails = 1
    }

    public enum ReceiveEmailProtocol {
        IMAP = 0,
        POP3 = 1
    }

    public enum RecipientType
    {
        Dynamic = 0,
        User = 1,
        Group = 2
    }
    #endregion Enums
}
