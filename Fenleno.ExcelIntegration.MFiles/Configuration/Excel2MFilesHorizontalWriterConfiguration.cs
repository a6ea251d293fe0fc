/*
 * Holds the row mappings for horizontal writing into M-Files, stored as passed to the constructor
 * without copying or checks.
 */
using System.Collections.Generic;
using MFilesAPI;

namespace Fenleno.ExcelIntegration.MFiles.Configuration
{
    public class Excel2MFilesHorizontalWriterConfiguration
    {
        public IEnumerable<RowMapping> Mappings { get; }

        public Excel2MFilesHorizontalWriterConfiguration(IEnumerable<RowMapping> mappings) => Mappings = mappings;
    }
}
