/*
 * Provides extension methods that translate between the DTO data type enum and its JSON
 * counterpart, with one switch for each direction. Both switches list the same ten members in
 * matching pairs. Any value outside those arms, such as an integer cast to the enum, throws
 * DataTransferException naming that value. A member added to one enum must therefore be added to
 * both switches, or conversion fails in that direction.
 */
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json
{
    public static class DTJsonDataTypeConvert
    {
        /// <summary>
        /// Members are matched by name, not by underlying number, so the two enums' integer values
        /// need not agree. For example, DTDataType.Lookups becomes DTJsonDataType.Lookups whatever
        /// integers they carry.
        /// </summary>
        public static DTJsonDataType ToJsonDataType(this DTDataType dataType) =>
            dataType switch
            {
                DTDataType.Text => DTJsonDataType.Text,
                DTDataType.Integer => DTJsonDataType.Integer,
                DTDataType.Double => DTJsonDataType.Double,
                DTDataType.Date => DTJsonDataType.Date,
                DTDataType.Time => DTJsonDataType.Time,
                DTDataType.Timestamp => DTJsonDataType.Timestamp,
                DTDataType.Boolean => DTJsonDataType.Boolean,
                DTDataType.Lookup => DTJsonDataType.Lookup,
                DTDataType.Lookups => DTJsonDataType.Lookups,
                DTDataType.MultilineText => DTJsonDataType.MultilineText,
                _ => throw new DataTransferException($"Data type {dataType} is not supported."),
            };

        /// <summary>
        /// This is the inverse of ToJsonDataType and runs when deserialized JSON is turned back
        /// into DTOs. A JSON data type missing from this switch aborts that whole conversion.
        /// </summary>
        public static DTDataType ToCanonical(this DTJsonDataType jsonDataType) =>
            jsonDataType switch
            {
                DTJsonDataType.Text => DTDataType.Text,
                DTJsonDataType.Integer => DTDataType.Integer,
                DTJsonDataType.Double => DTDataType.Double,
                DTJsonDataType.Date => DTDataType.Date,
                DTJsonDataType.Time => DTDataType.Time,
                DTJsonDataType.Timestamp => DTDataType.Timestamp,
                DTJsonDataType.Boolean => DTDataType.Boolean,
                DTJsonDataType.Lookup => DTDataType.Lookup,
                DTJsonDataType.Lookups => DTDataType.Lookups,
                DTJsonDataType.MultilineText => DTDataType.MultilineText,
                _ => throw new DataTransferException($"Json data type {jsonDataType} is not supported."),
            };
    }
}
