using System.IO;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Common.Image
{
    public static class ImageHelpers
    {
        /// <summary>
        /// The image file the resource configuration points at for the source object.
        /// </summary>
        public static Stream GetImage(ObjVerEx source, ResourceConfig config) => config?.GetFile(source);
    }
}
