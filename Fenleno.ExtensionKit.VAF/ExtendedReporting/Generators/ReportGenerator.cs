namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.Generators
{
    using System.IO;

    using MFiles.VAF.Common;
    using MFilesAPI;

    using Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters;
    using Fenleno.ExtensionKit.VAF.ExtendedReporting.DataExporters;
    using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting;

    /// <summary>
    /// The report generator.
    /// </summary>
    public class ReportGenerator: System.IDisposable
    {
        private readonly DataConverter converter;
        private readonly DataExporter exporter;

        /// <summary>
        /// Gets the data converter.
        /// </summary>
        public DataConverter Converter => converter;

        /// <summary>
        /// Gets the data exporter.
        /// </summary>
        public DataExporter Exporter => exporter;
        
        /// <summary>
        /// Create instance of <see cref="ReportGenerator"/> class.
        /// </summary>
        /// <param name="converter">Data converter.</param>
        /// <param name="exporter">Data exporter.</param>
        public ReportGenerator(DataConverter converter, DataExporter exporter)
        {
            // Null arguments are rejected here, so Converter and Exporter are never null after
            // construction.
            this.converter = converter ?? throw new System.ArgumentNullException(nameof(converter));
            this.exporter = exporter ?? throw new System.ArgumentNullException(nameof(exporter));
        }

        /// <summary>
        /// Execute report generation.
        /// </summary>
        /// <param name="vault">Vault.</param>
        /// <param name="objects">Object under report.</param>
        /// <param name="properties">Properties for report.</param>
        /// <returns>Filename.</returns>
        public string Execute(Vault vault, System.Collections.Generic.IEnumerable<ObjVerEx> objects, System.Collections.Generic.IEnumerable<PropertyForExport> properties)
        {
            var dataGenerator = new DataTableGenerator();
            DataTableForExport data = dataGenerator.GetData(vault, objects, properties);

            // The stream is disposed as soon as Export returns, so the exporter must finish
            // reading it before returning. The null checks never trigger here, because the
            // constructor rejects null.
            using (Stream mem = Converter?.Convert(data))
            {
                return Exporter?.Export(mem, Converter?.FileExtension);
            }
        }

        /// <summary>
        /// The disposing.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // When disposing is false, the converter is left alone and nothing is released.
            if (!disposing)
            {
                return;
            }

            // Only the converter is disposed; the exporter is not.
            this.Converter?.Dispose();
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
