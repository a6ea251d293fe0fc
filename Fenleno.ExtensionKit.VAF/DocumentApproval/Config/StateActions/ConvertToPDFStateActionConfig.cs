/*
 * Configures the state action that converts an object's files to PDF. Only files matching
 * FilenameWildcard are selected, all files by default, and execution is Transactional.
 */
using MFiles.VAF.Configuration;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.VAF.Common.Config;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config.StateActions
{
    [DataContract]
    public class ConvertToPDFStateActionConfig : StateActionConfig
    {
        /// <summary>
        /// The default '*.*' matches every file name, and placeholders may appear in the pattern.
        /// </summary>
        private string filenameWildcard = "*.*";
        [DataMember(Name = "FilenameWildcard", Order = 3, IsRequired = false)]
        [JsonConfEditor(Label = "Filename wildcard", ClearOnCopy = false, TypeEditor = "placeholderText", DefaultValue = "*.*", IsRequired = false, HelpText = "Filename wildcard used to select files from object on which action will be executed.")]
        public string FilenameWildcard
        {
            get { return filenameWildcard; }
            set { filenameWildcard = value; }
        }

        public override ActionExecutionType ActionExecutionType => ActionExecutionType.Transactional;
    }
}
