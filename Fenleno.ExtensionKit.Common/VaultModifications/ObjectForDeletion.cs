/*
 * Names an object to delete by its object ID string.
 */
namespace Fenleno.ExtensionKit.Common.VaultModifications
{
    public class ObjectForDeletion
    {
        public string ObjIdString {get; set;}

        public ObjectForDeletion(string objIdString)
        {
            ObjIdString = objIdString;
        }
    }
}
