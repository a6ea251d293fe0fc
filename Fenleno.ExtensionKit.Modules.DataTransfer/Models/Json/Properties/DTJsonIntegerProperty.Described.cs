/*
 * JSON form of an integer property value, converted to the canonical DTIntegerProperty. The dto
 * constructor sets DataType and Value when exporting. DTJsonPropertyConverter uses the
 * parameterless constructor and then fills the instance from JSON.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Fenleno.ExtensionKit.Common.FileTransfer.Models;
using Fenleno.ExtensionKit.Modules.DataTransfer.Managers;
using DTDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using PropertyPVDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties.DTIntegerProperty;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    [Description("Integer")]
    [SuppressMessage("Blocker Code Smell", "S3459:Unassigned members should be removed", Justification = "It is a JSON object."), ExcludeFromCodeCoverage]
    public class DTJsonIntegerProperty
        : DTJsonProperty
    {
        public DTJsonIntegerProperty()
        {
        }

        public DTJsonIntegerProperty(PropertyPVDto dto) : base(dto)
        {
            this.DataType = DTJsonDataType.Integer;
            // A null dto gives a null Value.
            this.Value = dto?.IntegerValue;
        }

        
        /// <summary>
        /// Required.AllowNull rejects a missing "value" but accepts null, so an empty number can be
        /// read back. A number outside the Int32 range
        /// fails during deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.AllowNull, PropertyName = "value")]
        public int? Value { get; set; }

        public override object GetValue()
        {
            // Returns null or a boxed int.
            return this.Value;
        }

        public override DTDto.Properties.DTProperty ToCanonical(FileSystemConnection connection)
        {
            // Copies identity and value into the canonical property; the connection plays no part.
            return new PropertyPVDto(this.ID, this.Name, this.Alias, this.Guid, this.Value);
        }
    }
}
