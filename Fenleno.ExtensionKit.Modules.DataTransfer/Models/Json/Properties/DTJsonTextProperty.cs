/*
 * JSON form of a single-line text property value, converted to the canonical DTTextProperty. The
 * dto constructor sets DataType and Value for export. The parameterless constructor is used by
 * DTJsonPropertyConverter, which then fills the instance from JSON.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Fenleno.ExtensionKit.Common.FileTransfer.Models;
using Fenleno.ExtensionKit.Modules.DataTransfer.Managers;
using DTDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using PropertyPVDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties.DTTextProperty;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    [Description("Text")]
    [SuppressMessage("Blocker Code Smell", "S3459:Unassigned members should be removed", Justification = "It is a JSON object."), ExcludeFromCodeCoverage]
    public class DTJsonTextProperty
        : DTJsonProperty
    {
        public DTJsonTextProperty()
        {
        }

        public DTJsonTextProperty(PropertyPVDto dto) : base(dto)
        {
            this.DataType = DTJsonDataType.Text;
            // A null dto leaves Value null.
            this.Value = dto?.TextValue;
        }

        private string _value;
        
        /// <summary>
        /// A missing "value" key fails deserialization, while an explicit null is accepted and kept
        /// as null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.AllowNull, PropertyName = "value")]
        public string Value
        {
            get => this._value;
            set => this._value = value;
        }
        
        public override object GetValue()
        {
            return this.Value;
        }

        public override DTDto.Properties.DTProperty ToCanonical(FileSystemConnection connection)
        {
            // Identity and text are copied into the canonical property; the connection is unused.
            return new PropertyPVDto(this.ID, this.Name, this.Alias, this.Guid, this.Value);
        }
    }
}
