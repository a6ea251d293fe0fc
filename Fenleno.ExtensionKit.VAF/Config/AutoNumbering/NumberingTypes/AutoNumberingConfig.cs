/*
 * Holds the settings shared by auto-numbering types: where numbering starts (a static default or
 * the largest value found in the vault), how that vault search is bounded and filtered, and the
 * grouping conditions that scope it. Callers go through CalculateVersionNumber, which forwards to
 * the CalculateNextVersion that each concrete type supplies, and each type also defines its own
 * ValueIncrement.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Numbering;
using Fenleno.ExtensionKit.VAF.Config.Common.Numbering;

namespace Fenleno.ExtensionKit.VAF.Config.AutoNumbering.NumberingTypes
{
    [DataContract]
    public abstract class AutoNumberingConfig : NumberingConfig
    {
        /// <summary>
        /// DefaultValue starts from the configured default; Vault starts from the largest matching
        /// property value found by a grouped search.
        /// </summary>
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Start numbering from", HelpText = "Value numbering should start from. \n- DefaultValue - start numbering from specified static default value \n- Vault - search for objects in vault that match specified grouping conditions and contain this numbering property and start numbering from biggest found value of property.", IsRequired = false, DefaultValue = StartNumberingFrom.DefaultValue)]
        [DataMember(Order = 0, Name = "StartNumberingFrom")]
        public StartNumberingFrom StartNumberingFrom { get; set; }

        /// <summary>
        /// The backing field gives 60 seconds when no value is set; the editor limits input to
        /// 1..90, but the setter itself enforces no range.
        /// </summary>
        private int searchTimeout = 60;

        /// <summary>
        /// Shown in the editor only when StartNumberingFrom is Vault, because only the vault search
        /// uses this timeout.
        /// </summary>
        [DataMember(Name = "SearchTimeout", Order = 1)]
        [MFiles.VAF.Configuration.JsonConfIntegerEditor(Label = "Search timeout (sec)", DefaultValue = 60, Min = 1, Max = 90, IsRequired = false,
            HelpText = "Search timeout in seconds. Value should always be between 1 and 90 seconds. \nThis timeout is applied to search operation that retrieves max value of property from vault.",
            Hidden = true, ShowWhen = ".parent { ._children{.key == 'StartNumberingFrom' && .value == 'Vault'} }")]
        public int SearchTimeout { get => searchTimeout; set => searchTimeout = value; }

        [DataMember(Order = 2, Name = "AlwaysSearch")]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Always search", DefaultValue = false, IsRequired = false, HelpText = "Always search objects in vault when calculating value.")]
        public bool AlwaysSearch { get; set; }

        private bool includeDeleted;
        [DataMember(Order = 3, Name = "IncludeDeleted")]
        [MFiles.VAF.Configuration.JsonConfEditor(Label = "Include deleted objects", DefaultValue = false, IsRequired = false, HelpText = "Include deleted objects when searching in vault.", Hidden = true, ShowWhen = ".parent { ._children{.key == 'StartNumberingFrom' && .value == 'Vault'} }")]
        public override bool IncludeDeleted { get => includeDeleted; set => includeDeleted = value; }

        /// <summary>
        /// Grouping conditions that select which vault objects take part in the search for the
        /// largest existing value.
        /// </summary>
        [MFiles.VAF.Configuration.JsonConfEditor(IsRequired = false, ChildName = "Grouping", Label = "Grouping", HelpText = "Grouping conditions for numbering.")]
        [DataMember(Order = 9, Name = "GroupBy")]
        public override IEnumerable<Grouping> GroupBy { get; set; }

        /// <summary>
        /// Public entry point whose only step is the call to CalculateNextVersion, so a subclass
        /// can override this method to wrap the calculation while still implementing the abstract
        /// step.
        /// </summary>
        public virtual INumbering CalculateVersionNumber(INumbering curr, MFiles.VAF.Common.ObjVerEx obj, MFiles.VAF.Configuration.MFIdentifier prop)
        {
            return CalculateNextVersion(curr, obj, prop);
        }

        /// <summary>
        /// Receives the property's current numbering and returns the next one; each concrete
        /// numbering type supplies this logic.
        /// </summary>
        protected abstract INumbering CalculateNextVersion(INumbering curr, MFiles.VAF.Common.ObjVerEx obj, MFiles.VAF.Configuration.MFIdentifier prop);

        /// <summary>
        /// Abstract so each numbering type declares its own default step and editor attributes.
        /// </summary>
        public abstract int ValueIncrement { get; set; }
    }
}
