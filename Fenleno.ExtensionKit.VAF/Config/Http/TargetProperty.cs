using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Integrations;

namespace Fenleno.ExtensionKit.VAF.Config.Http
{
	/// <summary>
	/// Target M-Files property to which to write response and how to handle it.
	/// </summary>
	[DataContract]
    [JsonConfEditor(NameMember = "Property")]
	public class TargetProperty
	{
		/// <summary>
		/// Optional response transformation that extracts or transforms HTTP response to value that will be saved in m-files property.
		/// </summary>
		[DataMember(Order = 0 , Name="ResponseTransformation")]
		[JsonConfEditor(Label = "Response transformation", DefaultValue=Transformation.None, HelpText = "Optional response transformation can be applied to HTTP response in order to extract or modify data that will be set as property value.")]
		public Transformation ResponseTransformation { get; set; }

		/// <summary>
		/// JsonPath expression that extracts content from HTTP response and writes it to M-Files property.
		/// </summary>
		[DataMember(Order = 1 , Name="JsonPath")]
		[JsonConfEditor(Label = "JsonPath expression", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ResponseTransformation' && .value == 'JsonPath' }")]
		public string JsonPath { get; set; }

		/// <summary>
		/// XPath expression that extracts content from HTTP response and writes it to M-Files property.
		/// </summary>
		[DataMember(Order = 1 , Name="XPath")]
		[JsonConfEditor(Label = "XPath expression", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ResponseTransformation' && .value == 'XPath' }")]
		public string XPath { get; set; }

		/// <summary>
		/// Kind of result. Used as C# built-in formatting specifier.
		/// </summary>
		[DataMember(Order=2 , Name="ResultKind")]
		[JsonConfEditor(Label = "Result kind", HelpText = "Kind of result.", DefaultValue=ResultKind.Text)]		
		public ResultKind ResultKind { get; set; }

		/// <summary>
		/// Result culture name. E.g. en-us, en-gb.
		/// </summary>
		[DataMember(Order=3 , Name="ResultCulture")]
		[JsonConfEditor(Label = "Result culture", HelpText = "Result culture", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ResultKind' && (.value == 'Date' || .value == 'Number') }")]
		public string ResultCulture { get; set; }

		/// <summary>
		/// Result format.
		/// </summary>
		[DataMember(Order=3 , Name="ResultFormat")]
		[JsonConfEditor(Label = "Result format", HelpText = "Result format", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ResultKind' && .value == 'Date' }")]
		public string ResultFormat { get; set; }

		/// <summary>
		/// Result cardinality.
		/// </summary>
		[DataMember(Order=4 , Name="ResultCardinality")]
		[JsonConfEditor(IsRequired = false, DefaultValue=ResultCardinality.Single, Label = "Result cardinality", HelpText = "Expected result cardinality.")]
		public ResultCardinality ResultCardinality { get; set; }

		/// <summary>
		/// Result M-Files property type.
		/// </summary>
		[DataMember(Order = 10 , Name="ResultType")]
		[JsonConfEditor(IsRequired = false,  DefaultValue=MFilesResultType.None, Label = "Result M-Files property type", HelpText = "Controls what the result represents: a simple value, object id, object name, value list item id, or its value.")]
		public virtual MFilesResultType MFilesResultType { get; set; }

		/// <summary>
		/// Object type of results.
		/// </summary>
		[DataMember(Order = 11 , Name="ResultObjectType")]
		[JsonConfEditor(IsRequired = false, Label = "Result M-Files object type",Hidden = true, ShowWhen = ".parent._children{.key == 'ResultType' && .value == 'ObjectName' }", HelpText = "Object type of results.")]
		[MFObjType(Required = false, AllowEmpty = true)]
		public virtual MFIdentifier ResultObjectType { get; set;}

		/// <summary>
		/// Object class of results.
		/// </summary>
		[DataMember(Order = 12 , Name="ResultObjectClass")]
		[MFSubstructureReference(Label = "Result M-Files object class", Hidden = true, FilterReferencePath = ".parent._children{.key == 'ResultObjectType' }", ShowWhen = ".parent._children{.key == 'ResultType' && .value == 'ObjectName' }", HelpText = "Object class of results.")]
		[JsonConfEditor(IsRequired = false)]
		[MFClass(Required = false, AllowEmpty = true)]
		public virtual MFIdentifier ResultObjectClass { get; set;}

		/// <summary>
		/// How to join resulting objects into string, so it can be set as text property in M-Files.
		/// </summary>
		[DataMember(Order = 13 , Name="ArrayToTextBehavior")]
		[JsonConfEditor(Label = "Array to text behavior", HelpText = "Controls how array result of transformation is mapped to textual M-Files property.", DefaultValue = ArrayToTextBehavior.TakeFirst, IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'ResultCardinality' && .value == 'Array' } && ._children{ .key == 'ResultType' && .value == 'SimpleValue' }}")]
		public ArrayToTextBehavior ArrayToTextBehavior { get; set; } = Integrations.ArrayToTextBehavior.TakeFirst;

		/// <summary>
		/// Separator to use when joining array values.
		/// </summary>
		[DataMember(Order = 14 , Name="ItemsSeparator")]
		[JsonConfEditor(Label = "Items separator", DefaultValue = ";", IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{.key == 'ArrayToTextBehavior' && .value == 'Concatenate' } }")]
		public string ItemsSeparator { get; set; } = ";";

		/// <summary>
		/// Create object if it doesn't already exist in the vault.
		/// </summary>
		[DataMember(Order= 15 , Name="CreateIfNotExists")]
		[JsonConfEditor(Label = "Create if doesn't exist", Hidden = true, ShowWhen = ".parent._children{.key == 'ResultType' && (.value == 'ValueListItemName' || .value == 'ObjectName') }", HelpText = "If property is lookup based, control whether specified object or value list item will be created if they don't exist in vault. For value lists, make sure that 'Allow users to add new values to this list' checkbox is enabled. Only objects without any required properties can be created this way, because only name and class properties will be set upon creation.", IsRequired = false, DefaultValue = false)]
		public bool CreateIfNotExists { get; set; }

		/// <summary>
		/// Parent property of value list items. Used only when  <see cref="MFilesResultType"/> is <see cref="MFilesResultType.ValueListItemName"/>.
		/// </summary>
		[DataMember(Order = 16 , Name="ParentProperty")]
		[JsonConfEditor(Label = "Parent property", IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{.key == 'ResultType' && .value == 'ValueListItemName' }}")]
		[MFPropertyDef(AllowEmpty = true)]
		public MFIdentifier ParentProperty { get; set; }

		/// <summary>
		/// Owner property of value list items. Used only when  <see cref="MFilesResultType"/> is <see cref="MFilesResultType.ValueListItemName"/>.
		/// </summary>
		[DataMember(Order= 17 , Name="OwnerProperty")]
		[JsonConfEditor(Label = "Owner property", IsRequired = false, Hidden = true, ShowWhen = ".parent{._children{.key == 'ResultType' && .value == 'ValueListItemName' }}")]
		[MFPropertyDef(AllowEmpty = true)]
		public MFIdentifier OwnerProperty { get; set; }	

		/// <summary>
		/// Search timeout in seconds, shown only when the result type is ObjectName. The ShowWhen
		/// expressions match the serialized member name 'ResultType', which is the DataMember name
		/// of the MFilesResultType property, not the property name. Renaming that DataMember would
		/// stop this and the other dependent fields from appearing. The range of 1 to 90 is applied
		/// only by the configuration editor, and the setter does not clamp, so a value assigned in
		/// code, such as 0 or 120, is kept as given. The default of 60 appears in both the editor
		/// attribute and the initializer. Keep the two equal so a new object and an editor default
		/// agree.
		/// </summary>
		[DataMember(Name = "SearchTimeout", Order = 19)]
		[JsonConfIntegerEditor(Label = "Search timeout (sec)", DefaultValue = 60, Min = 1, Max = 90, IsRequired = false, HelpText = "Search timeout in seconds.", Hidden = true, ShowWhen = ".parent._children{.key == 'ResultType' && .value == 'ObjectName' }")]
		public int SearchTimeout { get; set; } = 60; 

		/// <summary>
		/// Target property of transformation.
		/// </summary>
		[DataMember(Order=20 , Name="Property")]
		[JsonConfEditor(Label = "Result property", HelpText = "Property to set.")]
		[MFPropertyDef(Required = false, AllowEmpty = true)]
		public MFIdentifier Property { get; set; } = new MFIdentifier();
	}
}
