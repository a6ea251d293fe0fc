/*
 * Configures a rule that computes one property value from properties read either from a single
 * object or from objects linked to it through a relationship property. The persisted settings pick
 * the mode, the linked objects, the source properties and the function, and the editor hides
 * several of them unless advanced configuration is chosen. GetChildren and GetParents resolve the
 * objects to work on in each direction of the relationship. GetCalculationProperties gathers the
 * values, GetFunction builds the calculation, and the two definition lookups fetch property
 * definitions from the vault. The mode also decides whether the rule runs in an event handler or
 * in the background.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Core;
using MFilesAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Policy;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Functions;
using Fenleno.ExtensionKit.Common.Functions.Numeric;
using Fenleno.ExtensionKit.Common.Functions.Text;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Modules.PropertyCalculations.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
	public class PropertyCalculationRule : TriggerBasedRule
    {
        #region Persisted fields

        /// <summary>
        /// In SingleObject mode no linked objects are used: GetChildren returns an empty list,
        /// GetParents returns the child itself, and values are read from the parent alone.
        /// </summary>
        [DataMember(Order = 12, Name = nameof(Mode))]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = Mode.ParentChildren,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }",
            HelpText = "Whether both calculated property and properties to use in calculation are found on a single object, or on parent-children hierarchy objects.")]
		public Mode Mode { get; set; }

        [DataMember(Order = 13, Name = nameof(Update))]
        [JsonConfEditor(
            Label = "Update option",
            IsRequired = false,
            DefaultValue = UpdateOptions.Always,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }",
            HelpText = "This flag indicates under which condition this rule will be executed.\n1. Always.\n2. Only when target is empty (do not override).\n3. Only when calculated value is not empty (do not update with empty value).")]
		public UpdateOptions Update { get; set; }

        [DataMember(Order = 14, Name = "TriggerObject")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Trigger object",
            Hidden = false,
            HideWhen = ".parent{  ._children{ .key == 'Trigger' && (.value == 'Orchestrated' || .value == 'ObjectLeftState' ) }}",
            HelpText = "Object whose change triggers the execution of this rule and where property will be calculated.")]
        public override TriggerSourceObj TriggerObjConfig { get; set; }

        /// <summary>
        /// Only VaultSearch changes behaviour in the methods below: GetParents then returns the
        /// supplied search result instead of following relationships.
        /// </summary>
        [DataMember(Order = 20, Name = nameof(ParentType))]
        [JsonConfEditor(
            Label = "Calculate property on",
            IsRequired = false,
            DefaultValue = ExecuteOn.TriggerObject,
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'ConfigurationMode' && .value == 'Advanced' }",
            HelpText = "Object to set calculated property on.")]
        public ExecuteOn ParentType { get; set; }
        
        [DataMember(Order = 102, Name = "CalculatedProperty")]
		[JsonConfEditor(
		    IsRequired = true,
		    Label = "Calculated property",
		    HelpText = "Property that will hold the calculated value.")]
		[MFPropertyDef( AllowEmpty = true )]
		public MFIdentifier CalculatedProp { get; set; }

		/// <summary>
		/// Holds the relationship property, object type, class and direction used by GetChildren
		/// and GetParents. When it is null, GetChildren returns an empty list and GetParents
		/// returns null.
		/// </summary>
		[DataMember(Order = 103, Name = nameof(ChildrenObjects))]
		[JsonConfEditor(
		    IsRequired = false,
		    Label = "Children objects",
		    HideWhen = ".parent._children{ .key == 'Mode' && .value == 'SingleObject' }",
		    HelpText = "Objects that hold properties to use in calculation.")]
		public Children ChildrenObjects { get; set; }

		/// <summary>
		/// The order of this list sets the grouping of values returned by GetCalculationProperties.
		/// </summary>
		[DataMember(Order = 104, Name = "CalculationProperties")]
		[JsonConfEditor(
		    IsRequired = true,
		    Label = "Calculation properties",
		    HelpText = "Properties to use in calculation.")]
		[MFPropertyDef( AllowEmpty = true )]
		public List<MFIdentifier> CalculationProps { get; set; }

		[DataMember(Order = 105, Name = nameof(Function))]
		[JsonConfEditor(
		    IsRequired = false,
		    DefaultValue = "Sum",
		    HelpText = "Function to apply to calculate properties.")]
		public Function Function { get; set; }
		
		[DataMember(Order = 106, Name = nameof(OrderByProperty))]
		[JsonConfEditor(
		    IsRequired = false,
		    Label = "Order by",
		    ClearOnCopy = false,
		    Hidden = true,
		    ShowWhen = ".parent._children{ .key == 'Function' && (.value == 'First' || .value == 'Last' || .value == 'Min' || .value == 'Max') }",
		    ChildName = "Separator",
		    HelpText = "If calculate properties are lookups to objects, ordered by the selected property.")]
		[MFPropertyDef( AllowEmpty = true )]
		public MFIdentifier OrderByProperty { get; set; }

		/// <summary>
		/// Passed to the five text functions in GetFunction. The initializer gives instances
		/// created in code the same value as the editor default.
		/// </summary>
		[DataMember(Order = 107, Name = nameof(Separator))]
		[JsonConfEditor(
		    IsRequired = false,
		    ClearOnCopy = false,
		    DefaultValue = ", ",
		    Hidden = true,
		    ShowWhen = ".parent._children{ .key == 'Function' && (.value == 'Concatenate' || .value == 'ToLower' || .value == 'ToUpper' || .value == 'ToLowerInvariant' || .value == 'ToUpperInvariant') }",
		    ChildName = "Separator",
		    HelpText = "Concatenate children property values using this separator.")]
		public string Separator { get; set; } = ", ";

        #endregion Persisted fields
        
        #region Rule type members

        /// <summary>
        /// SingleObject rules run in the event handler; every other mode runs in the background.
        /// </summary>
        [IgnoreDataMember]
		public override ExecutionMode ExecutionMode => Mode == Mode.SingleObject
            ? ExecutionMode.EventHandler
			: ExecutionMode.Background;

		/// <summary>
		/// Both rule-level and property-level error handling are fixed to Stop rather than
		/// configured.
		/// </summary>
		[IgnoreDataMember]
		public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviour.Stop;

		[IgnoreDataMember]
		public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => ErrorHandlingBehaviour.Stop;
        
        #endregion Rule type members

        #region Public members

		/// <summary>
		/// Collects the non-null property values to feed into the function, read from the parent in
		/// SingleObject mode and from the given children otherwise.
		/// </summary>
		public IEnumerable<PropertyValue> GetCalculationProperties(ObjVerEx parent, IEnumerable<ObjVerEx> children)
        {
            try
            {
                // A disabled rule yields null rather than an empty list, so callers must handle
                // both.
                if (!Enabled)
                {
                    return null;
                }

                // In ParentChildren mode a null children argument leaves sourceObjects null, which
                // the loop below treats as no objects.
                var sourceObjects = Mode == Mode.SingleObject
                    ? new List<ObjVerEx>{ parent }
                    : children?.ToList();
                
                var props = new List<PropertyValue>();
                // Properties form the outer loop. With properties A and B and children c1 and c2
                // the result is A(c1), A(c2), B(c1), B(c2).
                foreach (var calcProp in CalculationProps ?? new List<MFIdentifier>())
                {
                    foreach (var c in sourceObjects ?? new List<ObjVerEx>())
                    {
                        // Objects without the property, and null objects, are skipped, so the
                        // count can be lower than properties times objects.
                        var p = c?.GetProperty(calcProp);
                        if (p != null)
                        {
                            props.Add(p);
                        }
                    }
                }
                
                return props;
            }
            catch (Exception e)
            {
                // The null-conditional keeps a null parent from throwing again while the message
                // is built.
                throw new Exception($"Error getting properties to calculate rule {Name} based on parent object {parent?.TryGetObjVerString()}.", e);
            }
        }
		
		/// <summary>
		/// Finds the objects whose properties feed the calculation for this parent, following the
		/// relationship in the configured direction.
		/// </summary>
		public IEnumerable<ObjVerEx> GetChildren(ObjVerEx parent)
		{
            if (parent == null || ChildrenObjects == null || Mode == Mode.SingleObject)
            {
                return new List<ObjVerEx>();
            }

			var children = new List<ObjVerEx>();

			// FromThisObject and All read the objects the parent itself refers to through the
			// relationship property.
			if (ChildrenObjects.MFRelationshipMode == MFRelationshipsMode.MFRelationshipsModeFromThisObject ||
			    ChildrenObjects.MFRelationshipMode == MFRelationshipsMode.MFRelationshipsModeAll)
            {
                // A COMException leaves this direction empty and the other direction still runs.
                // Any other exception is wrapped.
                try
                {
                    var directChildren = parent.GetDirectReferences(
                        ChildrenObjects.RelationshipProperty,
                        ChildrenObjects.ObjType,
                        ChildrenObjects.Class,
                        true
                    );
                    children.AddRange(directChildren ?? new List<ObjVerEx>());
                }
                catch (COMException) { }
                catch (Exception e) { throw new Exception("Error getting direct references.", e); }
			}

			// ToThisObject and All search for objects that refer to the parent, bounded by
			// SearchTimeout.
			if ((ChildrenObjects.MFRelationshipMode == MFRelationshipsMode.MFRelationshipsModeToThisObject ||
			     ChildrenObjects.MFRelationshipMode == MFRelationshipsMode.MFRelationshipsModeAll))
            {
                try
                {
                    var indirectChildren = parent.GetIndirectReferences(
                        ChildrenObjects.RelationshipProperty,
                        ChildrenObjects.ObjType,
                        ChildrenObjects.Class,
                        SearchTimeout
                    );
                    children.AddRange(indirectChildren ?? new List<ObjVerEx>());
                }
                catch (COMException) { }
                catch (Exception e) { throw new Exception("Error getting indirect references.", e); }
			}
            
			// The filter is deferred until the result is enumerated, and IsMatch sees the whole
			// candidate list. In All mode an object found in both directions appears twice unless
			// IsMatch drops it.
			return children.Where(o => ChildrenObjects.IsMatch(parent, o, children));
		}
		
		/// <summary>
		/// Works in the opposite direction from GetChildren: given a changed child, it finds the
		/// parents whose calculated property must be refreshed.
		/// </summary>
		public IEnumerable<ObjVerEx> GetParents(
            ObjVerEx child,
            ObjVerEx vaultSearchResult)
		{
            // Unlike GetChildren, a failed guard here returns null rather than an empty list.
            if (child == null || ChildrenObjects == null || ChildrenObjects.IsMatch(child) == false)
            {
                return null;
            }

			// The SingleObject check comes before the VaultSearch check, so in SingleObject mode
			// the search result is never used.
			if (Mode == Mode.SingleObject)
            {
                return new List<ObjVerEx> { child };
            }

            if (ParentType == ExecuteOn.VaultSearch)
            {
                // The search result is not checked, so a null argument gives a one-element list
                // holding null.
                return new List<ObjVerEx> { vaultSearchResult };
            }

            var parents = new List<ObjVerEx>();

			// The directions are swapped relative to GetChildren. If parents refer to children
			// (FromThisObject), parents are found by searching for objects that refer to the
			// child, and if children refer to parents, the child's own references are read.
			var mode = ChildrenObjects.MFRelationshipMode;
			if (mode == MFRelationshipsMode.MFRelationshipsModeFromThisObject ||
			    mode == MFRelationshipsMode.MFRelationshipsModeAll)
            {
                try
                {
                    // Candidates are limited to the trigger object's type and class, or
                    // unrestricted when TriggerObj is null.
                    var indirectParents = child.GetIndirectReferences(
                        ChildrenObjects.RelationshipProperty,
                        TriggerObj?.ObjType,
                        TriggerObj?.Class,
                        SearchTimeout
                    );
                    parents.AddRange(indirectParents ?? new List<ObjVerEx>());
                }
                catch (COMException) { }
                catch (Exception e) { throw new Exception("Error getting indirect references.", e); }
			}

			if (mode == MFRelationshipsMode.MFRelationshipsModeToThisObject ||
			    mode == MFRelationshipsMode.MFRelationshipsModeAll)
            {
                try
                {
                    var directParents = child.GetDirectReferences(
                        ChildrenObjects.RelationshipProperty,
                        TriggerObj?.ObjType,
                        TriggerObj?.Class,
                        true
                    );
                    parents.AddRange(directParents ?? new List<ObjVerEx>());
                }
                catch (COMException) { }
                catch (Exception e) { throw new Exception("Error getting direct references.", e); }
			}
			
			// Keeps an object when TriggerObj is null or its match result is anything but false.
			return parents.Where(o => TriggerObj?.IsMatch(o) != false);
		}

		/// <summary>
		/// Maps the configured function to a new calculator instance on every call.
		/// </summary>
		public IFunction GetFunction(Vault vault)
        {
            switch (Function)
            {
                // The six numeric functions take no settings.
                case Function.Sum:
                    return new Common.Functions.Numeric.Sum();
                case Function.Subtract:
                    return new Common.Functions.Numeric.Subtract();
                case Function.Multiply:
                    return new Common.Functions.Numeric.Multiply();
                case Function.Divide:
                    return new Common.Functions.Numeric.Divide();
                case Function.Average:
                    return new Common.Functions.Numeric.Average();
                case Function.Percent:
                    return new Common.Functions.Numeric.Percent();
                case Function.Count:
                    return new Count();
                case Function.Min:
                    // Min, Max, First and Last receive the vault and OrderByProperty, which the
                    // editor shows only for these four functions.
                    return new Min(vault, OrderByProperty);
                case Function.Max:
                    return new Max(vault, OrderByProperty);
                case Function.First:
                    return new Common.Functions.Numeric.Min(vault, OrderByProperty);
                case Function.Last:
                    return new Common.Functions.Numeric.Max(vault, OrderByProperty);
                case Function.Concatenate:
                    // The five text functions receive Separator, which the editor shows only for
                    // them.
                    return new Concatenate(Separator);
                case Function.ToLower:
                    return new ToLower(Separator);
                case Function.ToUpper:
                    return new ToUpper(Separator);
                case Function.ToLowerInvariant:
                    return new ToLowerInvariant(Separator);
                case Function.ToUpperInvariant:
                    return new ToUpperInvariant(Separator);
                default:
                    // An enum value without a case here fails loudly instead of falling back to
                    // Sum.
                    throw new NotSupportedException($"Unsupported function: {Function}");
            }
        }

		/// <summary>
		/// Returns the vault's definition of the calculated property. A null vault gives null.
		/// </summary>
		public PropertyDef GetCalculatedPropDef(Vault vault)
		{
			try
			{
				var vaultOps = (vault as Vault)?.PropertyDefOperations;
				// A missing CalculatedProp passes -1 instead of failing here on a null reference.
				// Any failure from the lookup is wrapped with the rule name.
				return vaultOps?.GetPropertyDef(CalculatedProp?.ID ?? -1);
			}
			catch (Exception e)
            {
                throw new Exception($"Error getting property definition for calculated property of rule {Name}.", e);
            }
		}
		
		/// <summary>
		/// Returns one definition per distinct property ID listed in CalculationProps.
		/// </summary>
		public IEnumerable<PropertyDef> GetCalculationPropDefs(Vault vault)
		{
			var propDefs = new Dictionary<int, PropertyDef>();

            try
            {
                foreach (var propId in CalculationProps ?? new List<MFIdentifier>())
                {
                    // Identifiers whose ID is not available, and null entries, are skipped without
                    // error.
                    if (propId?.IsIDAvailable == true)
                    {
                        // Keying by ID removes duplicates, so a list of A, B, A yields two
                        // definitions. With a null vault the stored value is null.
                        propDefs[propId.ID] = (vault as Vault)?.PropertyDefOperations?.GetPropertyDef(propId.ID);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure on any single property aborts the whole lookup, and no partial result
                // is returned.
                throw new Exception($"Error getting property definition for calculation properties of rule {Name}.", e);
            }

            return propDefs.Values;
        }

        #endregion Public members
    }
}
