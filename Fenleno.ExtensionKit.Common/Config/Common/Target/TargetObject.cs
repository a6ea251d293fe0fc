/*
 * Describes, as serialisable configuration, how target objects are located. One way follows a
 * lookup property on the source object, with a reference direction and optional filter conditions.
 * The other runs one or more vault searches combined with OR, with an optional sort. The editor
 * attributes hide the property-reference fields when FindTargets is ViaSearch and show Search only
 * in that mode. MatchesFilterConditions applies the filter conditions to a candidate object only
 * in property mode and lets every object pass otherwise.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.ConfigurationMapper;
using Fenleno.VAF.Helpers.Core;

using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using System;
using MFiles.VAF.Extensions;
using Fenleno.ExtensionKit.Common.Config.Common.Validation;
using Fenleno.ExtensionKit.Common.Util;
using MFiles.VAF.Extensions.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.SearchOrCondition;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Actions.ModifyMetadata;
using Fenleno.ExtensionKit.Common.Config.Common.Automation;
using Fenleno.ExtensionKit.Common.Util.TBC_ValueGetters;

namespace Fenleno.ExtensionKit.Common.Config.Common.Target
{
	/// <summary>
	/// Every member is virtual, so derived configuration types can override it. The DataMember
	/// Order values 0 to 5 fix the serialised member order, and derived types continue at higher
	/// numbers, as TargetObjectWithMappings does with 11.
	/// </summary>
	[DataContract]
	public class TargetObject
	{
		#region Find targets
		/// <summary>
		/// How the target objects are found: via property reference or alternatively by using vault search
		/// </summary>
		[DataMember(Order = 0, Name = "FindTargets")]
		[JsonConfEditor(IsRequired = false, DefaultValue = FindTargetsType.ViaProperty, Label = "Find targets", HelpText = "Specify how to find targets: via property reference or vault search.")]
		public virtual FindTargetsType FindTargets { get; set; }

		/// <summary>
		/// MFIdentifier to the target reference
		/// </summary>
		[DataMember(Order = 1, Name = "Reference")]
		[JsonConfEditor(IsRequired = false, Hidden = false, HideWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }", HelpText = "Property that acts as a reference between source and target objects.")]
		[MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup }, Required = false, AllowEmpty = true)]
		public virtual MFIdentifier Reference { get; set; }

		/// <summary>
		/// How the found targets should be matched with the original target object
		/// </summary>
		[DataMember(Order = 2, Name = "ReferenceDirection")]
		[JsonConfEditor(IsRequired = false, DefaultValue = CopyDirection.Direct, Label = "Reference Direction", Hidden = false, HideWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }", HelpText = "Type of reference between source and target objects. Direct is when source object references target objects, indirect is when target objects reference the source object.")]
		public virtual CopyDirection Direction { get; set; }

		/// <summary>
		/// Initial filter for target search
		/// </summary>
		[DataMember(Order = 3, Name = "FilterConditions")]
		[JsonConfEditor(IsRequired = false, DefaultValue = null, Label = "Filter Conditions", Hidden = false, HideWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }", HelpText = "Optional search conditions used to find the targets.")]
		public virtual SearchConditionsJA FilterConditions { get; set; }

		/// <summary>
		/// Multiple searches combined with OR condition
		/// </summary>
		[DataMember(Order = 4, Name = "SearchFilters")]
		[JsonConfEditor(IsRequired = false, ChildName = "Search", Label = "Target search", Hidden = true, ShowWhen = ".parent._children{ .key == 'FindTargets' && .value == 'ViaSearch' }", HelpText = "Search filters used to find targets. Multiple searches are combined with OR operator. Multiple conditions inside search filter are combined with AND operator.")]
		public virtual IEnumerable<Search.Search> Search { get; set; }

		/// <summary>
		/// Sorting order when using vault search
		/// </summary>
		[DataMember(Order = 5, Name = "VaultSearchSort")]
		[JsonConfEditor(IsRequired = false, Label = "Vault search sort", HelpText = "Sort vault search results.", Hidden = true, ShowWhen = ".parent{ ._children{ (.key == 'ConfigurationMode' && .value == 'Advanced') } && ._children{ (.key == 'VaultSearchFilters' && .value != 'null') } }")]
		public virtual VaultSearchSort SearchSort { get; set; }

		/// <summary>
		/// This and the next three properties carry no DataMember attribute, so serialisers that
		/// honour the DataContract opt-in neither read nor write them. Their values come only from
		/// code that sets them after the configuration is loaded.
		/// </summary>
		public virtual IEnumerable<Conditions.PropertyConditionExt> DynamicPropertyConditions { get; set; }

		public virtual IEnumerable<TargetObjectMultiLevel> MultiLevelReferences { get; set; }

		public virtual ReferenceLevel ReferenceLevel { get; set; }

		public virtual LookIn LookIn { get; set; }

		/// <summary>
		/// Returns true unless property mode is selected and at least one filter condition exists.
		/// In that case the result comes from the conditions' own IsMatch, called with the fixed
		/// arguments shown. For example, ViaSearch with three conditions returns true, and
		/// ViaProperty with an empty list also returns true.
		/// </summary>
		public bool MatchesFilterConditions(ObjVerEx obj)
		{
			// The null test must come before Any(), or a missing FilterConditions would throw. An
			// empty collection makes Any() false, so no conditions means no filtering.
			if (FindTargets == FindTargetsType.ViaProperty && FilterConditions != null && FilterConditions.Any())
			{
				return FilterConditions.IsMatch(obj, true, -100);
			}
			// In ViaSearch mode FilterConditions is skipped even when set, because the editor
			// hides it there. Leftover values from property mode therefore do not narrow search
			// results.
			return true;
		}
        #endregion
    }
}
