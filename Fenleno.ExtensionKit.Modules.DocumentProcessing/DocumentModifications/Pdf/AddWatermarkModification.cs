/*
 * Adds watermark overlays to a local PDF and overwrites it. The factory builds the overlays from
 * the watermark configuration for the whole object version, not only its ID. It then writes them
 * into the file and later disposes of them in a finally block. Missing inputs give null, and
 * failures are rethrown with the file and version attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using NLog;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Watermark;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Pdf
{
    public class AddWatermarkModification<D, P, O> : BasePdfModification
        where D : class
        where P : class
        where O : PdfOverlay
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        public IEnumerable<WatermarkConfig> WatermarkConfig { get; set; }
        private readonly PdfWatermarkFactory<D, P, O> _watermarkFactory;

        public AddWatermarkModification(PdfWatermarkFactory<D, P, O> factory, IEnumerable<WatermarkConfig> watermarkConfig, Configuration config) : base(config)
        {
            WatermarkConfig = watermarkConfig;
            _watermarkFactory = factory;
        }

        protected override string Modify(
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            string file,
            out ObjectFile[] createdFiles)
        {
            // The out value is set before any return; an empty array means no extra files were
            // produced.
            createdFiles = new ObjectFile[0];
            if (obj == null || vault == null || objFile == null || string.IsNullOrWhiteSpace(file))
                return null;

            List<O> watermarks = null;
            try
            {
                // Receives the full ObjVer, so watermark content can depend on the specific
                // version.
                watermarks = _watermarkFactory.CreateWatermarks(obj, vault, WatermarkConfig)?.ToList();

                // A null result is replaced with an empty list before the write.
                if (watermarks == null)
                    watermarks = new List<O>();

                // Input and output paths are the same, so the file is replaced in place.
                _watermarkFactory.CreateFile(file, file, watermarks);
                _log.Trace("Added watermark to file {Filename} on object {Obj}, version {ObjVer}.", file, obj.TryGetObjIDString(), obj.TryGetObjVerString());
            }
            catch (Exception e)
            {
                throw new Exception($"Error adding watermark to file {file} on object {obj.TryGetObjVerString()}.", e);
            }
            finally
            {
                // Runs on both success and failure, after the write has finished.
                _watermarkFactory.Dispose(watermarks);
            }

            return file;
        }
    }
}
