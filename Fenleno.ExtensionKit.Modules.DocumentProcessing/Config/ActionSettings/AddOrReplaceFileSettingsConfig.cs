/*
 * Holds the settings for an action that adds or replaces a file, carrying one file definition that
 * defaults to null. Its filename wildcards are fixed at "*" and cannot be configured, and the
 * class offers no placeholder-expanding method.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Image;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.ActionSettings
{
    public class AddOrReplaceFileSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// Always a new one-item list of "*", whatever the configuration holds.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards => new List<string> { "*" };
        [DataMember(Order = 3, Name = "File")]
        [JsonConfEditor(Label = "File")]
        public AddOrReplaceFileConfig AddOrReplaceFile { get; set; } = null;
    }
}
