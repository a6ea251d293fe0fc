/*
 * Declares the raw-body simple parameter, adding nothing to its base.
 */
using MFiles.VAF.Configuration.JsonAdaptor;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple
{
    public class RawHttpBodySimpleParameter : HttpBodySimpleParameter
    {
    }
}
