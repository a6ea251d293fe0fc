/*
 * Adds watermarks to a Word document. The injected WordWatermarkFactory builds overlay objects of
 * type O from the object version, the vault and the configured watermark settings. It then writes
 * the input stream together with those overlays into a new memory stream, which is rewound and
 * returned. Any failure inside the try is wrapped in a WatermarkException, and the factory is
 * asked to dispose the overlays whether or not the write succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Exceptions;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Watermark;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Common;
using Fenleno.VAF.Helpers.Extensions;
using Variables = Fenleno.ExtensionKit.Modules.DocumentProcessing.Constants.Variables;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Word;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentModifications.Docx
{
    public class AddWatermarkModification<O> : BaseDocxModification where O : WordOverlay
    {
        /// <summary>
        /// Settings handed to the factory on each Modify call; replacing them affects only later
        /// calls.
        /// </summary>
        public IEnumerable<WatermarkConfig> WatermarkConfig { get; set; }

        private readonly WordWatermarkFactory<O> _factory;

        public AddWatermarkModification(WordWatermarkFactory<O> factory, IEnumerable<WatermarkConfig> watermarkConfig, Configuration config) 
            : base(config)
        {
            WatermarkConfig = watermarkConfig;

            _factory = factory;
        }

        protected override Stream Modify(
            Vault vault, 
            ObjVer obj, 
            ObjectFile objFile, 
            Stream file, 
            out ObjectFile[] createdObjectFiles,
            ModifiedDocumentInfo docInfo)
        {
            // Watermarking adds no files to the object, so the out array is set empty before any
            // early return.
            createdObjectFiles = new ObjectFile[0];
            // Missing input yields null rather than an exception; this check sits before the try,
            // so it is never wrapped.
            if(obj == null || vault == null || objFile == null || file == null)
            {
                return null;
            }

            // Declared outside the try so the finally block can pass whatever was created,
            // possibly still null, to the factory for disposal.
            List<O> watermarks = null;
            var stream = new MemoryStream();

            try
            {
                // A null result from the factory becomes an empty list, so CreateFile receives a
                // list even when no watermark applies.
                watermarks = _factory.CreateWatermarks(obj, vault, WatermarkConfig)?.ToList() ?? new List<O>();
                _factory.CreateFile(file, stream, watermarks, docInfo);

                // Rewound so the caller reads the written output from its start.
                stream.Position = 0;

                Log.Debug("Added watermark to file {Filename} on object {Obj}, version {ObjVer}.",
                    docInfo.Filename, obj.TryGetObjIDString(), obj.TryGetObjVerString());
                return stream;
            }
            catch(Exception e)
            {
                throw new WatermarkException($"Error adding watermark to file {docInfo.Filename} on object {obj.TryGetObjVerString()}.", e);
            }
            finally
            {
                _factory.Dispose(watermarks);
            }
        }
    }
}
