/*
 * Contract for one versioning step applied to an object version.
 */
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Modules.Versioning.Actions
{
    public interface IVersioningAction
    {
        VersioningActionResult Execute(ObjVerEx obj);
    }
}
