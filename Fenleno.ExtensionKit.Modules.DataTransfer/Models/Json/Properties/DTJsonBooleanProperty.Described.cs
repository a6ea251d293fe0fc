/*
 * JSON form of a boolean property value, converted to the canonical DTBooleanProperty. The dto
 * constructor is used for export and sets DataType itself. The parameterless constructor is what
 * DTJsonPropertyConverter calls before populating the object from JSON.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using MFilesAPI;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Common.FileTransfer.Models;
using Fenleno.ExtensionKit.Modules.DataTransfer.Managers;
using DTDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using PropertyPVDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties.DTBooleanProperty;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    [Description("Boolean")]
    [SuppressMessage("Blocker Code Smell", "S3459:Unassigned members should be removed", Justification = "It is a JSON object."), ExcludeFromCodeCoverage]
    public class DTJsonBooleanProperty
        : DTJsonProperty
    {
        
        public DTJsonBooleanProperty()
        {
        }

        public DTJsonBooleanProperty(PropertyPVDto dto) : base(dto)
        {
            this.DataType = DTJsonDataType.Boolean;
            // The null-conditional makes Value null for a null dto rather than throwing here.
            this.Value = dto?.BooleanValue;
        }

        /// <summary>
        /// Required.AllowNull makes deserialization fail when "value" is missing, while a null
        /// value is accepted because the property type is nullable.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull, PropertyName = "value")]
        public bool? Value { get; set; }
        
        public override object GetValue()
        {
            // A null Value boxes to a null reference; otherwise a boxed bool is returned.
            return this.Value;
        }

        public override DTDto.Properties.DTProperty ToCanonical(FileSystemConnection connection)
        {
            // The connection is not used because a boolean needs no vault lookup; identity and
            // value are copied across.
            return new PropertyPVDto(this.ID, this.Name, this.Alias, this.Guid, this.Value);
        }
    }
}
