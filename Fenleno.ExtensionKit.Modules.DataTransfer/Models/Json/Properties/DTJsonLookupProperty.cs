/*
 * Carries a single reference to another object in JSON. Going out, the referenced object is
 * wrapped as a DTJsonObject; coming back, that object's ToCanonical rebuilds it using the
 * connection.
 */
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    public class DTJsonLookupProperty : DTJsonProperty
    {
        [JsonProperty("value", Required = Required.AllowNull)]
        public DTJsonObject Value { get; set; }

        public DTJsonLookupProperty() { }

        public DTJsonLookupProperty(DTLookupProperty dto) : base(dto)
        {
            DataType = DTJsonDataType.Lookup;
            // A null reference stays null instead of becoming an empty wrapper.
            Value = dto?.LookupValue == null ? null : new DTJsonObject(dto.LookupValue);
        }

        public override object GetValue()
        {
            return Value;
        }

        public override DTProperty ToCanonical(FileSystemConnection connection)
        {
            return new DTLookupProperty(ID, Name, Alias, Guid, Value?.ToCanonical(connection));
        }
    }
}
