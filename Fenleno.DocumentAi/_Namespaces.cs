// Namespaces that files of this program import but that hold no type.
namespace Fenleno.DocumentAi.AzureDocumentIntelligence { }
namespace Fenleno.DocumentAi.Models { }
