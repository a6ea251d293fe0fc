/*
 * Defines the configuration for a trigger-based rule with HTTP settings and target properties set
 * from the HTTP response, plus a helper that trims a list of result strings by cardinality. The
 * rule's serialized ExecutionMode member feeds the read-only ExecutionMode override exposed to the
 * base rule type. UpdateMetadataInFiles is overridden only to hide it in the editor with a false
 * default.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using ResultCardinality = Fenleno.ExtensionKit.VAF.Config.Common.ResultCardinality;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Http
{
    public static class ResultCardinalityExtensions
    {
        /// <summary>
        /// Always returns a new list, never null, and a null input becomes an empty list. With
        /// Object only the first item is kept, so ["a","b"] becomes ["a"] and [] stays []. Array,
        /// an unset cardinality or any other value return every item in order.
        /// </summary>
        public static List<string> ApplyResultCardinality(this IEnumerable<string> items, global::Fenleno.ExtensionKit.VAF.Config.Common.ResultCardinality? propResultCardinality)
        {
            var data = items?.ToList() ?? new List<string>();

            if (propResultCardinality.HasValue)
                switch (propResultCardinality.Value)
                {
                    case global::Fenleno.ExtensionKit.VAF.Config.Common.ResultCardinality.Object:
                        // Any() guards the empty case, so an empty input gives an empty list
                        // rather than a list holding one null.
                        return data.Any() ? new List<string> { data.FirstOrDefault() } : new List<string>();
                    case global::Fenleno.ExtensionKit.VAF.Config.Common.ResultCardinality.Array:
                        return data;
                    default:
                        return data;
                }
            else
                return data;
        }
    }

    [DataContract]
    [JsonConfEditor(
        NameMember = nameof(Name)
    )]
    public class HttpIntegrationRule : TriggerBasedRule
    {
        /// <summary>
        /// A freshly constructed rule starts with an empty list of target properties instead of
        /// null.
        /// </summary>
        private IEnumerable<TargetProperty> _propertiesToSet = new List<TargetProperty>();
        private HttpSettings _httpSettings;
        private ValueFrom _propertiesTo;
        private ExecutionMode _runInEventHandler;
        private bool _updateMetadataInFiles;

        /// <summary>
        /// High Order values sort these members after any member with a lower Order.
        /// </summary>
        [DataMember(Order = 10001, Name = "HttpSettings")]
        [JsonConfEditor(Label = "HTTP settings",
            IsRequired = false,
            HelpText = "HTTP settings.")]
        public HttpSettings HttpSettings
        {
            get
            {
                return _httpSettings;
            }

            set
            {
                _httpSettings = value;
            }
        }

        [DataMember(Order = 10002, Name = "SetProperties")]
        [JsonConfEditor(Label = "Set properties", HelpText = "Set properties from HTTP response.")]
        public IEnumerable<TargetProperty> ResultProperties { get => _propertiesToSet; set => _propertiesToSet = value; }

        [DataMember(Order = 10003, Name = "SetPropertiesOn")]
        [JsonConfEditor(Label = "Set properties on",
            IsRequired = false,
            DefaultValue = ValueFrom.Source,
            HelpText = "Object to set properties on.")]
        public ValueFrom SetPropertiesOn { get => _propertiesTo; set => _propertiesTo = value; }

        /// <summary>
        /// Serialized under the name ExecutionMode while the C# property is ExecutionModeConfig, so
        /// the overriding ExecutionMode property below can stay read-only and out of serialization.
        /// </summary>
        [DataMember(Order = 10004, Name = "ExecutionMode")]
        [JsonConfEditor(Label = "Execution mode",
            IsRequired = false,
            DefaultValue = ExecutionMode.EventHandler,
            HelpText = "Defines when rule is executed: \n- EventHandler: during object check in. \n- Background: in background, after object has been checked in.")]
        public ExecutionMode ExecutionModeConfig { get => _runInEventHandler; set => _runInEventHandler = value; }

        [DataMember(Order = 10005, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Update metadata in file",
            HelpText = "Update metadata in file.",
            Hidden = true,
            DefaultValue = false
            )]
        public override bool UpdateMetadataInFiles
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

        /// <summary>
        /// Excluded from serialization so there is no second member named ExecutionMode; it only
        /// forwards to ExecutionModeConfig.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode { get => ExecutionModeConfig; }
    }
}
