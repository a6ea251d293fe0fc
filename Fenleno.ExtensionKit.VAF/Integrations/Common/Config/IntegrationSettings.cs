/*
 * Holds result-handling settings shared by integrations: where placeholder values are resolved
 * from and how a result is interpreted. The object type and class are shown in the editor only for
 * object-name results.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Common.Config;

namespace Fenleno.ExtensionKit.VAF.Integrations.Common.Config
{
	[DataContract]
	public class IntegrationSettings
	{
		#region Common
		[DataMember(Order = 100, Name = "ValueFrom")]
		[JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFrom.Source, HelpText = "Whether to resolve placeholder expressions from trigger source or from vault search.")]
		public ValueFrom ValueFrom { get; set; }

		/// <summary>
		/// Virtual so a derived settings class can override this and the next two members.
		/// </summary>
		[DataMember(Order = 101, Name = "QueryResultType")]
		[JsonConfEditor(IsRequired = false, DefaultValue = ResultType.None, Label = "Result type", HelpText = "Specify what the result represents: simple value, object id, object name, value list item id, or its value.")]
		public virtual ResultType ResultType { get; set; }

		/// <summary>
		/// The ShowWhen expressions match serialized key names such as 'QueryResultType' and the
		/// enum value 'ObjectName'. Renaming a DataMember Name or that enum member therefore
		/// silently stops these fields from appearing.
		/// </summary>
		[DataMember(Order = 102, Name = "QueryResultObjectType")]
		[MFObjType(Required = false, AllowEmpty = true)]
		[JsonConfEditor(IsRequired = false, Label = "Object type of result", Hidden = true, ShowWhen = ".parent._children{.key == 'QueryResultType' && .value == 'ObjectName' }", HelpText = "Object type of results.")]
		public virtual MFIdentifier ResultObjectType { get; set; }

		/// <summary>
		/// FilterReferencePath limits the class picker to classes of the object type chosen in
		/// ResultObjectType.
		/// </summary>
		[DataMember(Order = 103, Name = "QueryResultObjectClass")]
		[MFClass(Required = false, AllowEmpty = true)]
		[MFSubstructureReference(Label = "Object class of result", Hidden = true, FilterReferencePath = ".parent._children{.key == 'QueryResultObjectType' }", ShowWhen = ".parent._children{.key == 'QueryResultType' && .value == 'ObjectName' }", HelpText = "Object class of results.")]
		[JsonConfEditor(IsRequired = false)]
		public virtual MFIdentifier ResultObjectClass { get; set; }
		#endregion

	}
}
