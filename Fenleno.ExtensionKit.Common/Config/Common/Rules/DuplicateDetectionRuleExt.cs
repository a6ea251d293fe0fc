/*
 * Extends the duplicate detection rule with overwrite options and optional filter conditions.
 * OverwriteBehaviour defaults to Metadata, and the two file flags appear in the editor only when
 * duplicates are overwritten and the overwrite behaviour is not Metadata. MatchesFilterConditions
 * lets callers test a candidate object against FilterConditions, and a missing or empty condition
 * set counts as a match.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFiles.VAF.Extensions;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.VAF.Logging;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    public class DuplicateDetectionRuleExt : DuplicateDetectionRule
    {
        /// <summary>
        /// Declared with new, so code that holds the object as a DuplicateDetectionRule reads the
        /// base member, not this one. The serialized name OverwriteBehavior binds to this member.
        /// </summary>
        [DataMember(Order = 3, Name = "OverwriteBehavior")]
        [JsonConfEditor(Label = "Overwrite object behavior", IsRequired = false, DefaultValue = TransferType.Metadata, HelpText = "Overwrite object behavior controls whether metadata, files or files and metadata will be overwritten.", Hidden = true, ShowWhen = ".parent._children{ .key == 'DuplicateObjectBehavior' && .value == 'Overwrite' }")]
        public new TransferType OverwriteBehaviour { get; set; } = TransferType.Metadata;

        [DataMember(Order = 4, Name = "AlwaysOverwriteSfd")]
        [JsonConfEditor(Label = "Always overwrite in single-file objects", HelpText = "If enabled, the file will always be overwritten when both the template and the target object contain only a single file, regardless of its name or extension.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DuplicateObjectBehavior' && .value == 'Overwrite' } && ._children{ .key == 'OverwriteBehavior' && .value != 'Metadata' }}", DefaultValue = false)]
        public bool AlwaysOverwriteSfd { get; set; }

        [DataMember(Order = 5, Name = "OverwriteDifferentFormat")]
        [JsonConfEditor(Label = "Overwrite Different Format", HelpText = "If enabled, files with the same filename but different format will be overwritten.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'DuplicateObjectBehavior' && .value == 'Overwrite' } && ._children{ .key == 'OverwriteBehavior' && .value != 'Metadata' }}", DefaultValue = false)]
        public bool OverwriteDifferentFormat { get; set; }

        /// <summary>
        /// Virtual, so subclasses can replace the conditions that MatchesFilterConditions uses.
        /// </summary>
        [DataMember(Order = 11, Name = "FilterConditions")]
        [JsonConfEditor(IsRequired = false, DefaultValue = null, Label = "Filter Conditions", Hidden = false, HelpText = "Optional search conditions used to find the targets.")]
        public virtual SearchConditionsJA FilterConditions { get; set; }

        public bool MatchesFilterConditions(MFiles.VAF.Common.ObjVerEx obj)
        {
            // The order of tests matters. Null is checked before Any(), and IsMatch runs only when
            // at least one condition exists. For example, an empty set returns true without
            // evaluating obj.
            return FilterConditions == null ||
                   !FilterConditions.Any() ||
                   FilterConditions.IsMatch(obj);
        }   
    }
}
