/*
 * Maps the values of one column of the Word data table onto a target property. The column and row
 * passed first to the constructor select the cells. The remaining parameters and their defaults
 * match the source-name mapping, and only ItemFormat and Culture can be changed after
 * construction.
 */
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using Fenleno.WordIntegration.Core.Common;
using Fenleno.WordIntegration.Core;

namespace Fenleno.WordIntegration.MFiles.Configuration
{
    public class TableMapping : IDataMapping
    {
        /// <summary>
        /// Passed to GetValuesOfColumn as given; this class does no conversion between one-based
        /// and zero-based indexing for either column or row.
        /// </summary>
        public int DataTableColumn { get; }

        public int DataTableRow { get; }

        public MFIdentifier TargetProperty { get; }

        public int ClassId { get; }

        public bool CreateIfDoesNotExist { get; }

        public string ItemsSeparator { get; }

        public bool SimpleConfiguration { get; }

        public string ItemFormat { get; set; }
        public string Culture { get; set; }

        public WordValueType ResultType { get; }

        public ValueListLookupResultType VlResultType { get; }
        public ObjectLookupResultTypeExt OlResultType { get; }

        public MFIdentifier ResultObjectType { get; }
        public MFIdentifier ResultObjClass { get; }
        public MFIdentifier ResultObjProperty { get; }

        public int SearchTimeout { get; }

        /// <summary>
        /// Parameter order is column, then row, while GetValues hands row before column to
        /// GetValuesOfColumn, so keep the two orders apart when editing either side.
        /// </summary>
        public TableMapping(int dataTableColumn, int dataTableRow, MFIdentifier targetProperty, WordValueType resultType,
            int classId = -1, bool createIfDoesNotExist = false, string itemsSeparator = ";",
            bool simpleConfiguration = true, string itemFormat = "", string culture = "",
            ValueListLookupResultType vlResultType = ValueListLookupResultType.Title, ObjectLookupResultTypeExt olResultType = ObjectLookupResultTypeExt.Title,
            MFIdentifier resultObjectType = null, MFIdentifier resultObjClass = null,
            MFIdentifier resultObjProperty = null, int searchTimeout = 60)
        {
            DataTableColumn = dataTableColumn;
            DataTableRow = dataTableRow;

            TargetProperty = targetProperty;

            ResultType = resultType;

            ClassId = classId;
            CreateIfDoesNotExist = createIfDoesNotExist;
            ItemsSeparator = itemsSeparator;
            SimpleConfiguration = simpleConfiguration;
            ItemFormat = itemFormat;
            Culture = culture;

            VlResultType = vlResultType;
            OlResultType = olResultType;
            ResultObjectType = resultObjectType;
            ResultObjClass = resultObjClass;
            ResultObjProperty = resultObjProperty;

            SearchTimeout = searchTimeout;
        }

        /// <summary>
        /// Returns whatever WordData.GetValuesOfColumn yields for the stored row and column; the
        /// split, format and lookup settings are left to the caller.
        /// </summary>
        public IEnumerable<object> GetValues(WordData data)
        {
            return data.GetValuesOfColumn(DataTableRow, DataTableColumn);
        }
    }
}
