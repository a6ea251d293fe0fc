using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Helpers;

namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    /// <summary>
    /// Selects the vault objects that trigger the VAP. Unresolved or empty identifiers impose no
    /// restriction, both when searching and when matching.
    /// </summary>
    [DataContract()]
    [JsonConfEditor(NameMember = "ObjType")]
    public class TriggerSourceObj
    {
        /// <summary>
        /// The object type. Only objects of this type will have the VAP triggered by them.
        /// </summary>
        [DataMember(Order = 100), MFObjType(AllowEmpty = true), JsonConfEditor(Label = "Object Type")]
        public MFIdentifier ObjType
        {
            get;
            set;
        }

        /// <summary>
        /// Source object must be of one of the specified classes (optional).
        /// </summary>
        [DataMember(Order = 101), MFClass(AllowEmpty = true), MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'ObjType' }"), JsonConfEditor(Label = "Class")]
        public MFIdentifier Class { get; set; }

        /// <summary>
        /// Source object must be in one of the specified workflows (optional).
        /// </summary>
        [DataMember(Order = 102), MFWorkflow(AllowEmpty = true), JsonConfEditor(Label = "Workflow")]
        public MFIdentifier Workflow { get; set; }

        /// <summary>
        /// Source object must be in one of the specified states (optional). 
        /// </summary>
        [DataMember(Order = 103), MFState(AllowEmpty = true), MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'Workflow' }"), JsonConfEditor(Label = "State")]
        public MFIdentifier State { get; set; }

        /// <summary>
        /// Optional conditions used to search the objects that match VAP execution criteria (<see cref="ObjType"/>, <see cref="Class"/>). Multiple conditions are combined with OR operator.
        /// </summary>
        [DataMember(Order = 105, Name = "SearchConditionFilters"), JsonConfEditor(Label = "Search filters", HelpText = "Optional search filters that the object must match. Multiple filters are combined with OR operator.", ChildName = "Filter")]
        public IEnumerable<Filter> FilterConditions { get; set; } = new List<Filter>();

        /// <summary>
        /// Whether source object must match the specified conditions in current version, or in any version in history.
        /// </summary>
        [DataMember(Order = 105, Name = "LookIn"), JsonConfEditor(Label = "Look in", HelpText = "Whether source object must match the specified conditions in current version, or in any version in history.", IsRequired = false, DefaultValue = LookIn.LatestObjVersion, Hidden = true, ShowWhen = ".parent._children{(.key == 'SearchConditionFilters' && .value != 'null') || (.key == 'Workflow' && .value != 'null') || (.key == 'State' && .value != 'null' )}")]
        public virtual LookIn LookIn { get; set; }

        /// <summary>
        /// Finds objects that match the criteria (<see cref="ObjType"/>, <see cref="Class"/>, <see cref="FilterConditions"/>).
        /// </summary>
        /// <param name="vault">The vault to search in.</param>
        /// <returns>Objects matching the criteria.</returns>
        public HashSet<ObjVerEx> Find(Vault vault, int searchTimeoutInSeconds)
        {
            // A set, so an object returned by several object-type or filter searches is reported
            // only once.
            HashSet<ObjVerEx> foundObjs = new HashSet<ObjVerEx>();

            List<int> objTypes = GetSelectedObjTypes(vault);
            // A null list here means nothing is searched, and an empty set is returned.
            objTypes = objTypes ?? new List<int>();

            // One search per object type. When no type is resolved, every object type in the vault
            // is searched in turn.
            foreach (var objType in objTypes)
                FindPart(vault, objType, searchTimeoutInSeconds, foundObjs);

            return foundObjs;
        }

        /// <summary>
        /// Determines whether the specified object matches the criteria (<see cref="ObjType"/>, <see cref="Class"/>, <see cref="FilterConditions"/>).
        /// </summary>
        /// <param name="source">The object to test.</param>
        /// <returns>True if the object matches, false otherwise.</returns>
        public bool IsMatch(ObjVerEx source)
        {
            try
            {
                // Any value other than AllObjVersions is treated as the latest version only.
                switch (LookIn)
                {
                    case LookIn.AllObjVersions:
                        // The object matches if any single historic version satisfies all
                        // criteria. Criteria are never combined across versions.
                        foreach (var item in source.History)
                        {
                            if (IsVersionExactMatch(item))
                                return true;
                        }
                        return false;
                    case LookIn.LatestObjVersion:
                    default:
                        return IsVersionExactMatch(source);
                }
            }
            catch (System.Exception)
            {
                // something went wrong - do not trigger the VAP hence => return false
                return false;
            }
        }

        /// <summary>
        /// Every resolved identifier must equal the version's value. Unresolved ones are skipped
        /// rather than failing the match.
        /// </summary>
        private bool IsVersionExactMatch(ObjVerEx source)
        {
            if (ObjType != null && ObjType.IsResolved && source.Type != ObjType.ID)
                return false;

            if (Class != null && Class.IsResolved && source.Class != Class.ID)
                return false;

            if (Workflow != null && Workflow.IsResolved && source.Workflow != Workflow.ID)
                return false;

            if (State != null && State.IsResolved == true && source.State != State.ID)
                return false;

            // Filters are combined with OR. An empty filter list matches any object that passed
            // the checks above.
            if (FilterConditions != null && FilterConditions.Any())
            {
                // A filter whose SearchConditions is null never matches.
                return FilterConditions.Any(filter => filter.SearchConditions?.IsMatch(source) == true);
            }

            return true;
        }

        /// <summary>
        /// Returns the single configured type if resolved. Otherwise it returns the IDs of all
        /// vault object types.
        /// </summary>
        private List<int> GetSelectedObjTypes(Vault vault)
        {
            if (ObjType != null)
            {
                if (ObjType.IsResolved)
                    return new List<int>() { ObjType.ID };
            }

            return vault.ObjectTypeOperations
                .GetObjectTypes()
                .Cast<ObjType>()
                .Select(ot => ot.ID)?.ToList() ?? null;
        }


        /// <summary>
        /// Adds the results to the caller's set instead of returning a new one, so results
        /// accumulate across object types.
        /// </summary>
        private void FindPart(Vault vault, int objType, int searchTimeoutInSeconds, HashSet<ObjVerEx> results)
        {
            // Deleted objects are excluded from every search built from this base.
            var search = new MFSearchBuilder(vault)
                .ObjType(objType)
                .Deleted(false);

            if (Class != null)
            {
                if (Class.IsResolved)
                    search.Class(Class.ID);
            }

            if (Workflow != null)
            {
                if (Workflow.IsResolved)
                    search.Property((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefWorkflow, MFDataType.MFDatatypeLookup, Workflow.ID);
            }

            if (State != null && State.IsResolved)
                search.Property((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState, MFDataType.MFDatatypeLookup, State.ID);

            // An empty filter list runs the base search once. Otherwise each filter runs its own
            // search, so filters combine with OR.
            if (FilterConditions == null || FilterConditions.Any() == false)
            {
                //no extra conditions specified - search by ObjType, Class, ... and those are already specified above
                //just search and return results
                foreach (var result in search.ExecuteSearch(LookIn, searchTimeoutInSeconds))
                    results.Add(result);
            }
            else
            {
                //extra conditions specified
                //execute search for each combination of extra condition (just alowing the OR matching)

                //save basic conditions 
                //from:
                // - object type 
                // - class
                // - workflow, state (not really a condition, but rather a stronger condition for built-in values)
                var baseSearchConditions = search.Conditions;

                foreach (var filter in FilterConditions)
                {
                    // A filter without search conditions never matches, as in IsVersionExactMatch.
                    if (filter.SearchConditions == null)
                        continue;

                    // A fresh builder per filter keeps one filter's conditions out of the next
                    // filter's search.
                    var extendedSearch = new MFSearchBuilder(vault);

                    //clone all base conditions
                    foreach (SearchCondition condition in baseSearchConditions)
                    {
                        // Index -1 appends the condition to the end of the collection.
                        extendedSearch.Conditions.Add(-1, condition);
                    }

                    //clone all condtions in search filter
                    foreach (var condition in filter.SearchConditions)
                    {
                        // Filter conditions come from the configuration and must be converted to
                        // API objects against this vault before they are added.
                        extendedSearch.Conditions.Add(-1, condition.ToApiObject(vault));
                    }

                    // Each filter is run with the same LookIn and timeout as the base search.
                    foreach (var result in extendedSearch.ExecuteSearch(LookIn, searchTimeoutInSeconds))
                        results.Add(result);

                }
            }
        }

    }
}
