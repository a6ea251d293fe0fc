// Stand-in for MFiles.VAF.Common.MFSearchBuilder and MFPropertyValuesBuilder: build SearchConditions /
// PropertyValues and run the search through the (in-memory) vault's search operations.
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public partial class MFSearchBuilder
    {
        public MFSearchBuilder(Vault vault) : this(vault, null) { }
        public MFSearchBuilder(Vault vault, SearchConditions conditions)
        {
            Vault = vault ?? throw new ArgumentNullException(nameof(vault));
            Conditions = conditions?.Clone() ?? new SearchConditions();
        }

        public Vault Vault { get; }
        public SearchConditions Conditions { get; }

        private int Resolve(MFIdentifier id, Type type)
        {
            if (id is null) return -1;
            if (!id.IsIDAvailable || !string.IsNullOrEmpty(id.Alias)) id.Resolve(Vault, type);
            return id.ID;
        }

        public MFSearchBuilder AddCondition(SearchCondition condition) { Conditions.Add(-1, condition); return this; }

        private MFSearchBuilder Status(MFStatusType status, MFConditionType ct, MFDataType dt, object value)
        {
            var c = new SearchCondition { ConditionType = ct };
            c.Expression.SetStatusValueExpression(status);
            c.TypedValue.SetValue(dt, value);
            return AddCondition(c);
        }

        public MFSearchBuilder ObjType(MFIdentifier objType) => Status(MFStatusType.MFStatusTypeObjectTypeID, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeLookup, Resolve(objType, typeof(ObjType)));
        public MFSearchBuilder ObjType(MFBuiltInObjectType objType) => ObjType((int)objType);
        public MFSearchBuilder ObjType(int objType) => ObjType(new MFIdentifier(objType));
        public MFSearchBuilder Deleted(bool deleted) => Status(MFStatusType.MFStatusTypeDeleted, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeBoolean, deleted);
        public MFSearchBuilder Object(int id) => Status(MFStatusType.MFStatusTypeObjectID, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeInteger, id);
        public MFSearchBuilder Object(ObjID objID) { ObjType(objID.Type); return Object(objID.ID); }
        public MFSearchBuilder Class(MFIdentifier objClass, MFConditionType conditionType = MFConditionType.MFConditionTypeEqual)
            => Property((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass, MFDataType.MFDatatypeLookup, Resolve(objClass, typeof(ObjectClass)), conditionType);

        public MFSearchBuilder Property(MFIdentifier prop, MFDataType dataType, object value, MFConditionType conditionType = MFConditionType.MFConditionTypeEqual, MFParentChildBehavior pcb = MFParentChildBehavior.MFParentChildBehaviorNone)
        {
            var c = new SearchCondition { ConditionType = conditionType };
            c.Expression.SetPropertyValueExpression(Resolve(prop, typeof(PropertyDef)), pcb);
            if (value is TypedValue tv) c.TypedValue = tv.Clone();
            else if (value is Lookup l) c.TypedValue.SetValueToLookup(l);
            else if (value is Lookups ls) c.TypedValue.SetValueToMultiSelectLookup(ls);
            else if (value == null) c.TypedValue.SetValueToNULL(dataType);
            else c.TypedValue.SetValue(dataType, value);
            return AddCondition(c);
        }
        public MFSearchBuilder Property(MFIdentifier prop, TypedValue value, MFConditionType conditionType = MFConditionType.MFConditionTypeEqual)
            => Property(prop, value?.DataType ?? MFDataType.MFDatatypeText, value, conditionType);
        public MFSearchBuilder Property(MFIdentifier prop, object value, MFConditionType conditionType = MFConditionType.MFConditionTypeEqual)
        {
            var dt = Vault.PropertyDefOperations.GetPropertyDef(Resolve(prop, typeof(PropertyDef))).DataType;
            return Property(prop, dt, value, conditionType);
        }
        public MFSearchBuilder PropertyExt(MFIdentifier prop, TypedValue value, MFConditionType conditionType = MFConditionType.MFConditionTypeEqual)
        {
            if (value == null || value.IsNULL()) return Property(prop, MFDataType.MFDatatypeText, null, MFConditionType.MFConditionTypeEqual);
            return Property(prop, value, conditionType);
        }
        public MFSearchBuilder LookupProperty(MFIdentifier prop, int item, MFConditionType conditionType = MFConditionType.MFConditionTypeEqual)
            => Property(prop, MFDataType.MFDatatypeLookup, item, conditionType);
        public MFSearchBuilder MultiSelectLookupProperty(MFIdentifier prop, int[] items, MFConditionType conditionType = MFConditionType.MFConditionTypeEqual)
            => Property(prop, MFDataType.MFDatatypeMultiSelectLookup, items ?? new int[0], conditionType);
        public MFSearchBuilder PropertyNotMissing(MFIdentifier prop)
        {
            var c = new SearchCondition { ConditionType = MFConditionType.MFConditionTypeNotEqual };
            c.Expression.SetPropertyValueExpression(Resolve(prop, typeof(PropertyDef)));
            c.TypedValue.SetValueToNULL(MFDataType.MFDatatypeText);
            return AddCondition(c);
        }
        public MFSearchBuilder PropertyMissing(MFIdentifier prop) => Property(prop, MFDataType.MFDatatypeText, null);
        public MFSearchBuilder ReferencesExactVersion(MFIdentifier prop, ObjVer objVer)
            => Property(prop, MFDataType.MFDatatypeMultiSelectLookup, new Lookups { }.With(new Lookup { ObjectType = objVer.Type, Item = objVer.ID, Version = objVer.Version }));
        /// <summary>Objects that refer to the object through any property.</summary>
        public MFSearchBuilder ReferencesWithAnyProperty(ObjID objID)
        {
            var refs = Vault.ObjectOperations.GetRelationships(Vault.ObjectOperations.GetLatestObjVer(objID, true), MFRelationshipsMode.MFRelationshipsModeToThisObject);
            var ids = refs.Select(r => r.ObjVer.ID).Distinct().ToArray();
            var c = new SearchCondition { ConditionType = MFConditionType.MFConditionTypeEqual };
            c.Expression.SetStatusValueExpression(MFStatusType.MFStatusTypeObjectID);
            c.TypedValue.SetValue(MFDataType.MFDatatypeMultiSelectLookup, ids.Length == 0 ? new[] { -1 } : ids);
            return AddCondition(c);
        }

        public ObjectSearchResults Find(MFSearchFlags flags = MFSearchFlags.MFSearchFlagNone, bool sortResults = false, int maxResults = 0, int searchTimeoutInSeconds = 0)
            => Vault.ObjectSearchOperations.SearchForObjectsByConditionsEx(Conditions, flags, sortResults, maxResults, searchTimeoutInSeconds);
        public List<ObjVerEx> FindEx(MFSearchFlags flags = MFSearchFlags.MFSearchFlagNone, bool sortResults = false, int maxResults = 0, int searchTimeout = 0)
            => Find(flags, sortResults, maxResults, searchTimeout).Select(v => new ObjVerEx(Vault, v)).ToList();
        public ObjVerEx FindOneEx(MFSearchFlags flags = MFSearchFlags.MFSearchFlagNone, int searchTimeoutInSeconds = 0)
        {
            var v = Find(flags, false, 1, searchTimeoutInSeconds).FirstOrDefault();
            return v == null ? null : new ObjVerEx(Vault, v);
        }
        public ObjectVersion FindOne(MFSearchFlags flags = MFSearchFlags.MFSearchFlagNone) => Find(flags, false, 1).FirstOrDefault();
    }

    internal static partial class LookupsWith
    {
        public static Lookups With(this Lookups l, Lookup x) { l.Add(-1, x); return l; }
    }

    public partial class MFPropertyValuesBuilder
    {
        public MFPropertyValuesBuilder(Vault vault) : this(vault, null) { }
        public MFPropertyValuesBuilder(Vault vault, PropertyValues values)
        {
            Vault = vault;
            Values = values?.Clone() ?? new PropertyValues();
        }
        public Vault Vault { get; }
        public PropertyValues Values { get; }

        private int PropID(MFIdentifier id)
        {
            if (id is null) return -1;
            if ((!id.IsIDAvailable || !string.IsNullOrEmpty(id.Alias)) && Vault != null) id.Resolve(Vault, typeof(PropertyDef));
            return id.ID;
        }

        public MFPropertyValuesBuilder Add(PropertyValue pv)
        {
            var i = Values.IndexOf(pv.PropertyDef);
            if (i > 0) Values.Remove(i);
            Values.Add(-1, pv.Clone());
            return this;
        }
        public MFPropertyValuesBuilder Add(MFIdentifier prop, MFDataType dataType, object value)
        {
            var pv = new PropertyValue { PropertyDef = PropID(prop) };
            if (value is TypedValue tv) pv.TypedValue = tv.Clone();
            else if (value is Lookup l) pv.TypedValue.SetValueToLookup(l);
            else if (value is Lookups ls) pv.TypedValue.SetValueToMultiSelectLookup(ls);
            else if (value == null) pv.TypedValue.SetValueToNULL(dataType);
            else pv.TypedValue.SetValue(dataType, value);
            return Add(pv);
        }
        public MFPropertyValuesBuilder Add(MFBuiltInPropertyDef prop, MFDataType dataType, object value) => Add((int)prop, dataType, value);
        public MFPropertyValuesBuilder Add(int prop, MFDataType dataType, object value) => Add(new MFIdentifier(prop), dataType, value);
        public MFPropertyValuesBuilder Remove(MFIdentifier prop) { var i = Values.IndexOf(PropID(prop)); if (i > 0) Values.Remove(i); return this; }

        public MFPropertyValuesBuilder SetClass(MFIdentifier objClass)
        {
            if (objClass is not null && Vault != null && (!objClass.IsIDAvailable || !string.IsNullOrEmpty(objClass.Alias))) objClass.Resolve(Vault, typeof(ObjectClass));
            return Add((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass, MFDataType.MFDatatypeLookup, objClass is null ? (object)null : objClass.ID);
        }
        /// <summary>Sets the name property of the class (or Name or title, 0) to the title.</summary>
        public MFPropertyValuesBuilder SetTitle(string title, MFIdentifier objClass = null)
        {
            int nameProp = 0;
            int classId = objClass?.ID ?? -1;
            if (classId < 0) { var c = Values.SearchForPropertyEx((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefClass, true); if (c != null && !c.TypedValue.IsNULL()) classId = c.TypedValue.GetLookupID(); }
            if (classId >= 0 && Vault != null)
            {
                try { nameProp = Vault.ClassOperations.GetObjectClass(classId).NamePropertyDef; } catch (Exception) { nameProp = 0; }
            }
            return Add(nameProp, MFDataType.MFDatatypeText, title);
        }
        public MFPropertyValuesBuilder SetSFD(bool singleFile) => Add((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefSingleFileObject, MFDataType.MFDatatypeBoolean, singleFile);
        public MFPropertyValuesBuilder SetWorkflowState(MFIdentifier workflow, MFIdentifier state = null)
        {
            if (workflow is not null && Vault != null && !workflow.IsIDAvailable) workflow.Resolve(Vault, typeof(Workflow));
            if (state is not null && Vault != null && !state.IsIDAvailable) state.Resolve(Vault, typeof(State));
            if (workflow is not null) Add((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow, MFDataType.MFDatatypeLookup, workflow.ID);
            if (state is not null) Add((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState, MFDataType.MFDatatypeLookup, state.ID);
            return this;
        }
    }
}
