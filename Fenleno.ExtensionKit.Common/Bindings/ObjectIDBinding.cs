/*
 * Holds an object type ID and an object ID as two settable integers.
 */
namespace Fenleno.ExtensionKit.Common.Bindings
{
    public class ObjectIDBinding
    {
        public int ObjTypeID { get; set; }
        public int ObjID { get; set; }
    }
}
