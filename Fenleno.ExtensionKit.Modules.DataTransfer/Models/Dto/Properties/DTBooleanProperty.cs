/*
 * Wraps one Boolean property value for data transfer. BooleanValue is filled from explicit
 * arguments, from a vault property definition with an optional property value, or from a loosely
 * typed value tagged with its source type. ToMFilesProperty turns it back into a vault
 * PropertyValue. Null means "no value" throughout and is written back as an empty typed value.
 */
using System;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties {
    public class DTBooleanProperty:DTProperty {
        public DTBooleanProperty(int id, string name, string alias, string guid,bool? value):base(id,name,alias,guid) {
            BooleanValue = value;
        }
        public DTBooleanProperty(PropertyDefAdmin def, PropertyValue property=null):base(def) {
            BooleanValue=property?.TypedValue?.ToBool();
        }
        /// <summary>
        /// A null value returns early, so BooleanValue keeps its default of null.
        /// </summary>
        public DTBooleanProperty(PropertyDefAdmin def, object value, DTDataType valueType): base(def) {
            if (value == null) {
                return;
            }
            switch (valueType) {
                case DTDataType.Text:
                case DTDataType.MultilineText:
                    // Non-string input makes "value as string" null, which TryParse rejects. Text
                    // such as "true" or "FALSE" parses, while "yes" or "1" gives null.
                    if (bool.TryParse(value as string, out bool parsedBool)) {
                        BooleanValue = parsedBool;
                    } else {
                        BooleanValue = null;
                    }
                    break;
                case DTDataType.Boolean:
                    if (value is bool) {
                        BooleanValue = (bool)value;
                    } else {
                        BooleanValue = null;
                    }
                    break;
                default:
                    // Any source type other than text or Boolean throws instead of being stored as
                    // null.
                    throw new InvalidOperationException($"Mapping from {valueType} to Boolean values is not supported.");
            }

        }
        public override DTDataType DataType => DTDataType.Boolean;

        public override object Value => BooleanValue;

        public bool? BooleanValue { get; set; }

        /// <summary>
        /// PropertyDef comes from the base Id. A null BooleanValue is sent as an empty value of the
        /// type mapped from Boolean.
        /// </summary>
        public override PropertyValue ToMFilesProperty(Vault vault) {
            return new PropertyValueClass() {
                PropertyDef = base.Id,
                TypedValue = BooleanValue == null
                    ? DTDataTypeConvert.ToMFDataType(DataType).CreateEmptyTypedValue()
                    : BooleanValue.Value.ConvertTo(DTDataTypeConvert.ToMFDataType(this.DataType)),
            };
        }
    }
}
