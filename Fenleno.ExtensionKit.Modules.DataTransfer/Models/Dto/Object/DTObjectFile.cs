/*
 * Holds one file of a transferred object: its name, raw byte contents and an optional export path,
 * all set at construction.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object
{
    public class DTObjectFile
    {
        public string Filename { get; set; }
        public byte[] Contents { get; set; }
        public string ExportedFilePath { get; set; }

        public DTObjectFile(string filename, byte[] contents, string exportedPath = null)
        {
            Filename = filename;
            Contents = contents;
            ExportedFilePath = exportedPath;
        }
    }
}
