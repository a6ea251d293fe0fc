/*
 * Mutable per-property configuration for turning cell items into a TypedValue. The lookup helpers
 * read VlResultType or OlResultType to choose a strategy, and they may overwrite
 * ResultObjectType.ID in place. This means one instance carries the changed ID into later calls.
 */
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExcelIntegration.Core.Common;
using Fenleno.ExcelIntegration.Core;
using Fenleno.VAF.Helpers.Constants;
using MFiles.VAF.Core;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using NLog;
using Fenleno.ExcelIntegration.MFiles.Exceptions;

namespace Fenleno.ExcelIntegration.MFiles.Helpers
{
    public class TypedValueObject
    {
        public IEnumerable<string> Items { get; set; }
        public bool IsArrayOfItems { get; set; } = false;
        public string ItemFormat { get; set; }
        public string Culture { get; set; }
        public MFilesPropertyType ResultType { get; set; }
        public ValueListLookupResultType VlResultType { get; set; }
        public ObjectLookupResultTypeExt OlResultType { get; set; }
        public MFIdentifier ResultObjectType { get; set; }
        public MFIdentifier ResultObjClass { get; set; }
        public MFIdentifier ResultObjProperty { get; set; }
        public bool CreateIfNotExist { get; set; }
        public int SearchTimeout { get; set; }
        public string ItemsSeparator { get; set; }
        public int OwnerItem { get; set; }
        public int ParentItem { get; set; }
        /// <summary>
        /// Read by the ID-based and property-based paths only; the name-based lookups ignore it.
        /// </summary>
        public bool ThrowIfAnyItemNotFound { get; set; }
    }
}
