// Namespaces that files of this program import but that hold no type in this first commit.
namespace Fenleno.ExtensionKit.Modules.Archiving.Config.Decompress.SftpDecompressActionDestinationSettings { }
