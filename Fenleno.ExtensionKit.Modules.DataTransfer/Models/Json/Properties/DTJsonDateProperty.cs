/*
 * Carries a date property value in JSON and converts it to and from the canonical DTDateProperty.
 * A nullable DateTime lets an unset date round-trip as null.
 */
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;
using System;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    public class DTJsonDateProperty : DTJsonProperty
    {
        [JsonProperty("value", Required = Required.AllowNull)]
        public DateTime? Value { get; set; }

        public DTJsonDateProperty() { }

        public DTJsonDateProperty(DTDateProperty dto) : base(dto)
        {
            DataType = DTJsonDataType.Date;
            Value = dto?.DateValue;
        }

        public override object GetValue()
        {
            return Value;
        }

        /// <summary>
        /// A plain date needs no connection, so the argument is ignored.
        /// </summary>
        public override DTProperty ToCanonical(FileSystemConnection connection)
        {
            return new DTDateProperty(ID, Name, Alias, Guid, Value);
        }
    }
}
