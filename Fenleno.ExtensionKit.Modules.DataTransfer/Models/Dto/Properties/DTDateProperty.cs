/*
 * Carries a single date-only property value between vault properties and loosely typed input,
 * using the same three construction routes as the other typed property wrappers. ToMFilesProperty
 * converts it back to a vault PropertyValue. Values read from the vault or from DateTime input are
 * cut to midnight. Null means no value and is written back as an empty typed value.
 */
using System;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties {
    public class DTDateProperty:DTProperty {
        public DTDateProperty(int id, string name, string alias, string guid,DateTime? value):base(id,name,alias,guid) {
            DateValue = value;
        }
        public DTDateProperty(PropertyDefAdmin def, PropertyValue property=null):base(def) {
            // The vault value is reduced to its Date part, so 14:45 on any day becomes 00:00 of
            // that day.
            DateTime? dateTime = property?.TypedValue?.ToDateTime();
            DateValue = dateTime == null
                ? null
                : dateTime.Value.Date;
        }
        public DTDateProperty(PropertyDefAdmin def, object value, DTDataType valueType): base(def) {
            if (value == null) {
                return;
            }
            switch (valueType) {
                case DTDataType.Text:
                case DTDataType.MultilineText:
                    // Text goes through DateTime.TryParse, so any time of day in the string is
                    // kept, unlike the DateTime branch below. Unparsable or non-string input gives
                    // null.
                    if (DateTime.TryParse(value as string, out DateTime parsedDate)) {
                        DateValue = parsedDate;
                    } else {
                        DateValue = null;
                    }
                    break;
                case DTDataType.Date:
                // Both date and timestamp sources are accepted, and both are truncated to the day.
                case DTDataType.Timestamp:
                    if (value is DateTime) {
                        DateValue = ((DateTime)value).Date;
                    } else {
                        DateValue = null;
                    }
                    break;
                default:
                    throw new InvalidOperationException($"Mapping from {valueType} to Date values is not supported.");
            }

        }
        public override DTDataType DataType => DTDataType.Date;

        public override object Value => DateValue;

        public DateTime? DateValue { get; set; }

        public override PropertyValue ToMFilesProperty(Vault vault) {
            return new PropertyValueClass() {
                PropertyDef = base.Id,
                TypedValue = DateValue == null
                    ? DTDataTypeConvert.ToMFDataType(DataType).CreateEmptyTypedValue()
                    : DateValue.Value.ConvertTo(DTDataTypeConvert.ToMFDataType(this.DataType)),
            };
        }
    }
}
