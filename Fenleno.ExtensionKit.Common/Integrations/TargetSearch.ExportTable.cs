// TargetSearch.GetDataTable(ExportData<T>, source or vault, timeout), the export table of Fenleno.ExtensionKit.Modules.Reporting
// ExtendedReportingModule and Fenleno.ExtensionKit.Modules.WordWriter FileAction: finds the export objects (TargetSearch.GetTargets
// from the source; with the vault alone only the target searches can run), sorts them by ExportData.Sort and builds the
// table with DataGenerator (one column per property, one row per object).
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.DataExport;
using Fenleno.ExtensionKit.Common.DataExport;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Integrations
{
    public static partial class TargetSearch
    {
        public static DataTableForExport GetDataTable<T>(ExportData<T> exportData, ObjVerEx source, int timeout = 0) where T : PropertyForExport
        {
            if (exportData == null || source?.Vault == null)
                return null;
            var objects = GetTargets(exportData.ObjectsForExport, source, timeout) ?? new List<ObjVerEx>();
            return GetDataTable(exportData, source.Vault, objects);
        }

        public static DataTableForExport GetDataTable<T>(ExportData<T> exportData, Vault vault, int timeout = 0) where T : PropertyForExport
        {
            if (exportData == null || vault == null)
                return null;
            var objects = exportData.ObjectsForExport?.Search?.Find(vault, timeout) ?? new HashSet<ObjVerEx>();
            return GetDataTable(exportData, vault, objects);
        }

        private static DataTableForExport GetDataTable<T>(ExportData<T> exportData, Vault vault, IEnumerable<ObjVerEx> objects) where T : PropertyForExport
        {
            if (exportData.Sort?.SortByProperty != null)
                objects = exportData.Sort.SortSearchResults(objects, vault);
            return new DataGenerator().GetData(vault, objects, exportData.PropertiesForExport);
        }
    }
}
