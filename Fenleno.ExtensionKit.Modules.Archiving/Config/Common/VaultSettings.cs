/*
 * Serializable settings that point the archiving module at vault objects. There are two ways to do
 * so: a lookup property on the trigger source, or a search definition. The configuration editor
 * shows each field only when a sibling key, VaultItemType, holds the matching value. Both fields
 * default to null.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Binding;
using Fenleno.ExtensionKit.Common.Config.Common.Target;

namespace Fenleno.ExtensionKit.Modules.Archiving.Config.Common
{
    [DataContract]
    public class VaultSettings
    {
        #region Visible by users
        /// <summary>
        /// The property definition must be a lookup or multi-select lookup. It may be left empty,
        /// because AllowEmpty is set and Required is not.
        /// </summary>
        [DataMember(Order = 2, Name = "Reference")]
        [JsonConfEditor(
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VaultItemType' && .value == 'TriggerSourceReference' }",
            Label = "Reference",
            HelpText = "Specify a reference from the trigger source."
        )]
        [MFPropertyDef(
            AllowEmpty = true,
            Required = false,
            Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeLookup, MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup }
        )]
        public MFIdentifier Reference { get; set; } = null;
        #endregion

        #region Hidden
        /// <summary>
        /// Shown only when the sibling VaultItemType is 'Search'. DataMember Order 3 places it
        /// after Reference during serialization.
        /// </summary>
        [DataMember(Order = 3, Name = "Search")]
        [JsonConfEditor(
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VaultItemType' && .value == 'Search' }",
            Label = "Search",
            HelpText = "Define search criteria to find target objects in the vault."
        )]
        public TargetObject Search { get; set; } = null;
        #endregion

        public VaultSettings() { }

    }
}
