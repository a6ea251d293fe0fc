/*
 * Migrates a stored configuration between two application versions and updates the schema from new
 * configuration text; each operation also has a Try form.
 */
using System;

namespace Fenleno.ExtensionKit.VAF.Config.Tools
{
    public interface IConfigurationUpdate
    {
        bool TryUpdateConfig(Version prevVersion, Version currVersion);

        void UpdateConfig(Version prevVersion, Version currVersion);

        bool TryUpdateSchema(string newConfig);

        void UpdateSchema(string newConfig);
    }
}
