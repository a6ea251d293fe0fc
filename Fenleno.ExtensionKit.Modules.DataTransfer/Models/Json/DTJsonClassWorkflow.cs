/*
 * Maps an object class workflow between its DTO and the shape written to JSON. The DTO constructor
 * copies each field, and ToCanonical builds a new DTO from id, name, alias and guid.
 */
using System;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json
{
    /// <summary>
    /// Object class workflow with properties that is transfered as json.
    /// </summary>
    public class DTJsonClassWorkflow
    {
        /// <summary>
        /// The id key must be present and non-null when JSON is read.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public int? Id { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        /// <summary>
        /// Unlike the class name property, guid is optional here, so a missing key leaves it null.
        /// </summary>
        [JsonProperty("guid")]
        public string Guid { get; set; }

        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Forced has no Required setting, so a missing key leaves it false.
        /// </summary>
        [JsonProperty("forced")]
        public bool Forced { get; set; }

        public DTJsonClassWorkflow()
        {
            // empty constructor here as per JSON.NET recommendations
        }

        public DTJsonClassWorkflow(DTClassWorkflow dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            Id = dto.Id;
            Guid = dto.Guid;
            Name = dto.Name;
            Forced = dto.Forced;
            Alias = dto.Alias;
        }

        public DTClassWorkflow ToCanonical()
        {
            return new DTClassWorkflow(Id, Name, Alias, Guid);
        }
    }
}
