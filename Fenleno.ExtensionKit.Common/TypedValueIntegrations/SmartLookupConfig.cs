/*
 * Configuration for smart lookup: an on/off switch, a fuzzy-match threshold and a time limit for
 * the matching loop, each with an editor label, help text, range and default. The property
 * initializers repeat the editor defaults of 0.8 and 60, so objects created in code start with the
 * same values as the editor. The member names set on the data members are the keys the values are
 * stored under.
 */
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.ConfigurationStorage;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.ConfigurationMapper.Attributes;
using Fenleno.ExtensionKit.ConfigurationMapper.Attributes.Editors;

namespace Fenleno.ExtensionKit.Common.TypedValueIntegrations
{
    [DataContract]
    public class SmartLookupConfig
    {
        [DataMember(Order = 0, Name = "Enabled")]
        [JsonConfEditor(
            Label = "Enable smart lookup",
            HelpText = "When enabled, the system attempts to match response values to existing lookup items using normalization and fuzzy matching when an exact match cannot be found.",
            DefaultValue = false,
            IsRequired = false
        )]
        public bool Enabled
        {
            get; set;
        }

        /// <summary>
        /// Stored on a 0 to 1 scale. SmartLookupHelper compares its 0 to 100 scores against the
        /// settings Threshold multiplied by 100, so a value of 0.8 accepts a best score of 80 or
        /// more.
        /// </summary>
        [DataMember(Order = 1, Name = "Threshold")]
        [JsonConfFloatEditor(
            Label = "Match threshold",
            HelpText = "Threshold for setting item returned from a fuzzy match. If the confidence is below this value matched item will not be applied.",
            Min = 0,
            Max = 1,
            DefaultValue = 0.8,
            IsRequired = false
        )]
        public double Threshold { get; set; } = 0.8;

        /// <summary>
        /// The editor bounds this to at least 1 second and sets no upper limit.
        /// </summary>
        [DataMember(Order = 3, Name = "FuzzyTimeoutSeconds")]
        [JsonConfIntegerEditor(
            Label = "Fuzzy match timeout (sec)",
            HelpText = "Maximum time in seconds allowed for the fuzzy matching loop. If matching takes longer than this limit, smart lookup is aborted for that value and the standard fallback (Create if doesn't exist) applies if enabled. Increase for large object sets where thoroughness matters; decrease for time-sensitive rules. Default is 60.",
            Min = 1,
            DefaultValue = 60,
            IsRequired = false
        )]
        public int FuzzyTimeoutSeconds { get; set; } = 60;
    }
}
