/*
 * Copy direction, direct or indirect, marked as a data contract.
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.CopyProperties.Config
{
	[DataContract]
    public enum CopyDirection
    {
        Direct,
        Indirect        
    }
}
