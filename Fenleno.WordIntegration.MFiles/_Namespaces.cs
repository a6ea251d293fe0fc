// Namespaces that files of this program import but that hold no type.
namespace Fenleno.WordIntegration.MFiles.Common { }
namespace Fenleno.WordIntegration.MFiles.Common.Extensions { }
