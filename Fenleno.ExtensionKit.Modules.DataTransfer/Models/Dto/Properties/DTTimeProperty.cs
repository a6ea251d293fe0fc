/*
 * Represents a time-of-day property as a nullable TimeSpan on top of DTProperty. It can be built
 * from explicit values, from a property definition plus an optional vault value, or from an
 * arbitrary value tagged with its source DTDataType. ToMFilesProperty turns it back into a vault
 * property value, putting the time on today's date and converting it to the data type mapped from
 * Time, or producing an empty typed value when no time is set.
 */
using MFilesAPI;
using System;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties
{
    public class DTTimeProperty : DTProperty
    {
        public DTTimeProperty(int id, String name, String alias, String guid, TimeSpan? value) : base(id, name, alias, guid)
        {
            TimeValue = value;
        }

        public DTTimeProperty(PropertyDefAdmin def, PropertyValue property = null) : base(def)
        {
            // Only the time part of the stored date-time is kept, so 14:30 on any day yields
            // 14:30:00; a null property or typed value leaves TimeValue null.
            TimeValue = property?.TypedValue?.ToDateTime()?.TimeOfDay;
        }

        public DTTimeProperty(PropertyDefAdmin def, object value, DTDataType valueType) : base(def)
        {
            // A null value returns before the source type is checked, so even an unsupported type
            // does not throw for null.
            if (value == null)
                return;
            
            switch (valueType)
            {
                case DTDataType.Date:
                case DTDataType.Timestamp:
                case DTDataType.Time:
                    {
                        // A Date, Timestamp or Time source may arrive as either TimeSpan or DateTime;
                        // any other runtime type leaves TimeValue null.
                        if (value is TimeSpan timespan)
                            TimeValue = timespan;
                        else if (value is DateTime dateTime)
                            TimeValue = dateTime.TimeOfDay;
                        break;
                    }
                case DTDataType.Text:
                case DTDataType.MultilineText:
                    if (value is String text)
                        TimeValue = TimeSpan.TryParse(text, out TimeSpan parsedTime) ? (TimeSpan?)parsedTime : null;
                    break;
                default:
                    // Only date, timestamp, time and text sources are accepted; any other type fails
                    // loudly.
                    throw new InvalidOperationException(String.Format("Mapping from {0} to Time values is not supported.", valueType));
            }
        }

        
        public override DTDataType DataType { get { return DTDataType.Time; } }

        public override object Value { get { return TimeValue; } }

        public TimeSpan? TimeValue { get; set; }

        public override MFilesAPI.PropertyValue ToMFilesProperty(Vault vault)
        {
            // The time is placed on DateTime.Today through SetTime, so the date sent to the vault
            // is the local date at the moment of conversion.
            return new PropertyValueClass()
            {
                PropertyDef = Id,
                TypedValue = (TimeValue.HasValue)
                ? ConvertFromNetType.ConvertTo(DateTime.Today.SetTime(TimeValue.Value), DTDataTypeConvert.ToMFDataType(DataType))
                : TypedValueCreate.CreateEmptyTypedValue(DTDataTypeConvert.ToMFDataType(DataType))
            };
        }
    }
}
