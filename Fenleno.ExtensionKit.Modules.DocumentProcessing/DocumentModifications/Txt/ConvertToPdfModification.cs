/*
 * Converts a plain text file into a PDF saved beside it under the same name with a pdf extension.
 * The whole file is read as one string, placed in a single Aspose.Pdf text fragment on one new
 * page, and saved to the target path.
 */
using System.IO;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Txt
{
    public class ConvertToPdfModification : BaseTxtModification
    {
        #region Constructor
        public ConvertToPdfModification(Configuration config) : base(config)
        {
        }
        #endregion
        #region Methods

        protected override string Modify(MFilesAPI.Vault vault, MFilesAPI.ObjVer obj, MFilesAPI.ObjectFile objFile, string file, out MFilesAPI.ObjectFile[] createdFiles)
        {
            // This modification adds no further vault files; its only output is the returned PDF
            // path.
            createdFiles = new MFilesAPI.ObjectFile[0];

            var target = new FileInfo(file).ChangeExtension("pdf");

            string content;
            // StreamReader takes the encoding from a byte order mark when the file has one and
            // otherwise reads the file as UTF-8.
            using (var reader = new StreamReader(file))
            {
                content = reader.ReadToEnd();
            }
            TextFragment text = new TextFragment(content);
            var document = new Document();

            // A page must exist before the fragment can be added, so it is created here and
            // receives the entire content.
            document.Pages.Add().Paragraphs.Add(text);
            document.Save(target.FullName);

            return target.FullName;
        }

        #endregion
    }
}
