// Namespaces that files of this program import but that hold no type.
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Caches { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.Common { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ModuleSettings { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Constants.Variables { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Base { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Word { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Telemetry { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Models { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Models.Actions { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Operations { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Services.Actions { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.State { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.TelemetryRecords { }
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.UI.DocumentAction { }
