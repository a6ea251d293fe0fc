/*
 * Decides whether a configured property setter should write a new value to an object. It combines
 * three options: where the value comes from, whether a missing property may be added, and when an
 * update is allowed. ShouldPropertyBeUpdated runs its checks in a fixed order and returns false at
 * the first one that fails.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters
{
    public class PropertySetterWithUpdateBehavior : PropertySetter
    {
        private ValueFrom _valueFrom;
        private bool _additional;
        private UpdateOptions _update;

        [DataMember(Order = 1, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFrom.Source)]
        public ValueFrom ValueFrom
        {
            get { return _valueFrom; }
            set { _valueFrom = value; }
        }

        [DataMember(Order = 100, Name = "Additional")]
        [JsonConfEditor(
            Label = "Add as additional property",
            IsRequired = false,
            DefaultValue = false,
            HelpText = "Whether to add property to object as additional property when it does not exist on target."
        )]
        public bool AdditionalProperty
        {
            get { return _additional; }
            set { _additional = value; }
        }

        [DataMember(Order = 101, Name = "Update")]
        [JsonConfEditor(
            Label = "Update option",
            HelpText = "Additional conditions for determining when property value will be updated. \n1. Always.\n2. Only when target is empty (do not override).\n3. Only when source value is not empty (do not update with empty value).",
            IsRequired = false,
            DefaultValue = UpdateOptions.Always
        )]
        public UpdateOptions Update
        {
            get { return _update; }
            set { _update = value; }
        }

        /// <summary>
        /// The source-empty check comes before any lookup on obj, so it needs nothing from the
        /// target. For example, with OnlyWhenTargetEmpty, a target holding "A" and a new value "B",
        /// the method passes the earlier checks and stops at the target-empty test with false.
        /// </summary>
        public bool ShouldPropertyBeUpdated(ObjVerEx obj, MFilesAPI.PropertyValue newPropVal)
        {
            if (null == obj || null == Property || !Property.IsIDAvailable)
                return false;

            if (Update == UpdateOptions.OnlyWhenSourceNotEmpty && (null == newPropVal || newPropVal.IsEmpty()))
                return false;

            if ((false == AdditionalProperty) && (false == obj.HasProperty(Property)))
                return false;

            // When additional property
            var oldPropVal = obj.GetProperty(Property) ?? new PropertyValueClass();
            if (Update == UpdateOptions.OnlyWhenTargetEmpty && false == oldPropVal.IsEmpty())
                return false;

            // When both values are null nothing would change, so this returns false, including for
            // a null newPropVal under Always. A null new value with a non-null old value still
            // returns true.
            if (null == oldPropVal.Value && null == newPropVal?.Value)
                return false;

            return true;
        }
    }
}
