/*
 * Defines the shared JSON shape of a typed property and a factory that chooses the JSON subtype
 * for a canonical property. Create switches on the canonical DataType and casts the property to
 * the matching canonical subtype. It then passes it to that JSON subtype's constructor, which
 * copies id, alias, guid and name through the protected base constructor and then sets its own
 * DataType and value. Deserialization goes through the DTJsonPropertyConverter attached to this
 * type, and each subtype's ToCanonical reverses the mapping.
 */
using Newtonsoft.Json;
using System;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Converters;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    [JsonConverter(typeof(DTJsonPropertyConverter))]
    public abstract class DTJsonProperty
    {
        [JsonProperty("id", Required = Required.Always)]
        public int ID { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        /// <summary>
        /// Marked Required.Always, unlike guid on object classes and object types.
        /// </summary>
        [JsonProperty("guid", Required = Required.Always)]
        public string Guid { get; set; }

        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("dataType", Required = Required.Always)]
        public DTJsonDataType DataType { get; set; }

        public static DTJsonProperty Create(DTProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            switch (property.DataType)
            {
                case DTDataType.Text:
                    // If the runtime type does not match its DataType, the as cast gives null and
                    // the base constructor throws ArgumentNullException.
                    return new DTJsonTextProperty(property as DTTextProperty);

                case DTDataType.MultilineText:
                    return new DTJsonMultilineTextProperty(property as DTMultilineTextProperty);

                case DTDataType.Integer:
                    return new DTJsonIntegerProperty(property as DTIntegerProperty);

                case DTDataType.Double:
                    return new DTJsonDoubleProperty(property as DTDoubleProperty);

                case DTDataType.Boolean:
                    return new DTJsonBooleanProperty(property as DTBooleanProperty);

                case DTDataType.Date:
                    return new DTJsonDateProperty(property as DTDateProperty);

                case DTDataType.Time:
                    return new DTJsonTimeProperty(property as DTTimeProperty);

                case DTDataType.Timestamp:
                    return new DTJsonTimestampProperty(property as DTTimestampProperty);

                case DTDataType.Lookup:
                    return new DTJsonLookupProperty(property as DTLookupProperty);

                case DTDataType.Lookups:
                    return new DTJsonLookupsProperty(property as DTLookupsProperty);

                default:
                    // Any other DataType value is rejected with DataTransferException.
                    throw new DataTransferException($"Unsupported data type {property.DataType}.");
            }
        }

        protected DTJsonProperty() { }

        protected DTJsonProperty(DTProperty dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            ID = dto.Id;
            Alias = dto.Alias;
            Name = dto.Name;
            Guid = dto.Guid;
        }

        public abstract object GetValue();

        public abstract DTProperty ToCanonical(FileSystemConnection connection);
    }
}
