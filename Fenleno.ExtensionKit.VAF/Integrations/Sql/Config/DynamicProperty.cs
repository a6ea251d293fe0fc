/*
 * Holds one configured property reference and reads its value from an object version. The
 * reference is a lookup property plus a choice between its lookup ID and its display text. Both
 * members are serialized through DataContract, and GetValue switches on the chosen attribute.
 */
using System;
using MFilesAPI;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Integrations.Sql.Config
{
	[DataContract]
	public class DynamicProperty
	{
		public enum PropertyAttribute
		{
			ID,
			Name,
		}

		private MFIdentifier _property;
		private PropertyAttribute _propertyAttribute;

		/// <summary>
		/// MFPropertyDef limits the editor's choices to lookup-typed property definitions, which
		/// the ID branch of GetValue depends on.
		/// </summary>
		[MFPropertyDef( Datatypes = new[] { MFDataType.MFDatatypeLookup } )]
		[DataMember(Order = 1, Name = "DynamicPropertyValue")]
		[JsonConfEditor(Label = "Property", HelpText = "Property.")]
		public MFIdentifier Property
		{
			get
			{
				return _property;
			}
			set
			{
				_property = value;
			}
		}

		[DataMember(Order = 2, Name = "Attribute")]
		[JsonConfEditor(Label = "Attribute", HelpText = "Use ID or name of referenced property value.")]
		public PropertyAttribute Attribute
		{
			get
			{
				return _propertyAttribute;
			}
			set
			{
				_propertyAttribute = value;
			}
		}

		public object GetValue(ObjVerEx obj)
		{
		    switch (this.Attribute)
		    {
		        // Returns a boxed int, or null when the object lacks the property or its value is
		        // empty.
		        case PropertyAttribute.ID:

		            PropertyValue pv = obj.GetProperty(this.Property);
		            if(pv == null)
		            {
		                return default(int?);
		            }
		            var typedValue = pv.TypedValue;
		            // An empty lookup must return null rather than reach GetLookupID.
		            if (typedValue == null || typedValue.IsNULL())
		            {
		                return default(int?);
		            }

		            return typedValue.GetLookupID();

		        case PropertyAttribute.Name:
		            // The Name branch returns the property's display text instead of an ID.
		            return obj.GetPropertyText(this.Property);

		        default:
		            // Reached only if a stored attribute value matches neither enum member.
		            throw new Exception("Invalid dynamic property attribute set in config.");
		    }
		}
	}
}
