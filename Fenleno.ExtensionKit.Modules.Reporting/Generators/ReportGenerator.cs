/*
 * Builds a report from vault objects: it turns them into a data table, has the converter turn that
 * table into a stream, then passes the stream and the converter's file extension to the exporter
 * and returns the exporter's result.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Modules.Reporting.Config;
using Fenleno.ExtensionKit.Modules.Reporting.DataConverters;
using Fenleno.ExtensionKit.Modules.Reporting.DataExporters;

namespace Fenleno.ExtensionKit.Modules.Reporting.Generators
{
    public class ReportGenerator : IDisposable
    {
        public DataConverter Converter { get; }
        public DataExporter Exporter { get; }

        /// <summary>
        /// Both parts are required, and a null argument throws, so both properties are always set
        /// afterwards.
        /// </summary>
        public ReportGenerator(DataConverter converter, DataExporter exporter)
        {
            Converter = converter ?? throw new ArgumentNullException(nameof(converter));
            Exporter = exporter ?? throw new ArgumentNullException(nameof(exporter));
        }

        public string Execute(Vault vault, IEnumerable<ObjVerEx> objects, IEnumerable<PropertyForExport> properties)
        {
            var data = new DataTableGenerator().GetData(vault, objects, properties);
            // The stream is disposed when Execute returns, so Export must finish reading it before
            // then.
            using var stream = Converter?.Convert(data);
            return Exporter?.Export(stream, Converter?.FileExtension);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the converter is disposed here; the exporter is not.
                Converter?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
