/*
 * Configuration for the child objects of a parent-children calculation. It extends the inherited
 * trigger-source criteria with a relationship direction and an optional relationship property.
 * RelationshipMode is the serialized setting, and MFRelationshipMode converts it to the M-Files
 * API relationship mode each time it is read. IsMatch accepts a child only when parent and child
 * are both non-null, the child passes the inherited single-object IsMatch, and the relationships
 * collection contains the child.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using MFiles.VAF.Configuration;
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Config;
using System.Collections.Generic;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Config
{
    [DataContract]
    public class Children : TriggerSourceObj
    {
        /// <summary>
        /// Defaults to All, so a stored config that omits the field behaves like the "All" default
        /// shown in the editor.
        /// </summary>
        private RelationshipMode _relationshipMode = RelationshipMode.All;
        /// <summary>
        /// Null means no particular property is required, which AllowEmpty on the property permits.
        /// </summary>
        private MFIdentifier _relationshipProperty = null;

        [DataMember(Order = 1, Name ="RelationshipMode")]
        [JsonConfEditor(IsRequired = false, Label ="Relationship mode", DefaultValue = "All", HelpText = "Type of relationship between parent and children objects.")]
        public RelationshipMode RelationshipMode { get => _relationshipMode; set => _relationshipMode = value; }

        /// <summary>
        /// Derived from RelationshipMode and excluded from both serializers, so it never appears in
        /// stored configuration.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public MFRelationshipsMode MFRelationshipMode
        {
            get
            {
                // For example, FromChildrenToParent yields MFRelationshipsModeToThisObject.
                switch (this.RelationshipMode)
                {
                    case RelationshipMode.FromParentToChildren:
                        return MFRelationshipsMode.MFRelationshipsModeFromThisObject;
                    case RelationshipMode.FromChildrenToParent:
                        return MFRelationshipsMode.MFRelationshipsModeToThisObject;
                    case RelationshipMode.All:
                    // Any value other than the two directional members falls through here and
                    // yields MFRelationshipsModeAll.
                    default:
                        return MFRelationshipsMode.MFRelationshipsModeAll;
                }
            }
        }

        [DataMember(Order = 2, Name = "RelationshipProperty")]
        [JsonConfEditor(IsRequired = false, Label = "Relationship property", HelpText = "Relationship property between parent and children objects. If not set, allowing any property to be used as relationship.")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier RelationshipProperty { get => _relationshipProperty; set => _relationshipProperty = value; }

        /// <summary>
        /// Returns true if parent and child match specified criteria.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        /// <param name="relationships"></param>
        /// <returns></returns>
        public bool IsMatch(ObjVerEx parent, ObjVerEx child, IEnumerable<ObjVerEx> relationships)
        {
            // Checking if parent or child are null.
            if (parent == null || child == null)
                return false;

            // Checking if child matches the criteria.
            if (this.IsMatch(child) == false)
                return false;

            // Checking if child is in relationships list.
            if (relationships.ContainsObject(child) == false)
                return false;

            // Reached only when the child passed both checks above; the parent itself is checked
            // only for null.
            return true;
        }
    }
}
