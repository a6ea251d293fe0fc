/*
 * Describes one value to write into an Excel document, either into a header or footer at a left,
 * center or right position, or into a single cell chosen by alias or by sheet, column and row. The
 * editor attributes show and hide fields according to CellActionType and SetValueByAlias, so only
 * the fields for the chosen mode are visible. Every field carries a DataMember, so hidden fields
 * are still serialized with whatever values they hold.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.Cells;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class CellConfig
    {
        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(IsRequired = false, HelpText = "Unique cell configuration name.")]
        public string Name { get; set; }

        /// <summary>
        /// Has no initializer, so a newly constructed instance holds the first enum member, Header,
        /// which matches the editor default.
        /// </summary>
        [DataMember(Order = 1, Name = "CellActionType")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = CellActionType.Header,
            Label = "Action type",
            HelpText = "Choose type of cell that you want to set on excel document.",
            Hidden = false
        )]
        public CellActionType CellActionType { get; set; }

        /// <summary>
        /// Shown only for Cell actions; when true, CellAlias picks the target cell and Column and
        /// Row are hidden.
        /// </summary>
        [DataMember(Order = 2, Name = "SetValueByAlias")]
        [JsonConfEditor(
            Label = "Set cell value by cell alias",
            DefaultValue = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'CellActionType' && .value == 'Cell' }",
            HelpText = "Determines whether cell value will be set by cell alias or the defined sheet, row and column."
        )]
        public bool SetValueByAlias { get; set; }

        /// <summary>
        /// Hidden only for a Cell action addressed by alias, so it stays visible for header and
        /// footer actions too.
        /// </summary>
        [DataMember(Order = 3, Name = "Sheet")]
        [JsonConfEditor(
            Label = "Sheet",
            ClearOnCopy = false,
            IsRequired = false,
            Hidden = false,
            HideWhen =
                ".parent{._children{.key == 'CellActionType' && .value == 'Cell' } &&._children{.key == 'SetValueByAlias' && .value == true } }",
            HelpText = "Name of the sheet cell value will be set to."
        )]
        public string Sheet { get; set; }

        /// <summary>
        /// Shares Order 4 with Column and is hidden for Cell actions, so it applies only to headers
        /// and footers; in code it defaults to Left.
        /// </summary>
        [DataMember(Order = 4, Name = "HeaderFooterPosition")]
        [JsonConfEditor(
            Label = "Position",
            ClearOnCopy = false,
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent._children{.key == 'CellActionType' && .value == 'Cell' }",
            HelpText = "Choose header/footer cell position that value will be set to."
        )]
        public Position HeaderFooterPosition { get; set; }

        /// <summary>
        /// Placeholder text that stays visible for every action type; Order 6 places it after Row.
        /// </summary>
        [DataMember(Order = 6, Name = "CellValue")]
        [JsonConfEditor(Label = "Cell value", ClearOnCopy = false, IsRequired = false, Hidden = false, HelpText = "Define value to set.")]
        public EkPlaceholderText CellValue { get; set; }

        /// <summary>
        /// Shares Order 3 with Sheet and is visible only for a Cell action with SetValueByAlias
        /// true; initialized to an empty string, not null.
        /// </summary>
        [DataMember(Order = 3, Name = "CellAlias")]
        [JsonConfEditor(
            Label = "Cell alias",
            ClearOnCopy = false,
            IsRequired = false,
            DefaultValue = "",
            Hidden = true,
            ShowWhen =
                ".parent{._children{.key == 'CellActionType' && .value == 'Cell' } &&._children{.key == 'SetValueByAlias' && .value == true } }",
            HelpText = "Name of the cell if set, value will be set to."
        )]
        public string CellAlias { get; set; } = "";

        /// <summary>
        /// Shown for Cell actions addressed by position. The mask accepts one or more uppercase
        /// letters, such as "A" or "XFD", and rejects lowercase letters and digits.
        /// </summary>
        [DataMember(Order = 4, Name = "Column", IsRequired = false)]
        [JsonConfEditor(
            Label = "Column",
            HelpText = "Excel column of cell (A, B, C,..).",
            DefaultValue = 'A',
            RegExMask = "^[A-Z]+$",
            Hidden = true,
            ShowWhen =
                ".parent{._children{.key == 'CellActionType' && .value == 'Cell' } &&._children{.key == 'SetValueByAlias' && .value != true } }"
        )]
        public string Column { get; set; } = "A";

        /// <summary>
        /// The editor limits the value to 1 through 1048576, the row count of an .xlsx worksheet;
        /// the default of 1 is the first row.
        /// </summary>
        [DataMember(Order = 5, Name = "Row", IsRequired = false)]
        [JsonConfIntegerEditor(
            Label = "Row",
            HelpText = "Excel row of cell (1,2,3,...).",
            DefaultValue = 1,
            Min = 1,
            Max = 1048576,
            Hidden = true,
            ShowWhen =
                ".parent{._children{.key == 'CellActionType' && .value == 'Cell' } &&._children{.key == 'SetValueByAlias' && .value != true } }"
        )]
        public int Row { get; set; } = 1;
    }
}
