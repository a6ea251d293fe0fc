/*
 * Strips watermarks from a Word file in place, in two passes. The first removes the document's
 * built-in watermark when one is set. The second removes each shape in any header or footer whose
 * name contains "watermark" in any case. The document is then saved over the input path, which is
 * returned.
 */
namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Docx
{
	using Aspose.Words;
	using Aspose.Words.Drawing;
	using MFilesAPI;
	using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;

	public class RemoveWatermarksModification : BaseDocxModification
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="config"></param>
		public RemoveWatermarksModification(Configuration config) : base(config)
		{
			// noop.
		}

		/// <inheritdoc />
		protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file)
		{
			var doc = new Document(file);

			if (doc.Watermark.Type != WatermarkType.None)
			{
				doc.Watermark.Remove();
			}

			foreach (var node in doc.GetChildNodes(NodeType.HeaderFooter, true))
			{
				var headerFooter = node as HeaderFooter;

				if (headerFooter == null)
				{
					continue;
				}

				foreach (var childNode in headerFooter.GetChildNodes(NodeType.Shape, true))
				{
					var shape = childNode as Shape;

					if (shape == null)
					{
						continue;
					}

					// Matching is by substring, so a shape named "CompanyWatermark2" is removed as
					// well.
					if (shape.Name.ToLower().Contains("watermark"))
					{
						shape.Remove();
					}
				}
			}

			doc.Save(file);

			return file;
		}
	}
}
