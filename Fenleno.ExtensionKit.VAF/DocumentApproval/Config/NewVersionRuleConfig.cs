/*
 * Sets the rules for creating a new document version. It chooses which part of a dotted version
 * number to increment and the name of the versions collection. It lists which properties are
 * copied to, or added to, a version snapshot object, and which are removed from the new document
 * version. IncrementVersionNumber starts at SmallestExisting in both field and editor. Every other
 * member has no initializer and stays null until configuration sets it, so code reading these
 * lists must allow for null.
 */
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Models;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    [DataContract]
    public class NewVersionRuleConfig
    {
        /// <summary>
        /// Serialized under the key IncrementVersionPart, while code reads it through the property
        /// IncrementVersionNumber.
        /// </summary>
        private VersionPart _incrementVersionPart = VersionPart.SmallestExisting;

        /// <summary>
        /// Which version number to increment.
        /// </summary>
        [DataMember(Name = "IncrementVersionPart", IsRequired = false, EmitDefaultValue = true, Order = 1), JsonConfEditor(Label = "Increment version part", ClearOnCopy = false, HelpText = "This setting specifies which version number should be updated when creating new version. It is assumed that version number is comprised of one to three digits separated by a dot. Eq. in version number 1.2.3, 1 is major number, 2 is minor and 3 is patch.", DefaultValue = VersionPart.SmallestExisting)]
        public VersionPart IncrementVersionNumber
        {
            get
            {
                return _incrementVersionPart;
            }
            set
            {
                _incrementVersionPart = value;
            }
        }

        /// <summary>
        /// A PropertySetter, so one value can be either fixed text or built from properties of the
        /// source object.
        /// </summary>
        private PropertySetter _versionsCollectionName;
        [DataMember(Name = "VersionsCollectionName", Order = 2), JsonConfEditor(IsRequired = false, Label = "Versions collection name", HelpText = "Versions collection name. Can be either static or dynamic, referencing properties from source.")]
        public PropertySetter VersionsCollectionName
        {
            get
            {
                return _versionsCollectionName;
            }
            set
            {
                _versionsCollectionName = value;
            }
        }

        private List<MFIdentifier> _copyPropertiesFromDoc;
        /// <summary>
        /// Shares DataMember Order 2 with VersionsCollectionName, so their names distinguish them.
        /// The serialized key CopyPropertiesToVersionSnapshot differs from the property name
        /// CopyPropertiesFromDoc. MFPropertyDef marks each entry as a property definition
        /// reference, and AllowEmpty lets an entry stay unset.
        /// </summary>
        [DataMember(Name = "CopyPropertiesToVersionSnapshot", Order = 2), MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(ChildName = "Property", IsRequired = false, HelpText = "Properties that will be copied from source object to version snapshot object.", Label = "Copy properties to version snapshot")]
        public List<MFIdentifier> CopyPropertiesFromDoc { get { return _copyPropertiesFromDoc; } set { _copyPropertiesFromDoc = value; } }

        /// <summary>
        /// Collection of property setters. Used to set additional properties of version snapshot.
        /// </summary>
        private IEnumerable<StaticPropertySetter> _additionalSnapshotProperties;
        [DataMember(Name = "AddPropertiesToVersionSnapshot", Order = 3), JsonConfEditor(ChildName = "Property setter", HelpText = "Additional properties that will be set on version snapshot object.", Label = "Add properties to version snapshot")]
        public IEnumerable<StaticPropertySetter> AdditionalSnapshotProperties { get { return _additionalSnapshotProperties; } set { _additionalSnapshotProperties = value; } }

        private List<MFIdentifier> _removeProperties;
        /// <summary>
        /// These properties concern the new version of the document itself, not the snapshot object
        /// filled by the two members above.
        /// </summary>
        [DataMember(Name = "RemovePropertiesFromNewDocumentVersion", IsRequired = false, Order = 4), MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false, Label = "Remove properties from new document version")]
        public List<MFIdentifier> RemoveProperties { get { return _removeProperties; } set { _removeProperties = value; } }
    }
}
