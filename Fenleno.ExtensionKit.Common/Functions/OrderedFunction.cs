/*
 * Sorts a set of typed values before a subclass calculates on them. The public Calculate overloads
 * order the input by its data type and pass an IOrderedEnumerable to the abstract Calculate; the
 * PropertyDef form then wraps the result for the target definition. Lookups become distinct item
 * IDs, sorted by ID or, for object types, by OrderByProperty read from each object's latest
 * version.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Functions
{
    /// <summary>
    /// 排序的基类,支持对数据先排序再进行其他计算
    /// </summary>
    public abstract class OrderedFunction : IFunction
	{
		/// <summary>
		/// 根据该属性排序
		/// </summary>
		protected MFIdentifier OrderByProperty;

		/// <summary>
		/// 库
		/// </summary>
		protected Vault Vault;


		/// <summary>
		/// An unresolved or null orderByProperty makes object lookups fall back to ordering by item
		/// ID.
		/// </summary>
		protected OrderedFunction(Vault vault, MFIdentifier orderByProperty)
		{
			Vault = vault;
			OrderByProperty = orderByProperty;
		}

	
		public PropertyValue Calculate(IEnumerable<TypedValue> values, PropertyDef fromPropertyDef, PropertyDef toPropDef, Vault vault)
		{
			// Ordering uses the source definition's type and value list, while the overload called
			// here builds its output from the target's.
			return Calculate(
				Order(values, fromPropertyDef.DataType, fromPropertyDef.ValueList),
				fromPropertyDef,
				toPropDef,
				vault);
		}

		public TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
		{
			// No source value list is passed here, so lookups are resolved against toValueList.
			return Calculate(
				Order(values, fromDataType, toValueList),
				fromDataType,
				toDataType,
				toValueList,
				vault);
		}

		/// <summary>
		/// Values arrive sorted ascending; lookups arrive as new single lookups, one per distinct
		/// item ID, not the original values.
		/// </summary>
		public abstract TypedValue Calculate(IOrderedEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault);

		public PropertyValue Calculate(IOrderedEnumerable<TypedValue> values, PropertyDef fromPropertyDef, PropertyDef toPropDef, Vault vault)
		{
			var output= Calculate(values,fromPropertyDef.DataType,toPropDef.DataType,toPropDef.ValueList,vault);
			return PropertyValueCreation.CreateProperty(toPropDef, output);
		}

		IOrderedEnumerable<TypedValue> Order(IEnumerable<TypedValue> items, MFDataType dataType, int valueList)
		{
			// Null input becomes an empty list, and OrderBy(i => i) on it compares nothing,
			// yielding an empty ordered sequence.
			var itemList = items?.ToList() ?? new List<TypedValue>();
			if (!itemList.Any()) return itemList?.OrderBy(i => i);
			switch (dataType)
			{
				case MFDataType.MFDatatypeText:
				case MFDataType.MFDatatypeMultiLineText:
					return itemList?.OrderBy(i => i.ToText());
				case MFDataType.MFDatatypeInteger:
					return itemList?.OrderBy(i => i.ToInt());
				case MFDataType.MFDatatypeInteger64:
					return itemList?.OrderBy(i => i.ToLong());
				case MFDataType.MFDatatypeFloating:
					return itemList?.OrderBy(i => i.ToFloat());
				case MFDataType.MFDatatypeDate:
				case MFDataType.MFDatatypeTime:
				case MFDataType.MFDatatypeTimestamp:
					return itemList?.OrderBy(i => i.ToDateTime());
				case MFDataType.MFDatatypeBoolean:
					return itemList?.OrderBy(i => i.ToBool());
				case MFDataType.MFDatatypeLookup:
				case MFDataType.MFDatatypeMultiSelectLookup:
					return OrderLookups(itemList, dataType, valueList);
				default:
					return itemList?.OrderBy(i => i.DisplayValue);
			}
		}

		IOrderedEnumerable<TypedValue> OrderLookups(IEnumerable<TypedValue> items, MFDataType dataType, int valueList)
		{
			#region 获取值列表
			// Value list -1 means no list is known, so the original values stay and sort by
			// display text.
			if (valueList == -1) return items.OrderBy(i => i.DisplayValue);
			IEnumerable<int> intLookupItems = new List<int>();
			if (dataType == MFDataType.MFDatatypeLookup)
			{
				intLookupItems = items?.Select(i => i.GetValueAsLookup().Item);
			}
			else if (dataType == MFDataType.MFDatatypeMultiSelectLookup)
			{
				// Multi-select values are flattened, e.g. [3,5] and [5,7] give 3,5,5,7, which the
				// HashSet reduces to 3,5,7, so fewer items than the input can come back.
				intLookupItems =
					items?.SelectMany(i => i.GetValueAsLookups()?.Cast<MFilesAPI.Lookup>()?.Select(l => l.Item)) ?? new int[0];
			}
			intLookupItems = new HashSet<int>(intLookupItems);
            #endregion
            return OrderLookups(intLookupItems, valueList);
		}


		IOrderedEnumerable<TypedValue> OrderLookups(IEnumerable<int> items, int valueList)
		{
			#region 获取对象类型
			var allObjectTypes = Vault.ObjectTypeOperations.GetObjectTypes().Cast<ObjType>().Select<ObjType, int>((o) => o.ID);
			// Only a value list whose ID is an object type, with a resolved OrderByProperty, is
			// sorted by a property; every other case sorts new lookups by item ID.
			if (valueList == -1 || allObjectTypes?.Contains(valueList) != true || OrderByProperty?.IsResolved != true) return items?.Select<int, TypedValue>(i => TypedValueCreate.CreateLookupTypedValue(Vault, i.ToString(), valueList, false)).OrderBy(i => i.GetValueAsLookup().Item);
			var orderByPropDef = Vault.PropertyDefOperations.GetPropertyDef(OrderByProperty);
			#endregion
			return OrderObjectLookups(items, valueList, orderByPropDef);
		}
		IOrderedEnumerable<TypedValue> OrderObjectLookups(IEnumerable<int> items, int objType, PropertyDef orderByPropDef)
		{
			var list = new List<KeyValuePair<int, TypedValue>>();
			#region 生成临时列表
			foreach (var item in items)
			{
				// One vault call per distinct ID.
				var reference = Vault.ObjectOperations.GetLatestObjVerEx(new ObjIDClass() { ID = item, Type = objType }, true, false, false);
				var objVer = new MFiles.VAF.Common.ObjVerEx(Vault, reference);
				var propValueItem = objVer.GetProperty(orderByPropDef.ID);
				// Objects lacking the property get an empty value of its type, so they still take
				// part in the sort.
				var valueItem = propValueItem?.TypedValue ?? TypedValueCreate.CreateEmptyTypedValue(orderByPropDef.DataType);
				list.Add(new KeyValuePair<int, TypedValue>(item, valueItem));
			}
			#endregion
			#region 对列表里的值进行排序
			IOrderedEnumerable<KeyValuePair<int, TypedValue>> intValues;
			switch (orderByPropDef.DataType)
			{
				case MFDataType.MFDatatypeText:
				case MFDataType.MFDatatypeMultiLineText:
					intValues = list?.OrderBy(i => i.Value.ToText());
					break;
				case MFDataType.MFDatatypeInteger:
					intValues = list?.OrderBy(i => i.Value.ToInt());
					break;
				case MFDataType.MFDatatypeInteger64:
					intValues = list?.OrderBy(i => i.Value.ToLong());
					break;
				case MFDataType.MFDatatypeFloating:
					intValues = list?.OrderBy(i => i.Value.ToFloat());
					break;
				case MFDataType.MFDatatypeDate:
				case MFDataType.MFDatatypeTime:
				case MFDataType.MFDatatypeTimestamp:
					intValues = list?.OrderBy(i => i.Value.ToDateTime());
					break;
				case MFDataType.MFDatatypeBoolean:
					intValues = list?.OrderBy(i => i.Value.ToBool());
					break;
				default:
					// Lookup and other data types get no typed key here, so the pairs are ordered
					// by display value.
					intValues = list?.OrderBy(i => i.Value.DisplayValue);
					break;
			}
			#endregion
			// A constant key keeps the order just made, as LINQ's OrderBy is stable, and only
			// yields the IOrderedEnumerable type.
			return intValues?.Select(i => i.Key)?.Select(i => TypedValueCreate.CreateLookupTypedValue(Vault, i.ToString(), objType, false))?.OrderBy(i => 1);
		}
	}
}
