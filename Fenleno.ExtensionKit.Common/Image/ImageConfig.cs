// The image settings of Fenleno.ExtensionKit.Modules.WordWriter (InsertImageConfig, InsertImageFileAction) and Fenleno.ExtensionKit.Modules.DocumentProcessing (SignatureFactory): an image resource
// is a ResourceConfig with a maximum size.
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Image
{
    /// <summary>
    /// Where an image comes from (see <see cref="ResourceConfig"/>) and the largest size it may take, in pixels.
    /// </summary>
    [DataContract]
    public class ImageConfig : ResourceConfig
    {
        [DataMember(Order = 20, Name = "MaxWidth", IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Max width (in pixels)", Min = 1, DefaultValue = null, ClearOnCopy = false,
            HelpText = "Resize image so that its width is not greater than selected width. Image keeps its proportions.")]
        public int? MaxWidth { get; set; }

        [DataMember(Order = 21, Name = "MaxHeight", IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Max height (in pixels)", Min = 1, DefaultValue = null, ClearOnCopy = false,
            HelpText = "Resize image so that its height is not greater than selected height. Image keeps its proportions.")]
        public int? MaxHeight { get; set; }
    }
}
