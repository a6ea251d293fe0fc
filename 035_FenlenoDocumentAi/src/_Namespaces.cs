// Namespaces that files of this program import but that hold no type in this first commit.
namespace Fenleno.DocumentAi.AzureDocumentIntelligence { }
namespace Fenleno.DocumentAi.Models { }
