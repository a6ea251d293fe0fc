/*
 * Configures whether a blank page is inserted as the first or the last page of a file. Both the
 * editor default and the property initializer choose the last page, so a missing value still means
 * appending at the end.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContract]
    public class BlankPageConfig
    {
        [DataMember(Order = 1, Name = "BlankPagePlacement", IsRequired = false)]
        [JsonConfEditor(Label = "Blank page placement", IsRequired = false, DefaultValue = BlankPagePlacement.LastPage,
            HelpText = "Choose whether to insert a blank page as the first page or the last page in the file.")]
        public BlankPagePlacement Placement { get; set; } = BlankPagePlacement.LastPage;
    }
}
