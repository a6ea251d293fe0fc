// Namespaces that files of this program import but that hold no type.
namespace Fenleno.ExtensionKit.Common.FileTransfer.Exceptions { }
namespace Fenleno.ExtensionKit.Common.FileTransfer.FileSystem { }
