/*
 * Simple body parameter for raw bodies; it takes all its behaviour from the base class.
 */
namespace Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple
{
    public class RawHttpBodySimpleParameter : HttpBodySimpleParameter
    {
    }
}
