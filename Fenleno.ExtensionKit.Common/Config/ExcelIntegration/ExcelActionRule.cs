/*
 * Holds one configured mapping from an Excel cell, given by sheet, column letters and row, to a
 * vault property, and finds the objects that property is written to. The nullable ValueType
 * decides which property member applies: Property returns SimpleProperty for simple values and
 * LookupProperty for objects and value list items. The editor attributes show Delimiter,
 * CreateIfNotExists and LookupProperty only for lookup value types. GetTargets branches on
 * TargetObj.FindTargets to either reference traversal or configured searches, and returns an empty
 * list when TargetObj is null.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.VAF.Helpers.Extensions;
using MFDataType = MFilesAPI.MFDataType;

namespace Fenleno.ExtensionKit.Common.Config.ExcelIntegration
{
	/// <summary>
	/// Selects which property member Property returns and which sibling fields the editor shows.
	/// </summary>
	public enum ExcelValueType
	{
		SimpleValue,
		ValueListItem,
		Object
	}

	[DataContract]
	public class ExcelActionRule
	{
		#region Properties
		/// <summary>
		/// The editor hides this when the sibling CopyMode value is OnSourceObject.
		/// </summary>
		[DataMember(Name = "Target", Order = 1)]
		[JsonConfEditor(Label = "Target object",
			Hidden = false,
			HelpText = "Target object properties will be mapped to.",
			HideWhen = ".parent._children{ .key == 'CopyMode' && .value == 'OnSourceObject' }")]
		public TargetObject TargetObj { get; set; } = new TargetObject();

		[DataMember(Name = "ValueType", Order = 2)]
		[JsonConfEditor(Label = "Value type",
			DefaultValue = ExcelValueType.SimpleValue,
			HelpText = "Type of property value to set.",
			IsRequired = true)]
		public ExcelValueType? ValueType { get; set; }

		[DataMember(Name = "Delimiter", Order = 3)]
		[JsonConfEditor(Label = "Delimiter", HelpText = "Lookup values delimiter.",
			IsRequired = false, 
			Hidden = true,
			ShowWhen = ".parent._children{ .key == 'ValueType' && (.value == 'Object' || .value == 'ValueListItem') }")]
		public string Delimiter { get; set; } = ";";

		[DataMember(Name = "CreateIfNotExists", Order = 4)]
		[JsonConfEditor(Label = "Create if doesn't exist",
			HelpText = "Create object or value list item if it does not exist in vault. For value lists, make sure that 'Allow users to add new values to this list' item is enabled. Only objects without any required properties can be created this way, because only name and class will be set upon creation.",
			IsRequired = false,
			DefaultValue = false,
			Hidden = true,
			ShowWhen = ".parent._children{ .key == 'ValueType' && (.value == 'Object' || .value == 'ValueListItem') }")]
		public bool? CreateIfNotExists { get; set; }

		[DataMember(Name = "SimpleProperty", Order = 5)]
		[JsonConfEditor(IsRequired = false,
			Label = "Simple property",
			HelpText = "Simple property definition for excel action mapping.",
			ShowWhen = ".parent._children{ .key == 'ValueType' && (.value == 'SimpleValue') }")]
		[MFPropertyDef(AllowEmpty = true)]
		public MFIdentifier SimpleProperty { get; set; }

		[DataMember(Name = "LookupProperty", Order = 6)]
		[MFPropertyDef(AllowEmpty = true,
			Datatypes = new[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup })]
		[JsonConfEditor(IsRequired = false,
			HelpText = "Lookup property definition for excel action mapping.",
			Label = "Lookup property",
			Hidden = true,
			ShowWhen = ".parent._children{ .key == 'ValueType' && (.value == 'ValueListItem' || .value == 'Object') }")]
		public MFIdentifier LookupProperty { get; set; }

		/// <summary>
		/// Shown only when ValueType is Object and CreateIfNotExists is true at the same time.
		/// </summary>
		[DataMember(Name = "ObjectClass", Order = 7)]
		[MFClass(AllowEmpty = true)]
		[JsonConfEditor(Label = "Object class",
			HelpText = "Class of object that will be referenced on selected lookup.",
			Hidden = true,
			ShowWhen = ".parent{ ._children{ .key == 'ValueType' && .value == 'Object'} && ._children{ .key == 'CreateIfNotExists' && .value == true }}")]
		public MFIdentifier ObjectClass { get; set; }

		[DataMember(Name = "Sheet", Order = 8)]
		[JsonConfEditor(Label = "Sheet",
			ClearOnCopy = false,
			IsRequired = false,
			DefaultValue = "Sheet1",
			HelpText = "Name of the sheet mapping will be sourced from.")]
		public string Sheet { get; set; } = "Sheet1";

		/// <summary>
		/// RegExMask allows only upper-case letters, so multi-letter columns such as "AB" pass but
		/// "a1" does not.
		/// </summary>
		[DataMember(Name = "Column", Order = 9, IsRequired = false)]
		[JsonConfEditor(Label = "Column", HelpText = "Excel column to use as mapping source (A, B, C,..).",
			DefaultValue = 'A',
			RegExMask = "^[A-Z]+$")]
		public string Column { get; set; } = "A";

		/// <summary>
		/// The editor range is 0 to 1048576, which is Excel's worksheet row limit.
		/// </summary>
		[DataMember(Name = "Row", Order = 10, IsRequired = false)]
		[JsonConfIntegerEditor(Label = "Row", HelpText = "Excel row to use as mapping source (1,2,3,...).",
			DefaultValue = 1, Min = 0, Max = 1048576)]
		public int Row { get; set; } = 1;
		#endregion
		/// <summary>
		/// Returns null when ValueType is unset, so callers get no property at all. For example,
		/// ValueType = ValueListItem returns LookupProperty even when SimpleProperty is also
		/// filled.
		/// </summary>
		[IgnoreDataMember]
		public MFIdentifier Property => ValueType switch
		{
			ExcelValueType.SimpleValue => SimpleProperty,
			ExcelValueType.Object or ExcelValueType.ValueListItem => LookupProperty,
			_ => null
		};

		public List<ObjVerEx> GetTargets(ObjVerEx host, int searchTimeout)
		{
			if (TargetObj == null)
				return new List<ObjVerEx>();

			switch (TargetObj.FindTargets)
			{
				case FindTargetsType.ViaProperty:
					return GetTargetsByReference(host, searchTimeout);
				case FindTargetsType.ViaSearch:
					return GetTargetsBySearch(host, searchTimeout);
				default:
					// Any FindTargets value other than ViaProperty or ViaSearch ends here with an
					// exception naming that value.
					throw new Exception(string.Format("Unrecognized FindTargets type: {0}.", TargetObj.FindTargets));
			}
		}

		private List<ObjVerEx> GetTargetsBySearch(ObjVerEx host, int searchTimeout)
		{
			var result = new List<ObjVerEx>();
			// The loop body runs at most once because of the break, so it only acts as a guard: a
			// null host gives an empty list.
			while (host != null)
			{
				if (TargetObj == null) return result;
				var searches = TargetObj.Search ?? new List<Search>();

				foreach (var search in searches)
				{
					// Results of every search are appended in order. Null searches and null
					// results are skipped, and an object found by two searches appears twice.
					var searchResult = search?.Find(host, searchTimeout: searchTimeout);
					if (searchResult != null)
						result.AddRange(searchResult);
				}
				break;
			}
			return result;
		}

		private List<ObjVerEx> GetTargetsByReference(ObjVerEx host, int searchTimeout)
		{
			List<ObjVerEx> targets = new List<ObjVerEx>();
			if (TargetObj == null) return targets;
			while (host != null)
			{
				switch (TargetObj.Direction)
				{
					case CopyDirection.Direct:
						// The out argument replaces the empty list created above. A Direction
						// other than Direct or Indirect leaves that empty list in place.
						host.TryGetDirectReferences(out targets, TargetObj.Reference);
						break;
					case CopyDirection.Indirect:
						host.TryGetIndirectReferences(out targets, TargetObj.Reference, null, null, searchTimeout);
						break;
				}
				break;
			}

			// A null list from the reference lookup becomes an empty list. Otherwise, only targets
			// passing TargetObj's filter conditions are kept.
			return targets != null ? targets
				.Where(t => TargetObj.MatchesFilterConditions(t))
				.ToList() : new List<ObjVerEx>();
		}
	}
}
