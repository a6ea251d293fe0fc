/*
 * Raw body form of the array body parameter. It adds nothing to the generic base and keeps the
 * quoted placeholder.
 */
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;

namespace Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array
{
    [DataContract]
    public class RawHttpBodyArrayParameter :
        HttpBodyArrayParameter<RawHttpBodyVariable, RawHttpBodySimpleParameter, RawHttpBodyArrayParameter>
    {
    }
}
