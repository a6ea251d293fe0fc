// The members of the file-based rule that Fenleno.ExtensionKit.Modules.XmlProcessing XmlProcessingRule overrides and its
// module reads (and Fenleno.ExtensionKit.Modules.ExcelWriter ExcelWriterRule declares for itself). Not serialized here: the
// rules that use them declare them with their own data members.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Target;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    public abstract partial class FileBasedRule
    {
        /// <summary>
        /// MultiVersion: each document change makes its own version; SingleVersion: all changes in one version.
        /// </summary>
        [IgnoreDataMember]
        public virtual ActionExecutionMode ActionExecutionMode { get; set; }

        /// <summary>
        /// Extract: read metadata, files or objects from an XML file; Write: run the file actions.
        /// </summary>
        [IgnoreDataMember]
        public virtual XmlOperationMode XmlOperationMode { get; set; } = XmlOperationMode.Write;

        /// <summary>
        /// What to extract from the XML file in Extract mode.
        /// </summary>
        [IgnoreDataMember]
        public virtual DataExtractionConfig DataExtraction { get; set; }

        /// <summary>
        /// Properties set on the changed object on success or on error.
        /// </summary>
        [IgnoreDataMember]
        public virtual IEnumerable<PropertySetterBasedOnErrorHandling> SetProperties { get; set; }

        /// <summary>
        /// The object whose files the actions change.
        /// </summary>
        [IgnoreDataMember]
        public virtual CopyModeExt ApplyChangesTo => CopyModeExt.SourceObject;

        /// <summary>
        /// State actions of the rule; none unless a rule has them.
        /// </summary>
        [IgnoreDataMember]
        public virtual List<StateActionConfig> StateActions => new List<StateActionConfig>();

        /// <summary>
        /// Source filename wildcards for the given object; a rule with placeholder wildcards expands them on it.
        /// </summary>
        public virtual IEnumerable<string> GetFilenameWildcards(ObjVerEx obj) => FilenameWildcards;
    }
}
