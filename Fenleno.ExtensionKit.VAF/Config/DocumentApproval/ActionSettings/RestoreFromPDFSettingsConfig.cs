/*
 * Settings for the restore-from-PDF action. Its only member is a set of wildcards that the
 * original file must match for the action to run on it.
 */
namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval.ActionSettings
{
    using Common;
    using MFiles.VAF.Configuration;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class RestoreFromPDFSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// This property has no initializer, so it is null when nothing is configured.
        /// </summary>
        [DataMember(Name = "FilenameWildcards", Order = 3, IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false, ChildTypeEditor = "placeholderText", HelpText = "Original file needs to match any of the specified wildcards in order for action to be executed on it.")]
        public IEnumerable<string> FilenameWildcards { get; set; }
    }
}
