/*
 * Holds the column mappings handed to the constructor and exposes them read-only; the sequence is
 * stored as given, without validation.
 */
using System.Collections.Generic;

namespace Fenleno.ExcelIntegration.MFiles.Configuration
{
    public class Excel2MFilesWriterConfiguration
    {
        public IEnumerable<ColumnMapping> Mappings { get; }

        public Excel2MFilesWriterConfiguration(IEnumerable<ColumnMapping> mappings) => Mappings = mappings;
    }
}
