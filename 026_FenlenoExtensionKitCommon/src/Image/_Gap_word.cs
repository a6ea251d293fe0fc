// Gap filled by helper "word" (028 WordWriter needs it): ImageConfig and ImageHelpers, which 028 (InsertImageConfig,
// InsertImageFileAction) and 014 (SignatureFactory) use from this namespace and which stand nowhere in the first
// commit. Written from those callers: an image resource is a ResourceConfig with a maximum size.
using System.IO;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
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

    public static class ImageHelpers
    {
        /// <summary>
        /// The image file the resource configuration points at for the source object.
        /// </summary>
        public static Stream GetImage(ObjVerEx source, ResourceConfig config) => config?.GetFile(source);
    }
}
