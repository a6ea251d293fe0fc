/*
 * Carries a floating-point property value in JSON and converts it to and from the canonical
 * DTDoubleProperty, with null kept as null.
 */
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    public class DTJsonDoubleProperty : DTJsonProperty
    {
        [JsonProperty("value", Required = Required.AllowNull)]
        public double? Value { get; set; }

        public DTJsonDoubleProperty() { }

        public DTJsonDoubleProperty(DTDoubleProperty dto) : base(dto)
        {
            // DataType is set here only on the path from a canonical property; a deserialized
            // instance takes it from the JSON dataType field.
            DataType = DTJsonDataType.Double;
            Value = dto?.DoubleValue;
        }

        public override object GetValue()
        {
            return Value;
        }

        public override DTProperty ToCanonical(FileSystemConnection connection)
        {
            return new DTDoubleProperty(ID, Name, Alias, Guid, Value);
        }
    }
}
