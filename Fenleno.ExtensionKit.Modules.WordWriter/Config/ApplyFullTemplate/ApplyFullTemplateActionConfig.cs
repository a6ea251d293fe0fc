/*
 * One apply-full-template entry: the inherited template settings plus an optional display name,
 * with the header-footer and style scopes fixed instead of configurable.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Placeholders;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using MFiles.VAF.Configuration.JsonAdaptor;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.ApplyFullTemplate
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class ApplyFullTemplateActionConfig : BaseTemplateActionSettings
    {
        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(IsRequired = false, HelpText = "Custom action name")]
        public string Name { get; set; }

        /// <summary>
        /// Not serialized and always Both; it shares its name with the setting on
        /// ReplaceHeaderFooterActionConfig.
        /// </summary>
        [IgnoreDataMember]
        public ReplaceHeaderFooterType ReplaceHeaderFooterType => ReplaceHeaderFooterType.Both;

        /// <summary>
        /// Fixed to All and not stored, mirroring StyleType on UpdateStylesActionConfig.
        /// </summary>
        [IgnoreDataMember]
        public UpdateStyleType StyleType => UpdateStyleType.All;
    }
}
