/*
 * JSON form of a timestamp property value, converted to the canonical DTTimestampProperty. The dto
 * constructor sets DataType and Value for export. DTJsonPropertyConverter uses the parameterless
 * constructor and then fills the instance from JSON.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Fenleno.ExtensionKit.Common.FileTransfer.Models;
using Fenleno.ExtensionKit.Modules.DataTransfer.Managers;
using DTDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using PropertyPVDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties.DTTimestampProperty;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    [Description("Timestamp")]
    [SuppressMessage("Blocker Code Smell", "S3459:Unassigned members should be removed", Justification = "It is a JSON object."), ExcludeFromCodeCoverage]
    public class DTJsonTimestampProperty
        : DTJsonProperty
    {
        public DTJsonTimestampProperty()
        {
        }

        public DTJsonTimestampProperty(PropertyPVDto dto) : base(dto)
        {
            this.DataType = DTJsonDataType.Timestamp;
            // A null dto leaves Value null.
            this.Value = dto?.TimestampValue;
        }

        
        /// <summary>
        /// A missing "value" fails deserialization, while an explicit null is accepted.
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
            // The value is copied without any vault lookup, so connection is ignored.
            return new PropertyPVDto(this.ID, this.Name, this.Alias, this.Guid, this.Value);
        }
    }
}
