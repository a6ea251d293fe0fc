/*
 * Maps a class property between its DTO form and the shape written to JSON with Newtonsoft.Json.
 * The DTO constructor copies each field and converts the data type through the enum extension.
 * ToCanonical builds a new DTO from these fields and converts the data type back the same way.
 */
using System;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json
{
    /// <summary>
    /// Class name property that is transfered as json.
    /// </summary>
    public class DTJsonClassNameProperty
    {
        /// <summary>
        /// Required.Always makes deserialization throw if the id key is missing or null, so the
        /// nullable type matters only for objects built in code.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public int? ID { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("guid", Required = Required.Always)]
        public string Guid { get; set; }

        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("dataType", Required = Required.Always)]
        public DTJsonDataType DataType { get; set; }

        public DTJsonClassNameProperty()
        {
            // empty constructor here as per JSON.NET recommendations
        }

        public DTJsonClassNameProperty(DTClassNameProperty dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            ID = dto.Id;
            Guid = dto.Guid;
            Name = dto.Name;
            // Throws DataTransferException when the data type has no JSON counterpart.
            DataType = dto.DataType.ToJsonDataType();
            Alias = dto.Alias;
        }

        public DTClassNameProperty ToCanonical()
        {
            // The DTO constructor takes its arguments in the order id, name, alias, guid, data
            // type.
            return new DTClassNameProperty(ID, Name, Alias, Guid, DataType.ToCanonical());
        }
    }
}
