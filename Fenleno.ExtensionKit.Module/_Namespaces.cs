// Namespaces that files of this program import but that hold no type.
namespace Fenleno.ExtensionKit.Module.EventHandling { }
namespace Fenleno.ExtensionKit.Module.Extensions { }
namespace Fenleno.ExtensionKit.Module.FileTransfer.Gui.ConfEdit { }
namespace Fenleno.ExtensionKit.Module.GlobalEvents { }
namespace Fenleno.ExtensionKit.Module.Helpers { }
namespace Fenleno.ExtensionKit.Module.ModuleAdministration { }
namespace Fenleno.ExtensionKit.Module.Modules.Base { }
namespace Fenleno.ExtensionKit.Module.Modules.BaseConfigClasses { }
namespace Fenleno.ExtensionKit.Module.PublicProcess.Context { }
namespace Fenleno.ExtensionKit.Module.Utils { }
namespace Fenleno.ExtensionKit.Module.Utils.Factory { }
namespace Fenleno.ExtensionKit.Module.VAFLogic.VAFExtensions { }
// Imported by Fenleno.ExtensionKit.Module's files; they hold no type either.
namespace Fenleno.ExtensionKit.Common.Schedule { }
namespace Fenleno.ExtensionKit.Common.Helpers.Extensions { }
