/*
 * Builds watermark overlays from watermark configs. Unlike signatures, it takes an ObjVer, so it
 * works on one specific version.
 */
using MFilesAPI;
using System.Collections.Generic;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Watermark
{
    public interface IWatermarkFactory<O> : IFactory<O>
        where O : Overlay
    {
        IEnumerable<O> CreateWatermarks(ObjVer obj, Vault vault, IEnumerable<WatermarkConfig> configs);
    }
}
