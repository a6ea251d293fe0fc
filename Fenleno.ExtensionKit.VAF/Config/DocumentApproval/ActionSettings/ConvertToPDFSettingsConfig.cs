/*
 * Settings for the convert-to-PDF action. Its only member is a set of filename wildcards that pick
 * which of the object's files the action applies to.
 */
namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval.ActionSettings
{
    using Common;
    using MFiles.VAF.Configuration;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ConvertToPDFSettingsConfig : ActionSettingsConfig
    {
        /// <summary>
        /// This property has no initializer, so it is null when nothing is configured.
        /// </summary>
        [DataMember(Name = "FilenameWildcards", Order = 3, IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false, ChildTypeEditor = "placeholderText", HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<string> FilenameWildcards { get; set; }
    }
}
