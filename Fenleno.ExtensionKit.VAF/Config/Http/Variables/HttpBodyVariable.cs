using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Variables
{
	/// <summary>
	/// A HTTP body variable.
	/// </summary>
	[DataContract]
	[JsonConfEditor(NameMember = "Label")]
	public abstract class HttpBodyVariable<T, S, A>
		where T: HttpBodyVariable<T, S, A>
		where S: HttpBodySimpleParameter
		where A: HttpBodyArrayParameter<T, S, A>
	{
		/// <summary>
		/// User friendly label which will be shown on HTTP integration rule.
		/// </summary>
		[DataMember(Order = 0, Name = "Label")]
		[JsonConfEditor(Label = "Label", HelpText = "User friendly label.")]
		public string Label { get; set; }

		/// <summary>
		/// Variable cardinality type.
		/// </summary>
		[DataMember(Order = 1, Name = "Cardinality")]
		[JsonConfEditor(DefaultValue = VariableCardinality.Single)]
		public virtual VariableCardinality Cardinality { get; set; }

		/// <summary>
		/// Value of single variable.
		/// </summary>
		[DataMember(Order = 2, Name = "SingleValue")]
		[JsonConfEditor(Label = "Value", HelpText = "Value.", Hidden = false, HideWhen = ".parent { ._children{ .key == 'Cardinality' && .value == 'Array' } }")]
		public S SingleValue { get; set; }

		/// <summary>
		/// Value of array variable.
		/// </summary>
		[DataMember(Order = 2, Name = "ArrayValue")]
		[JsonConfEditor(Label = "Array", HelpText = "Array.", Hidden = true, ShowWhen = ".parent { ._children{ .key == 'Cardinality' && .value == 'Array' } }")]
		public virtual A ArrayValue { get; set; }
	}
}
