/*
 * Holds the settings for one calculated-property rule and the lookups that act on them. The
 * DataContract and JsonConfEditor attributes let the rule be stored and edited in the vault
 * configuration editor. Mode chooses between two layouts. In SingleObject mode the rule reads and
 * writes properties on the one triggering object. In ParentChildren mode the values are gathered
 * from related children and the result is stored on a parent. GetParents maps a changed object to
 * the objects to recalculate, GetChildren collects a parent's related children, and
 * GetCalculationProperties reads the configured property values from them. GetFunction then builds
 * the aggregate to apply, and the helpers resolve property definitions for the configured
 * identifiers.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Functions;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Dialogs;
using Fenleno.VAF.Helpers.Extensions;
using Function = Fenleno.ExtensionKit.VAF.Config.CalculatedProperties.Function;
using Mode = Fenleno.ExtensionKit.VAF.Config.CalculatedProperties.Mode;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.CalculatedProperties
{
    /// <summary>
    /// Custom data structure for a property value list to entry.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class CalculatedPropertyRule : TriggerBasedRule
    {
        /// <summary>
        /// Calculation mode to use.
        /// </summary>
        [DataMember(Order = 12, Name = "Mode")]
        [JsonConfEditor(IsRequired = false)]
        [JsonConfEditorControlHelp(HelpText = "Whether both calculated property and properties to use in calculation are found on a single object, or on parent-children hierarchy objects.")]
        [JsonConfEditorDefaultValue(DefaultValue = Mode.ParentChildren)]
        [JsonConfEditorControlVisibility(Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public Mode Mode { get; set; }

        /// <summary>
        /// Whether property should always be updated or only filled out when empty or not empty .
        /// </summary>
        [DataMember(Order = 13, Name = "Update")]
        [JsonConfEditor(Label = "Update option", IsRequired = false)]
        [JsonConfEditorDefaultValue(DefaultValue = UpdateOptions.Always)]
        [JsonConfEditorControlHelp(HelpText = "This flag indicates under which condition this rule will be executed.\n" +
            "1. Always.\n" +
            "2. Only when target is empty (do not override).\n" +
            "3. Only when calculated value is not empty (do not update with empty value).")]
        [JsonConfEditorControlVisibility(Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public UpdateOptions Update { get; set; }

        /// <summary>
        /// Source object whose change triggers the execution of this rule and where property will be calculated.
        /// </summary>
        [DataMember(Order = 14, Name = "ParentObject")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger object")]
        [JsonConfEditorControlVisibility(Hidden = false, HideWhen = ".parent._children{ .key == 'Mode' && .value == 'SingleObject' }")]
        [JsonConfEditorControlHelp(HelpText = "Parent object whose change triggers the execution of this rule and where property will be calculated.")]
        public TriggerSourceObj ParentObj { get; set; }

        /// <summary>
        /// Source object whose change triggers the execution of this rule and where property will be calculated.
        /// </summary>
        [DataMember(Order = 15, Name = "SourceObject")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger object")]
        [JsonConfEditorControlVisibility(Hidden = true, ShowWhen = ".parent._children{ .key == 'Mode' && .value == 'SingleObject' }")]
        [JsonConfEditorControlHelp(HelpText = "Source object whose change triggers the execution of this rule and where property will be calculated.")]
        public TriggerSourceObj SrcObj { get; set; }

        /// <summary>
        /// Source object whose change triggers the execution of this rule and where property will be calculated.
        /// </summary>
        [DataMember(Name = "TriggerObject")]
        [JsonConfEditor(Hidden = true)]
        public override TriggerSourceObj TriggerObj
        {
            // Read-only, so the inherited trigger is always derived from Mode and cannot be set
            // independently of SrcObj and ParentObj.
            get
            {
                // SingleObject mode uses SrcObj, and every other mode uses ParentObj. This matches
                // the editor visibility rules, which show SourceObject only in SingleObject mode
                // and hide ParentObject then.
                return Mode == Mode.SingleObject ? SrcObj as TriggerSourceObj : ParentObj;
            }
        }

        /// <summary>
        /// Parent object (calculated property is stored here).
        /// </summary>
        [DataMember(Order = 20, Name = "ParentType")]
        [JsonConfEditor(Label = "Calculate property on", IsRequired = false)]
        [JsonConfEditorDefaultValue(DefaultValue = ExecuteOn.TriggerObject)]
        [JsonConfEditorControlHelp(HelpText = "Object to set calculated property on.")]
        [JsonConfEditorControlVisibility(Hidden = true, ShowWhen = ".parent._children{ .key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ExecuteOn ParentType { get; set; }

        /// <summary>
        /// Property to set calculated value to
        /// </summary>
        [DataMember(Order = 102, Name = "CalculatedProperty")]
        [JsonConfEditor(IsRequired = true, Label = "Calculated property")]
        [JsonConfEditorControlHelp(HelpText = "Property that will hold the calculated value.")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier CalculatedProp { get; set; } = null;

        /// <summary>
        /// Children objects for calculation and property selection
        /// </summary>
        [DataMember(Order = 103, Name = "ChildrenObjects")]
        [JsonConfEditor(IsRequired = false, Label = "Children objects")]
        [JsonConfEditorControlVisibility(HideWhen = ".parent._children{ .key == 'Mode' && .value == 'SingleObject' }")]
        [JsonConfEditorControlHelp(HelpText = "Objects that hold properties to use in calculation.")]
        public Children ChildrenObjects { get; set; }

        /// <summary>
        /// Properties to calculate
        /// </summary>
        [DataMember(Order = 104, Name = "CalculationProperties")]
        [JsonConfEditor(IsRequired = true, Label = "Calculation properties")]
        [JsonConfEditorControlHelp(HelpText = "Properties to use in calculation.")]
        [MFPropertyDef(AllowEmpty = true)]
        public List<MFIdentifier> CalculationProps { get; set; }

        /// <summary>
        /// Function to applyy
        /// </summary>
        [DataMember(Order = 105)]
        [JsonConfEditor(IsRequired = false)]
        [JsonConfEditorControlHelp(HelpText = "Function to apply to calculate properties.")]
        [JsonConfEditorDefaultValue(DefaultValue = "Sum")]
        public Function Function { get; set; }

        /// <summary>
        /// Property by which to order rules on which first / last apply.
        /// </summary>
        [DataMember(Order = 106, Name = "OrderByProperty")]
        [JsonConfEditor(IsRequired = false, Label = "Order by", ClearOnCopy = false)]
        [JsonConfEditorControlHelp(HelpText = "If calculate properties are lookups to objects, ordered by the selected property.")]
        [JsonConfEditorControlVisibility(Hidden = true, ShowWhen = ".parent._children{ .key == 'Function' && (.value == 'First' || .value == 'Last' || .value == 'Min' || .value == 'Max') }")]
        [JsonConfEditorChildren(ChildName = "Separator")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier OrderByProperty { get; set; } = null;

        /// <summary>
        /// Separator to use when concatenating properties
        /// </summary>
        [DataMember(Order = 107)]
        [JsonConfEditor(IsRequired = false, ClearOnCopy = false)]
        [JsonConfEditorControlHelp(HelpText = "Concatenate children property values using this separator.")]
        [JsonConfEditorDefaultValue(DefaultValue = ", ")]
        [JsonConfEditorControlVisibility(Hidden = true, ShowWhen = ".parent._children{ .key == 'Function' && (.value == 'Concatenate' || .value == 'ToLower' || .value == 'ToUpper' || .value == 'ToLowerInvariant' || .value == 'ToUpperInvariant') }")]
        [JsonConfEditorChildren(ChildName = "Separator")]
        public string Separator { get; set; } = ", ";

        /// <summary>
        /// Ensure we run either as background or eventhandler wheter it is 
        /// single object or tree of objects caclulation mode
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode
        {
            // Not serialized, because it is fully determined by Mode and needs no stored value.
            get
            {
                // A single-object rule runs as an event handler. Any other mode, including the
                // default ParentChildren, runs in the background.
                return this.Mode == Mode.SingleObject ? ExecutionMode.EventHandler : ExecutionMode.Background;
            }
        }

        /// <summary>
        /// Returns properties to use in calculation based on parent object
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="children"></param>
        /// <returns></returns>
        public IEnumerable<PropertyValue> GetCalculationProperties(ObjVerEx parent, IEnumerable<ObjVerEx> children)
        {
            // Any failure inside the body is rethrown wrapped with the rule name and the parent's
            // unique ID, so the inner exception keeps the original cause.
            try
            {
                // A disabled rule returns null rather than an empty list, so callers must handle
                // both null and empty as "nothing to calculate".
                if (!this.Enabled)
                {
                    return null;
                }

                // In SingleObject mode the children argument is ignored and the parent itself is
                // the only source, even if parent is null; the obj?. check below covers that case.
                // Otherwise a null children argument leaves objs null, and it is treated as empty.
                var objs = this.Mode == Mode.SingleObject ? new List<ObjVerEx> { parent } : children?.ToList();

                var props = new List<PropertyValue>();

                // The outer loop runs over properties and the inner loop over objects, so results
                // are grouped by property. For example, props A,B and children c1,c2 give A(c1),
                // A(c2), B(c1), B(c2).
                foreach (var prop in this.CalculationProps ?? new List<MFIdentifier>())
                {
                    foreach (var obj in objs ?? new List<ObjVerEx>())
                    {
                        // Objects that lack the property yield null and are skipped. With props
                        // A,B and three children where one lacks B, five values come back, not
                        // six.
                        var val = obj?.GetProperty(prop);

                        if (val != null)
                        {
                            props.Add(val);
                        }
                    }
                }

                // Can be empty when no property or object matched; the empty list is distinct from
                // the null returned for a disabled rule.
                return props;

            }
            catch (Exception e)
            {
                // parent?. keeps the message building from throwing a second exception when parent
                // is null.
                throw new Exception("Error getting properties to calculate rule " + this.Name + " based on parent object " + parent?.UniqueObjectID() + ".", e);
            }
        }

        /// <summary>
        /// Retrieving direct references and then optionally indirect references.
        /// </summary>
        public IEnumerable<ObjVerEx> GetChildren(ObjVerEx parent)
        {

            // Returns an empty list, never null, when there is nothing to traverse. This covers a
            // missing ChildrenObjects configuration, single-object mode and a null parent.
            if (ChildrenObjects == null || this.Mode == Mode.SingleObject || parent == null)
                return new List<ObjVerEx>();

            // Collects direct and indirect matches together. In MFRelationshipsModeAll an object
            // reachable both ways is added twice, and this list is not deduplicated.
            var references = new List<ObjVerEx>();
            // Direct references
            if ((this.ChildrenObjects.MFRelationshipMode == MFilesAPI.MFRelationshipsMode.MFRelationshipsModeFromThisObject) || (this.ChildrenObjects.MFRelationshipMode == MFilesAPI.MFRelationshipsMode.MFRelationshipsModeAll))
            {
                try
                {
                    // Direct references are the objects the parent's relationship property points
                    // at, filtered by child type and class. A COMException here is swallowed, so
                    // that branch contributes nothing, while any other exception is wrapped and
                    // rethrown.
                    var directReferences = parent.GetDirectReferences(this.ChildrenObjects.RelationshipProperty, this.ChildrenObjects.ObjType, this.ChildrenObjects.Class, true);
                    // A null result from the lookup is treated as no references.
                    references.AddRange(directReferences ?? new List<ObjVerEx>());
                }
                catch (COMException)
                {
                    // Cannot find direct references, this combination does not exist
                    // No need to log anything...
                }
                catch (Exception e)
                {
                    // Only non-COM failures reach here; the COM case has already been handled as
                    // an empty result.
                    throw new Exception("Error getting direct references.", e);
                }
            }

            // Indirect references.
            if ((this.ChildrenObjects.MFRelationshipMode == MFilesAPI.MFRelationshipsMode.MFRelationshipsModeToThisObject) || (this.ChildrenObjects.MFRelationshipMode == MFilesAPI.MFRelationshipsMode.MFRelationshipsModeAll))
            {
                try
                {
                    // Indirect references are objects that point back at the parent. Unlike the
                    // direct lookup, this search passes the rule's SearchTimeout.
                    var indirectReferences = parent.GetIndirectReferences(this.ChildrenObjects.RelationshipProperty, this.ChildrenObjects.ObjType, this.ChildrenObjects.Class, this.SearchTimeout);
                    references.AddRange(indirectReferences ?? new List<ObjVerEx>());
                }
                catch (COMException)
                {
                    // Cannot find indirect references, this combination does not exist
                    // No need to log anything...
                }
                catch (Exception e)
                {
                    throw new Exception("Error getting indirect references.", e);
                }
            }

            // The filter is deferred, so IsMatch runs only when the caller enumerates the result.
            // Any exception it throws surfaces at that point, not inside this method. IsMatch also
            // receives the full reference list, so a match can depend on the other collected
            // objects.
            return references.Where(o => this.ChildrenObjects.IsMatch(parent, o, references));
        }

        /// <summary>
        /// Retrieves list of parents from which queries will be ran.
        /// </summary>
        /// <param name="child">Child object.</param>
        /// <param name="vaultSearchResult">Value resulted from queries against vault.</param>
        /// <returns></returns>
        public IEnumerable<ObjVerEx> GetParents(ObjVerEx child, ObjVerEx vaultSearchResult)
        {
            // Unlike GetChildren, a null child yields null rather than an empty list.
            if (child == null)
                return null;

            // This check rejects a parent-children rule with no children configuration. It also
            // rejects a child that fails the children filter, even in SingleObject mode. A
            // SingleObject rule with no ChildrenObjects passes through.
            if ((ChildrenObjects == null && this.Mode != Mode.SingleObject) || (ChildrenObjects != null && !ChildrenObjects.IsMatch(child)))
                return null;

            // In single-object mode the changed object is its own target for recalculation.
            if (this.Mode == Mode.SingleObject)
            {
                return new List<ObjVerEx> { child };
            }

            // With ExecuteOn.VaultSearch the target comes from the caller's search result, not
            // from relationships. That value is wrapped as-is, even if null.
            if (this.ParentType == ExecuteOn.VaultSearch)
            {
                return new List<ObjVerEx> { vaultSearchResult };
            }

            // Results from both lookups below are filtered at the end through ParentObj.IsMatch. A
            // null ParentObj makes the comparison null != false, which is true, so every candidate
            // is kept.
            var parents = new List<ObjVerEx>();

            // The directions are mirrored relative to GetChildren. When children are reached from
            // the parent's property (FromThisObject), the parent is found from the child by
            // indirect lookup. When children point at the parent (ToThisObject), the parent is
            // found by direct lookup.
            var mode = this.ChildrenObjects.MFRelationshipMode;
            // Indirect references.
            if ((mode == MFilesAPI.MFRelationshipsMode.MFRelationshipsModeFromThisObject) || (mode == MFilesAPI.MFRelationshipsMode.MFRelationshipsModeAll))
            {
                try
                {
                    // Parent type and class come from ParentObj. With no ParentObj both are null,
                    // and the lookup is not narrowed by type or class.
                    var indirectReferences = child.GetIndirectReferences(this.ChildrenObjects.RelationshipProperty, this.ParentObj?.ObjType, this.ParentObj?.Class, this.SearchTimeout);
                    parents.AddRange(indirectReferences ?? new List<ObjVerEx>());
                }
                catch (COMException)
                {
                    // Cannot find indirect references, this combination does not exist
                    // No need to log anything...
                }
                catch (Exception e)
                {
                    throw new Exception("Error getting indirect references.", e);
                }
            }

            // Direct references.
            if ((mode == MFilesAPI.MFRelationshipsMode.MFRelationshipsModeToThisObject) || (mode == MFilesAPI.MFRelationshipsMode.MFRelationshipsModeAll))
            {
                try
                {
                    // As in GetChildren, a COMException from the lookup is treated as no parents
                    // found and only other failures propagate.
                    var directReferences = child.GetDirectReferences(this.ChildrenObjects.RelationshipProperty, this.ParentObj?.ObjType, this.ParentObj?.Class, true);
                    parents.AddRange(directReferences ?? new List<ObjVerEx>());
                }
                catch (COMException)
                {
                    // Cannot find direct references, this combination does not exist
                    // No need to log anything...
                }
                catch (Exception e)
                {
                    // The wrapped message names the lookup kind, so a failing direct lookup can be
                    // told apart from a failing indirect one.
                    throw new Exception("Error getting direct references.", e);
                }
            }

            // Apply optional filters.
            return parents.Where(o => this.ParentObj?.IsMatch(o) != false);
        }

        /// <summary>
        /// Gets function to apply when calculating value for this rule.
        /// </summary>
        /// <param name="vault"></param>
        /// <returns></returns>
        public IFunction GetFunction(Vault vault)
        {
            // Each call builds a new function object. The vault is used only by the ordering
            // functions Min, Max, First and Last, which also receive OrderByProperty.
            switch (this.Function)
            {
                case Function.Sum: return new Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.Sum();
                case Function.Subtract: return new Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.Subtract();
                case Function.Multiply: return new Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.Multiply();
                case Function.Divide: return new Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.Divide();
                case Function.Average: return new Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.Average();
                case Function.Percent: return new Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.Percent();
                // Count is the one aggregate taken from the general Functions namespace rather
                // than Numeric.
                case Function.Count: return new Fenleno.ExtensionKit.VAF.Common.Functions.Count();
                case Function.Min: return new Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.Min(vault, this.OrderByProperty);
                case Function.Max: return new Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.Max(vault, this.OrderByProperty);
                // First is built with the same Min class as Min, and Last below with the same Max
                // class as Max, so each pair differs only in the configured enum value.
                case Function.First: return new Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.Min(vault, this.OrderByProperty);
                case Function.Last: return new Fenleno.ExtensionKit.VAF.Common.Functions.Numeric.Max(vault, this.OrderByProperty);
                // All five text functions receive Separator, which defaults to ", ".
                case Function.Concatenate: return new Fenleno.ExtensionKit.VAF.Common.Functions.Text.Concatenate(this.Separator);
                case Function.ToLower: return new Fenleno.ExtensionKit.VAF.Common.Functions.Text.ToLower(this.Separator);
                case Function.ToUpper: return new Fenleno.ExtensionKit.VAF.Common.Functions.Text.ToUpper(this.Separator);
                case Function.ToLowerInvariant: return new Fenleno.ExtensionKit.VAF.Common.Functions.Text.ToLowerInvariant(this.Separator);
                case Function.ToUpperInvariant: return new Fenleno.ExtensionKit.VAF.Common.Functions.Text.ToUpperInvariant(this.Separator);
                // Any enum value not listed, for example an out-of-range integer from stored
                // configuration, fails here with the value in the message.
                default: throw new NotSupportedException("Unsupported function: " + this.Function.ToString());
            }
        }

        #region Helpers

        /// <summary>
        /// Resolves the vault definition of the target property. Returns null when the vault or its
        /// PropertyDefOperations is null.
        /// </summary>
        public PropertyDef GetCalculatedPropDef(Vault vault)
        {
            try
            {
                // When CalculatedProp is null, -1 is passed as the ID. Any failure from the lookup
                // is then rethrown with the rule name attached.
                return vault?.PropertyDefOperations?.GetPropertyDef(this.CalculatedProp?.ID ?? -1);
            }
            catch (Exception e)
            {
                throw new Exception("Error getting property definition for calculated property of rule " + this.Name + ".", e);
            }
        }

        /// <summary>
        /// Resolves definitions for the calculation properties. Because they are keyed by ID, a
        /// property listed twice produces one definition.
        /// </summary>
        public IEnumerable<PropertyDef> GetCalculationPropDefs(Vault vault)
        {
            // The dictionary is keyed by property ID, so a later duplicate overwrites an earlier
            // one instead of adding a second entry.
            var result = new Dictionary<int, PropertyDef>();
            try
            {
                foreach (var config in this.CalculationProps ?? new List<MFIdentifier>())
                {
                    // This loop body runs at most once: p starts as config and is set to null
                    // after one pass. Entries that are null or whose ID is not available are
                    // skipped without error. With a null vault the stored value is null, but the
                    // key is still added.
                    for (var p = config; p != null && p.IsIDAvailable; p = null)
                        result[p.ID] = vault?.PropertyDefOperations?.GetPropertyDef(p.ID);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error getting property definition for calculation properties of rule " + this.Name + ".", e);
            }

            // Returns the dictionary's values, in the dictionary's enumeration order. An empty or
            // null CalculationProps list gives an empty sequence.
            return result.Values;
        }

        #endregion Helpers
    }
}
