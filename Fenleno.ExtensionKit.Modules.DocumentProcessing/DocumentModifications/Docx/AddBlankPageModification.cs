using MFilesAPI;
using System;
using System.IO;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using NLog;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
	/// <summary>
	/// Adds an empty section at the start or end of a Word document, according to the configured
	/// placement.
	/// </summary>
	internal class AddBlankPageModification : BaseDocxModification
	{
		private AddBlankPageSettingsConfig _blankPageConfig;

		public AddBlankPageSettingsConfig BlankPageConfig
		{
			get => _blankPageConfig;
			set => _blankPageConfig = value;
		}

		public AddBlankPageModification(AddBlankPageSettingsConfig blankPageConfig, Configuration config)
			: base(config)
		{
			BlankPageConfig = blankPageConfig;
		}

		protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, out ObjectFile[] createdObjectFiles)
		{
			// unused
			createdObjectFiles = Array.Empty<ObjectFile>();

			if (obj == null || vault == null || objFile == null || string.IsNullOrWhiteSpace(file))
				return null;

			try
			{
				// add empty page if blank page is configured
				if (BlankPageConfig?.BlankPage != null)
					switch (BlankPageConfig.BlankPage.Placement)
					{
						case BlankPagePlacement.FirstPage:
							AddBlankPageToStart(file);
							break;
						case BlankPagePlacement.LastPage:
							AddBlankPageToEnd(file);
							break;
						default:
							// This exception is caught below and wrapped again, so callers receive
							// a BlankPageException whose inner exception holds the placement
							// message.
							throw new BlankPageException(
								$"Unrecognized placement mode {BlankPageConfig.BlankPage.Placement}.");
					}

                return file;

            }
            catch (Exception ex)
			{
				throw new BlankPageException("Error adding blank page to file " + file + " on object " + obj.TryGetObjVerString() + ".", ex);
			}
		}



		
		private static void AddBlankPageToStart(string filePath)
		{
			if (string.IsNullOrWhiteSpace(filePath))
				throw new BlankPageException("File not set.");

			var doc = new Aspose.Words.Document(new FileInfo(filePath).FullName);

			// The new section has no page setup of its own and holds a single empty paragraph; it
			// is inserted at index 0 so it comes before all existing content.
			var sec = new Section(doc);
			var body = new Body(doc);

			sec.AppendChild(body);

			// Create an empty paragraph
			Paragraph para = new Paragraph(doc);

			body.AppendChild(para);

			doc.Sections.Insert(0, sec);
			

			// Saving to the same path overwrites the source; the format follows the file
			// extension.
			doc.Save(filePath);
		}

		private static void AddBlankPageToEnd(string filePath)
		{
			if (string.IsNullOrWhiteSpace(filePath))
				throw new BlankPageException("File not set.");

			var doc = new Aspose.Words.Document(new FileInfo(filePath).FullName);

			//Add a new section.
			var sec = new Section(doc); 
			// The section is attached before its body is filled; the order does not matter,
			// because nodes are created for doc and only linked here.
			doc.Sections.Add(sec);

			//Append a body to the section.
			var body = new Body(doc); 
			sec.AppendChild(body);

			//Add a paragraph to the body. Default format and no text, so a blank line is created.
			var para = new Paragraph(doc); 
			body.AppendChild(para);
			doc.Save(filePath);
		}
	}
}
