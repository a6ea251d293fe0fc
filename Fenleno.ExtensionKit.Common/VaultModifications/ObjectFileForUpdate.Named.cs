// A file update named by title and extension (Fenleno.ExtensionKit.Modules.DocumentAi DocumentAiModule builds it so) and the
// title and extension Fenleno.ExtensionKit.Modules.XmlProcessing XmlProcessingModule reads to find the file to replace.
using System.IO;

namespace Fenleno.ExtensionKit.Common.VaultModifications
{
    public partial class ObjectFileForUpdate
    {
        /// <summary>
        /// The file of the object with this title and extension gets the stream's content.
        /// </summary>
        public ObjectFileForUpdate(string title, string extension, Stream updatedFile)
            : this(new MFilesAPI.ObjectFile { Title = title, Extension = extension }, updatedFile)
        {
        }

        public string Title => CurrentFile?.Title;

        public string Extension => CurrentFile?.Extension;
    }
}
