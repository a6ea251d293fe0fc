/*
 * Holds one duplicate-detection rule as a data contract that is edited in the VAF configuration
 * editor, where each entry is listed under its object type. It pairs an object type with a
 * duplicate behavior and a set of key properties. Order values fix the sequence of the three
 * members when serialized.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection;
using Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Config.DuplicateDetection
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(ObjType))]
    public class DuplicateDetectionRule
    {
        private MFIdentifier objType;
        private DuplicateObjectBehavior behavior;
        private IEnumerable<MFIdentifier> propertyIdentifiers;

        /// <summary>
        /// Virtual, so a subclass can change how the object type is read or stored; the editor
        /// requires a value.
        /// </summary>
        [DataMember(Name = nameof(ObjType), Order = 1)]
        [MFObjType(AllowEmpty = false)]
        [JsonConfEditor(
            Label = "Object type",
            HelpText = "Object type this key applies to."
        )]
        public virtual MFIdentifier ObjType { get => objType; set => objType = value; }

        /// <summary>
        /// Serialized under the type name DuplicateObjectBehavior, not the property name; Skip is
        /// also 0, the value an unset field holds.
        /// </summary>
        [DataMember(Name = nameof(DuplicateObjectBehavior), Order = 2)]
        [JsonConfEditor(
            Label = "Duplicate object behavior",
            IsRequired = false,
            DefaultValue = DuplicateObjectBehavior.Skip,
            HelpText = "Duplicate object behavior controls how duplicate objects will be handled."
        )]
        public DuplicateObjectBehavior DuplicateBehavior { get => behavior; set => behavior = value; }

        /// <summary>
        /// Optional and may be empty or null; these are the properties whose values form the key.
        /// </summary>
        [DataMember(Name = nameof(UniqueProperties), Order = 3)]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(
            Label = "Unique properties",
            HelpText = "Set of properties that must be unique in order for new object of this type to be created. Otherwise, object with matching property values will be updated.",
            IsRequired = false
        )]
        public IEnumerable<MFIdentifier> UniqueProperties { get => propertyIdentifiers; set => propertyIdentifiers = value; }
    }
}
