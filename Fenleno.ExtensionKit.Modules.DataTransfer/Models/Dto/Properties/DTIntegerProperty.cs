/*
 * Holds a nullable integer property value and moves it between vault PropertyValue objects and
 * loosely typed input. Construction mirrors the other typed wrappers. Text, integer and double
 * sources are accepted, doubles are rounded, and other source types throw. ToMFilesProperty sends
 * null as an empty typed value and otherwise converts the number with the vault.
 */
using System;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties {
    public class DTIntegerProperty:DTProperty {
        public DTIntegerProperty(int id, string name, string alias, string guid, int? value):base(id,name,alias,guid) {
            IntegerValue = value;
        }
        public DTIntegerProperty(PropertyDefAdmin def, PropertyValue property=null):base(def) {
            IntegerValue = property?.TypedValue?.ToInt();
        }
        public DTIntegerProperty(PropertyDefAdmin def, object value, DTDataType valueType): base(def) {
            if (value == null) {
                return;
            }
            switch (valueType) {
                case DTDataType.Text:
                case DTDataType.MultilineText:
                    // int.TryParse accepts only whole-number text, so "12" gives 12 while "12.0"
                    // or "1e3" gives null.
                    if (int.TryParse(value as string, out int parsedInt)) {
                        IntegerValue = parsedInt;
                    } else {
                        IntegerValue = null;
                    }
                    break;
                case DTDataType.Integer:
                    if (value is int) {
                        IntegerValue = (int)value;
                    } else {
                        IntegerValue = null;
                    }
                    break;
                case DTDataType.Double:
                    if (value is double) {
                        // MidpointRounding.AwayFromZero is applied before the cast to int, so 2.5
                        // becomes 3, -2.5 becomes -3 and 2.49 becomes 2.
                        IntegerValue = (int)Math.Round((double)value, MidpointRounding.AwayFromZero);
                    } else {
                        IntegerValue = null;
                    }
                    break;
                default:
                    // Unsupported source types, such as Boolean or Date, throw instead of yielding
                    // null.
                    throw new InvalidOperationException($"Mapping from {valueType} to Integer values is not supported.");
            }

        }
        public override DTDataType DataType => DTDataType.Integer;

        public override object Value => IntegerValue;

        public int? IntegerValue { get; set; }

        public override PropertyValue ToMFilesProperty(Vault vault) {
            return new PropertyValueClass() {
                PropertyDef = base.Id,
                TypedValue = IntegerValue == null
                    ? DTDataTypeConvert.ToMFDataType(DataType).CreateEmptyTypedValue()
                    : IntegerValue.Value.ConvertTo(DTDataTypeConvert.ToMFDataType(this.DataType),vault),
            };
        }
    }
}
