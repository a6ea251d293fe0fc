/*
 * Adds Word-only presentation settings to an export column: a style name, whether the column name
 * is shown, and whether it is bold. All three are visible in the editor only in Advanced mode, so
 * in Simple mode their defaults apply (no style, name shown, name bold). ToWordColumnSettings
 * copies them into a ColumnSettings object for the Word export code.
 */
using Fenleno.ExtensionKit.Common.DataExport;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.DataExport
{
    /// <summary>
    /// Only for exports to Word.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(CustomName))]
    public class PropertyForExportWithStyle : PropertyForExport
    {
        /// <summary>
        /// Null means no style is given.
        /// </summary>
        private string style = null;
        [DataMember(Order = 101, Name = "Style")]
        [JsonConfEditor(IsRequired = false, Label = "Style", 
                Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }"
            )]
        public string Style
        {
            get => style;
            set => style = value;
        }

        /// <summary>
        /// Defaults to true, so the column name appears unless Advanced mode turns it off.
        /// </summary>
        private bool showColumnName = true;
        [DataMember(Order = 102, Name = "ShowColumnName")]
        [JsonConfEditor(IsRequired = false, Label = "Show column name",
                DefaultValue = true,
                Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }"
            )]
        public bool ShowColumnName
        {
            get => showColumnName;
            set => showColumnName = value;
        }
        
        /// <summary>
        /// Shares Order 102 with ShowColumnName.
        /// </summary>
        private bool columnNameBold = true;
        [DataMember(Order = 102, Name = "ColumnNameBold")]
        [JsonConfEditor(IsRequired = false, Label = "Bold column name",
                DefaultValue = true,
                Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }"
            )]
        public bool ColumnNameBold
        {
            get => columnNameBold;
            set => columnNameBold = value;
        }

        /// <summary>
        /// Builds a new ColumnSettings on each call, mapping ShowColumnName to ShowName and
        /// ColumnNameBold to NameBold.
        /// </summary>
        public ColumnSettings ToWordColumnSettings() =>
                new ColumnSettings
                {
                    Style = Style,
                    ShowName = ShowColumnName,
                    NameBold = ColumnNameBold
                };
    }
}
