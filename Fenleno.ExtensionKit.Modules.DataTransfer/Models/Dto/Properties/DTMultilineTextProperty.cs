/*
 * Holds a multiline text property value, taken from explicit arguments, from a vault property, or
 * from a source value of any type, and converts it back to a vault PropertyValue.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties {
    public class DTMultilineTextProperty:DTProperty {
        public DTMultilineTextProperty(int id, string name, string alias, string guid,string value):base(id,name,alias,guid) {
            MultilineTextValue = value;
        }
        public DTMultilineTextProperty(PropertyDefAdmin def, PropertyValue property=null):base(def) {
            // Only a string payload is kept. Any other typed value, or a missing property, leaves
            // the text null.
            MultilineTextValue = property?.TypedValue?.Value as string;
        }
        public DTMultilineTextProperty(PropertyDefAdmin def, object value, DTDataType valueType):base(def) {
            if(value == null) {
                return;
            }
            switch (valueType) {
                case DTDataType.Text:
                case DTDataType.MultilineText:
                    MultilineTextValue = value as string;
                    break;
                default: 
                    // Every non-text source type is stored as its ToString output, so 42 becomes
                    // "42" and true becomes "True". This constructor therefore never throws
                    // because of the source type.
                    MultilineTextValue = value.ToString();
                    break;
            }
        }

        public override DTDataType DataType => DTDataType.MultilineText;

        public override object Value => MultilineTextValue;

        public string MultilineTextValue { get; set; }

        public override PropertyValue ToMFilesProperty(Vault vault) {
            return new PropertyValueClass() {
                PropertyDef = base.Id,
                TypedValue = string.IsNullOrWhiteSpace(MultilineTextValue)
                    ? DTDataTypeConvert.ToMFDataType(DataType).CreateEmptyTypedValue()
                    : MultilineTextValue.ConvertTo(DTDataTypeConvert.ToMFDataType(this.DataType),vault,true),
            };
        }
    }
}
