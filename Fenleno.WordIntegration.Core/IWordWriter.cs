using System.Collections.Generic;

namespace Fenleno.WordIntegration.Core
{
    /// <summary>
    /// Sends a WordData grid onward. T is the type of item reported back as written.
    /// </summary>
    public interface IWordWriter<out T>
    {
        /// <summary>
        /// Write WordData out
        /// </summary>
        /// <param name="data">WordData table to write out</param>
        /// <returns>All table data that was successfully written</returns>
        IEnumerable<T> WriteData(WordData data);
    }
}
