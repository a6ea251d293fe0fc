/*
 * Extends PropertySetter with settings for where the value comes from, whether a missing property
 * may be added, and when an update is allowed. ShouldPropertyBeUpdated applies these settings to
 * decide whether a new value should be written to an object's property.
 */
using System.Linq;
using Fenleno.VAF.Helpers.Extensions;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters
{
	public class PropertySetterWithBehavior : PropertySetter
	{
		[DataMember(Order = 2, Name = "ValueFrom")]
		[JsonConfEditor(
			Label = "Value from",
			IsRequired = false,
			DefaultValue = ValueFrom.Source
		)]
		public ValueFrom ValueFrom { get; set; }

		[DataMember(Order = 100, Name = "Additional")]
		[JsonConfEditor(
			Label = "Add as additional property",
			IsRequired = false,
			DefaultValue = false,
			HelpText = "Whether to add property to object as additional property when it does not exist on target."
		)]
		public bool AdditionalProperty { get; set; }

		[DataMember(Order = 101, Name = "Update")]
		[JsonConfEditor(
			Label = "Update option",
			HelpText = "Additional conditions for determining when property value will be updated. \n1. Always.\n2. Only when target is empty (do not override).\n3. Only when source value is not empty (do not update with empty value).",
			IsRequired = false,
			DefaultValue = UpdateOptions.Always
		)]
		public UpdateOptions Update { get; set; }

		/// <summary>
		/// Returns false when the property is unset or has no resolved ID, the object is null, the
		/// source is empty under OnlyWhenSourceNotEmpty, the property is absent and
		/// AdditionalProperty is off, the target is non-empty under OnlyWhenTargetEmpty, or both
		/// values are null; otherwise it returns true.
		/// </summary>
		public bool ShouldPropertyBeUpdated(ObjVerEx obj, PropertyValue newPropVal)
		{
			if(this.Property == null || !this.Property.IsIDAvailable || obj == null)
				return false;

			if(Update == UpdateOptions.OnlyWhenSourceNotEmpty && (newPropVal == null || newPropVal.IsEmpty()))
				return false;

			if(!AdditionalProperty && !obj.HasProperty(Property))
				return false;

			// OVREX doesn't provide the missing property value so we have to get it another way
			var prop = obj.GetProperty(Property) ?? new PropertyValue();

			if(Update == UpdateOptions.OnlyWhenTargetEmpty && !prop.IsEmpty())
				return false;
			else if(prop.Value == null && newPropVal?.Value == null)
				return false;

			return true;
		}
	}
}
