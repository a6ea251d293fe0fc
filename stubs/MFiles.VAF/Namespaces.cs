// Stand-in for namespaces of MFiles.VAF that the parts import (using ...;) but whose members they
// do not otherwise call. Each holds one small helper so the namespace exists in this assembly.
namespace MFiles.VAF.MultiserverMode
{
    /// <summary>This build runs one server: multi-server mode is off.</summary>
    public static partial class MultiServerModeState { public static bool IsMultiServerMode => false; }
}
namespace MFiles.VAF.ConfigurationStorage
{
    /// <summary>The named-value namespace/key the configuration is stored under.</summary>
    public static partial class ConfigurationStorageDefaults { public const string Key = "configuration"; }
}
namespace MFiles.VAF.MetadataStructure
{
    public static partial class MetadataStructureDefaults { public const int RecursionLimit = 10; }
}
namespace MFiles.VAF.Logging
{
    public static partial class VafLoggingDefaults { public const string LoggerName = "MFiles.VAF"; }
}
namespace MFiles.VAF.CustomConfigurationMapping
{
    public static partial class ConfigurationMappingDefaults { public const string Prefix = ""; }
}
namespace MFiles.VAF.Common.Core
{
    public static partial class VafCoreDefaults { public const int SystemUserID = -102; }
}
namespace MFiles.VAF.Common.Modules
{
    public static partial class VafModulesDefaults { public const string Name = "Modules"; }
}
namespace MFiles.VAF.Common
{
    /// <summary>Which client an M-Files URL opens.</summary>
    public enum UrlTargetPlatform { Desktop, Windows = Desktop, Web, Mobile }
    /// <summary>What an M-Files URL does.</summary>
    public enum MFilesURLType { MFilesURLTypeShow = 0, MFURLTypeShow = 0, MFilesURLTypeView = 1, MFilesURLTypeEdit = 2 }
}
