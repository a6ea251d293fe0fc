/*
 * Export column settings that add a style name and column-header options to BasePropertyForExport,
 * then convert them into a ColumnSettings object through ToWordColumnSettings.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.ExtendedReporting;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting
{
    [DataContract]
    [JsonConfEditor(NameMember = "CustomName")]
    public class PropertyForExport : BasePropertyForExport
    {
        private string _style;
        /// <summary>
        /// Both flags start true in their field initializers, matching the DefaultValue the editor
        /// shows.
        /// </summary>
        private bool _showColumnName = true;
        private bool _columnNameBold = true;

        #region Configuration properties

        /// <summary>
        /// Shown only when the sibling Mode setting is 'Advanced'; the two flags below use the same
        /// condition.
        /// </summary>
        [DataMember(Order = 101, Name = "Style")]
        [JsonConfEditor(IsRequired = false, Label = "Style", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }")]
        public string Style
        {
            get { return _style; }
            set { _style = value; }
        }

        [DataMember(Order = 102, Name = "ShowColumnName")]
        [JsonConfEditor(IsRequired = false, Label = "Show column name", DefaultValue = true, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }")]
        public bool ShowColumnName
        {
            get { return _showColumnName; }
            set { _showColumnName = value; }
        }


        [DataMember(Order = 102, Name = "ColumnNameBold")]
        [JsonConfEditor(IsRequired = false, Label = "Bold column name", DefaultValue = true, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }")]
        public bool ColumnNameBold
        {
            get { return _columnNameBold; }
            set { _columnNameBold = value; }
        }

        #endregion

        /// <summary>
        /// Copies the three values into a new ColumnSettings on each call: Style to Style,
        /// ShowColumnName to ShowName and ColumnNameBold to NameBold. A null Style is passed
        /// through as it is.
        /// </summary>
        public ColumnSettings ToWordColumnSettings()
        {
            return new ColumnSettings
            {
                Style = Style,
                ShowName = ShowColumnName, 
                NameBold = ColumnNameBold
            };
        }
    }
}
