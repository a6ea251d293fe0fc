/*
 * Configures a state action that stamps watermarks on an object's files, mirroring the signature
 * action. FilenameWildcard picks the files, FromOriginal controls removal of earlier marks, and
 * Watermark holds the WatermarkConfig entries, with LongRunning execution.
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
    public class AddWatermarkStateActionConfig : StateActionConfig
    {      
        private bool fromOriginal = true;

        [DataMember(Order = 10, Name = "RemoveAnyExistingWatermarkOrSignature")]
        [JsonConfEditor(Label = "Remove any existing watermark or signature", DefaultValue = true)]
        public bool FromOriginal {
            get { return fromOriginal; }
            set
            {
                fromOriginal = value;
            }
        }

        /// <summary>
        /// Starts empty, so a config without Watermarks entries has nothing to stamp.
        /// </summary>
        private IEnumerable<WatermarkConfig> watermark = new List<WatermarkConfig>();
        [DataMember(Order = 11, Name = "Watermarks")]
        [JsonConfEditor(Label = "Watermarks", ChildName = "Watermark")]
        public IEnumerable<WatermarkConfig> Watermark
        {
            get { return watermark; }
            set { watermark = value; }
        }

        /// <summary>
        /// Declared last, but Order 3 places it before FromOriginal (10) and Watermarks (11) in
        /// serialized output.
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
    }
}
