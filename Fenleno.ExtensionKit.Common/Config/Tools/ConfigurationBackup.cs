/*
 * Keeps an application's configuration, its version and its JSON schema under fixed keys in an
 * injected key-value storage, and builds that schema from a configuration type with Json.NET
 * Schema. Reads and writes go straight to the storage through null-conditional calls, so with no
 * storage every getter returns null and every setter does nothing. Version and schema reads turn
 * stored text back into objects and give null when the text is missing or will not parse. The
 * overloads that take a version write to separate keys, so copies for each version sit next to the
 * current one.
 */
using System;
using MFiles.VAF.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Tools
{
    public class ConfigurationBackup : IConfigurationBackup
    {
        #region members

        /// <summary>
        /// Key-value store behind every Get and Set method; may be null, which turns every read
        /// into null and every write into a no-op.
        /// </summary>
        protected IConfigurationStorage Storage;
        /// <summary>
        /// Type whose public shape GenerateSchema turns into a JSON schema.
        /// </summary>
        protected Type ConfigType;

        #endregion

        #region construction

        public ConfigurationBackup( IConfigurationStorage storage, Type configType )
		{
            Storage = storage;
            ConfigType = configType;
		}

        #endregion

        /// <summary>
        /// Non-throwing wrapper around GenerateSchema: on failure it writes a warning to the event
        /// log, leaves newSchema null and returns false.
        /// </summary>
        public bool TryGenerateSchema( out JSchema newSchema )
        {
            newSchema = null;
            try
            {
                newSchema = GenerateSchema();

                return true;
            }
            catch( Exception ex )
            {
                SysUtils.ReportWarningToEventLog( ApplicationDefinition.Name, "Error generating schema for configuration.", ex );
                return false;
            }
        }

        /// <summary>
        /// Enums are emitted as string names rather than numbers, and properties are ordered
        /// alphabetically, so regenerating the schema for an unchanged type gives the same property
        /// order.
        /// </summary>
        public JSchema GenerateSchema()
        {
            try
            {
                JSchemaGenerator generator = new JSchemaGenerator();
                generator.GenerationProviders?.Add( new StringEnumGenerationProvider() );
                generator.GenerationProviders?.Add(new Fenleno.ExtensionKit.Common.Config.Tools.CustomTypesGenerationProvider());
                generator.SchemaPropertyOrderHandling = SchemaPropertyOrderHandling.Alphabetical;

                return generator.Generate( ConfigType );
            }
            catch( Exception e)
            {
                // Any generator failure is rethrown wrapped, with the original exception kept as
                // the inner exception.
                throw new Exception("Error generating schema for application configuration.", e);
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
                var serializedVersion = Storage?.GetValue("version");
                // Text that Version.Parse rejects, such as "abc", throws inside the try and comes
                // back as null, so callers cannot tell a bad value from a missing one.
                return serializedVersion == null ? null : Version.Parse( serializedVersion );
            }
            catch( Exception )
            {
                return null;
            }
        }

        public JSchema GetSchemaFromStorage()
        {
            try
            {
                var serializedSchema = Storage?.GetValue("schema");
                // Malformed schema text is likewise swallowed and returned as null.
                return serializedSchema == null ? null : JSchema.Parse( serializedSchema );
            }
            catch( Exception )
            {
                return null;
            }
        }

        public void SetConfigurationToStorage(string configuration)
        {
            Storage?.SetValue("configuration", configuration );
        }

        /// <summary>
        /// Writes under a key built from the version string, for example version 1.2.3 goes to
        /// "configuration-1.2.3", leaving the plain "configuration" key untouched.
        /// </summary>
        public void SetConfigurationToStorage(Version appVersion, string configuration)
        {
            Storage?.SetValue( $"configuration-{appVersion}", configuration );
        }

        public void SetSchemaToStorage(JSchema schema)
        {
            // A null schema is passed on as a null value rather than skipped.
            Storage?.SetValue( "schema", schema?.ToString() );
        }

        public void SetSchemaToStorage(Version appVersion, JSchema schema)
        {
            // Uses the same key scheme as the versioned configuration, for example "schema-1.2.3".
            Storage?.SetValue( $"schema-{appVersion}", schema?.ToString() );
        }

        public void SetVersionToStorage(Version appVersion)
        {
            // Stored as Version.ToString text, which GetVersionFromStorage parses back with
            // Version.Parse.
            Storage?.SetValue( "version", appVersion?.ToString() );
        }
    }
}
