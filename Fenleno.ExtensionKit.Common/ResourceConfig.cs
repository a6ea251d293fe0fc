/*
 * Describes where a file such as a signature image comes from and opens it as a stream for a given
 * object version. The resource type selects a placeholder-expanded file path, a file on the source
 * object or on an object reached by a property expression, or a file on the first object returned
 * by a configured search. The object-based sources share the property expression and filename
 * wildcards. The ShowWhen rules in the editor attributes key on the serialized name ImageType.
 * Both GetFile overloads switch on the same type; the second also reports the chosen file's name
 * and extension.
 */
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using System.Xml.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Image;
using MFiles.VAF;
using MFiles.VAF.Common;
using System.Runtime.Serialization;
using System.IO;

namespace Fenleno.ExtensionKit.Common
{
    [DataContract]
    public class ResourceConfig
    {
        /// <summary>
        /// Nullable, so an unset value deserializes as null; GetFile then reaches its default case
        /// and throws ArgumentException.
        /// </summary>
        [DataMember(Order = 1, Name = "ImageType", IsRequired = true), JsonConfEditor(Label = "Resource type")]
        public virtual ResourceSource? ResourceType { get; set; }

        [DataMember(Order = 2, Name = "Path", IsRequired = false),
          JsonConfEditor(Label = "Path",
            IsRequired = false,
            ClearOnCopy = false,
            TypeEditor = "placeholderText",
            Hidden = false,
            ShowWhen = ".parent._children{.key == 'ImageType' && .value == 'FromPath' }",
            HelpText = "Full image file path.")]
        public virtual string Path { get; set; }

        [DataMember(Order = 3, Name = "SignatureSearch", IsRequired = false),
         JsonConfEditor(Label = "Signature search",
            Hidden = true,
            ChildName = "Search",
            ShowWhen = ".parent._children{.key == 'ImageType' && .value == 'FromSearch' }",
            HelpText = "Search conditions for finding object with signature image.")]
        public virtual IEnumerable<Search> ResourceSearch { get; set; } = new List<Search>();

        /// <summary>
        /// The 1 to 90 range is enforced only by the editor; GetFile passes the value unchanged to
        /// the search.
        /// </summary>
        [DataMember(Order = 4, Name = "SearchTimeout"), JsonConfIntegerEditor(
           Label = "Search timeout (sec)",
           DefaultValue = 60,
           Min = 1,
           Max = 90,
           IsRequired = false,
           HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. \n" +
                "This timeout is applied to search operation that retrieves signature object from vault.",
            Hidden = true,
            ShowWhen = ".parent { ._children{.key == 'ImageType' && .value == 'FromSearch'} }")]
        public virtual int SearchTimeout { get; set; } = 60;

        [DataMember(Order = 5, Name = "Property", IsRequired = false),
          JsonConfEditor(Label = "Property",
            IsRequired = false,
            ClearOnCopy = false,
            TypeEditor = "placeholderText",
                        Hidden = true,
            ShowWhen = ".parent._children{.key == 'ImageType' && (.value == 'FromSourceObject' || .value == 'FromSearch' ) }",
            HelpText = "Property expression from source object to object that contains image. Leave empty if file is located directly on the source object.")]
        public virtual string Property { get; set; }

        /// <summary>
        /// Raw configured list, which may be null; code reads FilenameWildcards instead.
        /// </summary>
        [DataMember(Order = 6, Name = "FilenameWildcards", IsRequired = false),
          JsonConfEditor(Label = "Filename wildcards",
            ClearOnCopy = false,
            ChildTypeEditor = "placeholderText",
            IsRequired = false,
                        Hidden = true,
            ShowWhen = ".parent._children{.key == 'ImageType' && (.value == 'FromSourceObject' || .value == 'FromSearch' ) }",
            HelpText = "Filename wildcards used to fetch the appropriate file from object. If none set, using first file from object.")]
        // Used for seriailzation, do not remove!
        public virtual IEnumerable<string> FilenameWildcardsConfig { get; set; }

        /// <summary>
        /// A missing list becomes the single wildcard "*", but an explicitly empty list stays empty
        /// and is passed on as it is.
        /// </summary>
        [IgnoreDataMember]
        public IEnumerable<string> FilenameWildcards => FilenameWildcardsConfig ?? new List<string> { "*" };

        public Stream GetFile(ObjVerEx obj)
        {
            switch (ResourceType)
            {
                case ResourceSource.FromPath:
                    return FileHelpers.GetFile(obj.ExpandPlaceholderText(Path, true, false));
                case ResourceSource.FromSourceObject:
                    return ObjectHelpers.GetFile(obj, Property, FilenameWildcards);
                case ResourceSource.FromSearch:
                    var match = SearchHelpers.Find(ResourceSearch, obj, SearchTimeout, true);

                    // When the search returns null or no objects, null is passed on as the source
                    // object.
                    return ObjectHelpers.GetFile(match?.FirstOrDefault(), Property, FilenameWildcards);
                default:
                    throw new ArgumentException("Invalid resource config.");
            }
        }

        /// <summary>
        /// As GetFile, and also gives the chosen file's name (without extension) and extension (without the dot).
        /// </summary>
        public Stream GetFile(ObjVerEx obj, ref string fileName, ref string extension)
        {
            switch (ResourceType)
            {
                case ResourceSource.FromPath:
                    var path = obj.ExpandPlaceholderText(Path, true, false);
                    fileName = System.IO.Path.GetFileNameWithoutExtension(path);
                    // For a path ending in sig.png this gives fileName "sig" and extension "png";
                    // a path without an extension gives an empty string, which stays empty.
                    extension = System.IO.Path.GetExtension(path)?.TrimStart('.');
                    return FileHelpers.GetFile(path);
                case ResourceSource.FromSourceObject:
                case ResourceSource.FromSearch:
                    // The search runs only once, and its first hit is reused for both the name
                    // lookup and the stream.
                    var source = ResourceType == ResourceSource.FromSearch
                        ? SearchHelpers.Find(ResourceSearch, obj, SearchTimeout, true)?.FirstOrDefault()
                        : obj;
                    var file = ObjectHelpers.FetchObjectFile(source, Property, FilenameWildcards);
                    // Unlike the first overload, a missing file fails here before any stream is
                    // opened, and fileName and extension are left unchanged.
                    if (file == null)
                        throw new Exception("File was not found.");
                    fileName = file.Title;
                    extension = file.Extension;
                    // The file is looked up again with the same arguments to open the stream, so
                    // the reported name comes from the file FetchObjectFile selected.
                    return ObjectHelpers.GetFile(source, Property, FilenameWildcards);
                default:
                    throw new ArgumentException("Invalid resource config.");
            }
        }
    }
}
