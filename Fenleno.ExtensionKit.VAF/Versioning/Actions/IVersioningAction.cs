/*
 * A versioning action runs against one object and reports its result.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.Versioning;

namespace Fenleno.ExtensionKit.VAF.Versioning.Actions
{
    public interface IVersioningAction
    {
        VersioningActionResult Execute(ObjVerEx obj);
    }
}
