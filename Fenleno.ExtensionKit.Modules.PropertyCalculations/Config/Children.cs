/*
 * Describes a configured child-object source for a property calculation: the relationship
 * direction, an optional relationship property, and a check that a given child qualifies.
 * RelationshipMode is stored and edited as a plain enum. MFRelationshipMode translates it to the
 * M-Files API relationship mode on demand and is not serialized. IsMatch requires both objects to
 * be present, the child to pass the inherited source condition, and the child to appear in the
 * supplied relationship list.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;

using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.VAF.Helpers.Extensions;

using Newtonsoft.Json;

using System.Collections.Generic;
using System.Runtime.Serialization;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Config
{
    [DataContract]
    public class Children : TriggerSourceObj
    {
        /// <summary>
        /// An unset field holds All (value 0), the same member the editor declares as its default.
        /// </summary>
        private RelationshipMode relationshipMode;
        [DataMember(Order = 1, Name = "RelationshipMode")]
        [JsonConfEditor(IsRequired = false, Label = "Relationship mode", DefaultValue = nameof(RelationshipMode.All), HelpText = "Type of relationship between parent and children objects.")]
        public RelationshipMode RelationshipMode
        {
            get { return this.relationshipMode; }
            set { this.relationshipMode = value; }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public MFRelationshipsMode MFRelationshipMode
        {
            get
            {
                // For example, FromChildrenToParent maps to ModeToThisObject, while All and any
                // undefined numeric value fall through to ModeAll.
                return this.RelationshipMode switch
                {
                    RelationshipMode.FromParentToChildren => MFRelationshipsMode.MFRelationshipsModeFromThisObject,
                    RelationshipMode.FromChildrenToParent => MFRelationshipsMode.MFRelationshipsModeToThisObject,
                    _ => MFRelationshipsMode.MFRelationshipsModeAll,
                };
            }
        }

        private MFIdentifier relationshipProperty;

        [DataMember(Order = 2, Name = "RelationshipProperty")]
        [JsonConfEditor(IsRequired = false, Label = "Relationship property", HelpText = "Relationship property between parent and children objects. If not set, allowing any property to be used as relationship.")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier RelationshipProperty
        {
            get { return this.relationshipProperty; }
            set { this.relationshipProperty = value; }
        }

        /// <summary>
        /// Checks if the given object versions match the source condition.
        /// </summary>
        /// <param name="parent">The parent object version.</param>
        /// <param name="child">The child object version.</param>
        /// <param name="relationships">The list of object versions representing the parent-child relationship.</param>
        /// <returns>True if the object versions match the source condition, false otherwise.</returns>
        public bool IsMatch(ObjVerEx parent, ObjVerEx child, IEnumerable<ObjVerEx> relationships)
        {
            // The parent is only checked for null; every later test concerns the child.
            if (parent is null || child is null)
                return false;

            if (!base.IsMatch(child))
                return false;

            // A child that passes the condition but is absent from the supplied relationships is
            // still rejected.
            if (!relationships.ContainsObject(child))
                return false;

            return true;
        }
    }
}
