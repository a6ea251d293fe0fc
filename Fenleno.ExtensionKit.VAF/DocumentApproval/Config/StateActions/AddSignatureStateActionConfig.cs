/*
 * Configures a state action that signs an object's files. FilenameWildcard selects the files,
 * FromOriginal decides whether earlier watermarks or signatures are removed first, and Signature
 * lists the signatures to place. The action reports LongRunning, whereas the PDF conversion and
 * new-version configs report Transactional.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.VAF.Common.Config;

using Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config.StateActions
{
    [DataContract]
    public class AddSignatureStateActionConfig : StateActionConfig
    {       
        /// <summary>
        /// The default '*.*' selects every file. The placeholderText editor lets the pattern
        /// contain placeholders.
        /// </summary>
        private string filenameWildcard = "*.*";
        [DataMember(Name = "FilenameWildcard", Order = 3, IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcard", ClearOnCopy = false, TypeEditor = "placeholderText", DefaultValue = "*.*", IsRequired = false, HelpText = "Filename wildcard used to select files from object on which action will be executed.")]
        public string FilenameWildcard
        {
            get { return filenameWildcard; }
            set { filenameWildcard = value; }
        }

        public override ActionExecutionType ActionExecutionType => ActionExecutionType.LongRunning;

        /// <summary>
        /// Serialized under the key RemoveAnyExistingWatermarkOrSignature. It is true by default,
        /// matching the editor default.
        /// </summary>
        private bool fromOriginal = true;

        [DataMember(Order = 10, Name = "RemoveAnyExistingWatermarkOrSignature")]
        [JsonConfEditor(Label = "Remove any existing watermark or signature", DefaultValue = true)]
        public bool FromOriginal
        {
            get { return fromOriginal; }
            set
            {
                fromOriginal = value;
            }
        }

        private IEnumerable<SignatureConfig> signature = new List<SignatureConfig>();
        [DataMember(Order = 11, Name = "Signatures")]
        [JsonConfEditor(Label = "Signatures", ChildName = "Signature")]
        public IEnumerable<SignatureConfig> Signature
        {
            get { return signature; }
            set { signature = value; }
        }


    }
}
