/*
 * Binds the generic array parameter to the raw-body variable and simple parameter types, and keeps
 * the quoted placeholder.
 */
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.VAF.Config.Http.Variables;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array
{
    [DataContract]
    public class RawHttpBodyArrayParameter : HttpBodyArrayParameter<RawHttpBodyVariable, RawHttpBodySimpleParameter, RawHttpBodyArrayParameter>
    {
    }
}
