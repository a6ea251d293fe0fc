/*
 * Holds one orchestrated rule choice as a module name plus a rule alias kept separately for each
 * module. RuleModule is chosen from module options. Each module has its own alias property, given
 * its module name for its options and shown in the editor only when RuleModule equals that name.
 * RuleAlias reads back the alias for whichever module is selected, so callers get one value
 * without knowing which property holds it. Alias properties of modules that are not selected keep
 * whatever they held and are simply never read.
 */
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using Fenleno.ExtensionKit.Modules.Orchestrator.Config;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Orchestrator.Configuration
{
    public class OrchestratedRule
      : OrchestratedRuleBase
    {
        /// <summary>
        /// This module name drives both RuleAlias and the ShowWhen conditions below. Its values
        /// must match the switch case labels exactly, since a C# string switch compares ordinally
        /// and case-sensitively.
        /// </summary>
        [DataMember(Order = 1, Name = "RuleModule")]
        [JsonConfEditor(IsRequired = true, TypeEditor = "options", Label = "Module", HelpText = "Module of rule to execute.")]
        [ValueOptions(typeof(OrchestratedModuleOptions))]
        public override string RuleModule { get; set; }

        /// <summary>
        /// Computed from RuleModule on every read and marked IgnoreDataMember, so only the alias
        /// properties are stored. Only a getter is defined here, so assigning a value through this
        /// override isn't possible.
        /// </summary>
        [IgnoreDataMember]
        public override string RuleAlias 
        { 
            get
            {
                // For example, RuleModule "Validator" with ValidatorRuleAlias "X" yields "X", even
                // if CopyPropertiesRuleAlias still holds an older value. A null RuleModule matches
                // no case label and falls to default.
                switch (this.RuleModule)
                {
                    case "CalculatedProperties":
                        return CalculatedPropertiesRuleAlias;
                    case "CopyProperties":
                        return CopyPropertiesRuleAlias;
                    case "EmailNotifications":
                        return EmailNotificationsRuleAlias;
                    case "ObjectCreator":
                        return ObjectCreatorRuleAlias;
                    case "Validator":
                        return ValidatorRuleAlias;
                    case "Integration":
                        return IntegrationRuleAlias;
                    case "ExtensionMethods":
                        return ExtensionMethodsRuleAlias;
                    case "HttpIntegration":
                        return HttpIntegrationRuleAlias;
                    case "ExcelIntegration":
                        return ExcelIntegrationRuleAlias;
                    case "ExtendedReporting":
                        return ExtendedReportingRuleAlias;
                    case "Versioning":
                        return VersioningRuleAlias;
                    case "DataTransfer":
                        return DataTransferRuleAlias;
                    case "VaultToVaultSync":
                        return VaultToVaultSyncRuleAlias;
                    // Three module names differ from their property names: "MacroProperties" reads
                    // AutoPropertiesRuleAlias, and below, "SqlPropertyBuilder" reads
                    // PropertyBuilderRuleAlias and "WordIntegration" reads WordReaderRuleAlias.
                    // Renaming either side also means updating the matching ShowWhen and
                    // ValueOptionsAttributeExt strings.
                    case "MacroProperties":
                        return AutoPropertiesRuleAlias;
                    case "AutoNumberingProperties":
                        return AutoNumberingPropertiesRuleAlias;
                    case "SqlPropertyBuilder":
                        return PropertyBuilderRuleAlias;
                    case "WordIntegration":
                        return WordReaderRuleAlias;
                    case "WordWriter":
                        return WordWriterRuleAlias;
                    case "ExcelWriter":
                        return ExcelWriterRuleAlias;
                    // Any module name without a case, including an empty string or a newly added
                    // module, yields null. Adding a module therefore needs a new case here as well
                    // as a new alias property.
                    default:
                        return null;
                }
            }
        }
        
        /// <summary>
        /// Every alias property follows one pattern. Hidden keeps it out of the editor by default,
        /// ShowWhen reveals it when the sibling RuleModule equals the module name, and
        /// ValueOptionsAttributeExt gets that same name along with OrchestratedRuleOptions. All of
        /// them share Order = 2, which places them after RuleModule.
        /// </summary>
        [DataMember(Order = 2, Name = "CalculatedPropertiesRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'CalculatedProperties' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "CalculatedProperties")]
        public string CalculatedPropertiesRuleAlias { get; set; }

        /// <summary>
        /// Read by RuleAlias when RuleModule is "CopyProperties". It is optional in the editor, so
        /// it may stay null, and RuleAlias then returns null as well.
        /// </summary>
        [DataMember(Order = 2, Name = "CopyPropertiesRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'CopyProperties' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "CopyProperties")]
        public string CopyPropertiesRuleAlias { get; set; }

        [DataMember(Order = 2, Name = "EmailNotificationsRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'EmailNotifications' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "EmailNotifications")]
        public string EmailNotificationsRuleAlias { get; set; }

        [DataMember(Order = 2, Name = "ObjectCreatorRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'ObjectCreator' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "ObjectCreator")]
        public string ObjectCreatorRuleAlias { get; set; }

        /// <summary>
        /// Each alias is serialized under its own name, so a stored configuration can hold values
        /// for several modules at once, even though only the selected one is used.
        /// </summary>
        [DataMember(Order = 2, Name = "ValidatorRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'Validator' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "Validator")]
        public string ValidatorRuleAlias { get; set; }

        [DataMember(Order = 2, Name = "IntegrationRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'Integration' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "Integration")]
        public string IntegrationRuleAlias { get; set; }

        [DataMember(Order = 2, Name = "ExtensionMethodsRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'ExtensionMethods' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "ExtensionMethods")]
        public string ExtensionMethodsRuleAlias { get; set; }

        [DataMember(Order = 2, Name = "HttpIntegrationRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'HttpIntegration' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "HttpIntegration")]
        public string HttpIntegrationRuleAlias { get; set; }

        /// <summary>
        /// ExcelIntegration and ExcelWriter below are separate modules with separate alias
        /// properties, so a rule chosen for one is not visible through the other.
        /// </summary>
        [DataMember(Order = 2, Name = "ExcelIntegrationRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'ExcelIntegration' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "ExcelIntegration")]
        public string ExcelIntegrationRuleAlias { get; set; }

        [DataMember(Order = 2, Name = "ExtendedReportingRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'ExtendedReporting' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "ExtendedReporting")]
        public string ExtendedReportingRuleAlias { get; set; }

        [DataMember(Order = 2, Name = "VersioningRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'Versioning' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "Versioning")]
        public string VersioningRuleAlias { get; set; }

        [DataMember(Order = 2, Name = "DataTransferRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'DataTransfer' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "DataTransfer")]
        public string DataTransferRuleAlias { get; set; }

        [DataMember(Order = 2, Name = "VaultToVaultSyncRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'VaultToVaultSync' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "VaultToVaultSync")]
        public string VaultToVaultSyncRuleAlias { get; set; }

        /// <summary>
        /// The member name, DataMember name and RuleAlias case all use AutoProperties, while the
        /// module string is "MacroProperties". Stored configurations key this value under
        /// "AutoPropertiesRuleAlias".
        /// </summary>
        [DataMember(Order = 2, Name = "AutoPropertiesRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'MacroProperties' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "MacroProperties")]
        public string AutoPropertiesRuleAlias { get; set; }

        [DataMember(Order = 2, Name = "AutoNumberingPropertiesRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'AutoNumberingProperties' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "AutoNumberingProperties")]
        public string AutoNumberingPropertiesRuleAlias { get; set; }

        /// <summary>
        /// Shown and read when RuleModule is "SqlPropertyBuilder", while the stored key stays
        /// "PropertyBuilderRuleAlias".
        /// </summary>
        [DataMember(Order = 2, Name = "PropertyBuilderRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'SqlPropertyBuilder' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "SqlPropertyBuilder")]
        public string PropertyBuilderRuleAlias { get; set; }

        /// <summary>
        /// Shown and read when RuleModule is "WordIntegration"; WordWriter has its own property
        /// below.
        /// </summary>
        [DataMember(Order = 2, Name = "WordReaderRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'WordIntegration' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "WordIntegration")]
        public string WordReaderRuleAlias { get; set; }

        [DataMember(Order = 2, Name = "WordWriterRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'WordWriter' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "WordWriter")]
        public string WordWriterRuleAlias { get; set; }

        /// <summary>
        /// RuleAlias returns this property for "ExcelWriter". Adding a module means adding a
        /// property of this same shape plus its switch case.
        /// </summary>
        [DataMember(Order = 2, Name = "ExcelWriterRuleAlias")]
        [JsonConfEditor(IsRequired = false, TypeEditor = "options", Label = "Rule", HelpText = "Rule to execute.", Hidden = true, ShowWhen = ".parent._children{.key == 'RuleModule' && .value == 'ExcelWriter' }")]
        [ValueOptionsAttributeExt(typeof(OrchestratedRuleOptions), "ExcelWriter")]
        public string ExcelWriterRuleAlias { get; set; }
    }
}
