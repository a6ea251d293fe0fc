/*
 * Maps object class and object type records to and from JSON shapes for Newtonsoft.Json. One
 * constructor copies a canonical DTObjectClass or DTObjectType into serializable properties, and
 * ToCanonical builds the canonical object back. Newtonsoft uses the parameterless constructors and
 * then fills the properties from JSON. For classes, the optional workflow and name-property
 * children go through their own JSON types in both directions, and null stays null each way.
 */
using Newtonsoft.Json;
using System;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json
{
    public class DTJsonObjectClass
    {
        /// <summary>
        /// Required.Always makes Newtonsoft reject JSON where id is missing or null, so a
        /// deserialized instance has a value even though the type is nullable.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public int? Id { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("guid")]
        public string Guid { get; set; }

        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("workflow")]
        public DTJsonClassWorkflow Workflow { get; set; }

        [JsonProperty("nameProperty")]
        public DTJsonClassNameProperty NameProperty { get; set; }

        public DTJsonObjectClass() { }

        public DTJsonObjectClass(DTObjectClass dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            Id = dto.Id;
            Alias = dto.Alias;
            Name = dto.Name;
            Guid = dto.Guid;
            // A missing workflow or name property stays null instead of becoming an empty wrapper.
            Workflow = dto.Workflow == null ? null : new DTJsonClassWorkflow(dto.Workflow);
            NameProperty = dto.NameProperty == null ? null : new DTJsonClassNameProperty(dto.NameProperty);
        }

        public DTObjectClass ToCanonical()
        {
            // The canonical constructor takes name before alias, which is not the order the
            // properties are declared in here.
            return new DTObjectClass(Id, Name, Alias, Guid)
            {
                Workflow = Workflow?.ToCanonical(),
                NameProperty = NameProperty?.ToCanonical()
            };
        }
    }

    public class DTJsonObjectType
    {
        [JsonProperty("id", Required = Required.Always)]
        public int? Id { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("guid")]
        public string Guid { get; set; }

        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        public DTJsonObjectType() { }

        public DTJsonObjectType(DTObjectType dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            Id = dto.Id;
            Alias = dto.Alias;
            Name = dto.Name;
            Guid = dto.Guid;
        }

        public DTObjectType ToCanonical()
        {
            return new DTObjectType(Id, Name, Alias, Guid);
        }
    }
}
