/*
 * Base for converters that turn a DataTableForExport into a stream: Convert calls the subclass's
 * ConvertData, and Dispose follows the standard pattern.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters
{
  public abstract class DataConverter : IDisposable
  {

    protected abstract Stream ConvertData(DataTableForExport data);
    public abstract string FileExtension { get; }
    public Stream Convert(DataTableForExport data)
    {
      try
      {
        return ConvertData(data);
      }
      catch (Exception ex)
      {
        // Failures surface as one generic exception, with the cause kept as InnerException.
        throw new Exception("Error converting data.", ex);
      }
    }
    protected virtual void Dispose(bool safeToDispose)
    { }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);

    }
  }
}
