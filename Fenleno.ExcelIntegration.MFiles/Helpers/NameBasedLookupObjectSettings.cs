/*
 * Settings passed to name-based lookups: the values to resolve, the target object type and class
 * as numeric IDs, a create flag, a search timeout, and owner and parent item IDs.
 */
using System.Collections.Generic;
using MFilesAPI;

namespace Fenleno.ExcelIntegration.MFiles.Helpers
{
    public class NameBasedLookupObjectSettings
    {
        public MFDataType DataType { get; set; }
        public IEnumerable<string> Values { get; set; }
        public int ResultObjectTypeID { get; set; }
        public int ResultObjClassID { get; set; }
        public bool CreateIfNotExist { get; set; }
        public int SearchTimeout { get; set; }
        public int OwnerItem { get; set; }
        public int ParentItem { get; set; }
    }
}
