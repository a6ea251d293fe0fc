using System.Collections.Generic;

namespace Fenleno.WordIntegration.Core.WordWriter
{
    /// <summary>
    /// Writes an input (Word data, a configuration with its Word file, ...) and returns what was written.
    /// </summary>
    public interface IWordWriter<in TInput, out TOutput>
    {
        IEnumerable<TOutput> WriteData(TInput data);
    }
}
