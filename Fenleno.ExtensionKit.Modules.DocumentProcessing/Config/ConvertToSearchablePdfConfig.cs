/*
 * Holds the stored settings for turning documents into searchable PDFs: whether the OCR language
 * is chosen manually, and which language to use, which the editor shows only when that flag is
 * set.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Common.Ocr;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    /// <summary>
    /// The explicit DataMember names are the stored keys, so renaming a property keeps saved
    /// values, but changing a Name does not.
    /// </summary>
    [DataContract]
    public class ConvertToSearchablePdfConfig
    {
        /// <summary>
        /// The ShowWhen rule on OcrLanguage matches the key "LanguageDetection", not the property
        /// name, so this Name must stay in step with it.
        /// </summary>
        [DataMember(Order = 1, Name = "LanguageDetection", IsRequired = false)]
        [JsonConfEditor(Label = "Use manual language detection", HelpText = "Specifying the language used often improves the quality of the recognition results.", DefaultValue = false)]
        public bool ManualLanguageDetection { get; set; }

        /// <summary>
        /// The editor shows this field only when LanguageDetection is true. Otherwise the value
        /// stays at its default of English.
        /// </summary>
        [DataMember(Order = 2, Name = "OcrLanguage")]
        [JsonConfEditor(Label = "Language", DefaultValue = OcrLanguage.English, IsRequired = false, 
            Hidden = true, ShowWhen = ".parent { ._children{.key == 'LanguageDetection' && .value == true} }")]
        public OcrLanguage OcrLanguage { get; set; } = OcrLanguage.English ;
    }
}
