/*
 * Carries a boolean property value in JSON and converts it to and from the canonical
 * DTBooleanProperty, with null kept as null in both directions.
 */
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    public class DTJsonBooleanProperty : DTJsonProperty
    {
        /// <summary>
        /// AllowNull means the value key must be present in the JSON, but its value may be null.
        /// </summary>
        [JsonProperty("value", Required = Required.AllowNull)]
        public bool? Value { get; set; }

        public DTJsonBooleanProperty() { }

        public DTJsonBooleanProperty(DTBooleanProperty dto) : base(dto)
        {
            DataType = DTJsonDataType.Boolean;
            Value = dto?.BooleanValue;
        }

        public override object GetValue()
        {
            return Value;
        }

        public override DTProperty ToCanonical(FileSystemConnection connection)
        {
            return new DTBooleanProperty(ID, Name, Alias, Guid, Value);
        }
    }
}
