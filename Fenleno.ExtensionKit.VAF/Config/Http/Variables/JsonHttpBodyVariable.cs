using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Variables
{
	/// <summary>
	/// A JSON HTTP body variable.
	/// </summary>
	[DataContract]
	public class JsonHttpBodyVariable: HttpBodyVariable<JsonHttpBodyVariable, JsonHttpBodySimpleParameter, Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array.JsonHttpBodyArrayParameter>
	{

	}
}
