/*
 * Carries a multiline text property value in JSON and converts it to and from the canonical
 * DTMultilineTextProperty. The string is copied as is, with null kept as null.
 */
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    public class DTJsonMultilineTextProperty : DTJsonProperty
    {
        [JsonProperty("value", Required = Required.AllowNull)]
        public string Value { get; set; }

        public DTJsonMultilineTextProperty() { }

        public DTJsonMultilineTextProperty(DTMultilineTextProperty dto) : base(dto)
        {
            DataType = DTJsonDataType.MultilineText;
            Value = dto?.MultilineTextValue;
        }

        public override object GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Only lookup-valued properties use the connection, so it is ignored here.
        /// </summary>
        public override DTProperty ToCanonical(FileSystemConnection connection)
        {
            return new DTMultilineTextProperty(ID, Name, Alias, Guid, Value);
        }
    }
}
