/*
 * Enumerates country codes for holiday selection, each serialized by data contract as its
 * two-letter name.
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
    [DataContract]
    public enum HolidayCountries
    {
        [EnumMember(Value = "GB")]
        GB,
        [EnumMember(Value = "HR")]
        HR,
        [EnumMember(Value = "SI")]
        SI,
        [EnumMember(Value = "PL")]
        PL
    }
}
