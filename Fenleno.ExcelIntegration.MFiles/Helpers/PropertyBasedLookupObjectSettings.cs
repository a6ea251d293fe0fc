/*
 * Carries the inputs for a property-based lookup; CreateTypedValue sets Values to one item per
 * search and finds matching objects by type, class and ResultObjProperty.
 */
using System.Collections.Generic;
using MFilesAPI;
using MFiles.VAF.Configuration;

namespace Fenleno.ExcelIntegration.MFiles.Helpers
{
    /// <summary>
    /// Inputs for a property-based lookup; ResultObjProperty is the property matched against each
    /// value.
    /// </summary>
    public class PropertyBasedLookupObjectSettings
    {
        public MFDataType DataType { get; set; }
        public IEnumerable<string> Values { get; set; }
        public bool IsArrayOfItems { get; set; }
        /// <summary>
        /// The internal IDs of the found objects are resolved against this type's ID in the final
        /// lookup.
        /// </summary>
        public MFIdentifier ResultObjectType { get; set; }
        public MFIdentifier ResultObjClass { get; set; }
        public MFIdentifier ResultObjProperty { get; set; }
        public bool CreateIfNotExist { get; set; }
        public int SearchTimeout { get; set; }
        public int OwnerItem { get; set; }
        public int ParentItem { get; set; }
        
    }
}
