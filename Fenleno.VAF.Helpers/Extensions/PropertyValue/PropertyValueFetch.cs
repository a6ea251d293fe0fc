using System;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.VAF.Helpers.Extensions.PropertyValue
{
    /// <summary>
    /// Typed reads of property values; a null property gives null rather than an exception.
    /// </summary>
    public static class PropertyValueFetch
    {
        /// <summary>
        /// type a gore gerekli extension calistirilir
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object? GetPropertyValue(this MFilesAPI.PropertyValue? prop, MFDataType type)
        {
            // Any failed conversion inside the switch gives null, so null means missing,
            // unreadable or unsupported alike.
            try
            {
                switch (type)
                {
                    case MFilesAPI.MFDataType.MFDatatypeText:
                    case MFilesAPI.MFDataType.MFDatatypeLookup:
                    case MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup:
                    case MFilesAPI.MFDataType.MFDatatypeMultiLineText:
                        // Lookups are returned as their localized display text, not as item IDs.
                        return prop.AsString();
                    case MFilesAPI.MFDataType.MFDatatypeInteger:
                        return prop.AsInt();
                    case MFilesAPI.MFDataType.MFDatatypeInteger64:
                        return prop.AsLong();
                    case MFilesAPI.MFDataType.MFDatatypeFloating:
                        return prop.AsDouble();
                    case MFilesAPI.MFDataType.MFDatatypeDate:
                    case MFilesAPI.MFDataType.MFDatatypeTime:
                    case MFilesAPI.MFDataType.MFDatatypeTimestamp:
                        // Date, time and timestamp values all come back as DateTime.
                        return prop.AsDateTime();
                    case MFilesAPI.MFDataType.MFDatatypeBoolean:
                        return prop.AsBool();
                    default:
                        // Data types not listed here, such as files, ACLs or unknown types, always
                        // give null.
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// prop un degerini edinir
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static string? AsString(this MFilesAPI.PropertyValue? prop)
            => prop?.GetValueAsLocalizedText();

        /// <summary>
        /// prop un degerini edinir
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static int? AsInt(this MFilesAPI.PropertyValue? prop)
            => prop?.GetValue<int?>() ?? default;

        /// <summary>
        /// prop un degerini edinir
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static long? AsLong(this MFilesAPI.PropertyValue? prop)
            => prop?.GetValue<long?>() ?? default;

        /// <summary>
        /// prop un degerini edinir
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static double? AsDouble(this MFilesAPI.PropertyValue? prop)
            => prop?.GetValue<double?>() ?? default;

        /// <summary>
        /// prop un degerini edinir
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static DateTime? AsDateTime(this MFilesAPI.PropertyValue? prop)
            => prop?.GetValue<DateTime?>() ?? default;

        /// <summary>
        /// prop un degerini edinir
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static bool? AsBool(this MFilesAPI.PropertyValue? prop)
            => prop?.GetValue<bool?>() ?? default;
    }
}
