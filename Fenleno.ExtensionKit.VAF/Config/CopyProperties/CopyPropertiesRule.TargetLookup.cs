/*
 * Configures a rule that copies properties between vault objects and works out which objects take
 * part. GetTargets picks its lookup from TargetObj.FindTargets. It either follows a reference
 * property from the host object and keeps only references that pass the target's filter
 * conditions, or runs each configured search against the host. GetSource walks the same property
 * the other way, from a target back to the first referenced object that matches the trigger
 * filters. The chosen Mode also sets ExecutionMode, so copying on the source object itself runs in
 * the event handler and copying to other objects runs in the background.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.CopyProperties
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class CopyPropertiesRule : TriggerBasedRule
    {
        private CopyMode mode;
        /// <summary>
        /// Starts as an empty list so Mappings is not null on a rule built with the constructor.
        /// </summary>
        private IEnumerable<PropertySetterWithUpdateBehavior> mappings = new List<PropertySetterWithUpdateBehavior>();
        private TriggerSourceObj triggerObj;
        private TargetObject targetObj;
        
        /// <summary>
        /// Shown in the editor only when the sibling ConfigurationMode value is Advanced, with
        /// FromSourceToTarget as the editor default.
        /// </summary>
        [DataMember(Order = 12, Name = "CopyMode")]
        [JsonConfEditor(IsRequired = false, DefaultValue = CopyMode.FromSourceToTarget, Label = "Copy mode", 
            HelpText = "Determines whether properties will be copied from source to target object, or on the same object.",
            Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }"
            )]
        public CopyMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        [DataMember(Order = 13, Name = "Source")]
        [JsonConfEditor(IsRequired = true,
                        Label = "Trigger source",
                        HelpText = "For event based triggers, these filters define source object whose change will trigger rule execution. " +
                                   "\nFor Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on.")]
        public override TriggerSourceObj TriggerObj
        {
            get { return this.triggerObj; }
            set { this.triggerObj = value; }
        }

        /// <summary>
        /// Hidden in the editor when CopyMode is OnSourceObject, which is exactly when Mappings is
        /// shown instead.
        /// </summary>
        [DataMember(Order = 100, Name = "Target")]
        [JsonConfEditor(IsRequired = false, Hidden = false, HideWhen = ".parent._children{ .key == 'CopyMode' && .value == 'OnSourceObject' }",
            HelpText = "Target object properties will be copied to.")]
        public TargetObject TargetObj
        {
            get { return this.targetObj; }
            set { this.targetObj = value; }
        }

        [DataMember(Order = 100, Name = "Properties")]
        [JsonConfEditor(IsRequired = false, Hidden = true,
            ChildName = "Property setter",
            ShowWhen = ".parent._children{ .key == 'CopyMode' && .value == 'OnSourceObject' }",
            HelpText = "Properties to copy.")]
        public IEnumerable<PropertySetterWithUpdateBehavior> Mappings
        {
            get { return this.mappings; }
            set { this.mappings = value; }
        }
        
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode
        {
            // Example: Mode OnSourceObject gives EventHandler; FromSourceToTarget, or any other
            // mode, gives Background.
            get
            {
                if (Mode == CopyMode.OnSourceObject)
                    return ExecutionMode.EventHandler;
                return ExecutionMode.Background;
            }
        }

        public CopyPropertiesRule()
        { }

        /// <summary>
        /// Returns null when target is null, when TargetObj or its FindTargets is unset, when no
        /// reference matches the trigger filters, or when TriggerObj is null. With FindTargets set
        /// to ViaSearch the reference list stays empty, so the result is null there too.
        /// </summary>
        public ObjVerEx GetSource(ObjVerEx target)
        {
            if (target == null)
                return null;

            if (TargetObj?.FindTargets == null)
                return null;

            List<ObjVerEx> references = new List<ObjVerEx>();

            if (TargetObj.FindTargets == FindTargetsType.ViaProperty)
            {
                // Directions are swapped relative to GetTargetsByReference: a target reached
                // through the host's direct references is traced back through its indirect
                // references, and the other way round.
                if (TargetObj.Direction == CopyDirection.Indirect)
                    target.TryGetDirectReferences(out references, TargetObj.PropertyDef, null, null, true);
                else if (TargetObj.Direction == CopyDirection.Direct)
                    target.TryGetIndirectReferences(out references, TargetObj.PropertyDef, null, null, SearchTimeout);
            }

            if (references == null)
                return null;

            // The first referenced object matching the trigger conditions is the source
            return references.FirstOrDefault(t => TriggerObj != null && TriggerObj.IsMatch(t));
        }

        /// <summary>
        /// Throws for a FindTargets value other than ViaProperty or ViaSearch; a missing TargetObj
        /// gives an empty list instead.
        /// </summary>
        public List<ObjVerEx> GetTargets(ObjVerEx host)
        {
            if (TargetObj == null)
                return new List<ObjVerEx>();

            if (TargetObj.FindTargets == FindTargetsType.ViaProperty)
                return GetTargetsByReference(host);
            else if (TargetObj.FindTargets == FindTargetsType.ViaSearch)
                return GetTargetsBySearch(host);

            throw new Exception($"Unrecognized FindTargets type: {TargetObj.FindTargets}.");
        }

        private List<ObjVerEx> GetTargetsBySearch(ObjVerEx host)
        {
            var targets = new List<ObjVerEx>();
            if (host == null)
                return targets;

            // Every non-null search is run against the host and its results appended in order, so
            // an object found by two searches appears twice; searches returning null add nothing.
            var searches = TargetObj?.Search ?? new List<VaultSearch>();
            foreach (var search in searches)
                if (search != null)
                {
                    IEnumerable<ObjVerEx> found = null;
                    found = search.Find(host, SearchSort, SearchTimeout, true);
                    if (found != null)
                        targets.AddRange(found);
                }

            return targets;
        }

        private List<ObjVerEx> GetTargetsByReference(ObjVerEx host)
        {
            List<ObjVerEx> references = new List<ObjVerEx>();

            if (TargetObj == null)
                return references;

            if (host == null)
                return references;

            // When Direction is neither Direct nor Indirect, references stays the empty list
            // created above.
            if (TargetObj.Direction == CopyDirection.Direct)
                host.TryGetDirectReferences(out references, TargetObj.PropertyDef, null, null, true);
            else if (TargetObj.Direction == CopyDirection.Indirect)
                host.TryGetIndirectReferences(out references, TargetObj.PropertyDef, null, null, SearchTimeout);

            // Keeps only references passing the target's filter conditions; if the lookup set
            // references to null, an empty list is returned so callers never receive null.
            return (references == null ? null : references.Where(t => TargetObj.MatchesFilterConditions(t)).ToList()) ?? new List<ObjVerEx>();
        }
    }
}
