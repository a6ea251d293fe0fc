using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.HttpTransformations
{
    /// <summary>
    /// One response may be split into several results.
    /// </summary>
    public interface IHttpResponseTransformation
    {
        /// <summary>
        /// Returns 1 or more transformed responses.
        /// </summary>
        IEnumerable<string> Transform(string response);
    }
}
