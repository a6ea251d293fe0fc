/*
 * Defines a configuration entry that pairs an alias with an HTTP base URL, and an options provider
 * that supplies the selectable values for a configuration field. Both entry fields are required in
 * the editor, and they are serialized under the names and order set on their data members.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using MFiles.VAF.ConfigurationStorage;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.ConfigurationMapper.Attributes.Editors;
using Fenleno.VAF.Helpers.ConfigurationStorage.Config;
using static Fenleno.ExtensionKit.Common.Config.Environments.HttpBaseUrls.HttpBaseUrlEnvironment;

namespace Fenleno.ExtensionKit.Common.Config.Environments.HttpBaseUrls
{
    [DataContract]
    public class HttpBaseUrlEnvironment
    {
        [DataMember(Order = 0, Name = "Alias")]
        [JsonConfEditor(
            Label = "Alias",
            IsRequired = true
        )]
        public string Alias { get; set; }

        /// <summary>
        /// Anyone may view the URL, but only system administrators may change it.
        /// </summary>
        [Security(
            ChangeBy = SecurityAttribute.UserLevel.SystemAdmin,
            ViewBy = SecurityAttribute.UserLevel.Everyone
        )]
        [DataMember(Order = 1, Name = "BaseUrl")]
        [JsonConfEditor(
            Label = "Base URL",
            IsRequired = true
        )]
        public string BaseUrl { get; set; }
    }

    public class HttpBaseUrlOptions : IStableValueOptionsProvider
    {
        public IEnumerable<ValueOption> GetOptions(MFiles.VAF.Configuration.AdminConfigurations.IConfigurationRequestContext context)
        {
            // The options come from EnvironmentsConfig.GetHttpBaseUrlOptions, and the request
            // context is not used.
            return EnvironmentsConfig.GetHttpBaseUrlOptions();
        }
    }
}
