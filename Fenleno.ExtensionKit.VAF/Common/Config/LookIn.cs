/*
 * Whether to look at the latest object version only or at every version.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public enum LookIn
    {
        LatestObjVersion,
        AllObjVersions
    }
}
