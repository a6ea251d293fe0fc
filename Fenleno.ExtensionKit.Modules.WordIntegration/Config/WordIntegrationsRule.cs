/*
 * One Word integration rule: the shared integration rule plus a target type and the
 * Word-to-M-Files actions to run. The editor labels each rule by its Name member.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class WordIntegrationsRule : IntegrationsRule
    {
        /// <summary>
        /// Has no initializer, so a value missing from storage is the enum's zero value;
        /// DefaultValue is editor metadata only.
        /// </summary>
        [JsonConfEditor(IsRequired = false,
            DefaultValue = WordIntegrationTargetType.MFiles,
            Label = "Target type",
            HelpText = "Target type for word integration actions.\n - MFiles: update M-Files object properties with data from word sheet.\n"
        )]
        [DataMember(Name = "TargetType", Order = 101)]
        public WordIntegrationTargetType TargetType { get; set; }

        [JsonConfEditor(IsRequired = false,
            ChildName = "Word action",
            Label = "M-Files word actions",
            HelpText = "Actions for mapping data from word source file to objects in M-Files vault."
        )]
        [DataMember(Name = "WordActions", Order = 102)]
        public IEnumerable<Word2MFilesAction> Word2MFilesAction { get; set; } = null;
    }
}
