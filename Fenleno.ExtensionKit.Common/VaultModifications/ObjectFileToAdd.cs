/*
 * Describes a new file to attach to an object, as a content stream plus a title and extension.
 */
using System.IO;

namespace Fenleno.ExtensionKit.Common.VaultModifications
{
    public class ObjectFileToAdd
    {
        public Stream File {get; set;}
        public string Title {get; set;}
        public string Extension {get; set;}

        public ObjectFileToAdd(Stream file, string title, string extension)
        {
            File = file;
            Title = title;
            Extension = extension;

        }
    }
}
