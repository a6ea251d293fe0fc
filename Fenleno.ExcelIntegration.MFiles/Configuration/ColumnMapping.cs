/*
 * Describes how one spreadsheet column is written into an M-Files property: which column, which
 * target property and type, and the settings for splitting, formatting and looking up its values.
 * The constructor copies every argument into a property without checking any of them, and only
 * ItemFormat and Culture can change afterwards.
 */
using MFIdentifier = MFiles.VAF.Configuration.MFIdentifier;
using Fenleno.ExcelIntegration.Core.Common;
using Fenleno.ExcelIntegration.Core;
using MFilesAPI;

namespace Fenleno.ExcelIntegration.MFiles.Configuration
{
    /// <summary>
    /// Maps one spreadsheet column to a target property, with the rules for turning its text into a
    /// value.
    /// </summary>
    public class ColumnMapping
    {
        public DataTableColumn DataTableColumn { get; }

        public MFIdentifier TargetProperty { get; }

        public int ClassID { get; }

        public bool CreateIfDoesNotExist { get; }

        public string ItemsSeparator { get; }

        /// <summary>
        /// ItemFormat and Culture stay settable after construction; other settings are fixed.
        /// </summary>
        public string ItemFormat { get; set; }

        public string Culture { get; set; }

        /// <summary>
        /// The only setting besides the column and target with no default, so every mapping must
        /// state the property type.
        /// </summary>
        public MFilesPropertyType ResultType { get; }

        public ValueListLookupResultType VlResultType { get; }

        /// <summary>
        /// Kept separate from VlResultType, so value-list and object lookups are chosen
        /// independently.
        /// </summary>
        public ObjectLookupResultTypeExt OlResultType { get; }

        /// <summary>
        /// This and the next two identifiers stay null unless passed in, so code reading them must
        /// handle their absence.
        /// </summary>
        public MFIdentifier ResultObjectType { get; }

        public MFIdentifier ResultObjClass { get; }
        public MFIdentifier ResultObjProperty { get; }
        public int SearchTimeout { get; }

        /// <summary>
        /// Defaults: classId -1, ";" separator, empty format and culture, name-based lookups and a
        /// 60 second search timeout.
        /// </summary>
        public ColumnMapping(DataTableColumn dataTableColumn, MFIdentifier targetProperty, MFilesPropertyType resultType,
            int classId = -1, bool createIfDoesNotExist = false,
            string itemsSeparator = ";", string itemFormat = "", string culture = "",
            ValueListLookupResultType vlResultType = ValueListLookupResultType.NameBasedAutomaticLookup,
            ObjectLookupResultTypeExt olResultType = ObjectLookupResultTypeExt.NameBasedAutomaticLookup,
            MFIdentifier resultObjectType = null, MFIdentifier resultObjClass = null,
            MFIdentifier resultObjProperty = null, int searchTimeout = 60)
        {
            // Null arguments are stored as given; nothing here rejects a missing column or target
            // property.
            DataTableColumn = dataTableColumn;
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
