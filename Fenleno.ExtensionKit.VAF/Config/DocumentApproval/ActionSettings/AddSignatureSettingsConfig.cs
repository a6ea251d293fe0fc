/*
 * Settings for the add-signature action. It holds filename wildcards that select the object's
 * files, a flag for removing any existing watermark or signature first, and a list of
 * SignatureConfig entries.
 */
namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval.ActionSettings
{
    using Common;
    using MFiles.VAF.Configuration;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class AddSignatureSettingsConfig : ActionSettingsConfig
    {

        /// <summary>
        /// This property has no initializer, so it stays null unless configured.
        /// </summary>
        [DataMember(Name = "FilenameWildcards", Order = 3, IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcards", ClearOnCopy = false, IsRequired = false, ChildTypeEditor = "placeholderText", HelpText = "Filename wildcards used to select files from object on which action will be executed.")]
        public IEnumerable<string> FilenameWildcards { get; set; }

        /// <summary>
        /// The C# name differs from the serialized key RemoveAnyExistingWatermarkOrSignature. Saved
        /// configuration binds by that key, so changing it stops old settings from loading into
        /// this flag. The default is true.
        /// </summary>
        private bool fromOriginal = true;
        [DataMember(Order = 10, Name = "RemoveAnyExistingWatermarkOrSignature")]
        [JsonConfEditor(Label = "Remove any existing watermark or signature", DefaultValue = true)]
        public bool FromOriginal
        {
            get => fromOriginal;
            set => fromOriginal = value;
        }

        /// <summary>
        /// Serialized as "Signatures" while the C# property is named Signature. It starts as an
        /// empty list rather than null.
        /// </summary>
        private IEnumerable<SignatureConfig> signatures = new List<SignatureConfig>();
        [DataMember(Order = 11, Name = "Signatures")]
        [JsonConfEditor(Label = "Signatures", ChildName = "Signature")]
        public IEnumerable<SignatureConfig> Signature
        {
            get => signatures;
            set => signatures = value;
        }
    }
}
