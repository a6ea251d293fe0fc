/*
 * Converts a Word file to PDF by loading it with Aspose.Words and saving it to the path that
 * ChangeExtension("pdf") gives for the source. It returns the new path, and the source file stays
 * on disk.
 */
namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Docx
{
	using Aspose.Words;
	using MFilesAPI;
	using System.IO;
	using Fenleno.ExtensionKit.VAF.Common.Helpers;
	using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

	public class ConvertToPdfModification : BaseDocxModification
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="config"></param>
		public ConvertToPdfModification(Configuration config) : base(config)
		{
			// noop.
		}

		/// <inheritdoc />
		protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file)
		{
			var fileInfo = new FileInfo(file);

			var newFileInfo = fileInfo.ChangeExtension("pdf");

			var doc = new Document(fileInfo.FullName);

			// Aspose.Words picks the output format from the extension of the target path.
			doc.Save(newFileInfo.FullName);

			return newFileInfo.FullName;
		}
	}
}
