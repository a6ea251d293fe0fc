/*
 * Reads one lookup property from an object version for configuration. It returns either the
 * referenced item's ID or its display text, chosen by the Attribute setting.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Integrations.Common.Config
{
	[DataContract]
	public class DynamicProperty
	{
		public enum PropertyAttribute { ID, Name }

		/// <summary>
		/// The configuration editor only offers single-select lookup properties here.
		/// </summary>
		[MFPropertyDef(Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeLookup })]
		[DataMember(Order = 1, Name = "DynamicPropertyValue")]
		[JsonConfEditor(Label = "Property", HelpText = "Property.")]
		public MFIdentifier Property { get; set; }

		[DataMember(Order = 2, Name = "Attribute")]
		[JsonConfEditor(Label = "Attribute", HelpText = "Use ID or name of referenced property value.")]
		public PropertyAttribute Attribute { get; set; }

		/// <summary>
		/// Returns null for ID when the property is absent or its value is empty. An Attribute
		/// value outside the two enum members falls through to the exception.
		/// </summary>
		public object GetValue(ObjVerEx obj)
		{
			switch (Attribute)
			{
				case PropertyAttribute.ID:
				{
					var value = obj.GetProperty(Property);
					if (value == null)
						return null;

					var typedValue = value.TypedValue;
					if (typedValue == null || typedValue.IsNULL())
						return null;

					return typedValue.GetLookupID();
				}
				case PropertyAttribute.Name:
					return obj.GetPropertyText(Property);
			}

			throw new System.Exception("Invalid dynamic property attribute set in config.");
		}

	}
}
