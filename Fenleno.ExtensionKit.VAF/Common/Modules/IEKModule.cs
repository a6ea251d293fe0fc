/*
 * Generic module contract tied to its own config type. It receives both the old and the new config
 * on update, and it validates a config into findings.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common.Config;

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
    public interface IEKModule<T> : IEKModule where T : EKModuleConfig
    {
        void OnConfigUpdate(Vault vault, T oldConfig, T newConfig);

        IEnumerable<ValidationFinding> Validate(T config);
    }
}
