using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Variables
{
	/// <summary>
	/// An XML HTTP body variable.
	/// </summary>
	[DataContract]
	public class XmlHttpBodyVariable: HttpBodyVariable<XmlHttpBodyVariable, XmlHttpBodySimpleParameter, XmlHttpBodyArrayParameter>
	{

	}
}
