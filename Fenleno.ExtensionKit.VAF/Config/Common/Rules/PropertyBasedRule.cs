/*
 * Abstract configuration base for rules that calculate a single property. It stores the target
 * property, filter conditions and stop conditions (each list combined with OR), and several flags.
 * The settings are applied in two ways: Matches tests one loaded object version in memory, while
 * GetSearchConditions turns the same settings into vault searches that find candidate objects, one
 * search per filter. Both paths require the object to have the target property. Only Matches also
 * checks Enabled and the stop conditions, so search results can include objects that Matches
 * rejects.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Common.Rules
{
    /// <summary>
    /// PropertyBasedRule
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public abstract class PropertyBasedRule : Rule
    {
        /// <summary>
        /// The editor asks for a value, but the MFPropertyDef attribute does not, so a stored rule
        /// can hold null or an unresolved identifier; Matches returns false for either.
        /// </summary>
        [DataMember(Order = 4, Name = "Property")]
        [JsonConfEditor(IsRequired = true, Label = "Property", HelpText = "Property whose value will be calculated.")]
        [MFPropertyDef(Required = false)]
        public virtual MFIdentifier Property { get; set; }

        /// <summary>
        /// An empty list means no filtering, both in Matches and in the generated searches.
        /// </summary>
        private IEnumerable<Filter> _filterConditions = new List<Filter>();

        /// <summary>
        /// One matching filter is enough. A filter whose SearchConditions is null counts as not
        /// matching.
        /// </summary>
        [DataMember(Order = 5, Name = "FilterConditions")]
        [JsonConfEditor(Label = "Filter conditions", ChildName = "Filter condition",
            HelpText = "Optional filters that the object must match in order for property to be calculated. Multiple filters are combined with OR operator.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual IEnumerable<Filter> FilterConditions
        {
            get
            {
                return _filterConditions;
            }
            set
            {
                _filterConditions = value;
            }
        }

        private IEnumerable<Filter> _stopConditions = new List<Filter>();

        /// <summary>
        /// Any one matching stop condition blocks the calculation even when a filter matches. A
        /// null or empty list never blocks.
        /// </summary>
        [DataMember(Order = 6, Name = "StopConditions")]
        [JsonConfEditor(Label = "Stop conditions", ChildName = "Stop condition",
            HelpText = "Optional stop conditions. When object matches stop conditions, property is no longer calculated. Multiple stop conditions are combined with OR operator.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual IEnumerable<Filter> StopConditions
        {
            get
            {
                return _stopConditions;
            }
            set
            {
                _stopConditions = value;
            }
        }

        private bool _updateMetadataInFiles = false;

        [DataMember(Order = 7, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Update metadata in file",
            HelpText = "When object metadata is changed it will be automatically updated in document associated with it.\nAll changes will be available in preview card with no need for check out.",
            Hidden = true,
            DefaultValue = false)]
        public virtual bool UpdateMetadataInFiles
        {
            get
            {
                return _updateMetadataInFiles;
            }
            set
            {
                _updateMetadataInFiles = value;
            }
        }

        private bool _recalculateProperties = false;

        /// <summary>
        /// The serialized name is "Recalculate", not the property name, so stored configurations
        /// depend on that Name staying unchanged.
        /// </summary>
        [DataMember(Order = 8, Name = "Recalculate")]
        [JsonConfEditor(Label = "Recalculate properties", ChildName = "Recalculate properties",
        HelpText = "If is true it will recalculate properties when clicked on dashboard.",
        DefaultValue = false,
        ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual bool RecalculateProperties
        {
            get
            {
                return _recalculateProperties;
            }
            set
            {
                _recalculateProperties = value;
            }
        }

        private bool _businessCritical = false;

        [DataMember(Order = 10000, Name = "BusinessCritical")]
        [JsonConfEditor(DefaultValue = false, Label = "Business critical", HelpText = "If set to true, rule will be logged in SEQ.",
        Hidden = true,
        ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public virtual bool BusinessCritical
        {
            get
            {
                return _businessCritical;
            }
            set
            {
                _businessCritical = value;
            }
        }

        /// <summary>
        /// Checks run from cheapest to costliest. Example: filters A and B, where only B matches,
        /// plus stop condition S, which does not match, give true; if S also matched, the result
        /// would be false.
        /// </summary>
        public bool Matches(ObjVerEx obj)
        {
            if (!Enabled) return false;

            if (obj == null)
                return false;

            // An identifier that has not resolved to a vault ID cannot be looked up on the object,
            // so the rule does not match.
            if (Property == null || !Property.IsIDAvailable)
                return false;

            if (!obj.HasProperty(Property)) return false;

            // With a null or empty list this step is skipped; otherwise at least one filter must
            // match.
            if (FilterConditions != null &&
                FilterConditions.Any() &&
                !FilterConditions.Any(c => c?.SearchConditions?.IsMatch(obj) == true))
            {
                return false;
            }

            if (StopConditions != null &&
                StopConditions.Any() &&
                StopConditions.Any(c => c?.SearchConditions?.IsMatch(obj) == true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This is an iterator, so no builder is created until the result is enumerated. A null
        /// filter list is treated as empty and yields one property-only search. Three filters yield
        /// three searches, which are meant to be combined with OR.
        /// </summary>
        public virtual IEnumerable<MFSearchBuilder> GetSearchConditions(Vault vault)
        {
            var filterConditions = this.FilterConditions ?? new Filter[] { };

            if (!filterConditions.Any())
            {
                yield return GetPropertySearchCondition(vault);
                yield break;
            }

            foreach (var filterCondition in filterConditions)
            {
                yield return GetFilterSearchConditions(filterCondition, vault);
            }
        }

        protected virtual MFSearchBuilder GetPropertySearchCondition(Vault vault)
        {
            // Deleted objects are excluded from every search built here.
            var builder = new MFSearchBuilder(vault).Deleted(false);

            if (builder == null)
                return null;

            return builder.PropertyNotMissing(Property);
        }

        protected virtual MFSearchBuilder GetFilterSearchConditions(Filter filter, Vault vault)
        {
            var builder = new MFSearchBuilder(vault).Deleted(false);

            if (builder == null)
                return null;

            // The builder is changed in place, so its return value can be ignored.
            builder.PropertyNotMissing(Property);

            // A null filter or null SearchConditions gives an empty sequence. That leaves only the
            // not-deleted and property-present conditions, the same as GetPropertySearchCondition.
            var filterConditions = filter?.SearchConditions?.ToApiObject(vault)?.Cast<SearchCondition>();

            if (filterConditions == null)
                filterConditions = new SearchCondition[] { };

            foreach (SearchCondition condition in filterConditions)
                if (builder?.Conditions != null)
                    builder.Conditions.Add(-1, condition);

            return builder;
        }
    }
}
