/*
 * Contract for updating configuration from a current version, with a try variant returning
 * success.
 */
using System;

namespace Fenleno.ExtensionKit.VAF
{
    public interface IConfigurationUpdate
    {
        bool TryUpdateConfig(Version currVersion);

        void UpdateConfig(Version currVersion);
    }
}
