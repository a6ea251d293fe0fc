/*
 * Base for exporters that write a report stream to some destination and return a string describing
 * the result. Subclasses implement ExportFromStream, and Export wraps any failure in one exception
 * that keeps the original as its inner exception.
 */
using System;
using System.IO;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataExporters
{
    public abstract class DataExporter
    {
        public ObjVerEx Source { get; set; }
        public Vault Vault { get; set; }
        
        /// <summary>
        /// Both the object and its vault are required, so subclasses can rely on Vault being set
        /// whenever Source is.
        /// </summary>
        protected DataExporter(ObjVerEx source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            
            Source = source;
            var vault = source.Vault;
            if (vault == null)
            {
                throw new ArgumentNullException("source");
            }
            
            Vault = vault;
        }

        /// <summary>
        /// Source stays null here, and both subclasses then skip placeholder expansion against an
        /// object.
        /// </summary>
        protected DataExporter(Vault vault)
        {
            Vault = vault;
        }

        public string Export
        (
            Stream data,
            string extension
        )
        {
            try
            {
                return ExportFromStream(data, extension);
            }
            catch (Exception e)
            {
                throw new Exception("Error exporting data.", e);
            }
        }

        protected abstract string ExportFromStream
        (
            Stream data,
            string extension
        );
    }
}
