/*
 * Extends the shared image configuration with the Word-specific settings for placing an image at a
 * bookmark. It adds the target bookmark and a choice between replacing and appending images there.
 * It also overrides the search list so that the editor shows it only when images come from a
 * search.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Image;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Modules.WordWriter.Config.InsertImage
{
    [DataContract]
    public class InsertImageConfig : ImageConfig
    {
        /// <summary>
        /// Names the Word bookmark that receives the image. The default is an empty string.
        /// </summary>
        [DataMember(Order = 0, Name = "WordBookmark")]
        [JsonConfEditor(
            Label = "Word bookmark",
            HelpText = "Word bookmark name representation")]
        public string WordBookmark { get; set; } = "";


        /// <summary>
        /// Overrides the base search list so that it can carry its own editor attributes. The field
        /// is hidden by default and appears only when the sibling ImageType key equals FromSearch.
        /// The list starts empty.
        /// </summary>
        [DataMember(Order = 3, Name = "ImageSearch", IsRequired = false)]
        [JsonConfEditor(
            Label = "Image search",
            Hidden = true,
            ChildName = "Search",
            ShowWhen = ".parent._children{.key == 'ImageType' && .value == 'FromSearch' }",
            HelpText = "Search conditions for finding object with image.")]
        public override IEnumerable<Search> ResourceSearch { get; set; } = new List<Search>();


        /// <summary>
        /// The help text lists the two modes. Replace is the default both in the editor and in
        /// code.
        /// </summary>
        [DataMember(Order = 7, Name = "InsertImageBehaviour", IsRequired = false)]
        [JsonConfEditor(
            Label = "Insert image behaviour",
            HelpText = "\tReplace - If image already exists at the bookmark replace it\n\tAppend - Append images to pre-existing ones in on the bookmark.",
            DefaultValue = InsertImageBehaviour.Replace)]
        public InsertImageBehaviour InsertImageBehaviour { get; set; } = InsertImageBehaviour.Replace;
    }

    /// <summary>
    /// Replace clears any existing image at the bookmark. Append adds the new image after the
    /// images already there.
    /// </summary>
    public enum InsertImageBehaviour {  Replace, Append}
}
