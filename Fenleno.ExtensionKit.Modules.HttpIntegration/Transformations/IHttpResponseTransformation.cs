/*
 * Declares one operation that maps a raw HTTP response string to a sequence of string results.
 */
using System.Collections.Generic;

using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Integrations.TimedEvents;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Transformations
{
    public interface IHttpResponseTransformation
    {
        IEnumerable<string> Transform(string response);
    }
}
