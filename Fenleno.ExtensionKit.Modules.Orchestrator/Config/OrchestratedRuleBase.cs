/*
 * Base for a rule that the orchestrator runs: subclasses supply the module and alias, and this
 * class holds error handling, the choice of rule source and the optional search for an explicit
 * source. GetSources turns that choice into the objects the rule should run on, taken from the
 * orchestrator's source, its vault search result, or a configured search.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.Modules.Orchestrator.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(RuleAlias))]
    public abstract class OrchestratedRuleBase
    {
        /// <summary>
        /// Starts at Stop so an instance built without this member matches the editor default.
        /// </summary>
        private ErrorHandlingBehaviour onError = ErrorHandlingBehaviour.Stop;
        private OrchestratedSource sourceType;
        /// <summary>
        /// Stays null unless configured, in which case GetSources returns null for Specify.
        /// </summary>
        private TriggerSourceObjWithDynamicConditions ruleSource;

        [DataMember(Order = 1, Name = nameof(RuleModule))]
        public abstract string RuleModule { get; set; }

        /// <summary>
        /// Read-only yet serialized; the class-level editor attribute uses it as the display name
        /// of each rule.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(RuleAlias))]
        public abstract string RuleAlias { get; }

        [DataMember(Order = 3, Name = nameof(OnError))]
        [JsonConfEditor(IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Stop,
            Label = "On error", HelpText = "Rule error handling.")]
        public ErrorHandlingBehaviour OnError
        {
            get => onError;
            set => onError = value;
        }

        [DataMember(Order = 4, Name = nameof(RuleSourceType))]
        [JsonConfEditor(Label = "Rule source", DefaultValue = OrchestratedSource.Source,
            HelpText = "Object that the rule will be triggered on. \n" +
                       " - Source: Orchestrator rule source \n" +
                       " - VaultSearch: Orchestrator rule vault search result \n" +
                       " - Specify: Another object. ")]
        public OrchestratedSource RuleSourceType
        {
            get => sourceType;
            set => sourceType = value;
        }

        /// <summary>
        /// The ShowWhen expression reveals this member only when the sibling RuleSourceType value
        /// is Specify.
        /// </summary>
        [DataMember(Order = 5, Name = nameof(ExplicitSource))]
        [JsonConfEditor(IsRequired = false, Label = "Rule source object",
            HelpText = "Search conditions to find object that the rule will be triggered on.",
            Hidden = true, ShowWhen = ".parent._children{ .key == 'RuleSourceType' && .value == 'Specify' }")]
        public TriggerSourceObjWithDynamicConditions ExplicitSource
        {
            get => ruleSource;
            set => ruleSource = value;
        }

        /// <summary>
        /// For Source or VaultSearch this returns a one-item array, whose item is null when that
        /// argument was null; callers must also expect a null result for Specify without an
        /// explicit source.
        /// </summary>
        public IEnumerable<ObjVerEx> GetSources(ObjVerEx source, ObjVerEx searchResult, int searchTimeoutInSeconds)
        {
            switch (this.RuleSourceType)
            {
                case OrchestratedSource.Source:
                    return new[] { source };
                case OrchestratedSource.VaultSearch:
                    return new[] { searchResult };
                case OrchestratedSource.Specify:
                    if (ExplicitSource == null)
                        return null;

                    // Only the source object and timeout are passed to the search; the vault
                    // search result plays no part here.
                    return ExplicitSource.Find(source, searchTimeoutInSeconds);
                // Any value outside the three handled enum members throws instead of returning an
                // empty result.
                default:
                    throw new ArgumentOutOfRangeException(nameof(RuleSourceType),
                        "Invalid rule source type set in config.");
            }
        }
    }
}
