namespace Fenleno.ExtensionKit.Common.Email.EmailProcessing
{
	/// <summary>
	/// Defines the source of an email metadata value.
	/// </summary>
	public enum EmailMetadataValueFrom
	{
		/// <summary>
		/// Uses a configured static value.
		/// </summary>
		Static = 0,

		/// <summary>
		/// Uses the To recipients from an Email.eml or Outlook.msg file.
		/// </summary>
		To,

		/// <summary>
		/// Uses the sender from an Email.eml or Outlook.msg file.
		/// </summary>
		From,

		/// <summary>
		/// Uses the Cc recipients from an Email.eml or Outlook.msg file.
		/// </summary>
		Cc,

		/// <summary>
		/// Uses the Bcc recipients from an Email.eml or Outlook.msg file.
		/// </summary>
		Bcc,

		/// <summary>
		/// Uses the subject from an Email.eml or Outlook.msg file.
		/// </summary>
		Subject
	}
}
