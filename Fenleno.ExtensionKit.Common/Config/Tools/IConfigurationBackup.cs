/*
 * Contract for generating a JSON schema for configuration and for storing configuration text, that
 * schema and an application version, where each setter has an overload that also records a
 * version.
 */
using Newtonsoft.Json.Schema;
using System;

namespace Fenleno.ExtensionKit.Common.Config.Tools
{
    public interface IConfigurationBackup
    {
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
