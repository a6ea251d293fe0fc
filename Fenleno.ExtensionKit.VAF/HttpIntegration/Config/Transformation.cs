/*
 * How an HTTP response is transformed: not at all, by JsonPath or by XPath.
 */
namespace Fenleno.ExtensionKit.VAF.HttpIntegration.Config
{
    public enum Transformation
    {
        None,
        JsonPath,
        XPath
    }
}
