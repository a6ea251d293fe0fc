/*
 * JSON form of a time-of-day property value held as a TimeSpan, converted to the canonical
 * DTTimeProperty. The dto constructor sets DataType and Value for export. DTJsonPropertyConverter
 * uses the parameterless constructor before populating from JSON.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Fenleno.ExtensionKit.Common.FileTransfer.Models;
using Fenleno.ExtensionKit.Modules.DataTransfer.Managers;
using DTDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using PropertyPVDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties.DTTimeProperty;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    [Description("Time")]
    [SuppressMessage("Blocker Code Smell", "S3459:Unassigned members should be removed", Justification = "It is a JSON object."), ExcludeFromCodeCoverage]
    public class DTJsonTimeProperty
        : DTJsonProperty
    {
        public DTJsonTimeProperty()
        {
        }

        public DTJsonTimeProperty(PropertyPVDto dto) : base(dto)
        {
            this.DataType = DTJsonDataType.Time;
            // A null dto gives a null Value.
            this.Value = dto?.TimeValue;
        }

        private TimeSpan? _value;
        
        /// <summary>
        /// "value" must appear in JSON but may be null, which leaves the time empty.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.AllowNull, PropertyName = "value")]
        public TimeSpan? Value
        {
            get => this._value;
            set => this._value = value;
        }

        public override object GetValue()
        {
            // Returns null or a boxed TimeSpan.
            return this.Value;
        }

        public override DTDto.Properties.DTProperty ToCanonical(FileSystemConnection connection)
        {
            // The nullable TimeSpan is passed through; the connection is not used.
            return new PropertyPVDto(this.ID, this.Name, this.Alias, this.Guid, this.Value);
        }
    }
}
