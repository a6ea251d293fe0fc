/*
 * Turns watermark configs into overlays for one object version and later disposes them. Subclasses
 * supply the library-specific overlay construction and file writing, and CreateWatermarks calls
 * CreateWatermark once for each config.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Drawing;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Watermark
{
    public abstract class WatermarkFactory<O> : IWatermarkFactory<O>, IFactory<O>
        where O : Overlay
    {
        public abstract void CreateFile(string sourceFile, string destFile, IEnumerable<O> overlays);

        public abstract O CreateWatermark(PageFilter pageFilter, string text, Color color, float size);

        public IEnumerable<O> CreateWatermarks(ObjVer obj, Vault vault, IEnumerable<WatermarkConfig> configs)
        {
            ObjVerEx objVer = new ObjVerEx(vault, obj);

            List<O> watermarks = new List<O>();
            // A null config list gives an empty result instead of an exception.
            foreach (var config in configs ?? new WatermarkConfig[0])
            {
                // Any config whose text expansion or overlay construction throws is left out, so
                // the result can be shorter than the config list.
                try
                {
                    // Placeholders in the config text are expanded against the object version, and
                    // null text becomes empty before expansion.
                    var text = objVer?.ExpandPlaceholderText(config.Text ?? string.Empty, true, false) ?? string.Empty;
                    watermarks.Add(CreateWatermark(config.OnPages, text, config.ColorRGBA, config.Size));
                }
                catch (Exception)
                {
                }
            }

            return watermarks;
        }

        public void Dispose(IEnumerable<O> overlays)
        {
            if (overlays == null)
                return;

            foreach (Overlay overlay in overlays)
            {
                // Null entries are skipped, so a partly filled list can still be disposed.
                if (overlay == null)
                    continue;
                overlay.Dispose();
            }
        }
    }
}
