using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.VAF.Config.Common;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Config.CalculatedProperties
{
    /// <summary>
    /// Rule that matches child objects linked to a parent, narrowed by relationship direction and
    /// optionally by one relationship property.
    /// </summary>
    [DataContract]
    public class Children : TriggerSourceObj
    {
        [DataMember(Order = 1, Name = "RelationshipMode")]
        [JsonConfEditor(IsRequired = false, Label = "Relationship mode", DefaultValue = nameof(RelationshipMode.All), HelpText = @"Type of relationship between parent and children objects.")]
        public RelationshipMode RelationshipMode { get; set; }

        /// <summary>
        /// Relationship type that rule has to conform to (between parent and child objects).
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public MFRelationshipsMode MFRelationshipMode
        {
            get
            {
                // Any value other than the two directional ones, including All, maps to the
                // unrestricted mode, so a missing setting never narrows the search.
                switch (RelationshipMode)
                {
                    case RelationshipMode.FromParentToChildren:
                        return MFRelationshipsMode.MFRelationshipsModeFromThisObject;

                    case RelationshipMode.FromChildrenToParent:
                        return MFRelationshipsMode.MFRelationshipsModeToThisObject;

                    default:
                        return MFRelationshipsMode.MFRelationshipsModeAll;
                }
            }
        }

        [DataMember(Order = 2, Name = "RelationshipProperty")]
        [JsonConfEditor(IsRequired = false, Label = "Relationship property", HelpText = @"Relationship property between parent and children objects. If not set, allowing any property to be used as relationship.")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier RelationshipProperty { get; set; }

        /// <summary>
        /// Checks if the rule conditions are met for parent-child configuration.
        /// </summary>
        /// <param name="parent">Object that is a parent (on the "from" side of relationship).</param>
        /// <param name="child">Object that is a child (on the "to" side of relationship).</param>
        /// <param name="relationships">Relationships retrieved for both objects simultaneously.</param>
        public bool IsMatch(ObjVerEx parent, ObjVerEx child, IEnumerable<ObjVerEx> relationships)
        {
            // A missing object on either side means there is no pair to evaluate, so the rule
            // fails rather than throwing.
            if (parent == null || child == null)
                return false;

            // Source object must match the configuration.
            if (!IsMatch(child))
                return false;

            // Relationship must match the configuration.
            if (!relationships.ContainsObject(child))
                return false;

            // At this point, we found matching relationship between parent and child objects, if they both match the configuration.
            return true;
        }
    }
}
