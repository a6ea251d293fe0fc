/*
 * Describes one Excel-sheet insertion for the Word writer: where the workbook comes from and which
 * sheet of it to use. It overrides the resource settings of ResourceConfig with its own backing
 * fields and editor attributes. The ShowWhen expressions tie each field's visibility in the
 * configuration editor to the ResourceType value: FromPath reveals Path, FromSearch reveals the
 * search, timeout, property and wildcards, and FromSourceObject reveals property and wildcards.
 * The sheet name is added on top of those base members.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.SectionEditor;
using Fenleno.ExtensionKit.Common.Image;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertExcelObject
{
    public class InsertExcelSheet : ResourceConfig
    {
        #region BaseFields
        /// <summary>
        /// Nullable, so null means no resource type has been chosen yet; the setter stores whatever
        /// it is given without checks.
        /// </summary>
        private ResourceSource? _resourceType;

        [DataMember(Order = 1, Name = nameof(ResourceType), IsRequired = true)]
        [JsonConfEditor(
            Label = "Resource type"
        )]
        public override ResourceSource? ResourceType
        {
            get
            {
                return _resourceType;
            }
            set
            {
                _resourceType = value;
            }
        }

        /// <summary>
        /// Shown in the editor only when ResourceType is FromPath and edited through the
        /// placeholderText type editor; it has no initializer, so it is null until set.
        /// </summary>
        private string _path;

        [DataMember(Order = 2, Name = nameof(Path), IsRequired = false)]
        [JsonConfEditor(
            Label = "Path",
            IsRequired = false,
            ClearOnCopy = false,
            TypeEditor = "placeholderText",
            Hidden = false,
            ShowWhen = ".parent._children{.key == 'ResourceType' && .value == 'FromPath' }",
            HelpText = "Full image file path."
            )]
        public override string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
            }
        }

        /// <summary>
        /// Starts as an empty list, so reading ResourceSearch before configuration yields an empty
        /// sequence instead of null. It is serialized under the data member name ExcelSearch rather
        /// than the property name.
        /// </summary>
        private IEnumerable<Search> _search = new List<Search>();

        [DataMember(Order = 3, Name = "ExcelSearch", IsRequired = false)]
        [JsonConfEditor(
            Label = "Excel sheet search",
            Hidden = true,
            ChildName = "Search",
            ShowWhen = ".parent._children{.key == 'ResourceType' && .value == 'FromSearch' }",
            HelpText = "Search conditions for finding object with signature image."
          )]
        public override IEnumerable<Search> ResourceSearch
        {
            get
            {
                return _search;
            }
            set
            {
                this._search = value;
            }
        }

        /// <summary>
        /// Seconds; 60 matches the editor DefaultValue. The 1 to 90 bounds are the Min and Max of
        /// the integer editor attribute, and the setter itself stores any value unchanged.
        /// </summary>
        private int _searchTimeout = 60;

        [DataMember(Order = 4, Name = nameof(SearchTimeout))]
        [JsonConfIntegerEditor(
            Label = "Search timeout (sec)",
            DefaultValue = 60,
            Min = 1,
            Max = 90,
            IsRequired = false,
            HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. \nThis timeout is applied to search operation that retrieves signature object from vault.",
            Hidden = true,
            ShowWhen = ".parent { ._children{.key == 'ResourceType' && .value == 'FromSearch'} }")]
        public override int SearchTimeout
        {
            get
            {
                return _searchTimeout;
            }
            set
            {
                this._searchTimeout = value;
            }
        }

        /// <summary>
        /// Shown for both FromSourceObject and FromSearch; per its help text an empty value means
        /// the file is taken from the source object itself.
        /// </summary>
        private string _property;

        [DataMember(Order = 5, Name = nameof(Property), IsRequired = false)]
        [JsonConfEditor(
            Label = "Property",
            IsRequired = false,
            ClearOnCopy = false,
            TypeEditor = "placeholderText",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ResourceType' && (.value == 'FromSourceObject' || .value == 'FromSearch' ) }",
            HelpText = "Property expression from source object to object that contains image. Leave empty if file is located directly on the source object."
        )]
        public override string Property
        {
            get
            {
                return _property;
            }
            set
            {
                this._property = value;
            }
        }

        /// <summary>
        /// Has no initializer, so this is null until configuration sets it, unlike the search list
        /// above. It is serialized as FilenameWildcards although the property is named
        /// FilenameWildcardsConfig.
        /// </summary>
        private IEnumerable<string> _filenameWildcards;

        [DataMember(Order = 6, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(
            Label = "Filename wildcards",
            ClearOnCopy = false,
            ChildTypeEditor = "placeholderText",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ResourceType' && (.value == 'FromSourceObject' || .value == 'FromSearch' ) }",
            HelpText = "Filename wildcards used to fetch the appropriate file from object. If none set, using first file from object."
        )]
        public override IEnumerable<string> FilenameWildcardsConfig
        {
            get
            {
                return _filenameWildcards;
            }
            set
            {
                this._filenameWildcards = value;
            }
        }

        #endregion

        /// <summary>
        /// Serialized under the name ExcelSheet with Order 10, after the base members at orders 1
        /// through 6; it starts as an empty string rather than null.
        /// </summary>
        private string _excelSheetName = "";

        [DataMember(Order = 10, Name = "ExcelSheet")]
        [JsonConfEditor(
            Label = "Excel sheet name"
        )]
        public string ExcelSheetName
        {
            get
            {
                return _excelSheetName;
            }
            set
            {
                _excelSheetName = value;
            }
        }
    }
}
