using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    /// <summary>
    /// Configs for image settings.
    /// </summary>
    [DataContract]
    public class ImageConfig
    {
        /// <summary>
        /// Set image type options.
        /// </summary>
        [DataMember(Order = 0, Name = "ImageType", IsRequired = true)]
        [JsonConfEditorAttribute(Label = "Image type")]
        public ImageType? ImageType { get; set; }

        /// <summary>
        /// Set image path.
        /// </summary>
        [DataMember(Order = 1, Name = "Path", IsRequired = false)]
        [JsonConfEditor(
            Label = "Path",
            IsRequired = false,
            ClearOnCopy = false,
            TypeEditor = "placeholderText",
            Hidden = false,
            ShowWhen = ".parent._children{.key == 'ImageType' && .value == 'FromPath' }",
            HelpText = "Full image file path."
        )]
        public string Path { get; set; }

        /// <summary>
        /// Set image from signature search condition options.
        /// </summary>
        [DataMember(Order = 2, Name = "SignatureSearch", IsRequired = false)]
        [JsonConfEditor(
            Label = "Signature search",
            Hidden = true,
            ChildName = "Search",
            ShowWhen = ".parent._children{.key == 'ImageType' && .value == 'FromSearch' }",
            HelpText = "Search conditions for finding object with signature image."
        )]
        public IEnumerable<Search> SignatureSearch { get; set; } = new List<Search>();

        /// <summary>
        /// Set search timeout in seconds.
        /// This timeout is applied to search operation that retrieves signature object from vault. 
        /// </summary>
        [DataMember(Order = 3, Name = "SearchTimeout")]
        [JsonConfIntegerEditor(
            Label = "Search timeout (sec)",
            DefaultValue = 60,
            Min = 1,
            Max = 90,
            IsRequired = false,
            HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. \n" +
            "This timeout is applied to search operation that retrieves signature object from vault.",
            Hidden = true,
            ShowWhen = ".parent { ._children{.key == 'ImageType' && .value == 'FromSearch'} }")]
        public int SearchTimeout { get; set; } = 60;

        /// <summary>
        /// Set image from source object options.
        /// </summary>
        [DataMember(Order = 4, Name = "Property", IsRequired = false)]
        [JsonConfEditor(
            Label = "Property",
            IsRequired = false, 
            ClearOnCopy = false, 
            TypeEditor = "placeholderText", 
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ImageType'&& (.value == 'FromSourceObject' || .value == 'FromSearch' ) }",
            HelpText = "Property expression from source object to object that contains image. Leave empty if file is located directly on the source object."
        )]
        public string Property { get; set; }

        /// <summary>
        /// Set file name filter for search operation when multiple files in object.
        /// </summary>
        [DataMember(Order = 5, Name = "FilenameWildcards", IsRequired = false)]
        [JsonConfEditor(
            Label = "Filename wildcards",
            ClearOnCopy = false, 
            ChildTypeEditor = "placeholderText",
            IsRequired = false, 
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ImageType' && (.value == 'FromSourceObject' || .value == 'FromSearch' ) }",
            HelpText = "Filename wildcards used to fetch the appropriate file from object. If none set, using first file from object."
        )]
        public IEnumerable<string> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// Gets the filter conditions by which the correct file is found.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards => this.FilenameWildcardsConfig ?? new List<string>() { "*" };

        /// <summary>
        /// Specify the maximum width the image should occupy - in points.
        /// </summary>
        [DataMember(Order = 6, Name = "MaxWidth", IsRequired = false)]
        [JsonConfIntegerEditor(
            Label = "Max width (in points)",
            Min = 1,
            HelpText = "Resize image so that its width is not greater than selected width, expressed in points. Image will keep its original proportions when resized.",
            DefaultValue = null,
            ClearOnCopy = false
        )]
        public int? MaxWidth { get; set; }

        /// <summary>
        /// Specify the maximum height the image should occupy - in points.
        /// </summary>
        [DataMember(Order = 7, Name = "MaxHeight", IsRequired = false)]
        [JsonConfIntegerEditor(
            Label = "Max height (in points)",
            Min = 1,
            HelpText = "Resize image so that its height is not greater than selected width, expressed in points. Image will keep its original proportions when resized.",
            DefaultValue = null,
            ClearOnCopy = false
        )]
        public int? MaxHeight { get; set; }
    }
}
