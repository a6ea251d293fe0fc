using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    /// <summary>
    /// Settings whose connection comes either from the rule or from an environment entry;
    /// RequiredIfSqlFromEnvironment / RequiredIfSqlFromRule read SqlSettingsSource through it.
    /// </summary>
    public interface ISqlConnectionSourceSettings
    {
        SettingSource SqlSettingsSource { get; }
    }
}
