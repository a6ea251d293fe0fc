/*
 * Declares a queue button action output binding that adds nothing beyond OutputBinding.
 */
using Fenleno.ExtensionKit.Common.Bindings;

namespace Fenleno.ExtensionKit.VAF.Bindings
{
    public class QueueButtonActionOutputBinding : OutputBinding { }
}
