/*
 * Returns the whole response unchanged as a one-element sequence, so callers can skip extraction
 * through the same interface.
 */
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Transformations
{
    public class PassThroughTransformation: IHttpResponseTransformation
    {
            public IEnumerable<string> Transform(string response)
            {
                return new string[] { response };// Return the response directly.
            }
    }
}
