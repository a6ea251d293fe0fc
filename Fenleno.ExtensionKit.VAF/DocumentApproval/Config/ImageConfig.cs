/*
 * Describes where an image comes from and how large it may be. ImageType chooses the source. With
 * FromObject the editor hides Path and shows Property and FilenameWildcard, which locate a file on
 * the source object or on an object reached through the property expression. With any other type,
 * Path, a full file path, stays visible. MaxWidth and MaxHeight are optional bounds that start
 * null and accept only values of 1 or more in the editor.
 */
using MFiles.VAF.Configuration;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    [DataContract]
    public class ImageConfig
    {
        /// <summary>
        /// Has no initializer, so a new instance holds the enum's zero value. The editor default
        /// FromPath applies only to entries made through the configuration editor.
        /// </summary>
        private ImageType _imageType;
        [DataMember(Name = "ImageType", Order = 0, IsRequired = false), JsonConfEditor(Label = "Image type", DefaultValue = ImageType.FromPath)]
        public ImageType ImageType
        {
            get
            {
                return _imageType;
            }
            set
            {
                _imageType = value;
            }
        }

        private string _path;
        [DataMember(Name = "Path", Order = 1, IsRequired = false), JsonConfEditor(Label = "Path", IsRequired = false, ClearOnCopy = false, TypeEditor = "placeholderText", Hidden = false, HideWhen = ".parent._children{.key == 'ImageType' && .value == 'FromObject' }", HelpText = "Full image file path.")]
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
            }
        }

        private string _property;
        /// <summary>
        /// Property and Path share DataMember Order 1, so their names alone tell them apart in
        /// serialized data.
        /// </summary>
        [DataMember(Name = "Property", Order = 1, IsRequired = false), JsonConfEditor(Label = "Property", IsRequired = false, ClearOnCopy = false, TypeEditor = "placeholderText", Hidden = true, ShowWhen = ".parent._children{.key == 'ImageType' && .value == 'FromObject' }", HelpText = "Property expression from source object to object that contains image. Leave empty if file is located directly on the source object.")]
        public string Property
        {
            get
            {
                return _property;
            }
            set
            {
                _property = value;
            }
        }

        /// <summary>
        /// The field and the editor both default to *.*, so the pattern does not narrow the file
        /// choice unless changed.
        /// </summary>
        private string _filenameWildcard = "*.*";
        [DataMember(Name = "FilenameWildcard", Order = 2, IsRequired = false), JsonConfEditor(Label = "Filename wildcard", ClearOnCopy = false, TypeEditor = "placeholderText", DefaultValue = "*.*", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'ImageType' && .value == 'FromObject' }", HelpText = "Filename wildcard used to fetch the appropriate file from object.")]
        public string FilenameWildcard
        {
            get
            {
                return _filenameWildcard;
            }
            set
            {
                _filenameWildcard = value;
            }
        }

        private int? _maxWidth = null;
        [DataMember(Name = "MaxWidth", Order = 3, IsRequired = false), JsonConfIntegerEditor(Label = "Max width", Min = 1, HelpText = "Resize image so that its width is not greater than selected width.", ClearOnCopy = false, DefaultValue = null)]
        public int? MaxWidth
        {
            get
            {
                return _maxWidth;
            }
            set
            {
                _maxWidth = value;
            }
        }

        private int? _maxHeight = null;
        /// <summary>
        /// Serialized under the key MaxhHeight, not MaxHeight, so stored configuration must use
        /// that key for this value to load.
        /// </summary>
        [DataMember(Name = "MaxhHeight", Order = 4, IsRequired = false), JsonConfIntegerEditor(Label = "Max height", Min = 1, HelpText = "Resize image so that its height is not greater than selected width.", ClearOnCopy = false, DefaultValue = null)]
        public int? MaxHeight
        {
            get
            {
                return _maxHeight;
            }
            set
            {
                _maxHeight = value;
            }
        }
    }
}
