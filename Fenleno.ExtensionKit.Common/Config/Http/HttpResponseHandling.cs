using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Http
{
    /// <summary>
    /// OnSuccess only counts status code 200 as success.
    /// </summary>
    public enum HttpResponseHandling
    {
        /// <summary>
        /// Always process response.
        /// </summary>
        Always = 0,
        /// <summary>
        /// Process response on 200 status code only.
        /// </summary>
        OnSuccess = 1,
        /// <summary>
        /// Process response on error status code only.
        /// </summary>
        OnError = 2
    }
}
