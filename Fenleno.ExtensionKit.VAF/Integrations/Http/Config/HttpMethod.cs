namespace Fenleno.ExtensionKit.VAF.Integrations.Http.Config
{
    /// <summary>
    /// Http methods definition.
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// Only these four verbs can be configured. GET is the default.
        /// </summary>
        GET,
        POST,
        PUT,
        DELETE,
    }
}
