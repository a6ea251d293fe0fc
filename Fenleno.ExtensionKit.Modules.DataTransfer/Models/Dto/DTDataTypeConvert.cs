/*
 * Extension methods translate between the module's DTDataType and the M-Files MFDataType, in both
 * directions. Both switches list the same ten pairs, so a value that converts one way converts
 * back to itself. For example, DTDataType.Double becomes MFDatatypeFloating and then returns as
 * Double. A value outside those pairs, in either direction, throws DataTransferException instead
 * of falling back to a default type.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto
{
    public static class DTDataTypeConvert
    {
        /// <summary>
        /// The names differ only in wording on the two sides, for example Lookups maps to
        /// MFDatatypeMultiSelectLookup and Double to MFDatatypeFloating.
        /// </summary>
        public static MFDataType ToMFDataType(this DTDataType dataType)
        {
            switch (dataType)
            {
                case DTDataType.Text:
                    return MFDataType.MFDatatypeText;
                case DTDataType.MultilineText:
                    return MFDataType.MFDatatypeMultiLineText;
                case DTDataType.Integer:
                    return MFDataType.MFDatatypeInteger;
                case DTDataType.Double:
                    return MFDataType.MFDatatypeFloating;
                case DTDataType.Boolean:
                    return MFDataType.MFDatatypeBoolean;
                case DTDataType.Date:
                    return MFDataType.MFDatatypeDate;
                case DTDataType.Time:
                    return MFDataType.MFDatatypeTime;
                case DTDataType.Timestamp:
                    return MFDataType.MFDatatypeTimestamp;
                case DTDataType.Lookup:
                    return MFDataType.MFDatatypeLookup;
                case DTDataType.Lookups:
                    return MFDataType.MFDatatypeMultiSelectLookup;
                default:
                    // Reached by any DTDataType value without a case, including integers cast to
                    // the enum.
                    throw new DataTransferException($"Data type {dataType} is not supported.");
            }
        }

        /// <summary>
        /// DTClassNameProperty calls this when reading a vault definition, so an MFDataType not
        /// listed here makes that read fail.
        /// </summary>
        public static DTDataType ToDTDataType(this MFDataType mfDataType)
        {
            switch (mfDataType)
            {
                case MFDataType.MFDatatypeText:
                    return DTDataType.Text;
                case MFDataType.MFDatatypeInteger:
                    return DTDataType.Integer;
                case MFDataType.MFDatatypeFloating:
                    return DTDataType.Double;
                case MFDataType.MFDatatypeDate:
                    return DTDataType.Date;
                case MFDataType.MFDatatypeTime:
                    return DTDataType.Time;
                case MFDataType.MFDatatypeTimestamp:
                    return DTDataType.Timestamp;
                case MFDataType.MFDatatypeBoolean:
                    return DTDataType.Boolean;
                case MFDataType.MFDatatypeLookup:
                    return DTDataType.Lookup;
                case MFDataType.MFDatatypeMultiSelectLookup:
                    return DTDataType.Lookups;
                case MFDataType.MFDatatypeMultiLineText:
                    return DTDataType.MultilineText;
                default:
                    throw new DataTransferException($"M-Files data type {mfDataType} is not supported.");
            }
        }
    }
}
