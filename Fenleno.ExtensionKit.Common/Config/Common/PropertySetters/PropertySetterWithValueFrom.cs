/*
 * Produces a property value after choosing which object to read from. The source can be the
 * trigger source, a given vault search result, or a search built from the static and dynamic
 * filters, sort and exclude flag. ValueFrom.GetObjects resolves the source object or objects, and
 * the base setter's CreatePropertyValue turns them and the target into a value. Failures are
 * rethrown or logged depending on the caller's error-handling behaviour. The static
 * CreatePropertyValues applies this to a whole list of setters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    [DataContract]
    public class PropertySetterWithValueFrom : PropertySetter
    {
        /// <summary>
        /// One logger shared by all instances, used only for the Continue error path.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private ValueFromExt valueFrom;
        private IEnumerable<Filter> vaultSearchFilters;
        private IEnumerable<DynamicSearchConditions> dynamicSearchFilters;
        private VaultSearchSort specifySearchSort;
        private bool excludeSourceFromVaultSearchResults;

        /// <summary>
        /// Defaults to Source in the editor; choosing Specify reveals the search settings below.
        /// </summary>
        [DataMember(Order = 1, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFromExt.Source, HelpText = "Whether to get property value to use in new property dynamic expression from trigger source, from vault search object, or from explicitly specified search.")]
        public ValueFromExt ValueFrom { get => this.valueFrom; set => this.valueFrom = value; }

        [DataMember(Order = 2, Name = "VaultSearchFilters")]
        [JsonConfEditor
        (
            IsRequired = false,
            ChildName = "Static search filter",
            Label = "Static search filters for Value from",
            HelpText = "Static vault search filters. " +
            "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
            "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
            Hidden = true,
            ShowWhen = ".parent{" +
            "  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}"
        )]
        public IEnumerable<Filter> StaticVaultSearchFilters { get => vaultSearchFilters; set => vaultSearchFilters = value; }

        /// <summary>
        /// Expressions in these filters are resolved from the trigger source, while the static
        /// filters are used as configured.
        /// </summary>
        [DataMember(Order = 3, Name = "DynamicVaultSearchFilters")]
        [JsonConfEditor
        (
            IsRequired = false,
            DefaultValue = null,
            ChildName = "Dynamic search filter",
            Label = "Dynamic search filters for Value from",
            HelpText = "Dynamic vault search filters. Dynamic expressions in these filters will be resolved from trigger source. " +
            "\nMultiple search filters are combined with OR operator (at least one must be satisfied). " +
            "\nMultiple search conditions inside a single search filter are combined with AND operator (all must be satisfied).",
            Hidden = true,
            ShowWhen = ".parent{"+
            "  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}")]
        public IEnumerable<DynamicSearchConditions> DynamicSearchFilters { get => dynamicSearchFilters; set => dynamicSearchFilters = value; }

        [DataMember(Order = 4, Name = "SpecifySearchSort")]
        [JsonConfEditor
        (
            IsRequired = false,
            Label = "Search results sort",
            HelpText = "Sort search results.",
            Hidden = true,
            ShowWhen = ".parent{" +
            "  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}"
        )]
        public VaultSearchSort SpecifySearchSort { get => specifySearchSort; set => specifySearchSort = value; }

        [DataMember(Order = 5, Name = "ExcludeSourceFromVaultSearchResults")]
        [JsonConfEditor
        (
            IsRequired = false,
            DefaultValue = false,
            Label = "Exclude source from search results",
            HelpText = "Whether to exclude source object from vault search results.",
            Hidden = true,
            ShowWhen = ".parent{" +
            "  ._children{ .key == 'ValueFrom' && .value == 'Specify' }}"
        )]
        public bool ExcludeSourceFromVaultSearchResults { get => excludeSourceFromVaultSearchResults; set => excludeSourceFromVaultSearchResults = value; }

        /// <summary>
        /// Returns null, not an empty sequence, when setters is null. Null setters and setters that
        /// produce null are dropped. The result is a deferred LINQ query: values are built,
        /// searches run and Stop exceptions thrown only when it is enumerated, and again on each
        /// further enumeration.
        /// </summary>
        public static IEnumerable<MFilesAPI.PropertyValue> CreatePropertyValues
        (
            IEnumerable<PropertySetterWithValueFrom> setters,
            ObjVerEx triggerSource,
            ObjVerEx vaultSearchResult,
            ObjVerEx target,
            ErrorHandlingBehaviour propertyErrorHandlingBehaviour
        )
        {
            if (setters == null)
                return null;

            return setters.Select(s => s?.CreatePropertyValue(triggerSource, vaultSearchResult, target, propertyErrorHandlingBehaviour)).Where(s => s != null);
        }

        public MFilesAPI.PropertyValue CreatePropertyValue
        (
            ObjVerEx triggerSource,
            ObjVerEx vaultSearchResult,
            ObjVerEx target,
            ErrorHandlingBehaviour propertyErrorHandlingBehaviour
        )
        {
            try
            {
                // Passes every search setting, so when ValueFrom is Specify the configured
                // filters, sort and exclude flag decide the source objects; the other ValueFrom
                // choices use triggerSource or vaultSearchResult.
                var source = this.ValueFrom.GetObjects
                (
                    triggerSource: triggerSource,
                    vaultSearchResult: vaultSearchResult,
                    excludeSourceFromVaultSearchResults: excludeSourceFromVaultSearchResults,
                    staticVaultSearchFilters: StaticVaultSearchFilters, 
                    dynamicSearchFilters: DynamicSearchFilters,
                    specifySearchSort: SpecifySearchSort
                );

                // The base overload builds the value from the resolved source objects and the
                // target.
                return this.CreatePropertyValue(source, target);
            }
            catch (Exception ex)
            {
                // Catches every exception, from the search as well as from value creation, so the
                // chosen behaviour applies to both.
                switch(propertyErrorHandlingBehaviour)
                {
                    case ErrorHandlingBehaviour.Stop:
                        // Wraps the original exception as the inner exception and names the
                        // failing property, so the calling rule stops.
                        throw new PropertySetException(this.Property, $"Error setting property {this.Property}. Stopping rule execution because property error handling behaviour set to Stop.", ex);
                        
                    case ErrorHandlingBehaviour.Continue:
                        // Logs a warning with the exception and the property, then falls through
                        // to return null.
                        log.Warn(ex, "Error setting property {Property}. Continuing rule execution because error handling behaviour set to Continue.", this.Property);
                        break;
                }              
            }

            // Reached after a Continue failure or for any behaviour value not listed, in which
            // case the exception is swallowed without logging. CreatePropertyValues filters out
            // this null.
            return null;
        }
    }
}
