/*
 * Describes one data export. It pairs a TargetObject that finds the objects, a list of columns of
 * type T that each produce one value per object, and an optional sort of the search results. The
 * type parameter lets an export use PropertyForExport or a subclass such as the Word-styled
 * variant. Orders 100 to 102 keep these members together when the contract is serialized.
 */
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Collections.Generic;
using System.Runtime.Serialization;
using static Fenleno.ExtensionKit.Common.Config.Common.Target.TargetObject;

namespace Fenleno.ExtensionKit.Common.Config.DataExport
{
    [DataContract]
    public class ExportData<T> where T : PropertyForExport
    {
        /// <summary>
        /// Starts as an empty TargetObject, so new instances never hold a null target.
        /// </summary>
        private TargetObject objectsForExport = new TargetObject();

        /// <summary>
        /// Starts as an empty List, but the property type is IEnumerable, so callers should not
        /// assume a list is assigned.
        /// </summary>
        private IEnumerable<T> propertiesForExport = new List<T>();

        /// <summary>
        /// Has no initializer, so a null value means unsorted results.
        /// </summary>
        private VaultSearchSort sort;


        [DataMember(Order = 100, Name = "ObjectsForExport")]
        [JsonConfEditor(Hidden = false, Label = "Objects", HelpText = "Search conditions for finding objects to export.")]
        public TargetObject ObjectsForExport
        {
            get => objectsForExport;
            set => objectsForExport = value;
        }

        [DataMember(Order = 101, Name = "Properties")]
        [JsonConfEditor(IsRequired = false, Label = "Properties", HelpText = "Property values and status fields to include in export.", ChildName = "Property")]
        public IEnumerable<T> PropertiesForExport
        {
            get => propertiesForExport;
            set => propertiesForExport = value;
        }

        [DataMember(Order = 102, Name = "Sort")]
        [JsonConfEditor(IsRequired = false, Label = "Search results sort", HelpText = "Sort search results.")]
        public VaultSearchSort Sort
        {
            get => sort;
            set => sort = value;
        }
    }
}
