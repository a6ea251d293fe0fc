namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Enums
{
	/// <summary>
	/// Email attachments property value from
	/// </summary>
	public enum EmailAttachmentPropertyValueFrom
	{
		/// <summary>
		/// Value from static configuration.
		/// </summary>
		Static = 0,
		/// <summary>
		/// Value from email To recipients.
		/// </summary>
		To = 1,
		/// <summary>
		/// Value from email From sender.
		/// </summary>
		From = 2,
		/// <summary>
		/// Value from email Cc recipients.
		/// </summary>
		Cc = 3,
		/// <summary>
		/// Value from email Bcc recipients.
		/// </summary>
		Bcc = 4,
		/// <summary>
		/// Value from email subject.
		/// </summary>
		Subject = 5,
		/// <summary>
		/// Value from attachment filename.
		/// </summary>
		AttachmentName = 6,
	}
}
