/*
 * Writes destFile from sourceFile with the given overlays applied. Dispose takes the same
 * overlays, so a factory can clean up what it created for them.
 */
using MFilesAPI;
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories
{
    public interface IFactory<O>
        where O : Overlay
    {
        void CreateFile(string sourceFile, string destFile, IEnumerable<O> overlays);

        void Dispose(IEnumerable<O> overlays);
    }
}
