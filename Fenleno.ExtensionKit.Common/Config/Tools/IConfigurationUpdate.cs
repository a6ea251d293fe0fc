/*
 * Contract for migrating configuration between two versions and deriving a new schema from
 * configuration text, each in Try and plain forms.
 */
using Newtonsoft.Json.Schema;
using System;

namespace Fenleno.ExtensionKit.Common.Config.Tools
{
    public interface IConfigurationUpdate
    {
        bool TryUpdateConfig(Version prevVersion, Version currVersion);

        void UpdateConfig(Version prevVersion, Version currVersion);

        bool TryUpdateSchema(string newConfig, out JSchema newSchema);

        void UpdateSchema(string newConfig, out JSchema newSchema);
    }
}
