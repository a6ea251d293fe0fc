/*
 * Two conditional requirements for SQL settings. Each is stated twice: as a JsPath that the
 * configuration editor evaluates against the sibling 'SqlConnectionSource' field, and as an
 * IsRequired check on the settings object. The FromEnvironment requirement applies only to that
 * source, and the FromRule requirement applies to any other source, including an unset one.
 */
using MFiles.VAF.Configuration.Validation;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    public class RequiredIfSqlFromEnvironment : IConditionalRequirement
    {
        public string Description => "'SqlConnectionSource' is set to 'FromEnvironment'";

        public string JsPath => ".parent._children{ .key == 'SqlConnectionSource' && .value == 'FromEnvironment' }";

        public bool IsRequired(object conf)
        {
            // A null conf, or one that is not ISqlConnectionSourceSettings, gives null, which does
            // not equal FromEnvironment, so the result is false.
            return (conf as ISqlConnectionSourceSettings)?.SqlSettingsSource == SettingSource.FromEnvironment;
        }
    }

    public class RequiredIfSqlFromRule : IConditionalRequirement
    {
        public string Description =>
            "'SqlConnectionSource' is set to 'FromRule'";

        public string JsPath =>
            ".parent._children{ .key == 'SqlConnectionSource' && (.value == 'FromRule' || !.value)}";

        public bool IsRequired(object conf)
        {
            var settings = conf as ISqlConnectionSourceSettings;
            // Returns false for a conf that is not ISqlConnectionSourceSettings, and true for
            // every source except FromEnvironment.
            return settings != null && !(settings.SqlSettingsSource == SettingSource.FromEnvironment);
        }
    }
}
