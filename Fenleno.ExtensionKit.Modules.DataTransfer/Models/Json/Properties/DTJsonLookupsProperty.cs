/*
 * Carries a list of references to other objects in JSON. Each canonical object is wrapped as a
 * DTJsonObject, and each is rebuilt through ToCanonical with the connection.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    public class DTJsonLookupsProperty : DTJsonProperty
    {
        [JsonProperty("value", Required = Required.AllowNull)]
        public IEnumerable<DTJsonObject> Value { get; set; }

        public DTJsonLookupsProperty() { }

        public DTJsonLookupsProperty(DTLookupsProperty dto) : base(dto)
        {
            DataType = DTJsonDataType.Lookups;
            // Null entries are dropped. The result is a deferred query, so it builds fresh
            // wrappers each time it is enumerated.
            Value = dto?.LookupsValue?.Where(o => o != null).Select(o => new DTJsonObject(o));
        }

        public override object GetValue()
        {
            return Value;
        }

        public override DTProperty ToCanonical(FileSystemConnection connection)
        {
            // For example, [a, null, b] becomes a two-item list, and a null Value gives a null
            // list.
            return new DTLookupsProperty(ID, Name, Alias, Guid, Value?.Where(l => l != null).Select(l => l.ToCanonical(connection)).ToList());
        }
    }
}
