namespace Fenleno.ExtensionKit.Common.Email.EmailProcessing
{
	using System.Collections.Generic;

	/// <summary>
	/// Represents the information extracted from an MSG or EML email file.
	/// </summary>
	public class ProcessedEmail
	{
		/// <summary>
		/// Gets or sets the email sender.
		/// </summary>
		public string From { get; set; }

		/// <summary>
		/// Gets or sets the email subject.
		/// </summary>
		public string Subject { get; set; }

		/// <summary>
		/// Gets or sets the To recipients.
		/// </summary>
		public List<string> To { get; set; } = new List<string>();

		/// <summary>
		/// Gets or sets the Cc recipients.
		/// </summary>
		public List<string> Cc { get; set; } = new List<string>();

		/// <summary>
		/// Gets or sets the Bcc recipients.
		/// </summary>
		public List<string> Bcc { get; set; } = new List<string>();

		/// <summary>
		/// Gets or sets the email body.
		/// </summary>
		public string Body { get; set; }

		/// <summary>
		/// Gets or sets the extracted email attachments.
		/// </summary>
		public List<ProcessedEmailAttachment> Attachments { get; set; } = new List<ProcessedEmailAttachment>();
	}

	/// <summary>
	/// Represents an email attachment extracted from an MSG or EML email file.
	/// </summary>
	public class ProcessedEmailAttachment
	{
		/// <summary>
		/// Gets or sets the attachment file name.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// Gets or sets the attachment extension.
		/// </summary>
		public string Extension { get; set; }

		/// <summary>
		/// Gets or sets the attachment content.
		/// </summary>
		public byte[] Content { get; set; }
	}
}
