// Stand-in for MFiles.VAF.Configuration.JsonAdaptor: configuration-side (JSON) forms of MFilesAPI
// objects (search conditions, typed values) that turn into the API objects for a given vault.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using MFilesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MFiles.VAF.Configuration.JsonAdaptor
{
	/// <summary>A JSON form of an API object of type T.</summary>
	public abstract partial class MFJsonAdaptor<T>
	{
		/// <summary>The API object for the given vault (aliases resolved against it).</summary>
		public abstract T ToApiObject(Vault vault);
	}

	/// <summary>A JSON list whose items turn into API objects gathered in an API collection.</summary>
	public partial class MFJsonCollectionAdaptor<TCollection, TItemAdaptor, TItem> : List<TItemAdaptor>
		where TCollection : MFCollection<TItem>, new()
		where TItemAdaptor : MFJsonAdaptor<TItem>
	{
		public TCollection ToApiObject(Vault vault)
		{
			var collection = new TCollection();
			foreach (var item in this)
				if (item != null)
					collection.Add(-1, item.ToApiObject(vault));
			return collection;
		}
	}

	/// <summary>JSON form of a search condition: expression, condition type and value.</summary>
	[DataContract]
	public partial class SearchConditionJA : MFJsonAdaptor<SearchCondition>
	{
		[DataMember(Order = 0)]
		public ExpressionJA Expression { get; set; } = new ExpressionJA();

		[DataMember(Order = 1)]
		public MFConditionType ConditionType { get; set; } = MFConditionType.MFConditionTypeEqual;

		[DataMember(Order = 2)]
		public TypedValueJA TypedValue { get; set; } = new TypedValueJA();

		public override SearchCondition ToApiObject(Vault vault)
		{
			var condition = new SearchCondition();
			condition.Expression = (Expression ?? new ExpressionJA()).ToApiObject(vault);
			condition.ConditionType = ConditionType;
			var dataType = condition.Expression.Type == MFExpressionType.MFExpressionTypePropertyValue && vault != null && condition.Expression.DataPropertyValuePropertyDef >= 0
				? TryGetPropertyDataType(vault, condition.Expression.DataPropertyValuePropertyDef)
				: (MFDataType?)null;
			condition.TypedValue = (TypedValue ?? new TypedValueJA()).ToApiObject(vault, dataType);
			return condition;
		}

		static MFDataType? TryGetPropertyDataType(Vault vault, int propertyDef)
		{
			try { return vault.PropertyDefOperations.GetPropertyDef(propertyDef).DataType; }
			catch (Exception) { return null; }
		}

		public override string ToString() => $"{Expression} {ConditionType} {TypedValue}";
	}

	/// <summary>JSON list of search conditions.</summary>
	public partial class SearchConditionsJA : MFJsonCollectionAdaptor<SearchConditions, SearchConditionJA, SearchCondition>
	{
		/// <summary>
		/// Whether the object version meets every condition: the conditions, narrowed to this object
		/// (type, id and, when given, version), are searched for in the vault.
		/// </summary>
		public bool IsMatch(Vault vault, ObjVer objVer)
		{
			if (vault == null) throw new ArgumentNullException(nameof(vault));
			if (objVer == null) return false;
			var conditions = ToApiObject(vault);
			void AddStatus(MFStatusType status, MFDataType dataType, int value)
			{
				var c = new SearchCondition();
				c.Expression.SetStatusValueExpression(status, null);
				c.ConditionType = MFConditionType.MFConditionTypeEqual;
				c.TypedValue.SetValue(dataType, value);
				conditions.Add(-1, c);
			}
			AddStatus(MFStatusType.MFStatusTypeObjectTypeID, MFDataType.MFDatatypeLookup, objVer.Type);
			AddStatus(MFStatusType.MFStatusTypeObjectID, MFDataType.MFDatatypeInteger, objVer.ID);
			var flags = MFSearchFlags.MFSearchFlagNone;
			if (objVer.Version >= 0)
			{
				AddStatus(MFStatusType.MFStatusTypeObjectVersionID, MFDataType.MFDatatypeInteger, objVer.Version);
				flags = MFSearchFlags.MFSearchFlagLookInAllVersions;
			}
			return vault.ObjectSearchOperations.GetObjectCountInSearch(conditions, flags) > 0;
		}
	}

	/// <summary>Kind of the left side of a condition.</summary>
	public enum ExpressionJAType
	{
		PropertyValue = 0,
		StatusValue = 1,
		TypedValue = 2,
		ValueListItem = 3,
		AnyField = 4,
		ObjectIDSegment = 5
	}

	/// <summary>JSON form of a search expression.</summary>
	[DataContract]
	public partial class ExpressionJA : MFJsonAdaptor<Expression>
	{
		[DataMember(Order = 0)]
		public ExpressionJAType Type { get; set; } = ExpressionJAType.PropertyValue;

		/// <summary>Property definition (alias, id or GUID) for PropertyValue expressions.</summary>
		[DataMember(Order = 1)]
		[MFPropertyDef]
		public MFIdentifier PropertyDef { get; set; }

		[DataMember(Order = 2)]
		public MFStatusType StatusType { get; set; }

		[DataMember(Order = 3)]
		public MFParentChildBehavior ParentChildBehavior { get; set; }

		[DataMember(Order = 4)]
		public MFDataType DataType { get; set; } = MFDataType.MFDatatypeText;

		[DataMember(Order = 5)]
		public MFIdentifier ValueList { get; set; }

		[DataMember(Order = 6)]
		public MFValueListItemPropertyDef ValueListItemPropertyDef { get; set; } = MFValueListItemPropertyDef.MFValueListItemPropertyDefID;

		[DataMember(Order = 7)]
		public MFFullTextSearchFlags FullTextSearchFlags { get; set; } = MFFullTextSearchFlags.MFFullTextSearchFlagsLookInMetaData;

		[DataMember(Order = 8)]
		public int SegmentSize { get; set; } = 1000;

		public override Expression ToApiObject(Vault vault)
		{
			var e = new Expression();
			switch (Type)
			{
				case ExpressionJAType.StatusValue:
					e.SetStatusValueExpression(StatusType, null);
					break;
				case ExpressionJAType.TypedValue:
					e.SetTypedValueExpression(DataType, ResolveId(ValueList, vault, typeof(ObjType)), ParentChildBehavior, null);
					break;
				case ExpressionJAType.ValueListItem:
					e.SetValueListItemExpression(ValueListItemPropertyDef, ParentChildBehavior, null);
					break;
				case ExpressionJAType.AnyField:
					e.SetAnyFieldExpression(FullTextSearchFlags);
					break;
				case ExpressionJAType.ObjectIDSegment:
					e.SetObjectIDSegmentExpression(SegmentSize);
					break;
				default:
					e.SetPropertyValueExpression(ResolveId(PropertyDef, vault, typeof(PropertyDef)), ParentChildBehavior, null);
					break;
			}
			return e;
		}

		static int ResolveId(MFIdentifier id, Vault vault, Type type)
		{
			if (id == null) return -1;
			if (!id.IsResolved && vault != null) id.Resolve(vault, type);
			return id.ID;
		}

		public override string ToString() => Type == ExpressionJAType.PropertyValue ? "Property " + PropertyDef : Type.ToString();
	}

	/// <summary>JSON form of a typed value: data type and value (text, number, date, lookup ids...).</summary>
	[DataContract]
	public partial class TypedValueJA : MFJsonAdaptor<TypedValue>
	{
		[DataMember(Order = 0)]
		public MFDataType DataType { get; set; } = MFDataType.MFDatatypeUninitialized;

		/// <summary>The value: a string, number, bool, date, a lookup id or a list of lookup ids.</summary>
		[DataMember(Order = 1)]
		public object Value { get; set; }

		/// <summary>Lookup items (for lookup data types), each by id.</summary>
		[DataMember(Order = 2)]
		public List<LookupJA> Lookups { get; set; }

		public override TypedValue ToApiObject(Vault vault) => ToApiObject(vault, null);

		/// <summary>The API typed value; <paramref name="expectedType"/> is used when no data type was configured.</summary>
		public TypedValue ToApiObject(Vault vault, MFDataType? expectedType)
		{
			var dataType = DataType == MFDataType.MFDatatypeUninitialized && expectedType.HasValue ? expectedType.Value : DataType;
			var tv = new TypedValue();
			var raw = Value is JToken tok ? tok.Type == JTokenType.Array ? (object)tok.ToObject<object[]>() : ((tok as JValue)?.Value) : Value;
			var lookups = (Lookups ?? new List<LookupJA>()).Where(l => l != null).Select(l => l.ToApiObject(vault)).ToList();
			if (lookups.Count == 0 && raw != null && (dataType == MFDataType.MFDatatypeLookup || dataType == MFDataType.MFDatatypeMultiSelectLookup))
			{
				var items = raw is System.Collections.IEnumerable en && !(raw is string) ? en.Cast<object>() : new[] { raw };
				foreach (var i in items)
					if (i != null && int.TryParse(Convert.ToString(i, CultureInfo.InvariantCulture), out var id))
						lookups.Add(new Lookup { Item = id });
			}
			switch (dataType)
			{
				case MFDataType.MFDatatypeUninitialized:
					tv.SetValueToNULL(MFDataType.MFDatatypeText);
					if (raw != null) tv.SetValue(MFDataType.MFDatatypeText, Convert.ToString(raw, CultureInfo.InvariantCulture));
					break;
				case MFDataType.MFDatatypeLookup:
					if (lookups.Count == 0) tv.SetValueToNULL(dataType); else tv.SetValueToLookup(lookups[0]);
					break;
				case MFDataType.MFDatatypeMultiSelectLookup:
					var ls = new Lookups();
					foreach (var l in lookups) ls.Add(-1, l);
					if (lookups.Count == 0) tv.SetValueToNULL(dataType); else tv.SetValueToMultiSelectLookup(ls);
					break;
				default:
					if (raw == null || (raw is string s && s.Length == 0 && dataType != MFDataType.MFDatatypeText && dataType != MFDataType.MFDatatypeMultiLineText))
						tv.SetValueToNULL(dataType);
					else
						tv.SetValue(dataType, ConvertValue(dataType, raw));
					break;
			}
			return tv;
		}

		static object ConvertValue(MFDataType dataType, object raw)
		{
			var inv = CultureInfo.InvariantCulture;
			switch (dataType)
			{
				case MFDataType.MFDatatypeInteger:
				case MFDataType.MFDatatypeInteger64:
					return raw is string si ? long.Parse(si, inv) : System.Convert.ToInt64(raw, inv);
				case MFDataType.MFDatatypeFloating:
					return raw is string sf ? double.Parse(sf, inv) : System.Convert.ToDouble(raw, inv);
				case MFDataType.MFDatatypeBoolean:
					return raw is string sb ? bool.Parse(sb) : System.Convert.ToBoolean(raw, inv);
				case MFDataType.MFDatatypeDate:
				case MFDataType.MFDatatypeTimestamp:
				case MFDataType.MFDatatypeTime:
					return raw is string sd ? DateTime.Parse(sd, inv, DateTimeStyles.AssumeLocal) : System.Convert.ToDateTime(raw, inv);
				default:
					return System.Convert.ToString(raw, inv);
			}
		}

		public override string ToString() => Value == null ? "(empty)" : System.Convert.ToString(Value, CultureInfo.InvariantCulture);
	}

	/// <summary>JSON form of a lookup (item id, or item alias/GUID).</summary>
	[DataContract]
	public partial class LookupJA : MFJsonAdaptor<Lookup>
	{
		[DataMember(Order = 0)]
		public MFIdentifier Item { get; set; }

		[DataMember(Order = 1)]
		public int Version { get; set; } = -1;

		[DataMember(Order = 2)]
		public int ObjectType { get; set; }

		public override Lookup ToApiObject(Vault vault)
		{
			return new Lookup { Item = Item?.ID ?? -1, Version = Version, ObjectType = ObjectType };
		}
	}
}
