/*
 * Configures one property-operation rule and finds the objects it works on. The copy mode chooses
 * between two paths. On the triggering object itself, the rule uses Mappings. Otherwise it copies
 * to targets described by TargetObj, and unless ExecutionModeConfig is set, the mode also decides
 * whether the rule runs in the event handler or in a background transaction. GetTargets dispatches
 * on TargetObj.FindTargets to either a reference walk or the configured searches. GetSource walks
 * references the opposite way, from a target back to the first candidate TriggerObj accepts. The
 * serialized configuration fields feed read-only overrides exposed to the base rule.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.PropertyOperations.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class PropertyOperationsRule : TriggerBasedRule
    {
        /// <summary>
        /// The default OnSourceObject makes ExecutionMode resolve to EventHandler. The editor also
        /// uses this value to hide TriggerOnTargetChange and Target and to show Properties.
        /// </summary>
        [DataMember(Order = 12, Name = "CopyMode")]
        [JsonConfEditor(IsRequired = false, DefaultValue = CopyMode.OnSourceObject, Label = "Copy mode", HelpText = "Determines whether properties will be copied from source to target object, or on the same object.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public CopyMode Mode { get; set; } = CopyMode.OnSourceObject;

        /// <summary>
        /// The editor hides this setting when copy mode is OnSourceObject, because that mode has no
        /// separate target object whose change could trigger the rule.
        /// </summary>
        [DataMember(Order = 13, Name = "TriggerOnTargetChange")]
        [JsonConfEditor(IsRequired = false, DefaultValue = true, Label = "Trigger on target change", HelpText = "When set to false, rule will trigger only on source object change." +
            "If set to true, rule will trigger on source and target object change.", HideWhen = ".parent._children{(.key == 'CopyMode' && .value == 'OnSourceObject') }")]
        public bool TriggerOnTargetChange { get; set; } = true;

        /// <summary>
        /// Source object.
        /// </summary>
        [DataMember(Order = 14, Name = "Source")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger source", HelpText = "For event based triggers, these filters define source object whose change will trigger rule execution. \n" +
            "For Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on.", HideWhen = ".parent._children{(.key == 'Trigger' && (.value == 'Orchestrated' || .value == 'ObjectLeftState' ))}")]
        public override TriggerSourceObj TriggerObjConfig { get; set; }

        /// <summary>
        /// Target object. Target properties will be copied to.
        /// </summary>
        [DataMember(Order = 100, Name = "Target")]
        [JsonConfEditor(IsRequired = false, Hidden = false, HideWhen = ".parent._children{ .key == 'CopyMode' && .value == 'OnSourceObject' }", HelpText = "Target object properties will be copied to.")]
        public TargetObjectWithMappings TargetObj { get; set; }

        /// <summary>
        /// Property setting items
        /// </summary>
        [DataMember(Order = 101, Name = "Properties")]
        [JsonConfEditor(IsRequired = false, Hidden = true, ChildName = "Property setter", ShowWhen = ".parent._children{ .key == 'CopyMode' && .value == 'OnSourceObject' }", HelpText = "Properties to copy.")]
        public IEnumerable<PropertySetterWithUpdateBehavior> Mappings { get; set; } = new List<PropertySetterWithUpdateBehavior>();

        /// <summary>
        /// The base rule reads this through the PropertyErrorHandlingBehaviour override below. Stop
        /// or Continue decides whether one failed property prevents the others from being written.
        /// </summary>
        [DataMember(Order = 102, Name = "PropertyErrorHandlingBehaviour")]
        [JsonConfEditor(Label = "Property error handling behaviour", IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Continue,          HelpText = "Defines how errors in setting properties are handled: \n" +
        "- Stop: if there is error in updating one property no properties will be updated. \n" +
        "- Continue: if there is error in updating one property others will be updated.")]
        public ErrorHandlingBehaviour PropertyErrorHandlingBehaviourConfig { get; set; }

        /// <summary>
        /// Starts as a new Impersonation object rather than null when the rule is constructed.
        /// </summary>
        [DataMember(Order = 103, Name = "ActAsUser")]
        [JsonConfEditor(IsRequired = false, Label = "Act as user", Hidden = false, HelpText = "Impersonate user when executing action.")]
        public override Impersonation ActAsUser { get; set; } = new Impersonation();

        [DataMember(Order = 104, Name = "ExecutionMode")]
        [JsonConfEditor( Label = "Execution mode", IsRequired = false, HelpText = "Defines when rule is executed: \n" +
        "- EventHandler: during object check in. \n- BackgroundTransaction: in background transaction, after object has been checked in.\n" +
        "If this setting is not set, execution mode is controlled by Copy Mode setting and the following rules apply:\n " +
        "- FromSourceToTarget rules are executed in background. \n- OnSourceObject rules are executed in event handler.", Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ExecutionMode? ExecutionModeConfig { get; set; } = null;

        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode 
        { 
            // The value is computed, not serialized. With ExecutionModeConfig left null, Mode
            // OnSourceObject gives EventHandler and any other Mode gives BackgroundTransaction. An
            // explicit ExecutionModeConfig wins over both.
            get => ExecutionModeConfig ?? (Mode == CopyMode.OnSourceObject ? ExecutionMode.EventHandler : ExecutionMode.BackgroundTransaction);
        }

        [DataMember(Order = 105, Name = "ErrorHandlingBehaviour")]
        [JsonConfEditor(Label = "Error handling behavior", IsRequired = false, HelpText = "Defines how errors in event handlers are handled: \n" +
        "- Continue: log errors and continue execution. \n" +
        "- Suspend transaction: rollback transaction and show error message.", Hidden = true, DefaultValue = ErrorHandlingBehaviour.Continue, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ErrorHandlingBehaviour ErrorHandlingBehaviourConfig { get; set; } = ErrorHandlingBehaviour.Continue;

        /// <summary>
        /// Not serialized; passes the stored ErrorHandlingBehaviourConfig through to the base rule
        /// unchanged.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour
        {
            get => ErrorHandlingBehaviourConfig;
        }

        /// <summary>
        /// Same pass-through, for the per-property error setting.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour
        {
            get => PropertyErrorHandlingBehaviourConfig;
        }

        /// <summary>
        /// Finds source object for a given target object.
        /// </summary>
        /// <param name="target">Target object for which source should be found.</param>
        /// <returns>Source object if any.</returns>
        public ObjVerEx GetSource(ObjVerEx target)
        {
            // A null target yields null before any configuration is read.
            if (target == null)
            {
                return null;
            }

            // determine target
            var findTargets = TargetObj?.FindTargets;
            // TargetObj?.FindTargets is null when no target configuration exists, so there is no
            // reference to walk back along.
            if (findTargets == null)
            {
                return null;
            }

            // Only ViaProperty is resolved here; for ViaSearch the list stays empty and the result
            // is null.
            List<ObjVerEx> targets = new List<ObjVerEx>();
            if (TargetObj.FindTargets == Common.Config.Common.Target.FindTargetsType.ViaProperty)
            {
                // The direction is reversed relative to GetTargetsByReference. A Direct rule
                // reaches targets through the source's own references, so from the target the
                // source is found among objects referring to it. Indirect is the mirror case.
                switch (TargetObj.Direction)
                {
                    case Common.Config.Common.Target.CopyDirection.Direct:
                        // SearchTimeout is passed only to the indirect-reference lookups, both
                        // here and in GetTargetsByReference.
                        target.TryGetIndirectReferences(out targets, TargetObj.Reference, null, null, SearchTimeout);
                        break;
                    case Common.Config.Common.Target.CopyDirection.Indirect:
                        target.TryGetDirectReferences(out targets, TargetObj.Reference, null, null, true);
                        break;
                    default:
                        break;
                }
            }

            // Guards against the out list coming back null from the lookup.
            if (targets == null)
            {
                return null;
            }

            // Among the referenced objects, the first one TriggerObj accepts becomes the source,
            // so the order of the lookup result decides between several matches. With no
            // TriggerObj nothing matches and null is returned.
            return targets.FirstOrDefault(r => TriggerObj != null && TriggerObj.IsMatch(r));
        }

        /// <summary>
        /// Gets all target objects for the host object.
        /// </summary>
        /// <param name="host">Host.</param>
        /// <returns>Target objects.</returns>
        public List<ObjVerEx> GetTargets(ObjVerEx host)
        {
            // check target config
            if (TargetObj == null)
            {
                // A missing target configuration gives an empty list instead of an exception.
                return new List<ObjVerEx>();
            }

            // find targets
            switch (TargetObj.FindTargets)
            {
                case Common.Config.Common.Target.FindTargetsType.ViaProperty:
                    return GetTargetsByReference(host);
                case Common.Config.Common.Target.FindTargetsType.ViaSearch:
                    return GetTargetsBySearch(host);
                default:
                    // Any FindTargets value other than ViaProperty or ViaSearch throws, so a new
                    // enum member fails here until it gets its own case.
                    throw new Exception(string.Format("Unrecognized FindTargets type: {0}.", TargetObj.FindTargets));
            }
        }

        /// <summary>
        /// Gets targets by search.
        /// </summary>
        /// <param name="host">Host object.</param>
        /// <returns>Targets.</returns>
        private List<ObjVerEx> GetTargetsBySearch(ObjVerEx host)
        {
            List<ObjVerEx> targets = new List<ObjVerEx>();
            // A null host gives an empty list, never null, so callers can iterate the result
            // directly.
            if (host == null)
            {
                return targets;
            }

            // With no target configuration or no searches configured, the empty list makes the
            // loop a no-op and the result empty.
            IEnumerable<Search> searches = TargetObj?.Search;
            if (searches == null)
            {
                searches = new List<VaultSearch>();
            }
            foreach (Search search in searches)
            {
                if (search == null)
                {
                    continue;
                }
                // Each non-null search runs against the host with the rule's SearchSort and
                // SearchTimeout, and results are appended in search order. An object found by
                // several searches therefore appears several times, and unlike
                // GetTargetsByReference no MatchesFilterConditions filter is applied here.
                IEnumerable<ObjVerEx> results = search.Find(host, SearchSort, SearchTimeout, true);
                if (results != null)
                {
                    targets.AddRange(results);
                }
            }
            return targets;
        }

        /// <summary>
        /// Gets target object by reference.
        /// </summary>
        /// <param name="host">Host object.</param>
        /// <returns>Target object if any.</returns>
        private List<ObjVerEx> GetTargetsByReference(ObjVerEx host)
        {
            List<ObjVerEx> targets = new List<ObjVerEx>();
            if (TargetObj == null || host == null)
            {
                return targets;
            }

            switch (TargetObj.Direction)
            {
                case Common.Config.Common.Target.CopyDirection.Direct:
                    // Direct follows references held by the host itself; Indirect
                    // follows objects that refer to the host.
                    host.TryGetDirectReferences(out targets, TargetObj.Reference, null, null, true);
                    break;
                case Common.Config.Common.Target.CopyDirection.Indirect:
                    host.TryGetIndirectReferences(out targets, TargetObj.Reference, null, null, SearchTimeout);
                    break;
                default:
                    break;
            }

            // Referenced objects are kept only if they pass the target's filter conditions. A null
            // out list or an unhandled direction ends as an empty list.
            return targets?.Where(t => TargetObj.MatchesFilterConditions(t)).ToList() ?? new List<ObjVerEx>(); ;
        }
    }
}
