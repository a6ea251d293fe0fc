// Namespaces that files of this program import but that hold no type.
namespace Fenleno.ExtensionKit.ConfigurationMapper.Attributes { }
namespace Fenleno.ExtensionKit.ConfigurationMapper.Attributes.Editors { }
namespace Fenleno.ExtensionKit.ConfigurationMapper.Config { }
namespace Fenleno.ExtensionKit.ConfigurationMapper.Exceptions { }
namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.Anywhere { }
namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.CastAction { }
