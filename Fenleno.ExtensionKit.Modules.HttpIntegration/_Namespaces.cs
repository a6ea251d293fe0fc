// Namespaces that files of this program import but that hold no type.
namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Extensions { }
