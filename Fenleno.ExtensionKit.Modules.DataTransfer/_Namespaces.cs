// Namespaces that files of this program import but that hold no type.
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Attributes { }
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Constants { }
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.ImportResults { }
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.Logging { }
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.PropertyHandlers { }
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.Visitors { }
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Diagnostic { }
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Precompiled { }
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Managers { }
namespace Fenleno.ExtensionKit.Common.FileTransfer.Models { } // imported (unused) by Models/Json/Properties/DTJsonText/Time/TimestampProperty.cs
