/*
 * Reads the ID or the display name of the first lookup in an object's lookup or multi-select
 * lookup property, chosen by configuration. GetValue resolves the property definition through the
 * object's vault and branches on Attribute and then on data type. It throws when the property is
 * not lookup based.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using MFiles.VAF.Common;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Helpers;
using Fenleno.ExtensionKit.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Config.Sql
{
	[DataContract]
	public class DynamicProperty
	{
		[DataMember(Order = 1, Name = "DynamicPropertyValue")]
		[MFPropertyDef(
			Datatypes = new [] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup }
		)]
		[JsonConfEditor(
			Label = "Property",
			HelpText = "Lookup based property. When multi select lookup property is selected, only th first lookup value is used."
		)] public MFIdentifier Property { get; set; }

		[DataMember(Order = 2, Name = "Attribute")]
		[JsonConfEditor(
			Label = "Attribute",
			HelpText = "Use ID or name of referenced property value."
		)] public PropertyAttribute Attribute { get; set; }

		public object GetValue(ObjVerEx obj)
		{
			var prop = obj?.Vault?.PropertyDefOperations?.GetPropertyDef(Property);

			switch(Attribute)
			{
				case PropertyAttribute.ID:
					if(prop?.DataType == MFDataType.MFDatatypeMultiSelectLookup)
					{
						var propVal = obj.GetProperty(Property);
						// Only the first of the selected lookups is used.
						return propVal?.TypedValue?.GetLookupIds()?.FirstOrDefault();
					}
					else if(prop?.DataType == MFDataType.MFDatatypeLookup)
						return obj.GetProperty(Property)?.TypedValue is TypedValue tv && !tv.IsNULL() ? tv.GetLookupID() : (int?)null;
					break;
				case PropertyAttribute.Name:
					if(prop?.DataType == MFDataType.MFDatatypeLookup)
						return obj?.GetPropertyText(Property);
					else if (prop?.DataType == MFDataType.MFDatatypeMultiSelectLookup)
					{
						var propVal = obj.GetProperty(Property);
						// The name comes from the DisplayValue of the first lookup in the set.
						return propVal?.TypedValue?.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>()?.FirstOrDefault()?.DisplayValue;
					}
					break;
			}
			// Reached when the definition cannot be resolved, its type is not a lookup, or
			// Attribute has any other value.
			throw new Exception("Invalid property selected in config. Selected property should be lookup based.");
		}

		public enum PropertyAttribute
		{
			ID,
			Name
		}
	}
}
