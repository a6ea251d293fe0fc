namespace Fenleno.ExtensionKit.Common.Config.Http
{
    /// <summary>
    /// None passes the response through unchanged.
    /// </summary>
    public enum Transformation
    {
        // do not perform transformation, use as-is.
        None = 0,

        // a json path query using synthax qualifier.
        JsonPath = 1,

        // a xml path query using synthax qualifier.
        XPath = 2
    }
}
