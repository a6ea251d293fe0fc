/*
 * Holds a nullable floating-point property value, built directly, from a vault property definition
 * with its current value, or from a typed source value. ToMFilesProperty converts it back to a
 * vault PropertyValue and passes the vault to the conversion helper. Text, double and integer
 * sources are accepted; any other source type throws.
 */
using System;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties {
    public class DTDoubleProperty:DTProperty {
        public DTDoubleProperty(int id, string name, string alias, string guid, double? value):base(id,name,alias,guid) {
            DoubleValue = value;
        }
        public DTDoubleProperty(PropertyDefAdmin def, PropertyValue property=null):base(def) {
            DoubleValue = property?.TypedValue?.ToDouble();
        }
        public DTDoubleProperty(PropertyDefAdmin def, object value, DTDataType valueType): base(def) {
            if (value == null) {
                return;
            }
            switch (valueType) {
                case DTDataType.Text:
                case DTDataType.MultilineText:
                    // Parsing uses double.TryParse with the current culture. Non-string input, or
                    // text such as "abc", leaves DoubleValue null.
                    if (double.TryParse(value as string, out double parsedDouble)) {
                        DoubleValue = parsedDouble;
                    } else {
                        DoubleValue = null;
                    }
                    break;
                case DTDataType.Double:
                    // The check is on the boxed runtime type, so a boxed int tagged as Double does
                    // not match and gives null.
                    if (value is double) {
                        DoubleValue = (double)value;
                    } else {
                        DoubleValue = null;
                    }
                    break;
                case DTDataType.Integer:
                    if (value is int) {
                        // Multiplying by 1.0 widens the int, so 7 becomes 7.0.
                        DoubleValue = (int)value*1.0;
                    } else {
                        DoubleValue = null;
                    }
                    break;
                default:
                    throw new InvalidOperationException($"Mapping from {valueType} to Double values is not supported.");
            }

        }
        public override DTDataType DataType => DTDataType.Double;

        public override object Value => DoubleValue;

        public double? DoubleValue { get; set; }

        public override PropertyValue ToMFilesProperty(Vault vault) {
            // A null DoubleValue becomes an empty value of the mapped type. Otherwise the number
            // is converted with the supplied vault.
            return new PropertyValueClass() {
                PropertyDef = base.Id,
                TypedValue = DoubleValue == null
                    ? DTDataTypeConvert.ToMFDataType(DataType).CreateEmptyTypedValue()
                    : DoubleValue.Value.ConvertTo(DTDataTypeConvert.ToMFDataType(this.DataType),vault),
            };
        }
    }
}
