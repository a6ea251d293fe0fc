/*
 * Holds the mappings that drive writing Word data out; the constructor keeps the given sequence
 * reference, so a lazy sequence re-evaluates per enumeration.
 */
using System.Collections.Generic;

namespace Fenleno.WordIntegration.MFiles.Configuration
{
    public class Word2MFilesWriterConfiguration
    {
        public IEnumerable<IDataMapping> Mappings { get; }

        public Word2MFilesWriterConfiguration(IEnumerable<IDataMapping> mappings)
        {
            Mappings = mappings;
        }
    }
}
