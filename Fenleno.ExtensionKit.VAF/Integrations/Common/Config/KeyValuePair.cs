/*
 * Describes one named parameter and produces a string pair for an object version. The name is
 * placeholder-expanded, and the value comes either from a placeholder expression or from a lookup
 * property.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Integrations.Common.Config
{
	[DataContract]
	[JsonConfEditor(NameMember = "Name")]
	public class KeyValuePair
	{
		public enum DynamicParameterType { Expression, Property }

		#region static value

		[DataMember(Order = 1, Name = "Name")]
		[JsonConfEditor(TypeEditor = "placeholderText", Label = "Name")]
		public string Name { get; set; }

		/// <summary>
		/// Nullable so an unset choice can be detected; GetDynamicValue throws when it is null.
		/// </summary>
		[DataMember(Order = 2, Name = "DynamicParameterType")]
		[JsonConfEditor(Label = "Value type", IsRequired = true, HelpText = "Controls how value is specified. Use of Expression Value type to specify either static values, or dynamic property expressions. Use Property Value type to specify either name or ID of lookup based property value. This Value type is mostly used for specifying value list item IDs, because there is no such expression yet in M-Files.")]
		public DynamicParameterType? Type { get; set; }

		/// <summary>
		/// Shares Order 3 with DynamicExpression; the editor shows only the one that matches Type.
		/// </summary>
		[DataMember(Order = 3, Name = "DynamicProperty")]
		[JsonConfEditor(Label = "Value", HelpText = "Parameter property value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DynamicParameterType' && .value == 'Property' } }")]
		public DynamicProperty DynamicProperty { get; set; }

		#endregion

		#region dynamic value

		[DataMember(Order = 3, Name = "DynamicValue")]
		[JsonConfEditor(TypeEditor = "placeholderText", Label = "Value", HelpText = "Parameter value expression.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DynamicParameterType' && .value == 'Expression' } }")]
		public string DynamicExpression { get; set; }

		#endregion

		/// <summary>
		/// KeyValuePair&lt;string, string&gt; here is the generic framework struct, because this
		/// class has no type parameters.
		/// </summary>
		public KeyValuePair<string, string> ToKeyValuePair(ObjVerEx obj)
		{
			return new KeyValuePair<string, string>(
				obj.ExpandPlaceholderText(Name),
				GetDynamicValue(obj)
			);
		}

		private string GetDynamicValue(ObjVerEx obj)
		{
			if (Type == null)
				throw new Exception("Dynamic parameter type is not set in configuration!");

			switch (Type.Value)
			{
				case DynamicParameterType.Expression:
					return obj.ExpandPlaceholderText(DynamicExpression);
				case DynamicParameterType.Property:
					// Yields null when DynamicProperty is unset or its value is empty. With
					// Attribute set to ID, an item ID of 42 becomes "42".
					return DynamicProperty?.GetValue(obj)?.ToString();
			}

			// Reached only for a Type value outside the two enum members.
			throw new Exception("Unrecognized dynamic parameter type is set in configuration!");
		}

	}
}
