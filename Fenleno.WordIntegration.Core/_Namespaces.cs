// Namespaces that files of this program import but that hold no type.
namespace Fenleno.WordIntegration.Core.Common.Extensions { }
namespace Fenleno.WordIntegration.Core.Enums { }
