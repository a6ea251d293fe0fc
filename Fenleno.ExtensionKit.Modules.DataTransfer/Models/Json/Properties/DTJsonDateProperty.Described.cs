/*
 * JSON form of a date property value, converted to the canonical DTDateProperty. The dto
 * constructor fills DataType and Value for export. DTJsonPropertyConverter uses the parameterless
 * constructor and then populates the instance from JSON.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Fenleno.ExtensionKit.Common.FileTransfer.Models;
using Fenleno.ExtensionKit.Modules.DataTransfer.Managers;
using DTDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using PropertyPVDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties.DTDateProperty;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    [Description("Text")]
    [SuppressMessage("Blocker Code Smell", "S3459:Unassigned members should be removed", Justification = "It is a JSON object."), ExcludeFromCodeCoverage]
    public class DTJsonDateProperty
        : DTJsonProperty
    {
        public DTJsonDateProperty()
        {
        }

        public DTJsonDateProperty(PropertyPVDto dto) : base(dto)
        {
            this.DataType = DTJsonDataType.Date;
            // A null dto gives a null Value.
            this.Value = dto?.DateValue;
        }

        
        /// <summary>
        /// Required.AllowNull rejects a missing "value" but accepts null, so an empty date can be read from
        /// JSON.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.AllowNull, PropertyName = "value")]
        public System.DateTime? Value { get; set; }

        public override object GetValue()
        {
            // Returns null or a boxed DateTime.
            return this.Value;
        }

        public override DTDto.Properties.DTProperty ToCanonical(FileSystemConnection connection)
        {
            // The nullable date is passed through unchanged, and the connection is ignored.
            return new PropertyPVDto(this.ID, this.Name, this.Alias, this.Guid, this.Value);
        }
    }
}
