/*
 * Stores a configuration, its JSON schema and the application version in storage, and can generate
 * a schema. The overloads that take a Version store the content together with that version, which
 * GetVersionFromStorage then reads back.
 */
using Newtonsoft.Json.Schema;
using System;

namespace Fenleno.ExtensionKit.VAF.Config.Tools
{
    public interface IConfigurationBackup
    {
        /// <summary>
        /// Returns whether a schema was produced, with the schema in the out parameter.
        /// </summary>
        bool TryGenerateSchema(out JSchema schema);

        JSchema GenerateSchema();

        string GetConfigurationFromStorage();

        void SetConfigurationToStorage(string configuration);

        void SetConfigurationToStorage(Version appVersion, string configuration);

        JSchema GetSchemaFromStorage();

        void SetSchemaToStorage(JSchema schema);

        void SetSchemaToStorage(Version appVersion, JSchema schema);

        Version GetVersionFromStorage();

        void SetVersionToStorage(Version appVersion);

    }
}
