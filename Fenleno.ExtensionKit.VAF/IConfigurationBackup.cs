using Newtonsoft.Json.Schema;
using System;

namespace Fenleno.ExtensionKit.VAF
{
    /// <summary>
    /// Stores and loads vault application configuration, json schema and version from the storage.
    /// </summary>
    public interface IConfigurationBackup
    {
        /// <summary>
        /// Generates json schema for the vault application configuration.
        /// </summary>
        /// <returns></returns>
        JSchema GenerateSchema();

        /// <summary>
        /// Provides vault application configuration from storage.
        /// </summary>
        /// <returns></returns>
        string GetConfigurationFromStorage();

        /// <summary>
        /// Gets json schema from the storage.
        /// </summary>
        /// <returns></returns>
        JSchema GetSchemaFromStorage();

        /// <summary>
        /// Gets version from the storage.
        /// </summary>
        /// <returns></returns>
        Version GetVersionFromStorage();

        /// <summary>
        /// Stores vault application configuration into the storage.
        /// </summary>
        /// <param name="configuration"></param>
        void SetConfigurationToStorage(string configuration);

        /// <summary>
        /// Stores vault application configuration schema into the storage.
        /// </summary>
        /// <param name="schema"></param>
        void SetSchemaToStorage(JSchema schema);

        /// <summary>
        /// Stores version into the storage.
        /// </summary>
        /// <param name="appVersion"></param>
        void SetVersionToStorage(Version appVersion);
    }
}
