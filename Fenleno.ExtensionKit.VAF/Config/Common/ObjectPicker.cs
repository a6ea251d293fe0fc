/*
 * Holds a configured reference to one object as an object type plus an object ID. Both parts are
 * optional in the editor and in validation, so code reading this must handle either being missing.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;

namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    [DataContract]
    public class ObjectPicker
    {
        private MFIdentifier _type;
        /// <summary>
        /// Object type.
        /// </summary>
        [DataMember(Order = 1, Name = "ObjectType")]
        [MFObjType(AllowEmpty = true, Required = false)]
        [JsonConfEditor(IsRequired = false, Label = "Object type")]
        public MFIdentifier Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Nullable with a null default, so an ID that was never entered stays distinguishable from
        /// an explicit 0.
        /// </summary>
        private int? _objectID;
        /// <summary>
        /// Specify ID of object.
        /// </summary>
        [DataMember(Order = 2, Name = "ID")]
        [JsonConfIntegerEditor(IsRequired = false, Label = "Object ID", DefaultValue = null)]
        public int? ID
        {
            get { return _objectID; }
            set { _objectID = value; }
        }
    }
}
