/*
 * Abstract data-contract base for action settings that declares no members, so serialized action
 * settings come entirely from derived classes.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public abstract class ActionSettingsConfig
    {
    }
}
