/*
 * Holds the settings for one mapped data-table row. These settings are the target property to
 * fill, the result type to produce, and the options for value-list and object lookups. Every value
 * is set once through the constructor, and all members except ItemFormat and Culture are read-only
 * afterwards.
 */
using System.Collections.Generic;
using Fenleno.ExcelIntegration.Core;
using Fenleno.ExcelIntegration.Core.Common;
using Fenleno.ExcelIntegration.Core.MFHelpers;
using Fenleno.ExcelIntegration.Core.MFilesStructure.FenleNo;
using Fenleno.ExcelIntegration.MFiles.Extensions;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Core;
using Fenleno.VAF.Helpers.Core.Attributes;

namespace Fenleno.ExcelIntegration.MFiles.Configuration
{
    /// <summary>
    ///  Stores all required parameters needed for the dynamic Value List lookup
    /// </summary>
        public class RowMapping
        {
            public DataTableRow DataTableRow { get; }
            public MFIdentifier TargetProperty { get; }
            /// <summary>
            /// Defaults to -1 when the caller passes no class.
            /// </summary>
            public int ClassID { get; }
            public bool CreateIfDoesNotExist { get; }
            /// <summary>
            /// Defaults to ";" when not supplied.
            /// </summary>
            public string ItemsSeparator { get; }
            /// <summary>
            /// ItemFormat and Culture are the only members with setters, so they can be changed
            /// after construction; both default to empty strings.
            /// </summary>
            public string ItemFormat { get; set; }
            public string Culture { get; set; }
            public MFilesPropertyType ResultType { get; }
            public ValueListLookupResultType VlResultType { get; }
            public ObjectLookupResultTypeExt OlResultType { get; }
            /// <summary>
            /// These three identifiers default to null, so readers of them must allow for a missing
            /// value.
            /// </summary>
            public MFIdentifier ResultObjectType { get; }
            public MFIdentifier ResultObjClass { get; }
            public MFIdentifier ResultObjProperty { get; }
            /// <summary>
            /// Defaults to 60 when not supplied.
            /// </summary>
            public int SearchTimeout { get; }

            /// <summary>
            /// Only the row, target property and result type are required; lookup result types fall
            /// back to ItemName and ObjectDisplayName. Values are stored exactly as given, with no
            /// checks.
            /// </summary>
            public RowMapping(DataTableRow dataTableRow, MFIdentifier targetProperty, MFilesPropertyType resultType, 
                int classId = -1, bool createIfDoesNotExist = false, string itemsSeparator = ";",
                string itemFormat = "", string culture = "", ValueListLookupResultType vlResultType = ValueListLookupResultType.ItemName, 
                ObjectLookupResultTypeExt olResultType = ObjectLookupResultTypeExt.ObjectDisplayName, MFIdentifier resultObjectType = null,
                MFIdentifier resultObjClass = null, MFIdentifier resultObjProperty = null, int searchTimeout = 60)
            {
                DataTableRow = dataTableRow;
                TargetProperty = targetProperty;
                ResultType = resultType;
                ClassID = classId;
                CreateIfDoesNotExist = createIfDoesNotExist;
                ItemsSeparator = itemsSeparator;
                ItemFormat = itemFormat;
                Culture = culture;
                VlResultType = vlResultType;
                OlResultType = olResultType;
                ResultObjectType = resultObjectType;
                ResultObjClass = resultObjClass;
                ResultObjProperty = resultObjProperty;
                SearchTimeout = searchTimeout;
            }
    }
}
