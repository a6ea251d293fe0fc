/*
 * Carries an integer property value in JSON and converts it to and from the canonical
 * DTIntegerProperty, with null kept as null.
 */
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    public class DTJsonIntegerProperty : DTJsonProperty
    {
        [JsonProperty("value", Required = Required.AllowNull)]
        public int? Value { get; set; }

        public DTJsonIntegerProperty() { }

        public DTJsonIntegerProperty(DTIntegerProperty dto) : base(dto)
        {
            DataType = DTJsonDataType.Integer;
            Value = dto?.IntegerValue;
        }

        /// <summary>
        /// The nullable int is boxed as object, so an unset value comes back as null rather than 0.
        /// </summary>
        public override object GetValue()
        {
            return Value;
        }

        public override DTProperty ToCanonical(FileSystemConnection connection)
        {
            return new DTIntegerProperty(ID, Name, Alias, Guid, Value);
        }
    }
}
