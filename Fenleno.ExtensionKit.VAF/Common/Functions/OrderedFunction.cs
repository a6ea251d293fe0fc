using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VaultTranslate.Base.Helper;
using Fenleno.VaultTranslate.Framework;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.VAF.Common.Functions
{
	/// <summary>
	/// Abstract class for ordered functions, that is functions which need to order the values before
	/// calculating.
	/// </summary>
	/// <seealso cref="IFunction" />
	public abstract class OrderedFunction : IFunction
	{
		/// <summary>
		/// The vault
		/// </summary>
		protected Vault Vault;

		/// <summary>
		/// The order by property
		/// </summary>
		protected MFIdentifier OrderByProperty;

		/// <summary>
		/// Calculates the based on the given typed values
		/// </summary>
		/// <param name="values">Given typed values.</param>
		/// <param name="fromDataType">Datatype of the input values</param>
		/// <param name="toDataType">Datatype of the output value</param>
		/// <param name="toValueList">The value list, if the target datatype is a (multi-select) lookup</param>
		/// <param name="vault">Given vault</param>
		/// <returns>
		/// Calculated property value
		/// </returns>
		public abstract TypedValue Calculate(IOrderedEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault);

		/// <summary>
		/// Initializes a new instance of the <see cref="OrderedFunction" /> class.
		/// </summary>
		/// <param name="vault">The vault.</param>
		/// <param name="orderByProperty">The order by property.</param>
		protected OrderedFunction(Vault vault, MFIdentifier orderByProperty)
		{
			// These are kept for the ordering step. It needs the vault to read object types and
			// objects, and it needs the identifier to choose the sort property for object lookups.
			Vault = vault;
			OrderByProperty = orderByProperty;
		}

		/// <summary>
		/// Calculates the based on the given typed values
		/// </summary>
		/// <param name="values">Given typed values.</param>
		/// <param name="fromPropertyDef">Property definition of the input values</param>
		/// <param name="toPropDef">Property definition of the output value</param>
		/// <param name="vault">>Given vault</param>
		/// <returns>
		/// Calculated property value
		/// </returns>
		public PropertyValue Calculate(IEnumerable<TypedValue> values, PropertyDef fromPropertyDef, PropertyDef toPropDef, Vault vault)
		{
			// Values are ordered using the source property's data type and value list before the
			// typed calculation runs.
			return Calculate(Order(values, fromPropertyDef.DataType, fromPropertyDef.ValueList), fromPropertyDef, toPropDef, vault);
		}

		/// <summary>
		/// Calculates the based on the given typed values
		/// </summary>
		/// <param name="values">Given typed values.</param>
		/// <param name="fromDataType">Datatype of the input values</param>
		/// <param name="toDataType">Datatype of the output value</param>
		/// <param name="toValueList">The value list, if the target datatype is a (multi-select) lookup</param>
		/// <param name="vault">Given vault</param>
		/// <returns>
		/// Calculated property value
		/// </returns>
		public TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
		{
			return Calculate(Order(values, fromDataType, toValueList), fromDataType, toDataType, toValueList, vault);
		}

		/// <summary>
		/// Calculates the based on the given typed values
		/// </summary>
		/// <param name="values">Given typed values.</param>
		/// <param name="fromPropertyDef">Property definition of the input values</param>
		/// <param name="toPropDef">Property definition of the output value</param>
		/// <param name="vault">>Given vault</param>
		/// <returns>
		/// Calculated property value
		/// </returns>
		public PropertyValue Calculate(IOrderedEnumerable<TypedValue> values, PropertyDef fromPropertyDef, PropertyDef toPropDef, Vault vault)
		{
			// The input data type comes from the source definition, while the output type and
			// value list come from the target definition.
			var calculatedValue = Calculate(values, fromPropertyDef.DataType, toPropDef.DataType, toPropDef.ValueList, vault);

			// The calculated typed value is wrapped into a property value for the target
			// definition.
			return PropertyValueCreation.CreateProperty(toPropDef, calculatedValue);
		}

		/// <summary>
		/// Orders the specified items.
		/// </summary>
		/// <param name="items">The items.</param>
		/// <param name="dataType">Datatype of the (property) values that need to be ordered</param>
		/// <param name="valueList">The value list, if the datatype is a (multi-select) lookup</param>
		/// <returns></returns>
		private IOrderedEnumerable<TypedValue> Order(IEnumerable<TypedValue> items, MFDataType dataType, int valueList)
		{
			// A null input is treated as an empty list, so the rest of the method never sees null
			// items.
			var collection = items?.ToList() ?? new List<TypedValue>();

			if (!collection.Any())
			{
				// With no values there is nothing to compare, so an empty ordered sequence is
				// returned before any lookup or vault call is made.
				return collection?.OrderBy(i => i);
			}

			switch (dataType)
			{
				case MFDataType.MFDatatypeText:
				case MFDataType.MFDatatypeMultiLineText:
					// Each case sorts by the .NET value converted from the typed value, so numbers
					// and dates follow their value rather than their text (10 sorts after 9).
					return collection?.OrderBy(i => ConvertToNetType.ToText(i));
				case MFDataType.MFDatatypeInteger:
					return collection?.OrderBy(i => ConvertToNetType.ToInt(i));
				case MFDataType.MFDatatypeInteger64:
					return collection?.OrderBy(i => ConvertToNetType.ToLong(i));
				case MFDataType.MFDatatypeFloating:
					return collection?.OrderBy(i => ConvertToNetType.ToFloat(i));
				case MFDataType.MFDatatypeDate:
				case MFDataType.MFDatatypeTime:
				case MFDataType.MFDatatypeTimestamp:
					return collection?.OrderBy(i => ConvertToNetType.ToDateTime(i));
				case MFDataType.MFDatatypeBoolean:
					return collection?.OrderBy(i => ConvertToNetType.ToBool(i));
				case MFDataType.MFDatatypeLookup:
				case MFDataType.MFDatatypeMultiSelectLookup:
					// Lookups are not sorted here. They are rebuilt from their ids, so the result
					// holds new typed values rather than the input ones.
					return OrderLookups(collection, dataType, valueList);
				default:
					return collection?.OrderBy(i => i.DisplayValue);
			}
		}

		/// <summary>
		/// Orders the lookup items based on a datatype and a valuelist.
		/// </summary>
		/// <remarks>
		/// This method first determines which ids are of interest, and then call another overload. GetValueAsLookupText() isn't used
		/// since it is too slow on PropertyValues (it's not fast on TypedValues as well, but that does have a cache)
		/// </remarks>
		/// <param name="items">The items.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <param name="valueList">The value list.</param>
		/// <returns></returns>
		private IOrderedEnumerable<TypedValue> OrderLookups(IEnumerable<TypedValue> items, MFDataType dataType, int valueList)
		{
			// Special case: valuelist -1, meaning objecttypes is the target valuelist
			if (valueList == -1)
			{
				// Value list -1 sorts the given typed values by display text and skips the
				// id-based path entirely.
				return items.OrderBy(i => i.DisplayValue);
			}

			System.Collections.Generic.IEnumerable<int> itemsToOrder = new List<int>();

			// Based on datatype, select the ids from the typed values
			switch (dataType)
			{
				case MFDataType.MFDatatypeLookup:
					itemsToOrder = items == null
						? null
						: items.Select(i => i.GetValueAsLookup().Item);
					break;
				case MFDataType.MFDatatypeMultiSelectLookup:
					if (items == null)
					{
						itemsToOrder = null;
					}
					else
					{
						// This projection is deferred. Lookups are only read when the HashSet
						// below enumerates it.
						itemsToOrder = items.SelectMany(i => {
							var lookups = i.GetValueAsLookups();

							if (lookups == null)
							{
								return null;
							}
							System.Collections.Generic.IEnumerable<Lookup> castedLookupList = lookups.Cast<Lookup>();

							if (castedLookupList == null)
							{
								return null;
							}

							return castedLookupList.Select(l => l.Item);
						});
					}
					// The HashSet constructor throws on a null collection, so a missing sequence
					// becomes an empty array.
					if (itemsToOrder == null)
					{
						itemsToOrder = new int[0];
					}
					break;
			}

			// The HashSet drops duplicate ids across all values. Ids 5, 3, 5 give two lookups, 3
			// and 5, so the result can be shorter than the input.
			return OrderLookups(new HashSet<int>(itemsToOrder), valueList);
		}

		/// <summary>
		/// Orders the lookups, based on their id and valuelist. Checks first if the valuelist
		/// is of an object type
		/// </summary>
		/// <param name="items">The items.</param>
		/// <param name="valueList">The value list.</param>
		/// <returns></returns>
		private IOrderedEnumerable<TypedValue> OrderLookups(IEnumerable<int> items, int valueList)
		{
			// Some valuelists (like material or assignee) are constructed as is, but objecttypes are a special case.

			// Determine which objecttypes exist
			var objectTypes = Vault.ObjectTypeOperations.GetObjectTypes().Cast<ObjType>().Select(o => o.ID);

			// Check whether the valuelist is an object type.
			if (valueList != -1
				&& objectTypes.Contains(valueList)
				&& OrderByProperty?.IsResolved == true)
			{
				// Find the valuelist's object type
				var propertyDef = Vault.PropertyDefOperations.GetPropertyDef(OrderByProperty);

				// Order on object type
				return OrderObjectLookups(items, valueList, propertyDef);
			}

			// Non-special valuelists: construct the typed values
			return items
				.Select(i => TypedValueCreate.CreateLookupTypedValue(this.Vault, i.ToString(), valueList))
				.OrderBy(i => i.GetValueAsLookup().Item);
		}

		/// <summary>
		/// Orders the object lookups, that is lookups which contains a valuelist where the target is an object type.
		/// </summary>
		/// <remarks>
		/// In this case, this first retrieves the objectversions, to retrieve the value of the property. This will be expensive, for both
		/// the framework (who needs to schlepp all that data) and the vault (wants to get up and wait)
		/// </remarks>
		/// <param name="items">The items.</param>
		/// <param name="objType">Type of the object.</param>
		/// <param name="orderByPropDef">The order by property definition.</param>
		/// <returns></returns>
		private IOrderedEnumerable<TypedValue> OrderObjectLookups(IEnumerable<int> items, int objType, PropertyDef orderByPropDef)
		{
			// The dictionary containing the item id's and their lookup value
			var dictionary = new List<KeyValuePair<int, TypedValue>>();

			// Get the typed value for all objects
			foreach (var item in items)
			{
				var vault = this.Vault;
				// This makes one vault round trip per distinct id, so the cost grows with the
				// number of referenced objects.
				var objectVersion = vault.ObjectOperations.GetLatestObjVerEx(new ObjIDClass { ID = item, Type = objType }, true, false, false);

				var objVerEx = new global::MFiles.VAF.Common.ObjVerEx(Vault, objectVersion);
				var propertyValue = objVerEx.GetProperty(orderByPropDef.ID);
				// An object without the order-by property gets an empty typed value of the
				// property's data type. That way every id still gets a sort key and stays in the
				// result.
				var typedValue = propertyValue?.TypedValue
						  ?? TypedValueCreate.CreateEmptyTypedValue(orderByPropDef.DataType);

				// This is a list of pairs rather than a dictionary. It keeps each id together with
				// the value it is sorted by.
				dictionary.Add(new KeyValuePair<int, TypedValue>(item, typedValue));
			}

			IOrderedEnumerable<KeyValuePair<int, TypedValue>> ordered;

			// Sort and order the list
			switch (orderByPropDef.DataType)
			{
				case MFDataType.MFDatatypeText:
				case MFDataType.MFDatatypeMultiLineText:
					// Ordering uses the order-by property's data type, not the lookup's data type,
					// so referenced objects sort by that property's value.
					ordered = dictionary?.OrderBy(i => ConvertToNetType.ToText(i.Value));
					break;
				case MFDataType.MFDatatypeInteger:
					ordered = dictionary?.OrderBy(i => ConvertToNetType.ToInt(i.Value));
					break;
				case MFDataType.MFDatatypeInteger64:
					ordered = dictionary?.OrderBy(i => ConvertToNetType.ToLong(i.Value));
					break;
				case MFDataType.MFDatatypeFloating:
					ordered = dictionary?.OrderBy(i => ConvertToNetType.ToFloat(i.Value));
					break;
				case MFDataType.MFDatatypeDate:
				case MFDataType.MFDatatypeTime:
				case MFDataType.MFDatatypeTimestamp:
					ordered = dictionary?.OrderBy(i => ConvertToNetType.ToDateTime(i.Value));
					break;
				case MFDataType.MFDatatypeBoolean:
					ordered = dictionary?.OrderBy(i => ConvertToNetType.ToBool(i.Value));
					break;
				default:
					ordered = dictionary?.OrderBy(i => i.Value.DisplayValue);
					break;
			}

			if (ordered == null)
			{
				return null;
			}

			// Return a list of typed values
			return ordered
				.Select(i => i.Key)
				?.Select(i => TypedValueCreate.CreateLookupTypedValue(this.Vault, i.ToString(), objType))
				?.OrderBy(i => 1);
		}
	}
}
