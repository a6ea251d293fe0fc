/*
 * Stamps watermark overlays onto a PDF as one PDF modification step. The factory creates overlays
 * from the full object version, the vault and the watermark rules, and draws them into the file
 * using one path as both source and target. It then takes them back for disposal in the finally
 * block, whether drawing succeeded or threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentOverlays.Base;
using Fenleno.ExtensionKit.VAF.Config.DocumentApproval;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Factories.Watermark;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;
using static Serilog.Log;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.DocumentModifications.Pdf
{
    /// <summary>
    ///     Add watermark modification.
    /// </summary>
    public class AddWatermarkModification<D, P, O> : BasePdfModification where D: class where P: class where O : PdfOverlay
    {
        #region fields

        /// <summary>
        /// Unlike the signature factory, this one receives the whole ObjVer rather than only its
        /// ObjID when creating overlays.
        /// </summary>
        private readonly PdfWatermarkFactory<D, P, O> _watermarkFactory;

        #endregion fields

        #region properties

        /// <summary>
        ///     Watermark configuration.
        /// </summary>
        public IEnumerable<WatermarkConfig> WatermarkConfig { get; set; }

        #endregion properties

        #region constructors

        /// <summary>
        ///     Initialises an instance of class AddWatermarkModification.
        /// </summary>
        public AddWatermarkModification(
            PdfWatermarkFactory<D, P, O> factory,
            IEnumerable<WatermarkConfig> watermarkConfig,
            Configuration config) : base(config)
        {
            WatermarkConfig = watermarkConfig;

            _watermarkFactory = factory;
        }

        #endregion constructors

        #region methods

        /// <inheritdoc />
        protected override string Modify(
            Vault vault,
            ObjVer obj,
            ObjectFile objFile,
            string file)
        {
            // Kept outside the try so the finally block sees it; it stays null if CreateWatermarks
            // throws.
            List<O> watermarks = null;
            try
            {
                // A null result from the factory becomes an empty list, so CreateFile is never
                // handed null.
                watermarks = _watermarkFactory.CreateWatermarks(obj, vault, WatermarkConfig)?.ToList() ?? new List<O>();

                _watermarkFactory.CreateFile(file, file, watermarks);
                Verbose("Added watermark to file {Filename} on object {Obj}.",
                file,
                obj?.UniqueObjectID());

                // The path is unchanged, so the next step reads the watermarked file from the same
                // location.
                return file;
            }
            catch (Exception exception)
            {
                // Any failure is rethrown with the file path and the object ID, keeping the cause
                // as the inner exception.
                throw new Exception("Error adding watermark to file " + file + " on object " + obj.UniqueObjectID() +
                                    ".", exception);
            }
            finally
            {
                _watermarkFactory.Dispose(watermarks);
            }
        }

        #endregion methods
    }
}
