/*
 * Contract for turning a raw HTTP response string into another string.
 */
namespace Fenleno.ExtensionKit.VAF.HttpIntegration.Transformations
{
    public interface IHttpResponseTransformation
    {
        string Transform(string response);
    }
}
