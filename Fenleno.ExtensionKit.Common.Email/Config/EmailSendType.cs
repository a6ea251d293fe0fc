/*
 * Declares a two-member enum with fixed integer values.
 */
namespace Fenleno.ExtensionKit.Common.Email.Config
{
    public enum EmailSendType
    {
        /// <summary>
        /// Zero, so this is the default for uninitialized fields.
        /// </summary>
        SingleEmail = 0,
        SeparateEmails = 1
    }
}
