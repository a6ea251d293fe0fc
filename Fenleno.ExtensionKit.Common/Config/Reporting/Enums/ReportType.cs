using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Reporting.Enums
{
    /// <summary>
    /// Lists the report types, of which Email, with value zero, is the only member.
    /// </summary>
    public enum ReportType
    {
        [EnumMember] Email = 0
    }
}
