/*
 * Keeps the application's configuration, its JSON schema and its version as strings in an
 * IConfigurationStorage, and generates a schema from the configuration type. Readers turn missing
 * or unparsable values into null rather than throwing. Every read and write yields null or does
 * nothing when Storage is null. ConfigurationUpdate builds on these members to compare and replace
 * the stored values.
 */
using MFiles.VAF.Common;
using Newtonsoft.Json.Schema.Generation;
using System;
using Newtonsoft.Json.Schema;

namespace Fenleno.ExtensionKit.VAF.Config.Tools
{
    public class ConfigurationBackup : IConfigurationBackup
    {
        /// <summary>
        /// Values live under the keys configuration, schema and version, with per-version copies
        /// under configuration-{version} and schema-{version}.
        /// </summary>
        protected IConfigurationStorage Storage;
        protected Type ConfigType;

        public ConfigurationBackup(IConfigurationStorage storage, Type configType)
        {
            Storage = storage;
            ConfigType = configType;
        }

        /// <summary>
        /// Any generation failure is swallowed and shows only as the false result, leaving
        /// newSchema null.
        /// </summary>
        public bool TryGenerateSchema(out JSchema newSchema)
        {
            newSchema = null;
            try
            {
                newSchema = GenerateSchema();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public JSchema GenerateSchema()
        {
            try
            {
                var jsonSchemaGenerator = new JSchemaGenerator();
                jsonSchemaGenerator.GenerationProviders?.Add(new StringEnumGenerationProvider());
                jsonSchemaGenerator.GenerationProviders?.Add(new CustomTypesGenerationProvider());
                // Alphabetical ordering keeps the output independent of member declaration order,
                // so repeated generations of the same type give identical text for the string
                // comparison in TryUpdateSchemaNamedValue.
                jsonSchemaGenerator.SchemaPropertyOrderHandling = Newtonsoft.Json.Schema.Generation.SchemaPropertyOrderHandling.Alphabetical;
                return jsonSchemaGenerator.Generate(ConfigType);
            }
            catch (Exception ex)
            {
                throw new Exception("Error generating schema for application configuration.", ex);
            }
        }

        public string GetConfigurationFromStorage()
        {
            return Storage?.GetValue("configuration");
        }

        public Version GetVersionFromStorage()
        {
            try
            {
                var versionString = Storage?.GetValue("version");
                if (versionString == null)
                    return null;

                // Example: "2.1.0" parses to version 2.1.0; text such as "abc" throws and is
                // caught below, giving null.
                return Version.Parse(versionString);
            }
            catch (Exception _)
            {
                return null;
            }
        }

        public JSchema GetSchemaFromStorage()
        {
            try
            {
                var schemaString = Storage?.GetValue("schema");
                if (schemaString == null)
                    return null;

                // Text that is not valid schema JSON throws and is caught, so callers see the same
                // null as for a missing value.
                return JSchema.Parse(schemaString);
            }
            catch
            {
                return null;
            }
        }

        public void SetConfigurationToStorage(string configuration)
        {
            Storage?.SetValue("configuration", configuration);
        }

        public void SetConfigurationToStorage(Version appVersion, string configuration)
        {
            Storage?.SetValue($"configuration-{appVersion}", configuration);
        }

        public void SetSchemaToStorage(JSchema schema)
        {
            Storage?.SetValue("schema", schema?.ToString());
        }

        public void SetSchemaToStorage(Version appVersion, JSchema schema)
        {
            Storage?.SetValue($"schema-{appVersion}", schema?.ToString());
        }

        public void SetVersionToStorage(Version appVersion)
        {
            // A null version is passed on as a null value rather than skipped.
            Storage?.SetValue($"version", appVersion?.ToString());
        }
    }
}
