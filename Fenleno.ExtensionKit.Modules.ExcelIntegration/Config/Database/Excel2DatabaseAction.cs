/*
 * Holds the settings of one Excel-to-database action as a data contract, with an explicit Order
 * and Name on every member so the stored keys stay fixed even if a property is renamed. Each
 * member also carries JsonConfEditor metadata for the configuration editor. Where a property has
 * an initializer, the editor's DefaultValue gives the same value, so new entries created in code
 * and in the editor start alike. The first bounds default to column A, row 1, while the last
 * bounds start empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExcelIntegration.Sql.Configuration;
using Fenleno.ExtensionKit.Common.Sql.Config;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.Database
{
    /// <summary>
    /// One Excel-to-database action of a rule (ExcelIntegrationRule.Excel2DatabaseActions): which sheet, range
    /// or cell block to read and which table to write it to, as ExcelIntegrationModule
    /// (TryUpdateDatabaseFromExcel/UpdateDatabaseFromExcel) reads it.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class Excel2DatabaseAction
    {
        /// <summary>
        /// The editor labels each entry in the action list with this value, through NameMember on
        /// the class.
        /// </summary>
        [DataMember(Order = 0, Name = "Name")]
        [JsonConfEditor(Label = "Name", IsRequired = false)]
        public string Name { get; set; }

        /// <summary>
        /// Starts as true, so an action is on unless it is switched off.
        /// </summary>
        [DataMember(Order = 1, Name = "Enabled")]
        [JsonConfEditor(Label = "Enabled", IsRequired = false, DefaultValue = true)]
        public bool Enabled { get; set; } = true;

        [DataMember(Order = 2, Name = "ConnectionString")]
        [JsonConfEditor(Label = "Connection string", IsRequired = false)]
        public ExcelConnectionString ConnectionString { get; set; }

        /// <summary>
        /// A plain string that is passed through as stored, unlike DatabaseTable and
        /// DataAnnotationExpression, which use the placeholder editor.
        /// </summary>
        [DataMember(Order = 3, Name = "DatabaseSchema")]
        [JsonConfEditor(Label = "Database schema", IsRequired = false)]
        public string DatabaseSchema { get; set; }

        [DataMember(Order = 4, Name = "DatabaseTable")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Database table", IsRequired = false, HelpText = "Table the rows are written to; placeholders are filled from the source object.")]
        public string DatabaseTable { get; set; }

        /// <summary>
        /// Starts as DropAndCreate in both the initializer and the editor default.
        /// </summary>
        [DataMember(Order = 5, Name = "WriteMode")]
        [JsonConfEditor(Label = "Write mode", IsRequired = false, DefaultValue = WriteMode.DropAndCreate)]
        public WriteMode WriteMode { get; set; } = WriteMode.DropAndCreate;

        /// <summary>
        /// Starts as Continue in both the initializer and the editor default.
        /// </summary>
        [DataMember(Order = 6, Name = "ErrorHandlingBehavior")]
        [JsonConfEditor(Label = "Error handling", IsRequired = false, DefaultValue = ErrorHandlingBehavior.Continue)]
        public ErrorHandlingBehavior ErrorHandlingBehavior { get; set; } = ErrorHandlingBehavior.Continue;

        [DataMember(Order = 7, Name = "DataAnnotationExpression")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Annotation", IsRequired = false, HelpText = "Text written to the annotation column of every row; placeholders are filled from the source object.")]
        public string DataAnnotationExpression { get; set; }

        [DataMember(Order = 8, Name = "Range")]
        [JsonConfEditor(Label = "Range", IsRequired = false, HelpText = "Named range to read; when empty, Sheet and the row/column bounds are used.")]
        public string Range { get; set; }

        /// <summary>
        /// Starts as "Sheet1", so an entry without a named range still names a sheet.
        /// </summary>
        [DataMember(Order = 9, Name = "Sheet")]
        [JsonConfEditor(Label = "Sheet", IsRequired = false, DefaultValue = "Sheet1")]
        public string Sheet { get; set; } = "Sheet1";

        /// <summary>
        /// A column letter string, not a number; together with FirstRow the default start cell is
        /// A1.
        /// </summary>
        [DataMember(Order = 10, Name = "FirstColumn")]
        [JsonConfEditor(Label = "First column", IsRequired = false, DefaultValue = "A")]
        public string FirstColumn { get; set; } = "A";

        /// <summary>
        /// Nullable, so a stored entry can leave the first row unset even though new entries start
        /// at 1.
        /// </summary>
        [DataMember(Order = 11, Name = "FirstRow")]
        [JsonConfEditor(Label = "First row", IsRequired = false, DefaultValue = 1)]
        public int? FirstRow { get; set; } = 1;

        /// <summary>
        /// Has no initializer or editor default, so it starts as null, unlike FirstColumn.
        /// </summary>
        [DataMember(Order = 12, Name = "LastColumn")]
        [JsonConfEditor(Label = "Last column", IsRequired = false)]
        public string LastColumn { get; set; }

        /// <summary>
        /// Nullable and without a default, so it starts as null.
        /// </summary>
        [DataMember(Order = 13, Name = "LastRow")]
        [JsonConfEditor(Label = "Last row", IsRequired = false)]
        public int? LastRow { get; set; }

        /// <summary>
        /// Starts as true in both the initializer and the editor default.
        /// </summary>
        [DataMember(Order = 14, Name = "ColumnNamesInFirstRow")]
        [JsonConfEditor(Label = "Column names in first row", IsRequired = false, DefaultValue = true)]
        public bool ColumnNamesInFirstRow { get; set; } = true;

        [DataMember(Order = 15, Name = "IsVertical")]
        [JsonConfEditor(Label = "Vertical", IsRequired = false, DefaultValue = true, HelpText = "Records are rows (true) or columns (false).")]
        public bool IsVertical { get; set; } = true;

        [DataMember(Order = 16, Name = "SkipErrorValues")]
        [JsonConfEditor(Label = "Skip error values", IsRequired = false, DefaultValue = true)]
        public bool SkipErrorValues { get; set; } = true;

        /// <summary>
        /// Starts as false in both the initializer and the editor default.
        /// </summary>
        [DataMember(Order = 17, Name = "MixedValueTypesInColumn")]
        [JsonConfEditor(Label = "Mixed value types in column", IsRequired = false, DefaultValue = false)]
        public bool MixedValueTypesInColumn { get; set; } = false;

        /// <summary>
        /// Starts as an empty list rather than null, so code that adds mappings to a new action
        /// needs no null check.
        /// </summary>
        [DataMember(Order = 18, Name = "Mappings")]
        [JsonConfEditor(Label = "Column mappings", IsRequired = false, ChildName = "Mapping")]
        public List<ColumnMapping> Mappings { get; set; } = new List<ColumnMapping>();
    }
}
