/*
 * Configuration entry that picks which vault objects act as trigger sources, through an optional
 * object type, class, workflow, state and a set of search filters. Find runs vault searches per
 * object type and gathers the ObjVerEx results into a set, while IsMatch checks one given object
 * against the same criteria without searching. In both paths an identifier that is null or
 * unresolved adds no restriction. LookIn decides whether only the checked version, or any version
 * in the object's history, has to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using Serilog;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
	[DataContract]
	[JsonConfEditor(NameMember = "ObjType")]
	public class TriggerSourceObj
	{
		[DataMember(Order = 100)]
		[MFObjType(AllowEmpty = true)]
		[JsonConfEditor(Label = "Object Type")]
		public MFIdentifier ObjType { get; set; }

		[DataMember(Order = 101)]
		[MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'ObjType' }")]
		[MFClass(AllowEmpty = true)]
		[JsonConfEditor(Label = "Class")]
		public MFIdentifier Class { get; set; }

		[DataMember(Order = 102)]
		[MFWorkflow(AllowEmpty = true)]
		[JsonConfEditor(Label = "Workflow")]
		public MFIdentifier Workflow { get; set; }

		[DataMember(Order = 103)]
		[MFState(AllowEmpty=true)]
		[MFSubstructureReference(FilterReferencePath = ".parent._children{.key == 'Workflow' }")]
		[JsonConfEditor(Label = "State")]
		public MFIdentifier State { get; set; }

		[JsonConfEditor(Label = "Search filters"
			, HelpText = "Optional search filters that the object must match. Multiple filters are combined with OR operator.")]
		[DataMember(Name="SearchConditionFilters", Order = 105)]
		public IEnumerable<Filter> FilterConditions { get; set; } = new List<Filter>();

		[JsonConfEditor(Label = "Look in"
			, IsRequired = false
			, Hidden=true
			, ShowWhen = ".parent._children{(.key == 'SearchConditionFilters' && .value != 'null') || (.key == 'Workflow' && .value != 'null') || (.key == 'State' && .value != 'null' )}"
			, DefaultValue = LookIn.LatestObjVersion
			, HelpText = "Whether source object must match the specified conditions in current version, or in any version in history.")]
		[DataMember(Name="LookIn", Order = 105)]
		public virtual LookIn LookIn { get; set; } = LookIn.LatestObjVersion;

		/// <summary>
		/// With no resolved object type, every object type in the vault is searched in turn; the
		/// HashSet merges the results.
		/// </summary>
		public HashSet<ObjVerEx> Find(Vault vault)
		{
			var results = new HashSet<ObjVerEx>();

			List<int> selectedObjTypes = GetSelectedObjTypes(vault);
			if(selectedObjTypes == null)
			{
				selectedObjTypes = new List<int>();
			}
			foreach (var objType in selectedObjTypes)
			{
				FindPart(vault, objType, results);
			}

			return results;
		}

		public bool IsMatch(ObjVerEx source)
		{
			switch (this.LookIn)
			{
				case LookIn.AllObjVersions:
					// Any single matching history version is enough to accept the object.
					foreach (var history in source.History)
					{
						if (IsVersionExactMatch(history))
							return true;
					}
					return false;
				default:
					return IsVersionExactMatch(source);
			}
		}

		private bool IsVersionExactMatch(ObjVerEx source)
		{
			if (ObjType is object)
			{
				if (ObjType.IsResolved && source.Type != ObjType.ID)
					return false;
			}
			if (Class is object)
			{
				if (Class.IsResolved && source.Class != Class.ID)
					return false;
			}
			if (Workflow is object)
			{
				if (Workflow.IsResolved && source.Workflow != Workflow.ID)
					return false;
			}
			if (State is object && State.IsResolved && source.State != State.ID)
				return false;
			// Filters are combined with OR: one filter whose conditions match the object is
			// enough. A null filter, or one without conditions, never matches, so if every filter
			// is like that the object fails even when type, class, workflow and state all matched.
			if (FilterConditions is object && FilterConditions.Any())
			{
				return FilterConditions.Any(c =>
				{
					if (c is null)
						return false;

					return c.SearchConditions?.IsMatch(source) == true;
				});
			}

			return true;
		}

		private List<int> GetSelectedObjTypes(Vault vault)
		{
			if (ObjType is object)
			{
				if(ObjType.IsResolved)
				{
					return new List<int>() { ObjType.ID };
				}
			}
			// Reached when ObjType is null or unresolved, widening the search to all object types.
			var objTypesRes = vault.ObjectTypeOperations.GetObjectTypes();
			var objTypes = objTypesRes.Cast<ObjType>().Select(ot => ot.ID);
			return objTypes?.ToList();
		}

		private void FindPart(Vault vault, int objType, HashSet<ObjVerEx> results)
		{
			var search = new MFSearchBuilder(vault);

			// Deleted objects are excluded from every search built here.
			search = search.Deleted(false);
			search.ObjType(objType);
			if (Class is object)
			{
				if (Class.IsResolved)
				{
					search.Class(Class.ID);
				}
			}
			if (Workflow is object)
			{
				if (Workflow.IsResolved)
				{
					search.Property(
						(MFIdentifier)(int)MFBuiltInPropertyDef.MFBuiltInPropertyDefStateWorkflow
						, MFDataType.MFDatatypeLookup
						, Workflow.ID);
				}
			}
			if (State is object)
			{
				if (State.IsResolved)
				{
					search.Property(
						(MFIdentifier)(int)MFBuiltInPropertyDef.MFBuiltInPropertyDefState
						, MFDataType.MFDatatypeLookup
						, State.ID);
				}
			}
			// Without filters, a single search with the base conditions covers this object type.
			if (FilterConditions is null || !FilterConditions.Any())
			{
				var objects = ExecuteSearch(search);
				foreach (ObjVerEx result in objects)
					results.Add(result);
				return;
			}

			// Each filter gets its own search holding the base conditions plus the filter's
			// conditions; adding every hit to the shared set unions the searches, giving the OR
			// between filters. Filters with null conditions are skipped, so when all are null
			// nothing is found for this type.
			foreach (var filter in FilterConditions)
			{
				if (filter?.SearchConditions is null)
					continue;
				var filteredSearch = new MFSearchBuilder(vault);
				foreach (SearchCondition c1 in search.Conditions)
					filteredSearch.Conditions.Add(-1, c1);
				foreach (var c2 in filter.SearchConditions)
					filteredSearch.Conditions.Add(-1, c2.ToApiObject(vault));

				var objects = ExecuteSearch(filteredSearch);
				foreach (ObjVerEx result in objects)
					results.Add(result);
			}
		}

		private List<ObjVerEx> ExecuteSearch(MFSearchBuilder search)
		{
			// For AllObjVersions the search scans history but returns the latest visible version
			// of each hit; otherwise it searches without relevancy ranking.
			return search.FindEx(
				this.LookIn == LookIn.AllObjVersions
					? MFSearchFlags.MFSearchFlagLookInAllVersions | MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion
					: MFSearchFlags.MFSearchFlagDisableRelevancyRanking
				, false, 0, 0);
		}
	}
}
