/*
 * Finds, for a source object, the target objects a copy rule writes to, and holds the property
 * setters to apply to them. GetTargets branches on FindTargets. Via property, it follows the
 * Reference property forward or backward according to Direction, then keeps only objects passing
 * FilterConditions. Via search, it runs each configured Search against the source object's vault
 * and joins the results. The editor shows either the reference members or Search depending on
 * FindTargets, but every member is serialized in both modes.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Serializers;
using Fenleno.ExtensionKit.VAF.Common.Config;


namespace Fenleno.ExtensionKit.VAF.CopyProperties.Config
{
    /// <summary>
    /// Describes target objects by search criteria.
    /// </summary>
    /// 


    [DataContract]
    public class TargetObject
    {

        /// <summary>
        /// The editor proposes ViaProperty. Any value other than the two handled cases makes
        /// GetTargets throw.
        /// </summary>
        private FindTargetsType findTargets;

        [DataMember(Order = 0, Name = "FindTargets")]
        [JsonConfEditor(IsRequired = false, DefaultValue = FindTargetsType.ViaProperty, Label = "Find targets", HelpText = "Specifiy how to find targets: via property reference or vault search.")]
        public FindTargetsType FindTargets { get { return findTargets; } set { findTargets = value; } }


        private MFIdentifier mFilesPropertyDef;

        [DataMember(Order = 1, Name = "Reference")]
        [JsonConfEditor(
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }",
            HelpText = "Property that acts as a reference between source and target objects."
        )]
        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup }, Required = false, AllowEmpty = true)]
        public MFIdentifier PropertyDef
        {
            get
            {
                return mFilesPropertyDef;
            }
            set
            {
                mFilesPropertyDef = value;
            }
        }

        private CopyDirection direction;

        [DataMember(Order = 2, Name = "ReferenceDirection")]
        [JsonConfEditor(IsRequired = false, DefaultValue = CopyDirection.Direct, Label = "Reference Direction", Hidden = false, HideWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }", HelpText = "Type of reference between source and target objects. Direct is when source object references target objects, indirect is when target objects reference the source object.")]
        public CopyDirection Direction { get { return direction; } set { direction = value; } }

        private SearchConditionsJA filterConditions;

        [DataMember(Order = 3, Name = "FilterConditions")]
        [JsonConfEditor(IsRequired = false, DefaultValue = null, Label = "Filter Conditions", Hidden = false, HideWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }", HelpText = "Optional search conditions used to find the targets.")]
        public SearchConditionsJA FilterConditions
        {
            get
            {
                return filterConditions;
            }
            set
            {
                filterConditions = value;
            }
        }

        private IEnumerable<Search> search;

        [DataMember(Order = 4, Name = "SearchFilters")]
        [JsonConfEditor(IsRequired = false, ChildName = "Search", Label = "Target search", Hidden = true, ShowWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }", HelpText = "Search filters used to find targets. Multiple searches are combined with OR operator. Multiple conditions inside search filter are combined with AND operator.")]
        public virtual IEnumerable<Search> Search
        {
            get { return search; }
            set { search = value; }
        }
        /// <summary>
        /// Dispatches to the reference or search strategy. An enum value outside ViaProperty and
        /// ViaSearch falls through the switch to the exception, and neither branch returns null.
        /// </summary>
        public List<ObjVerEx> GetTargets(ObjVerEx host)
        {
            switch (FindTargets)
            {
                case FindTargetsType.ViaProperty: return GetTargetsByReference(host);
                case FindTargetsType.ViaSearch: return GetTargetsBySearch(host);
            }

            throw new Exception($"Unrecognized FindTargets type: {FindTargets}.");
        }

        /// <summary>
        /// Each search receives the source object and its vault. A result that is not an
        /// IEnumerable&lt;ObjVerEx&gt; is skipped. Results are appended in search order without
        /// merging, so an object matched by two searches is listed twice.
        /// </summary>
        private List<ObjVerEx> GetTargetsBySearch(ObjVerEx host)
        {
            var retVal = new List<ObjVerEx>();


            // A missing Search list counts as no searches and yields an empty result instead of an
            // exception.
            var search = Search ?? new List<VaultSearch>();
            foreach (var s in search)
            {

                if (s.Find(host, host.Vault, null) is IEnumerable<ObjVerEx> engineResultGeneric)
                {
                    retVal.AddRange(engineResultGeneric);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Initialized to an empty list, so a rule without Properties entries has nothing to apply
        /// rather than a null.
        /// </summary>
        private IEnumerable<PropertySetterWithBehavior> mappings = new List<PropertySetterWithBehavior>();

        /// <summary>
        /// Invidual name value setters.
        /// </summary>
        [DataMember(Order = 11, Name = "Properties")]
        [JsonConfEditor(ChildName = "Property setter", HelpText = "Properties to copy.")]
        public IEnumerable<PropertySetterWithBehavior> Mappings
        {
            get
            {
                return mappings;
            }
            set
            {
                mappings = value;
            }
        }


        /// <summary>
        /// Direct reads the objects the source references through PropertyDef; Indirect finds
        /// objects that reference the source through it. Any other Direction leaves retVal as the
        /// empty list created here.
        /// </summary>
        private List<ObjVerEx> GetTargetsByReference(ObjVerEx host)
        {
            var retVal = new List<ObjVerEx>();

            switch (Direction)
            {
                case CopyDirection.Direct:
                    host.TryGetDirectReferences(out retVal, PropertyDef, null, null, true);
                    break;
                case CopyDirection.Indirect:
                    host.TryGetIndirectReferences(out retVal, PropertyDef, null, null);
                    break;
            }

            // The Try helpers return their list through the out parameter, which may be null; a
            // null list becomes an empty one.
            if (retVal == null)
            {
                return new List<ObjVerEx>();
            }

            // The filter is lazy here and runs once, when ToList is called below.
            var engineResult = retVal.Where(t => MatchesFilterConditions(t));

            if (engineResult == null)
            {
                return new List<ObjVerEx>();
            }

            return engineResult.ToList();
        }

        /// <summary>
        /// Filter conditions apply only in ViaProperty mode and only when at least one condition is
        /// set. Otherwise every object passes.
        /// </summary>
        public bool MatchesFilterConditions(ObjVerEx obj)
        {

            if ((FindTargets == FindTargetsType.ViaProperty) && this.FilterConditions != null && FilterConditions.Any())
            {
                return (FilterConditions.IsMatch(obj, true, -100));
            }
            return true;
        }
    }
}
