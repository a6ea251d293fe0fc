/*
 * Turns an HTTP response body into string results, so one response can yield several values.
 */
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.Config.Http;

namespace Fenleno.ExtensionKit.VAF.Integrations.HttpIntegration.Transformations
{
    public interface IHttpResponseTransformation
    {
        IEnumerable<string> Transform(string response);
    }
}
