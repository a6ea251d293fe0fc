using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Core;
using MFilesAPI;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using Fenleno.ExtensionKit.VAF.Common.Config;
using Fenleno.ExtensionKit.VAF.Common.Functions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.CalculatedProperties.Config
{
	/// <summary>
	/// Represents configuration rule for calculation properties.
	/// </summary>
	[DataContract]
	[JsonConfEditor(NameMember = "Name")]
	public class CalculatedPropertyRule : ObjectRule
	{
        /// <summary>
        /// When no configuration value is given, Mode starts at the enum's zero value, which does
        /// not have to be the editor default of ParentChildren.
        /// </summary>
        private Mode mode;
        private UpdateOptions update;

        /// <summary>
        /// Whether both calculated proeprty and properties to use in calculation are found on a single object,
        /// or on parent-children hierarchy objects.
        /// </summary>
        [DataMember(Order = 12, Name = "Mode")]
        [JsonConfEditor(IsRequired = false, HelpText = "Whether both calculated proeprty and properties to use " +
            "in calculation are found on a single object, or on parent-children hierarchy objects.",
            DefaultValue = Mode.ParentChildren, Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public Mode Mode
		{
            get { return mode; }
            set { mode = value; }
		}

        /// <summary>
        /// This flag indicates under which condition this rule will be executed.
        /// 1. Always.
        /// 2. Only when target is empty (do not override).
        /// 3. Only when calculated value is not empty (do not update with empty value).
        /// </summary>
        [DataMember(Order = 13, Name = "Update")]
        [JsonConfEditor(Label = "Update option", HelpText = "This flag indicates under which condition this " +
            "rule will be executed." +
            "\n" +
            "1. Always." +
            "\n" +
            "2. Only when target is empty (do not override)." +
            "\n" +
            "3. Only when calculated value is not empty (do not update with empty value).",
            IsRequired = false, DefaultValue = UpdateOptions.Always,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public UpdateOptions Update
		{
            get { return update; }
            set { update = value; }
		}

        private TriggerSourceObj parentObj;
        /// <summary>
        /// Parent object whose change triggers the execution of this rule and where property will be calculated.
        /// </summary>
        [DataMember(Order = 14, Name = "ParentObject")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger object", Hidden = false,
            HideWhen = ".parent._children{ .key == 'Mode' && .value == 'SingleObject' }", HelpText = "Parent object whose change triggers " +
            "the execution of this rule and where property will be calculated.")]
        public TriggerSourceObj ParentObj
        {
            get { return parentObj; }
            set { parentObj = value; }
        }

        private TriggerSourceObj srcObj;
        /// <summary>
        /// Source object whose change triggers the execution of this rule and where property will be calculated.
        /// </summary>
        [DataMember(Order = 14, Name = "SourceObject")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger object", Hidden = true,
            ShowWhen = ".parent._children{ .key == 'Mode' && .value == 'SingleObject' }", HelpText = "Source object " +
            "whose change triggers " +
            "the execution of this rule and where property will be calculated.")]
        public TriggerSourceObj SrcObj
        {
            get { return srcObj; }
            set { srcObj = value; }
        }

        /// <summary>
        /// Object whose change triggers the execution of this rule and where property will be calculated.
        /// </summary>
        [DataMember(Name = "TriggerObject")]
        [JsonConfEditor(Hidden = true)]
        public override TriggerSourceObj TriggerObj
        {
            // Which trigger property is used depends on Mode: SrcObj in single-object mode and
            // ParentObj in every other mode. The one that is not used is ignored even if it is
            // set.
            get
            {
                if(Mode == Mode.SingleObject)
                {
                    return SrcObj;
                }
                else
                {
                    return ParentObj;
                }

            }
        }

        private ParentType parentType;
        /// <summary>
        /// Parent object to set calculated property on.
        /// </summary>
        [DataMember(Order = 20, Name = "ParentType")]
        [JsonConfEditor(Label = "Calculate property on", IsRequired = false, 
            DefaultValue = ParentType.TriggerObject, 
            HelpText = "Object to set calculated property on.",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ParentType ParentType
        {
            get { return parentType; }
            set { parentType = value; }
        }

        private MFIdentifier calculatedProp;
        /// <summary>
        /// Property to calculate its value.
        /// </summary>
        [DataMember(Order = 102, Name = "CalculatedProperty")]
        [JsonConfEditor(IsRequired = true, Label = "Calculated property", 
            HelpText = "Property that will hold the calculated value.")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier CalculatedProp
        {
            get { return calculatedProp; }
            set { calculatedProp = value; }
        }

        private Children childrenObjects;
        /// <summary>
        /// Reference where calcualtion properties are stored.
        /// </summary>
        [DataMember(Order = 103, Name = "ChildrenObjects")]
        [JsonConfEditor(IsRequired = false, Label = "Children objects",
            HideWhen = ".parent._children{ .key == 'Mode' && .value == 'SingleObject' }", HelpText = "Objects that hold properties to use in calculation.")]
        public Children ChildrenObjects
        {
            get { return childrenObjects; }
            set { childrenObjects = value; }
        }

        private List<MFIdentifier> calculationProps;
        /// <summary>
        /// Properties to use in calculation.
        /// </summary>
        [DataMember(Order = 104, Name = "CalculationProperties")]
        [JsonConfEditor(IsRequired = true, Label = "Calculation properties", 
            HelpText = "Properties to use in calculation.")]
        [MFPropertyDef(AllowEmpty = true)]
        public List<MFIdentifier> CalculationProps
        {
            get { return calculationProps; }
            set { calculationProps = value; }
        }

        private Function function;
        /// <summary>
        /// Applied function.
        /// </summary>
        [DataMember(Order = 105)]
        [JsonConfEditor(IsRequired = false, HelpText = "Function to apply to calculate properties.",
            DefaultValue = "Sum")]
        public Function Function
		{
            get { return function; }
            set { function = value; }
		}

        private MFIdentifier orderByProperty;
        /// <summary>
        /// If calculate properties are lookups to objects, ordered by the selected property. 
        /// </summary>
        [DataMember(Order = 106, Name = "OrderByProperty")]
        [JsonConfEditor(IsRequired = false, Label = "Order by", ClearOnCopy = false, 
            HelpText = "If calculate properties are lookups to objects, ordered by the selected property.",
            Hidden = true,
            ShowWhen = ".parent._children{ " +
            ".key == 'Function' && " +
            "(" +
            ".value == 'First' || " +
            ".value == 'Last' || " +
            ".value == 'Min' || " +
            ".value == 'Max'" +
            ") " +
            "}",
            ChildName = "Separator")]
        [MFPropertyDef(AllowEmpty = true)]
        public MFIdentifier OrderByProperty
        {
            get { return orderByProperty; }
            set { orderByProperty = value; }
        }


        /// <summary>
        /// This field initializer matches the editor default, so a rule created in code
        /// concatenates with ", " without any configuration.
        /// </summary>
        private string separator = ", ";
        /// <summary>
        /// Text or character separator to use in string concatenation.
        /// </summary>
        [DataMember(Order = 107)]
        [JsonConfEditor(IsRequired = false, ClearOnCopy = false, 
            HelpText = "Concatenate children property values using this separator.",
            DefaultValue = ", ",
            Hidden = true,
            ShowWhen = ".parent._children{ " +
            ".key == 'Function' && " +
            "(" +
            ".value == 'Concatenate' || " +
            ".value == 'ToLower' || " +
            ".value == 'ToUpper' || " +
            ".value == 'ToLowerInvariant' || " +
            ".value == 'ToUpperInvariant'" +
            ") " +
            "}",
            ChildName = "Separator")]
        public string Separator
        {
            get
            {
                return separator;
            }

            set
            {
                separator = value;
            }
        }



        /// <summary>
        /// Get properties to calculate.
        /// </summary>
        /// <param name="parent">Object holding the calculated property.</param>
        /// <param name="children">Objects holding the calculation properties.</param>
        /// <returns>Property values, or null if the rule is disabled.</returns>
        /// <exception cref="Exception">When error occurs in retriving properties.</exception>
        public IEnumerable<PropertyValue> GetCalculationProperties(ObjVerEx parent, IEnumerable<ObjVerEx> children)
        {
            try
            {
                // A disabled rule returns null, not an empty list, so callers can tell "skip this
                // rule" apart from "nothing to calculate".
                if (!Enabled) { return null; }
                IEnumerable<ObjVerEx> objs;
                // In single-object mode the children argument is ignored and the parent's own
                // properties are used.
                if (Mode == Mode.SingleObject)
                {
                    objs = new List<ObjVerEx>() { parent };
                }
                else { objs = children; }
                List<PropertyValue> vals = new List<PropertyValue>();
                // A null property list gives an empty result. Values are grouped by property first
                // and then by object. For example, properties A and B on objects X and Y give AX,
                // AY, BX, BY, and order-sensitive functions see them in that order.
                foreach (MFIdentifier propId in CalculationProps ?? new List<MFIdentifier>())
                {
                    foreach (ObjVerEx obj in objs)
                    {
                        PropertyValue val = obj.GetProperty(propId);
                        // An object that lacks the property adds nothing, so the number of values
                        // can be smaller than properties times objects.
                        if (val != null)
                        {
                            vals.Add(val);
                        }
                    }
                }
                return vals ?? new List<PropertyValue>();
            }
            catch (Exception e)
            {
                // The parent's ID is included only when a parent exists, so that a null parent
                // does not cause a second exception while the message is built.
                throw new Exception("Error getting properties to calculate rule " + Name +
                    " based on parent object " + parent?.UniqueObjectID() + ".", e);
            }
        }

        


        /// <summary>
        /// Get children objects based on <see cref="ChildrenObjects"/>.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public IEnumerable<ObjVerEx> GetChildren(ObjVerEx parent)
        {
            // Single-object mode has no children, so this returns an empty list instead of
            // querying relationships. The same happens when there is no parent or no children
            // configuration.
            if (parent == null || ChildrenObjects == null || Mode == Mode.SingleObject) { return new List<ObjVerEx>(); }
            List<ObjVerEx> value = new List<ObjVerEx>();
            // In "from this object" mode the parent's own relationship property points to the
            // children, so these are direct references. Mode All also takes this branch and the
            // next one.
            if (ChildrenObjects.MFRelationshipMode == MFRelationshipsMode.MFRelationshipsModeFromThisObject ||
                    ChildrenObjects.MFRelationshipMode == MFRelationshipsMode.MFRelationshipsModeAll)
            {
                try
                {
                    // With recursive set to true, references are followed beyond the first level
                    // of children.
                    List<ObjVerEx> objs = parent.GetDirectReferences(ChildrenObjects.RelationshipProperty,
                        ChildrenObjects.ObjType, ChildrenObjects.Class, recursive: true);
                    value.AddRange(objs ?? new List<ObjVerEx>());
                }
                catch (COMException)
                {
                    // This fails when the object relationship property of the created object has not been set. Thus, swallow.
                }
                catch (Exception e)
                {
                    throw new Exception("Error getting direct references.", e);
                }

            }

            // In "to this object" mode the children point at the parent, so these are reverse
            // (indirect) references. A child that is found in both directions under mode All can
            // appear twice in the list.
            if (ChildrenObjects.MFRelationshipMode == MFRelationshipsMode.MFRelationshipsModeToThisObject ||
                ChildrenObjects.MFRelationshipMode == MFRelationshipsMode.MFRelationshipsModeAll)
            {
                try
                {
                    List<ObjVerEx> objs = parent.GetIndirectReferences(ChildrenObjects.RelationshipProperty,
                        ChildrenObjects.ObjType, ChildrenObjects.Class);
                    value.AddRange(objs ?? new List<ObjVerEx>());
                }
                catch (COMException)
                {
                    // This can fail when the object relationship property of another object has not been set.
                    // Thus, swallow.
                }
                catch (Exception e)
                {
                    throw new Exception("Error getting indirect references.", e);
                }
            }

            // Where is deferred, so IsMatch runs each time the result is enumerated and reads
            // ChildrenObjects at that moment. The full unfiltered list is passed to IsMatch so
            // that a match can depend on the other candidates.
            return value?.Where(o => ChildrenObjects.IsMatch(parent, o, value)) ?? new List<ObjVerEx>();
        }

        /// <summary>
        /// Get parents where teh given <paramref name="child"/> has references based on <see cref="ChildrenObjects"/>.
        /// </summary>
        /// <param name="child">Child to get parents from based on <see cref="ChildrenObjects"/>.</param>
        /// <param name="vaultSearchResult">Object from vault search result where <paramref name="child"/> is included from.</param>
        /// <returns>List of objects.</returns>
        public IEnumerable<ObjVerEx> GetParents(ObjVerEx child, ObjVerEx vaultSearchResult)
        {
            // A null return here means the child does not qualify, which is different from an
            // empty list. Callers must handle both cases.
            if (child == null || ChildrenObjects == null || !ChildrenObjects.IsMatch(child)) { return null; }
            // In single-object mode the changed object is its own parent, so it is returned
            // without checking relationships.
            if(Mode == Mode.SingleObject) { return new List<ObjVerEx>() { child }; }
            // When parent type is VaultSearch, the parent comes from the search result and not
            // from the relationships.
            if (ParentType == ParentType.VaultSearch) { return new List<ObjVerEx>() { vaultSearchResult }; }

            List<ObjVerEx> parents = new List<ObjVerEx>();
            // This direction is stated from the parent's point of view. Starting from the child,
            // each branch below therefore uses the opposite reference kind to the one in
            // GetChildren.
            MFRelationshipsMode direction = ChildrenObjects.MFRelationshipMode;
            if ((direction == MFRelationshipsMode.MFRelationshipsModeFromThisObject) || (direction == MFRelationshipsMode.MFRelationshipsModeAll))
            {
                try
                {
                    // The parent holds the reference to the child, so the parent is found among
                    // the objects that point at the child. When ParentObj is null, its type and
                    // class are passed as null.
                    List<ObjVerEx> objs = child.GetIndirectReferences(ChildrenObjects.RelationshipProperty,
                        ParentObj?.ObjType, ParentObj?.Class);
                    parents.AddRange(objs ?? new List<ObjVerEx>());
                }
                catch (COMException)
                {
                    // This can fail when the object relationship property of another object has not been set.
                    // Thus, swallow.
                }
                catch (Exception e)
                {
                    throw new Exception("Error getting indirect references.", e);
                }
            }
            if ((direction == MFRelationshipsMode.MFRelationshipsModeToThisObject) || (direction == MFRelationshipsMode.MFRelationshipsModeAll))
            {
                try
                {
                    // The child holds the reference to the parent, so the parent is found by
                    // following the child's references.
                    List<ObjVerEx> objs = child.GetDirectReferences(ChildrenObjects.RelationshipProperty,
                        ParentObj?.ObjType, ParentObj?.Class, recursive: true);
                    parents.AddRange(objs ?? new List<ObjVerEx>());
                }
                catch (COMException)
                {
                    // This fails when the object relationship property of the created object has not been set. Thus, swallow.
                }
                catch (Exception e)
                {
                    throw new Exception("Error getting direct references.", e);
                }
            }
            // With no ParentObj configured, every related object is kept. Otherwise only the
            // objects that match ParentObj are kept. Filtering is deferred, as it is in
            // GetChildren.
            return parents.Where(o => ParentObj == null || ParentObj.IsMatch(o))
                ?? new ObjVerEx[] { };
       }

        /// <summary>
        /// Get function based on <see cref="Function"/> variable.
        /// </summary>
        /// <param name="vault"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException">When function is not supported.</exception>
        public IFunction GetFuction(Vault vault)
        {
            switch (Function)
            {
                case Function.Sum:
                    return new Sum();
                case Function.Multiply:
                    return new Multiply();
                case Function.Average:
                    return new Average();
                case Function.Count:
                    return new Count();
                case Function.Min:
                    return new Min(vault, OrderByProperty);
                case Function.Max:
                    return new Max(vault, OrderByProperty);
                case Function.First:
                    // First reuses the Min function and Last reuses Max, with ordering taken from
                    // OrderByProperty.
                    return new Min(vault, OrderByProperty);
                case Function.Last:
                    return new Max(vault, OrderByProperty);
                case Function.Concatenate:
                    // All text functions receive the separator, which defaults to ", ".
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
                    // Any Function value that is not listed above fails here rather than producing
                    // no value.
                    throw new NotSupportedException("Unsupported function: " + Function);
            }
        }

        /// <summary>
        /// Get property definition for calcualted property.
        /// </summary>
        /// <param name="vault"></param>
        /// <returns></returns>
        /// <exception cref="Exception">When eror occurs while getting proeprty definition.</exception>
        public PropertyDef GetCalculatedPropDef(Vault vault)
        {
            try
            {
                // CalculatedProp must be set before this runs. Any lookup failure is wrapped with
                // the rule name.
                return vault.PropertyDefOperations.GetPropertyDef(CalculatedProp.ID);
            }
            catch (Exception e)
            {
                throw new Exception("Error getting property definition for calculated property " +
                    "of rule " + Name + ".", e);
            }
        }

        /// <summary>
        /// Get property definition for calculation properties.
        /// </summary>
        /// <param name="vault"></param>
        /// <returns></returns>
        /// <exception cref="Exception">When eror occurs while getting proeprty definition.</exception>
        public IEnumerable<PropertyDef> GetCalculationPropDefs(Vault vault)
        {
            // The definitions are keyed by property ID, so a property listed twice produces one
            // definition. For IDs 5, 7 and 5, two definitions are returned.
            Dictionary<int, PropertyDef> defs = new Dictionary<int, PropertyDef>();
            try
            {
                // A null property list returns an empty collection. The first failing lookup stops
                // the loop and discards any definitions already collected.
                foreach (MFIdentifier id in CalculationProps ?? new List<MFIdentifier>())
                {
                    defs[id.ID] = vault.PropertyDefOperations.GetPropertyDef(id.ID);
                }

            }
            catch (Exception e)
            {
                throw new Exception("Error getting property definition for calculation properties of rule " + Name + ".", e);
            }

            return defs.Values;
        }


	}
}
