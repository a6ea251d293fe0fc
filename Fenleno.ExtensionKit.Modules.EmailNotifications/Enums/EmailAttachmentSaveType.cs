namespace Fenleno.ExtensionKit.Modules.EmailNotifications.Enums
{
	/// <summary>
	/// Defines which email attachments should be saved.
	/// </summary>
	public enum EmailAttachmentSaveType
	{
		/// <summary>
		/// Save all email attachments.
		/// </summary>
		All = 0,

		/// <summary>
		/// Save only selected email attachments.
		/// </summary>
		Selected = 1
	}
}
