/*
 * Holds one duplicate detection entry for one object type: the object type, how a detected
 * duplicate is treated, and the properties whose values identify a duplicate. It is serialized by
 * data contract and edited in the VAF configuration editor, which lists each entry under its
 * object type.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    [DataContract]
    [JsonConfEditor(NameMember = "ObjType")]
    public class DuplicateDetectionRule
    {
        private MFIdentifier _objTypeConfig;
        private DuplicateObjectBehavior _duplicateBehavior;
        private IEnumerable<MFIdentifier> _uniqueProperties;

        [DataMember(Order = 1, Name = "ObjType")]
        [MFObjType(AllowEmpty = false)]
        [JsonConfEditor(Label = "Object type", HelpText = "Object type this key applies to.")]
        public virtual MFIdentifier ObjType { get => _objTypeConfig; set => _objTypeConfig = value; }

        /// <summary>
        /// DefaultValue Skip applies only in the editor; the backing field has no initializer, so
        /// an instance built in code starts at the enum's default value.
        /// </summary>
        [DataMember(Order = 2, Name = "DuplicateObjectBehavior")]
        [JsonConfEditor(Label = "Duplicate object behavior", IsRequired = false, DefaultValue = DuplicateObjectBehavior.Skip, HelpText = "Duplicate object behavior controls how duplicate objects will be handled.")]
        public DuplicateObjectBehavior DuplicateBehavior { get => _duplicateBehavior; set => _duplicateBehavior = value; }

        /// <summary>
        /// AllowEmpty lets the selection be left empty, and the property stays null until something
        /// sets it.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 3, Name = "UniqueProperties")]
        [JsonConfEditor(Label = "Unique properties", HelpText = "Set of properties that must be unique in order for new object of this type to be created. Otherwise, object with matching property values will be updated.", IsRequired = false)]
        public IEnumerable<MFIdentifier> UniqueProperties { get => _uniqueProperties; set => _uniqueProperties = value; }
    }
}
