/*
 * Configures reading a barcode of a chosen symbology from selected pages and saving its value to
 * an M-Files property.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContractAttribute()]
    public class ReadBarcodeConfig
    {
        /// <summary>
        /// Order 0 makes this the first serialized member. The key keeps the spelling
        /// SimbologyType, so renaming the property does not change stored configuration.
        /// </summary>
        [DataMemberAttribute(Order = 0, Name = "SimbologyType" )]
        [JsonConfEditor(
            Label = "Simbology type",
            DefaultValue = SimbologyType.QR,
            IsRequired = false
            )]
        public SimbologyType SimbologyType { get; set; }


        [DataMemberAttribute(Order = 1, Name = "FromPages", IsRequired = false)]
        [JsonConfEditor(
            Label = "Read from pages",
            DefaultValue = PageFilterExt.First,
            IsRequired = false
            )]
        public PageFilterExt FromPages { get; set; } = PageFilterExt.First;

        /// <summary>
        /// MFPropertyDef with Required = true makes the editor expect a property definition to be
        /// chosen.
        /// </summary>
        [DataMemberAttribute(Order = 2, Name = "Property")]
        [MFPropertyDef(Required = true)]
        [JsonConfEditor(
            HelpText = "Save value from barcode to selected property.")]
        public MFIdentifier Property { get; set; } 
    }
}
