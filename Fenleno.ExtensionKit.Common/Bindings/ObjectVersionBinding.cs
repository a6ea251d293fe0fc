/*
 * Adds an integer version ID to the inherited type and object IDs.
 */
namespace Fenleno.ExtensionKit.Common.Bindings
{
    public class ObjectVersionBinding : ObjectIDBinding
    {
        public int ObjVerID { get; set; }

    }
}
