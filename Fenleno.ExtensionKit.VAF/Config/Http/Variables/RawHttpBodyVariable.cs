using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Variables
{
	/// <summary>
	/// A raw HTTP body variable.
	/// </summary>
	[DataContract]
	public class RawHttpBodyVariable: HttpBodyVariable<RawHttpBodyVariable, RawHttpBodySimpleParameter, RawHttpBodyArrayParameter>
	{
		/// <summary>
		/// Variable cardinality type.
		/// </summary>
		[IgnoreDataMember]
		public override VariableCardinality Cardinality { get; set; }

		/// <summary>
		/// Value of array variable.
		/// </summary>
		[IgnoreDataMember]
		public override RawHttpBodyArrayParameter ArrayValue { get; set; }
	}
}
