namespace Fenleno.ExtensionKit.Common.Config.Http
{
    /// <summary>
    /// JsonPath and XPath read the filename from the response body.
    /// </summary>
    public enum FilenameType
    {
        // taken from json/xml deserialization
        JsonPath = 0,
        XPath = 1,

        // dynamic customization on rule-level using standard syntax
        Dynamic = 2,

        // simple plaintext static filename
        Static = 3
    }
}
