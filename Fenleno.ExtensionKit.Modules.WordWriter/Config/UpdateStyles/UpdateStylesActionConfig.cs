/*
 * One style-update entry: the inherited template settings plus which style group to take,
 * defaulting to all groups.
 */
#region

using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;

#endregion

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.UpdateStyles;

/// <summary>
/// NameMember labels each entry in the editor by its chosen StyleType.
/// </summary>
[DataContract]
[JsonConfEditor(NameMember = nameof(StyleType))]
public class UpdateStylesActionConfig : BaseTemplateActionSettings
{
    /// <summary>
    /// The initializer and the editor default both use All, so a fresh instance and a blank editor
    /// field agree.
    /// </summary>
    [DataMember(Order = 2, Name = "StyleType")]
    [JsonConfEditor(
        IsRequired = false,
        Label = "Style type",
        DefaultValue = UpdateStyleType.All,
        HelpText = "Choose styles for update.")]
    public UpdateStyleType StyleType { get; set; } = UpdateStyleType.All;
}
