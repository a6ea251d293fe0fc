/*
 * Declares the editable, data-contract-serialized settings for reading one Excel sheet from a
 * vault resource. It overrides the inherited resource properties so that each gets its own stored
 * name, serialization order and editor behaviour. ResourceType picks the source. The ShowWhen
 * expressions show Property and the filename wildcards for FromSourceObject or FromSearch, and the
 * search list and timeout only for FromSearch. The sheet name is the one setting this class adds.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Image;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Common
{
    [DataContract]
    public class ExcelSheetConfig : ResourceConfig
    {
        /// <summary>
        /// The Order values fix the serialized sequence: ResourceType (1), ExcelSearch (3),
        /// SearchTimeout (4), Property (5), FilenameWildcards (6), ExcelSheet (10).
        /// </summary>
        [DataMember(Order = 1, Name = nameof(ResourceType), IsRequired = true)]
        [JsonConfEditor(Label = "Resource type")]
        public override ResourceSource? ResourceType { get; set; }

        [DataMember(Order = 5, Name = nameof(Property), IsRequired = false)]
        [JsonConfEditor(
            Label = "Property",
            IsRequired = false,
            ClearOnCopy = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ResourceType' && (.value == 'FromSourceObject' || .value == 'FromSearch' ) }",
            HelpText = "Property expression from source object to object that contains image. Leave empty if file is located directly on the source object.")]
        public override string Property { get; set; }

        /// <summary>
        /// Stored under the name produced by nameof(FilenameWildcards), not
        /// FilenameWildcardsConfig, so the stored key differs from this property's own name.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(FilenameWildcards), IsRequired = false)]
        [JsonConfEditor(
            Label = "Filename wildcards",
            ClearOnCopy = false,
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ResourceType' && (.value == 'FromSourceObject' || .value == 'FromSearch' ) }",
            HelpText = "Filename wildcards used to fetch the appropriate file from object. If none set, using first file from object.")]
        public override IEnumerable<string> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Stored under the key "ExcelSearch" rather than the property name; instances built in
        /// code start with an empty list instead of null.
        /// </summary>
        [DataMember(Order = 3, Name = "ExcelSearch", IsRequired = false)]
        [JsonConfEditor(
            Label = "Excel sheet search",
            Hidden = true,
            ChildName = "Search",
            ShowWhen = ".parent._children{.key == 'ResourceType' && .value == 'FromSearch' }",
            HelpText = "Search conditions for finding object with signature image.")]
        public override IEnumerable<Search> ResourceSearch { get; set; } = new List<Search>();

        /// <summary>
        /// The editor limits the value to 1–90 seconds and offers 60, and the initializer gives the
        /// same 60 to instances built in code; unlike its siblings, this ShowWhen path starts at
        /// .parent.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(SearchTimeout))]
        [JsonConfIntegerEditor(Label = "Search timeout (sec)",
            DefaultValue = 60, Min = 1, Max = 90, IsRequired = false,
            HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. " +
                       "\nThis timeout is applied to search operation that retrieves signature object from vault.",
            Hidden = true, ShowWhen = ".parent { ._children{.key == 'ResourceType' && .value == 'FromSearch'} }")]
        public override int SearchTimeout { get; set; } = 60;

        /// <summary>
        /// Stored as "ExcelSheet" with order 10, after every other member here; it defaults to an
        /// empty string.
        /// </summary>
        [DataMember(Order = 10, Name = "ExcelSheet")]
        [JsonConfEditor(Label = "Excel sheet name")]
        public string ExcelSheetName { get; set; } = "";
    }
}
