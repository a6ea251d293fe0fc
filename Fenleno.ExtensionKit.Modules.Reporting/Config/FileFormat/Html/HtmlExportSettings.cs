/*
 * Holds the HTML export options and works out the style sheet text to apply. GetStyle maps
 * StyleType to the built-in CSS, the configured custom CSS, or null for no style.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Html
{
    [DataContract]
    public class HtmlExportSettings
    {
        /// <summary>
        /// Gives every table, row and cell a 1px solid black border, collapses the borders, and
        /// adds 2px vertical and 4px horizontal padding.
        /// </summary>
        public const string DefaultStyle = "table, tr, td { border: 1px solid black; border-collapse: collapse; padding: 2px 4px 2px 4px; }";

        [DataMember(Order = 0, Name = "IncludeHeader")]
        [JsonConfEditor(Label = "Include header", HelpText = "Include header row.", DefaultValue = true)]
        public bool IncludeHeader { get; set; } = true;

        /// <summary>
        /// Has no initializer, so an unset value is the enum's zero value rather than the editor
        /// default.
        /// </summary>
        [DataMember(Order = 1, Name = "StyleType")]
        [JsonConfEditor(Label = "Style type", HelpText = "Optional style to apply to html document.", IsRequired = false, DefaultValue = StyleType.Default)]
        public StyleType StyleType { get; set; }

        [DataMember(Order = 2, Name = "CustomStyle")]
        [MultilineTextEditor(Label = "Custom style", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'StyleType' && .value == 'Custom' }")]
        public string CustomStyle { get; set; }

        /// <summary>
        /// Null means no style. Custom returns CustomStyle as stored, which is null if it was never
        /// filled in. Any other unhandled value throws.
        /// </summary>
        public string GetStyle()
        {
            switch (StyleType)
            {
                case StyleType.Default:
                    return DefaultStyle;
                case StyleType.Custom:
                    return CustomStyle;
                case StyleType.None:
                    return null;
                default:

                    throw new ArgumentOutOfRangeException("StyleType", "Invalid Style type set in configuration.");
            }
        }
    }
}
