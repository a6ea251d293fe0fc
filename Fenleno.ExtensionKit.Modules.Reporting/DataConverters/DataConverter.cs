/*
 * Gives every report converter a common base: the public Convert overloads forward to the abstract
 * ConvertData overloads that subclasses implement, and any exception from them is rethrown wrapped
 * with the message "Error converting data." and the original as inner exception. Disposal follows
 * the standard pattern, with Dispose calling the overridable Dispose(true).
 */
using System;
using System.IO;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Modules.Reporting.Exceptions;
namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters
{
  public abstract class DataConverter : IDisposable
  {
    protected abstract Stream ConvertData(DataTableForExport data);
    protected abstract Stream ConvertData(ObjVerEx source, ObjVerEx vaultSearch, System.Collections.Generic.HashSet<ObjVerEx> parentObjects, int searchTimeout);
    public abstract string FileExtension { get; }
    public Stream Convert(DataTableForExport data)
    {
      try
      {
        return this.ConvertData(data);
      }
      catch (Exception ex)
      {
        throw new DataConverterException("Error converting data.", ex);
      }
    }
    public Stream Convert(ObjVerEx source, ObjVerEx vaultSearch, System.Collections.Generic.HashSet<ObjVerEx> parentObjects, int searchTimeout)
    {
      try
      {
        return this.ConvertData(source, vaultSearch, parentObjects, searchTimeout);
      }
      catch (Exception ex)
      {
        throw new Exception("Error converting data.", ex);
      }
    }
    /// <summary>
    /// Does nothing here; subclasses override it to release their own resources.
    /// </summary>
    protected virtual void Dispose(bool safeToDispose) { }
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
