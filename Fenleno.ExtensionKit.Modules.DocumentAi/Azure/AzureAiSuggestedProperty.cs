/*
 * Fixes how Azure results for this suggested property are parsed: culture en-US and an ISO-style
 * date-time pattern, neither of them serialized.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure;

[DataContract]
[JsonConfEditor(NameMember = nameof(PropertyName))]
public class AzureAiSuggestedProperty : AiSuggestedProperty
{
    [IgnoreDataMember]
    public override string? ResultCulture => "en-US";
    [IgnoreDataMember]
    public override string? ResultFormat
    {
        get;
        set;
    } = "yyyy-MM-ddTHH:mm:ss";
}
