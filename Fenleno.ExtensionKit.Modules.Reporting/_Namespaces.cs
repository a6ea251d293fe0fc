// Namespaces that files of this program import but that hold no type.
namespace Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport.ParagraphContent { }
namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Csv { }
