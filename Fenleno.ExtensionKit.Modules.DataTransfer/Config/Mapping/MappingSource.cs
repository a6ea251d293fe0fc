/*
 * Identifies a source object type, class, property or value list by alias, GUID, id or name, and
 * each of the four may be left empty. ToString reduces whichever identifiers are filled in to a
 * single display string.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.Mapping
{
    [DataContract]
    public class MappingSource
    {
        [DataMember(Order = 10, Name = "Alias")]
        [JsonConfEditor(Label = "Alias",
           HelpText = "Alias.",
           IsRequired = false)]
        public string Alias { get; set; }

        [DataMember(Order = 11, Name = "Guid")]
        [JsonConfEditor(Label = "Guid",
           HelpText = "Guid.",
           IsRequired = false)]
        public string Guid { get; set; }

        [DataMember(Order = 12, Name = "Id")]
        [JsonConfIntegerEditor(Label = "Id",
            HelpText = "Id.",
            IsRequired = false,
            Min = 0)]
        public int? Id { get; set; }

        [DataMember(Order = 13, Name = "Name")]
        [JsonConfEditor(Label = "Name",
           HelpText = "Name.",
           IsRequired = false)]
        public string Name { get; set; }

        /// <summary>
        /// Returns the first usable identifier in the order Alias, Guid, Name, Id and skips null or
        /// whitespace strings. Id comes last even though it is saved before Name, and Id 0 still
        /// counts because only null is skipped. For example, Alias "  " and Id 5 give "5", and an
        /// entirely empty source gives an empty string.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(Alias)) return Alias;
            if (!string.IsNullOrWhiteSpace(Guid)) return Guid;
            if (!string.IsNullOrWhiteSpace(Name)) return Name;
            if (Id != null) return Id.ToString();
            return string.Empty;
        }
    }
}
