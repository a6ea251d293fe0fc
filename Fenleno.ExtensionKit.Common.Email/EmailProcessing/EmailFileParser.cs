/*
 * Turns raw EML or MSG email bytes into a ProcessedEmail holding sender, subject, recipients,
 * plain body and attachments. EML input is handed to MimeKit, which yields parsed headers and
 * parts. MSG input is opened as a compound file, and its named streams are read directly. The
 * private Read helpers each look up one property stream in a storage, returning null or 0 when it
 * is missing. The Add helpers fill the shared result object in place.
 */
namespace Fenleno.ExtensionKit.Common.Email.EmailProcessing
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using MimeKit;
	using OpenMcdf;

	/// <summary>
	/// Helper class for parsing email files in Email.eml and Outlook.msg format.
	/// </summary>
	public class EmailFileParser
	{
		/// <summary>
		/// Parses an EML (MIME) email file to extract metadata and attachments.
		/// </summary>
		/// <param name="content">The email file content as byte array.</param>
		/// <returns>ProcessedEmail object containing extracted email data.</returns>
		/// <exception cref="ArgumentException">Thrown when content is null or empty.</exception>
		public static ProcessedEmail ParseEml(byte[] content)
		{
			if (content == null || content.Length == 0)
			{
				throw new ArgumentException("Email content is empty.", nameof(content));
			}

			// MimeKit reads the whole message from the buffer, so the returned object no longer
			// depends on the stream once parsing ends.
			using (var stream = new MemoryStream(content))
			{
				var message = MimeMessage.Load(stream);

				var processedEmail = new ProcessedEmail
				{
					Subject = message.Subject,
					Body = message.TextBody ?? StripHtml(message.HtmlBody),
					From = string.Join("; ", message.From.Mailboxes.Select(address => address.Address))
				};

				// Add To recipients
				processedEmail.To.AddRange(message.To.Mailboxes.Select(address => address.Address));

				// Add Cc recipients
				processedEmail.Cc.AddRange(message.Cc.Mailboxes.Select(address => address.Address));

				// Add Bcc recipients
				processedEmail.Bcc.AddRange(message.Bcc.Mailboxes.Select(address => address.Address));

				// Process attachments
				foreach (var attachment in message.Attachments)
				{
					// Attachments that are not MimePart instances are skipped, so they never reach
					// the result.
					if (attachment is MimePart mimePart)
					{
						using (var attachmentStream = new MemoryStream())
						{
							// DecodeTo undoes the transfer encoding, so Content holds the original
							// file bytes.
							mimePart.Content.DecodeTo(attachmentStream);
							var fileName = mimePart.FileName;
							if (string.IsNullOrWhiteSpace(fileName))
							{
								fileName = "attachment";
							}

							processedEmail.Attachments.Add(new ProcessedEmailAttachment
							{
								FileName = fileName,
								Extension = Path.GetExtension(fileName)?.TrimStart('.'),
								Content = attachmentStream.ToArray()
							});
						}
					}
				}

				return processedEmail;
			}
		}

		/// <summary>
		/// Parses an MSG (Outlook) email file to extract metadata and attachments.
		/// </summary>
		/// <param name="content">The email file content as byte array.</param>
		/// <returns>ProcessedEmail object containing extracted email data.</returns>
		/// <exception cref="ArgumentException">Thrown when content is null or empty.</exception>
		public static ProcessedEmail ParseMsg(byte[] content)
		{
			if (content == null || content.Length == 0)
			{
				throw new ArgumentException("Email content is empty.", nameof(content));
			}

			using (var stream = new MemoryStream(content))
			using (var compoundFile = new CompoundFile(stream))
			{
				var root = compoundFile.RootStorage;
				var result = new ProcessedEmail
				{
					Subject = ReadMsgString(root, 0x0037),
					From = ReadMsgString(root, 0x5D01) ?? ReadMsgString(root, 0x0C1F),
					Body = ReadMsgString(root, 0x1000) ?? StripHtml(ReadMsgString(root, 0x1013)) ?? StripHtml(ReadMsgBinaryAsString(root, 0x1013))
				};

				// Only direct children of the root are visited. Recipient and attachment storages
				// are recognised by their name prefixes.
				root.VisitEntries(item =>
				{
					if (!item.IsStorage)
					{
						return;
					}

					if (item.Name.StartsWith("__recip_version1.0_#"))
					{
						AddRecipient(root.GetStorage(item.Name), result);
					}
					else if (item.Name.StartsWith("__attach_version1.0_#"))
					{
						AddAttachment(root.GetStorage(item.Name), result);
					}
				}, false);

				// The display-string properties are a fallback, used only when no recipient
				// storage filled that list.
				if (!result.To.Any())
				{
					AddRecipientsFromDisplayProperty(ReadMsgString(root, 0x0E04), result.To);
				}

				if (!result.Cc.Any())
				{
					AddRecipientsFromDisplayProperty(ReadMsgString(root, 0x0E03), result.Cc);
				}

				if (!result.Bcc.Any())
				{
					AddRecipientsFromDisplayProperty(ReadMsgString(root, 0x0E02), result.Bcc);
				}

				return result;
			}
		}

		private static void AddRecipient(CFStorage storage, ProcessedEmail result)
		{
			var emailAddress = ReadMsgString(storage, 0x39FE) ?? ReadMsgString(storage, 0x3003) ?? ReadMsgString(storage, 0x003A);
			if (string.IsNullOrWhiteSpace(emailAddress))
			{
				return;
			}

			// ReadMsgInt returns 0 when the value is missing. That lands in the default branch, so
			// such a recipient counts as To.
			switch (ReadMsgInt(storage, 0x0C15))
			{
				case 1:
					result.To.Add(emailAddress);
					break;
				case 2:
					result.Cc.Add(emailAddress);
					break;
				case 3:
					result.Bcc.Add(emailAddress);
					break;
				default:
					result.To.Add(emailAddress);
					break;
			}
		}

		private static void AddAttachment(CFStorage storage, ProcessedEmail result)
		{
			var method = ReadMsgInt(storage, 0x3705);
			// A missing method value also reads as 0, so such an attachment is skipped.
			if (method != 1)
			{
				// Only regular attached files are supported. Embedded messages and special folders are skipped.
				return;
			}

			var fileName = ReadMsgString(storage, 0x3707)
				?? ReadMsgString(storage, 0x3704)
				?? "attachment";
			var content = ReadMsgBinary(storage, 0x3701);

			if (content == null || content.Length == 0)
			{
				return;
			}

			result.Attachments.Add(new ProcessedEmailAttachment
			{
				FileName = fileName,
				Extension = Path.GetExtension(fileName)?.TrimStart('.'),
				Content = content
			});
		}

		private static string StripHtml(string html)
		{
			if (string.IsNullOrEmpty(html))
			{
				return null;
			}

			// Each tag becomes a space before trimming, so "<p>Hi</p>" turns into "Hi". Entities
			// and script text are left as they are.
			return System.Text.RegularExpressions.Regex.Replace(html, "<[^>]*>", " ").Trim();
		}

		private static string ReadMsgString(CFStorage storage, ushort propId)
		{
			// For propId 0x0037 this builds "__substg1.0_0037001F", the UTF-16 variant of that
			// property's stream.
			var unicodeStreamName = string.Format("__substg1.0_{0:X4}001F", propId);
			var unicodeStream = storage.TryGetStream(unicodeStreamName);
			if (unicodeStream != null)
			{
				var bytes = unicodeStream.GetData();
				if (bytes.Length > 0)
				{
					// Trailing NUL terminators are removed. An empty stream falls through to the
					// single-byte variant.
					return Encoding.Unicode.GetString(bytes).TrimEnd('\0');
				}
			}

			var asciiStreamName = string.Format("__substg1.0_{0:X4}001E", propId);
			var asciiStream = storage.TryGetStream(asciiStreamName);
			if (asciiStream != null)
			{
				var bytes = asciiStream.GetData();
				if (bytes.Length > 0)
				{
					return Encoding.Default.GetString(bytes).TrimEnd('\0');
				}
			}

			return null;
		}

		private static int ReadMsgInt(CFStorage storage, ushort propId)
		{
			var propertiesStream = storage.TryGetStream("__properties_version1.0");
			if (propertiesStream == null)
			{
				return 0;
			}

			var bytes = propertiesStream.GetData();
			// The properties stream begins with a header that is longer in the root storage. After
			// it come fixed 16-byte entries, so in the root they start at offsets 32, 48, 64 and
			// so on.
			var dataStart = storage.IsRoot ? 32 : 8;
			for (var offset = dataStart; offset + 16 <= bytes.Length; offset += 16)
			{
				var type = BitConverter.ToUInt16(bytes, offset);
				var id = BitConverter.ToUInt16(bytes, offset + 2);
				// Only entries with a matching ID and type 0x0003 count, and the 32-bit value sits
				// 8 bytes into the entry. If nothing matches, or the stream is absent, the result
				// is 0.
				if (id == propId && type == 0x0003)
				{
					return BitConverter.ToInt32(bytes, offset + 8);
				}
			}

			return 0;
		}

		private static void AddRecipientsFromDisplayProperty(string value, ICollection<string> target)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return;
			}

			// "Ann; Bob;" yields "Ann" and "Bob". These are display texts, not necessarily
			// addresses.
			foreach (var item in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var trimmed = item.Trim();
				if (!string.IsNullOrWhiteSpace(trimmed))
				{
					target.Add(trimmed);
				}
			}
		}

		private static byte[] ReadMsgBinary(CFStorage storage, ushort propId)
		{
			var streamName = string.Format("__substg1.0_{0:X4}0102", propId);
			var stream = storage.TryGetStream(streamName);
			// Returns null when the stream is absent. Callers treat null and empty data alike.
			return stream?.GetData();
		}

		private static string ReadMsgBinaryAsString(CFStorage storage, ushort propId)
		{
			var bytes = ReadMsgBinary(storage, propId);
			if (bytes == null || bytes.Length == 0)
			{
				return null;
			}

			return Encoding.UTF8.GetString(bytes);
		}
	}
}
