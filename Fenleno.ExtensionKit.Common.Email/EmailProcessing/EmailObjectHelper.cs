namespace Fenleno.ExtensionKit.Common.Email.EmailProcessing
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using MFilesAPI;
	using Fenleno.VAF.Helpers.Core;

	/// <summary>
	/// Contains helpers for retrieving files from an M-Files object and converting them to <see cref="ProcessedEmail"/>.
	/// </summary>
	public static class EmailObjectHelper
	{
		/// <summary>
		/// Retrieves Email.eml and Outlook.msg files from the specified M-Files object.
		/// </summary>
		/// <param name="emailSourceObject">The M-Files object.</param>
		/// <returns>Email.eml and Outlook.msg files.</returns>
		public static List<ObjectFile> GetEmailFiles(global::MFiles.VAF.Common.ObjVerEx emailSourceObject)
		{
			// Any null along the chain gives an empty list rather than an exception.
			return emailSourceObject?.Vault?.ObjectFileOperations.GetFiles(emailSourceObject.ObjVer)?.Cast<ObjectFile>().Where(IsSupportedEmailFile).ToList() ?? new List<ObjectFile>();
		}

		/// <summary>
		/// Determines whether an M-Files object file is an Email.eml or Outlook.msg file.
		/// </summary>
		/// <param name="file">The M-Files object file.</param>
		/// <returns>
		/// <c>true</c> if the object file is an Email.eml or Outlook.msg file.
		/// </returns>
		public static bool IsSupportedEmailFile(ObjectFile file)
		{
			if (file == null)
			{
				return false;
			}

			// Extensions are compared with any leading dot removed and without regard to case,
			// matching how ParseEmail selects the parser.
			var extension = file.Extension?.TrimStart('.');
			return string.Equals(extension, "eml", StringComparison.OrdinalIgnoreCase) ||
				string.Equals(extension, "msg", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Downloads an M-Files object file and returns its content.
		/// </summary>
		/// <param name="sourceObject">The source M-Files object.</param>
		/// <param name="file">The M-Files object file.</param>
		/// <returns>The object file content.</returns>
		public static byte[] DownloadObjectFile(global::MFiles.VAF.Common.ObjVerEx sourceObject, ObjectFile file)
		{
			if (sourceObject?.Vault == null)
			{
				throw new InvalidOperationException("Vault reference is not available.");
			}
			if (file == null)
			{
				throw new ArgumentNullException(nameof(file));
			}

			// A random name avoids clashes between concurrent downloads; the extension is kept on
			// the temporary file.
			var temporaryPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.{file.Extension}");
			try
			{
				sourceObject.Vault.ObjectFileOperations.DownloadFile(file.ID, file.Version, temporaryPath);
				return File.ReadAllBytes(temporaryPath);
			}
			finally
			{
				// The temporary file is removed even when the download or the read throws, so the
				// content lives only in the returned array.
				if (File.Exists(temporaryPath))
				{
					File.Delete(temporaryPath);
				}
			}
		}

		/// <summary>
		/// Reads and parses an Email.eml or Outlook.msg file.
		/// </summary>
		/// <param name="sourceObject">The source M-Files object.</param>
		/// <param name="emailFile">The Email.eml or Outlook.msg file.</param>
		/// <returns>Processed email information.</returns>
		public static ProcessedEmail ParseEmail(global::MFiles.VAF.Common.ObjVerEx sourceObject, ObjectFile emailFile)
		{
			if (emailFile == null)
			{
				throw new ArgumentNullException(nameof(emailFile));
			}

			var content = DownloadObjectFile(sourceObject, emailFile);
			// This must accept the same extensions as IsSupportedEmailFile, or files it returns
			// would reach the NotSupportedException.
			var extension = emailFile.Extension?.TrimStart('.').ToLowerInvariant();
			switch (extension)
			{
				case "eml":
					return EmailFileParser.ParseEml(content);
				case "msg":
					return EmailFileParser.ParseMsg(content);
				default:
					throw new NotSupportedException($"Email file type '{emailFile.Extension}' is not supported.");
			}
		}

		/// <summary>
		/// Returns a string metadata value from parsed email information.
		/// </summary>
		/// <param name="email">The parsed email information.</param>
		/// <param name="valueFrom">The email metadata source.</param>
		/// <returns>The selected email metadata value, or <c>null</c> if the source is static or unsupported.</returns>
		public static string GetEmailStringValue(ProcessedEmail email, EmailMetadataValueFrom valueFrom)
		{
			// Static and any unlisted value return null, so the caller must supply the configured
			// value itself.
			switch (valueFrom)
			{
				case EmailMetadataValueFrom.From:
					return email.From;
				case EmailMetadataValueFrom.Subject:
					return email.Subject;
				case EmailMetadataValueFrom.To:
					// Recipient lists are joined with "; ", the same separator used for multiple
					// senders in ParseEml; an empty list gives an empty string.
					return string.Join("; ", email.To ?? Enumerable.Empty<string>());
				case EmailMetadataValueFrom.Cc:
					return string.Join("; ", email.Cc ?? Enumerable.Empty<string>());
				case EmailMetadataValueFrom.Bcc:
					return string.Join("; ", email.Bcc ?? Enumerable.Empty<string>());
				default:
					return null;
			}
		}

		/// <summary>
		/// Creates an M-Files property value from a string.
		/// </summary>
		/// <param name="vault">The M-Files vault reference.</param>
		/// <param name="propertyDefId">The property definition ID.</param>
		/// <param name="value">The string value.</param>
		/// <returns>The M-Files property value.</returns>
		public static PropertyValue CreateStringPropertyValue(Vault vault, int propertyDefId, string value)
		{
			var propertyDef = vault.PropertyDefOperations.GetPropertyDef(propertyDefId);
			var propertyValue = new PropertyValue
			{
				PropertyDef = propertyDefId
			};

			// An empty string is stored as a null value of the property's own data type instead of
			// an empty text.
			if (string.IsNullOrEmpty(value))
			{
				propertyValue.TypedValue.SetValueToNULL(propertyDef.DataType);
			}
			else
			{
				propertyValue.TypedValue.SetValue(propertyDef.DataType, value);
			}

			return propertyValue;
		}
	}
}
