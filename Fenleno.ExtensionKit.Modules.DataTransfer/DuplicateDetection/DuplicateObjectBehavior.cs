/*
 * Lists how a duplicate object is handled; Skip, as 0, is the default.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.DuplicateDetection
{
    public enum DuplicateObjectBehavior
    {
        Skip = 0,
        Overwrite = 1,
        CreateNew = 2,
    }
}
