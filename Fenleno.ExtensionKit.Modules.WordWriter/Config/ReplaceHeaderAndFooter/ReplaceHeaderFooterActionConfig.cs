/*
 * One header-footer replacement entry: the inherited template settings plus a choice of header,
 * footer or both, defaulting to both.
 */
#region

using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.WordWriter.Config;
using Fenleno.ExtensionKit.Modules.WordWriter.Enums;

#endregion

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.ReplaceHeaderAndFooter;

[DataContract]
[JsonConfEditor(NameMember = "ReplaceType")]
public class ReplaceHeaderFooterActionConfig : BaseTemplateActionSettings
{
    /// <summary>
    /// The editor default and the initializer both give Both, so a newly constructed instance and a
    /// blank editor field agree.
    /// </summary>
    [DataMember(Order = 2, Name = "ReplaceType")]
    [JsonConfEditor(
        IsRequired = false,
        Label = "Replace type",
        DefaultValue = ReplaceHeaderFooterType.Both,
        HelpText = "Choose whether to replace the header, footer or both.")]
    public ReplaceHeaderFooterType ReplaceHeaderFooterType { get; set; } = ReplaceHeaderFooterType.Both;
}
