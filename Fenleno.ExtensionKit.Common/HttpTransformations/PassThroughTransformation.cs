/*
 * Returns the response unchanged as a single-element sequence, so nothing is extracted.
 */
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.HttpTransformations
{
    public class PassThroughTransformation : IHttpResponseTransformation
    {
        public IEnumerable<string> Transform(string response)
        {
            return [response];
        }
    }
}
