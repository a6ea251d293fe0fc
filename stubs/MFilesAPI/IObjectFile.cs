// Stand-in for the M-Files COM API interface IObjectFile, which ObjectFile implements.
namespace MFilesAPI
{
    /// <summary>
    /// Stand-in for the M-Files COM API interface IObjectFile, which ObjectFile implements; only the
    /// members the parts call through it (Fenleno.ExtensionKit.Modules.DocumentProcessing Helpers/FileHelpers.cs, Fenleno.ExtensionKit.VAF and Fenleno.ExtensionKit.Modules.WordWriter log file names).
    /// </summary>
    public interface IObjectFile
    {
        int ID { get; }
        FileVer FileVer { get; }
        string Title { get; }
        string Extension { get; }
        string GetNameForFileSystem();
    }

    public partial class ObjectFile : IObjectFile { }
}
