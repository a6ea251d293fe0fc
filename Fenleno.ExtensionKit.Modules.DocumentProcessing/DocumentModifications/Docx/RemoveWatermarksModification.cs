/*
 * Strips watermarks from a Word file and saves it back to the same path. It first removes the
 * watermark known to the Aspose.Words Watermark API. It then removes any shape in headers or
 * footers whose name contains "watermark" in any letter case.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using MFilesAPI;
using System;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
    public class RemoveWatermarksModification : BaseDocxModification
    {
        public RemoveWatermarksModification(Configuration config)
            : base(config)
        {
        }

        protected override string Modify(Vault vault, ObjVer obj, ObjectFile objFile, string file, 
            out ObjectFile[] createdFiles)
        {
            createdFiles = new ObjectFile[] { };

            var doc = new Document(file);

            if (doc.Watermark.Type != WatermarkType.None)
            {
                // Remove the watermark from the document.
                doc.Watermark.Remove();          
            }

            // Find and remove remaining watermark shapes in the headers and footers.
            foreach (HeaderFooter headerFooter in doc.GetChildNodes(NodeType.HeaderFooter, true))
            {
                if (!(headerFooter is HeaderFooter hf))
                    continue;

                foreach (Shape shape in hf.GetChildNodes(NodeType.Shape, true))
                {
                    if (!(shape is Shape sh))
                        continue;

                    // Lowercasing makes the name match case-insensitive, so a shape named
                    // "WaterMark1" is removed as well.
                    if (sh.Name.ToLower().Contains("watermark"))
                        sh.Remove();
                }
            }

            // The file is overwritten in place, so the returned path is the input path.
            doc.Save(file);

            return file;
        }
    }
}
