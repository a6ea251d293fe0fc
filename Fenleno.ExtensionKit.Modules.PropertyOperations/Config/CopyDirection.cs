/*
 * Enumerates which way the lookup reference runs between source and target objects.
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Config
{
    [DataContract]
    public enum CopyDirection
    {
        Direct,
        Indirect
    }
}
