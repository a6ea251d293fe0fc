using MFilesAPI;
using MFiles.VAF.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Watermark
{
    /// <summary>
    /// A base class for creating watermarks.
    /// </summary>
    /// <typeparam name="O">A type of the overlay which is used in a given
    /// implementation.</typeparam>
    public abstract class WatermarkFactory<O> : IWatermarkFactory<O> where O : Overlay
    {
        /// <summary>
        /// Logger which we use for logging.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Creates watermarks based on a given object.
        /// </summary>
        /// <param name="obj">A object for which we create a watermark.</param>
        /// <param name="vault">A current vault connection.</param>
        /// <param name="configs">Configurations of the watermarks.</param>
        /// <returns>A collection of watermarks or <see cref="null" /> if no
        /// watermarks were generated.</returns>
        public IEnumerable<O> CreateWatermarks(ObjVer obj, Vault vault, IEnumerable<WatermarkConfig> configs)
        {
            // One ObjVerEx serves every config, so all placeholders are expanded against the same
            // object version.
            var objVerEx = new ObjVerEx(vault, obj);
            var overlays = new List<O>();

            // A null config list gives an empty overlay list, not null.
            foreach (var watermarkConfig in configs ?? new WatermarkConfig[0])
            {
                // Each config is tried on its own, so a bad config is logged and skipped while the
                // rest still produce watermarks.
                try
                {
                    // A null config text is expanded as an empty string, so the expansion never
                    // receives null.
                    var text = objVerEx?.ExpandPlaceholderText(watermarkConfig.Text ?? string.Empty);

                    // A null expansion result becomes an empty string, so CreateWatermark always
                    // receives a non-null text.
                    if (text == null)
                        text = string.Empty;

                    overlays.Add(CreateWatermark(watermarkConfig.OnPages, text, watermarkConfig.ColorRGBA, watermarkConfig.Size));
                }
                catch (Exception e)
                {
                    log.Warn(e, "Failed creating watermark for object {ObjVerEx}.", objVerEx);
                }
            }

            // The result always holds one overlay per config that did not throw; it may be empty
            // but is never null.
            return overlays;
        }

        /// <summary>
        /// Creates a watermark.
        /// </summary>
        /// <param name="pageFilter">A page filter which filters pages into
        /// which the watermark will be inserted.</param>
        /// <param name="text">Text that is will be used to generate watermark</param>
        /// <param name="color">Color in which the watermark will be created.</param>
        /// <param name="size">Size of the watermark.</param>
        /// <returns>A watermark.</returns>
        public abstract O CreateWatermark(PageFilter pageFilter, string text, Color color, float size);

        /// <summary>
        /// Creates a file at a given path based on a given source file with
        /// inserted overlays on it.
        /// </summary>
        /// <param name="sourceFile">A path to a source file.</param>
        /// <param name="destFile">A path to a destination file.</param>
        /// <param name="overlays">Overlays that are inserted in a source file.</param>
        public abstract void CreateFile(string sourceFile, string destFile, IEnumerable<O> overlays);

        /// <summary>
        /// Disposes all overlays in a given collection.
        /// </summary>
        /// <param name="overlays">A collection of overlays which do not
        /// implement <seealso cref="IDisposable" /> interface and parsed
        /// to <seealso cref="Overlay" /></param>
        public void Dispose(IEnumerable<O> overlays)
        {
            // A null collection is ignored so callers can pass a result without checking it.
            if (overlays == null)
                return;

            // Null entries and entries that are not Overlay are skipped without error.
            foreach (var overlay in overlays)
                (overlay as Overlay)?.Dispose();
        }
    }
}
