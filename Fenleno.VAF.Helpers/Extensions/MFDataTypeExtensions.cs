using MFilesAPI;

namespace Fenleno.VAF.Helpers.Extensions
{
    /// <summary>
    /// Groups MFDataType values so callers can branch on a family of types instead of single
    /// values.
    /// </summary>
    public static class MFDataTypeExtensions
    {
        /// <summary>
        /// Specifies if the data type is one of the "lookup"-based data types: 
        /// <see cref="MFDataType.MFDatatypeMultiSelectLookup"/> or <see cref="MFDataType.MFDatatypeLookup"/>.
        /// </summary>
        /// <param name="type">The data type.</param>
        /// <returns><see langword="true"/> if the data type is lookup-based; <see langword="false"/> otherwise.</returns>
        public static bool IsLookupBased(this MFDataType type)
        {
            // Single- and multi-select lookups are treated alike; any other data type gives false.
            return type == MFDataType.MFDatatypeMultiSelectLookup || type == MFDataType.MFDatatypeLookup;
        }

        /// <summary>
		/// Specifies if the data type is one of the "text"-based data types: 
		/// <see cref="MFDataType.MFDatatypeText"/> or <see cref="MFDataType.MFDatatypeMultiLineText"/>.
		/// </summary>
		/// <param name="type">The data type.</param>
		/// <returns><see langword="true"/> if the data type is text-based; <see langword="false"/> otherwise.</returns>
		public static bool IsTextBased(this MFDataType type)
        {
            // Single-line and multi-line text count as text; lookup types are not included.
            return type == MFDataType.MFDatatypeText || type == MFDataType.MFDatatypeMultiLineText;
        }

        /// <summary>
        /// Specifies if the data type is one of the "numeric" data types:
        /// <see cref="MFDataType.MFDatatypeInteger"/>, <see cref="MFDataType.MFDatatypeInteger64"/> 
        /// or <see cref="MFDataType.MFDatatypeFloating"/>.
        /// </summary>
        /// <param name="type">The data type.</param>
        /// <returns><see langword="true"/> if the data type is numeric; <see langword="false"/> otherwise.</returns>
		public static bool IsNumeric(this MFDataType type)
        {
            // Integers of both widths and floating point count as numeric; boolean does not.
            return type == MFDataType.MFDatatypeInteger
                || type == MFDataType.MFDatatypeInteger64
                || type == MFDataType.MFDatatypeFloating;
        }

        /// <summary>
        /// Specifies if the data type is one of the "date"-based data types:
        /// <see cref="MFDataType.MFDatatypeDate"/>, <see cref="MFDataType.MFDatatypeTime"/> or <see cref="MFDataType.MFDatatypeTimestamp"/>.
        /// </summary>
        /// <param name="type">The data type.</param>
        /// <returns><see langword="true"/> if the data type is date-based; <see langword="false"/> otherwise.</returns>
		public static bool IsDateBased(this MFDataType type)
        {
            // Date, time and timestamp count as date-based, so a caller must still tell them apart
            // before parsing.
            return type == MFDataType.MFDatatypeDate
                || type == MFDataType.MFDatatypeTime
                || type == MFDataType.MFDatatypeTimestamp;
        }
    }
}
