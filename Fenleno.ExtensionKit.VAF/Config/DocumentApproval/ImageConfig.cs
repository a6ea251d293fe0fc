using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;
using System.ComponentModel;
using System.IO;

namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval
{
    /// <summary>
    /// Configuration for an image.
    /// </summary>
    [DataContract]
    public class ImageConfig
    {
        /// <summary>
        /// Type of the image source.
        /// </summary>
        [DataMember(Name = "ImageType", Order = 0, IsRequired = false)]
        [JsonConfEditor(
            Label = "Image type",
            DefaultValue = ImageType.FromPath
            )]
        public ImageType ImageType { get; set; }

        /// <summary>
        /// Path to the source file, if ImageType = FromPath
        /// </summary>
        [DataMember(Name = "Path", Order = 1, IsRequired = false)]
        [JsonConfEditor(
            Label = "Path",
            IsRequired = false,
            ClearOnCopy = false,
            TypeEditor = "placeholderText",
            Hidden = false,
            HideWhen = ".parent._children{.key == 'ImageType' && .value == 'FromObject' }",
            HelpText = "Full image file path."
            )]
        public string Path { get; set; }

        /// <summary>
        /// Property containing the data on source object, if ImageType = FromObject
        /// </summary>
        [DataMember(Name = "Property", Order = 1, IsRequired = false)]
        [JsonConfEditor(
            Label = "Property",
            IsRequired = false,
            ClearOnCopy = false,
            TypeEditor = "placeholderText",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ImageType' && .value == 'FromObject' }",
            HelpText = "Property expression from source object to object that contains image. Leave empty if file is located directly on the source object."
            )]
        public string Property { get; set; }

        /// <summary>
        /// List of wildcards for filenames, if multiple files.
        /// </summary>
        [DataMember(Name = "FilenameWildcards", Order = 2, IsRequired = false)]
        [JsonConfEditor(
            Label = "Filename wildcards",
            ClearOnCopy = false,
            ChildTypeEditor = "placeholderText",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ImageType' && .value == 'FromObject' }",
            HelpText = "Filename wildcards used to fetch the appropriate file from object. If none set, using first file from object."
            )]
        public IEnumerable<string> FilenameWildcards { get; set; }

        /// <summary>
        /// Maximum width of the signature image.
        /// </summary>
        [DataMember(Name = "MaxWidth", Order = 3, IsRequired = false)]
        [JsonConfIntegerEditor(
            Label = "Max width (in points)",
            Min = 1,
            HelpText = "Resize image so that its width is not greater than selected width, expressed in points. Image will keep its original proportions when resized.",
            DefaultValue = null,
            ClearOnCopy = false)]
        public int? MaxWidth { get; set; }

        /// <summary>
        /// Maximum height of the signature image.
        /// </summary>
        [DataMember(Name = "MaxHeight", Order = 4, IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Max height (in points)",
            Min = 1,
            HelpText = "Resize image so that its height is not greater than selected width, expressed in points. Image will keep its original proportions when resized.",
            DefaultValue = null,
            ClearOnCopy = false)]
        public int? MaxHeight { get; set; }
        
    }
}
