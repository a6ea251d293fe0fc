/*
 * Represents a date-and-time property as a nullable DateTime on top of DTProperty. It can be built
 * from explicit values, from a property definition plus an optional vault value, or from an
 * arbitrary value tagged with its source DTDataType. ToMFilesProperty converts the value unchanged
 * to the data type mapped from Timestamp, or produces an empty typed value when unset.
 */
using MFilesAPI;
using System;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties
{
    public class DTTimestampProperty : DTProperty
    {
        public DTTimestampProperty(int id, String name, String alias, String guid, DateTime? value) : base(id, name, alias, guid)
        {
            TimestampValue = value;
        }

        public DTTimestampProperty(PropertyDefAdmin def, PropertyValue property = null) : base(def)
        {
            TimestampValue = property?.TypedValue?.ToDateTime();
        }

        public DTTimestampProperty(PropertyDefAdmin def, object value, DTDataType valueType) : base(def)
        {
            // A null value returns before the source type is checked, so an unsupported type does
            // not throw for null.
            if (value == null)
                return;
            
            switch (valueType)
            {
                case DTDataType.Date:
                case DTDataType.Timestamp:
                    // Date and Timestamp sources are taken only as DateTime; any other runtime
                    // type leaves TimestampValue null.
                    if (value is DateTime dateTime)
                        TimestampValue = dateTime;
                    break;
                case DTDataType.Text:
                case DTDataType.MultilineText:
                    if (value is String text)
                        TimestampValue = DateTime.TryParse(text, out DateTime parsedTimestamp) ? (DateTime?)parsedTimestamp : null;
                    break;
                default:
                    // A Time source also lands here, so a time-of-day value cannot be mapped to a
                    // timestamp.
                    throw new InvalidOperationException(String.Format("Mapping from {0} to Timestamp values is not supported.", valueType));
            }
        }

        
        public override DTDataType DataType { get { return DTDataType.Timestamp; } }

        public override object Value { get { return TimestampValue; } }

        public DateTime? TimestampValue { get; set; }

        public override MFilesAPI.PropertyValue ToMFilesProperty(Vault vault)
        {
            return new PropertyValueClass()
            {
                PropertyDef = Id,
                TypedValue = (TimestampValue.HasValue)
                    ? ConvertFromNetType.ConvertTo(TimestampValue.Value, DTDataTypeConvert.ToMFDataType(DataType))
                    : TypedValueCreate.CreateEmptyTypedValue(DTDataTypeConvert.ToMFDataType(DataType))
            };
        }
    }
}
