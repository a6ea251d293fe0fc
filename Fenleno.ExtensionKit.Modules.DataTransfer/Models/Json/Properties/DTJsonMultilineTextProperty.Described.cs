/*
 * JSON form of a multiline text property value, converted to the canonical
 * DTMultilineTextProperty. The dto constructor sets DataType and Value for export.
 * DTJsonPropertyConverter creates the instance with the parameterless constructor before
 * population.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Fenleno.ExtensionKit.Common.FileTransfer.Models;
using Fenleno.ExtensionKit.Modules.DataTransfer.Managers;
using DTDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using PropertyPVDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties.DTMultilineTextProperty;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    [Description("MultilineText")]
    [SuppressMessage("Blocker Code Smell", "S3459:Unassigned members should be removed", Justification = "It is a JSON object."), ExcludeFromCodeCoverage]
    public class DTJsonMultilineTextProperty
        : DTJsonProperty
    {
        public DTJsonMultilineTextProperty()
        {
        }

        public DTJsonMultilineTextProperty(PropertyPVDto dto) : base(dto)
        {
            this.DataType = DTJsonDataType.MultilineText;
            // A null dto gives a null Value here.
            this.Value = dto?.MultilineTextValue;
        }

        private string _value;
        
        /// <summary>
        /// Required.Always makes a missing or null "value" fail deserialization. This is stricter
        /// than the single-line text property, which accepts null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always, PropertyName = "value")]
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
            // Text needs no vault lookup, so connection is unused.
            return new PropertyPVDto(this.ID, this.Name, this.Alias, this.Guid, this.Value);
        }
    }
}
