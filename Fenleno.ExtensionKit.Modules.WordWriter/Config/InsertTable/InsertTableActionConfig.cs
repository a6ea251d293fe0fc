/*
 * Configures the insertion of exported M-Files data into a Word table. The table is found by its
 * title, TableData supplies the exported properties, and two flags control an optional numbering
 * column and a header row. The enumeration column name is shown in the editor only while
 * EnumerateRows is true.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.DataExport;
using Fenleno.ExtensionKit.Common.Config.SectionEditor;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertTable
{
    [DataContract]
    public class InsertTableActionConfig
    {


        /// <summary>
        /// Matched against the title of a table in the Word document, per the editor label; it
        /// starts empty rather than null.
        /// </summary>
        private string _TableName = "";

        [DataMember(Order = 0, Name = nameof(TableName))]
        [JsonConfEditor(
                    Label = "Word Table Title",
                    HelpText = "Title of table where data will be exported to.")]
        public string TableName
        {
            get
            {
                return _TableName;
            }
            set
            {
                _TableName = value;
            }
        }

        /// <summary>
        /// Starts as a fresh ExportData instance, so an unconfigured action has non-null table
        /// data.
        /// </summary>
        private ExportData<PropertyForExport> _TableData = new ExportData<PropertyForExport>();

        [DataMember(Order = 2, Name = nameof(TableData))]
        [JsonConfEditor(
            Label = "Table data",
            HelpText = "Data that will be exported to table.")]
        public ExportData<PropertyForExport> TableData
        {
            get
            {
                return _TableData;
            }
            set
            {
                _TableData = value;
            }
        }

        /// <summary>
        /// Off by default, matching the editor DefaultValue; while it is false,
        /// EnumerationColumnName is hidden in the editor.
        /// </summary>
        private bool _enumerateRows = false;

        [DataMember(Order = 4, Name = nameof(EnumerateRows))]
        [JsonConfEditor(
            Label = "Enumeration column",
            IsRequired = false,
            DefaultValue = false,
            HelpText = "Whether to include enumeration column in table.")]
        public bool EnumerateRows
        {
            get
            {
                return _enumerateRows;
            }
            set
            {
                _enumerateRows = value;
            }
        }

        /// <summary>
        /// Header text for the numbering column; it keeps its # default even while hidden.
        /// </summary>
        private string _enumerationColumnName = "#";

        [DataMember(Order = 5, Name = nameof(EnumerationColumnName))]
        [JsonConfEditor(
            Label = "Enumeration column name",
            IsRequired = false,
            DefaultValue = "#",
            ShowWhen = ".parent._children{ .key == 'EnumerateRows' && .value == true }",
            HelpText = "Name to set for enumeration column.")]
        public string EnumerationColumnName
        {
            get
            {
                return _enumerationColumnName;
            }
            set
            {
                _enumerationColumnName = value;
            }
        }

        /// <summary>
        /// On by default, so a table gets a header row unless this is turned off.
        /// </summary>
        private bool _includeHeader = true;

        [DataMember(Order = 6, Name = nameof(IncludeHeader))]
        [JsonConfEditor(
            Label = "Include table header",
            IsRequired = false,
            DefaultValue = true,
            HelpText = "Whether to include header row in table.")]
        public bool IncludeHeader
        {
            get
            {
                return _includeHeader;
            }
            set
            {
                _includeHeader = value;
            }
        }
    }
}
