/*
 * Contracts for writers: IExcelWriter turns a DataTable into results of T, and TryWriteData
 * returns failures through an out list of exceptions. IExcelContentWriter copies content from a
 * source stream to a target stream according to CopyContentObjectConfig entries, and IMFilesWriter
 * works from CellObjectConfig entries. T is covariant, so a writer of a derived type can be used
 * where a base-type writer is expected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
namespace Fenleno.ExcelIntegration.Core
{
    public interface IExcelWriter<out T>
    {
        IEnumerable<T> WriteData(DataTable data, string dbSchema = null);
        IEnumerable<T> TryWriteData(DataTable data, out IEnumerable<Exception> errors, string dbSchema = null);
    }

    public interface IExcelContentWriter<out T>
    {
        T WriteData(
            Stream sourceFile, Stream targetFile,
            string sourceFilename, string targetFilename,
            List<CopyContentObjectConfig> copyContentConfigs);
    }
    public interface IMFilesWriter<out T>
    {
        T WriteData(Stream file, string filename, List<CellObjectConfig> cellConfigs);
    }
}
