using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Integrations.Common.Config;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Integrations.Common
{
	/// <summary>
	/// Turns raw integration results into typed values for vault properties.
	/// </summary>
	public static class Integrations
	{
		/// <summary>
		/// Creates a typed value based on the property def passed as a parameter, and query result settings.
		///
		/// If property def is a lookup (or multi-select lookup), this method expects result to be a list of
		/// names when result type is an object or value list item name, and a list of IDs otherwise.
		/// For other property def types the result is used as is.
		/// </summary>
		/// <param name="vault">Vault to use.</param>
		/// <param name="propertyDef">Property def.</param>
		/// <param name="result">Result value to be used.</param>
		/// <param name="resultType">Result type setting.</param>
		/// <param name="resultObjectTypeID">ResultObjectType setting.</param>
		/// <param name="resultObjClassID">ResultClassObjectType setting.</param>
		/// <returns></returns>
		public static TypedValue CreateTypedValue(Vault vault, PropertyDef propertyDef, object result, ResultType resultType, int resultObjectTypeID, int resultObjClassID)
		{
			TypedValue res = null;

			// A value of -1 means no object type was configured; the property's value list is used
			// instead, or -1 stays when the property is not list-based.
			if (resultObjectTypeID == -1)
				resultObjectTypeID = propertyDef.BasedOnValueList ? propertyDef.ValueList : -1;

			// Every found lookup is added; names or IDs that match nothing are skipped, so an
			// empty result gives an empty multi-select value rather than an error.
			if (propertyDef.DataType == MFDataType.MFDatatypeMultiSelectLookup)
			{
				var lookups = new Lookups();

				var values = GetLookups(vault, propertyDef, result, resultType, resultObjectTypeID, resultObjClassID);
				foreach (var value in values)
					lookups.Add(-1, value);

				res = new TypedValue();
				res.SetValueToMultiSelectLookup(lookups);
			}
			else if (propertyDef.DataType == MFDataType.MFDatatypeLookup)
			{
				// A single lookup takes only the first match; with no match, FirstOrDefault gives
				// null and the lookup is set from null.
				var lookups = GetLookups(vault, propertyDef, result, resultType, resultObjectTypeID, resultObjClassID);

				res = new TypedValue();
				res.SetValueToLookup(lookups.FirstOrDefault());
			}
			else
			{
				res = new TypedValue();
				// Non-lookup properties receive the result unchanged, so its type must suit the
				// property data type.
				res.SetValue(propertyDef.DataType, result);
			}

			return res;
		}

		private static List<Lookup> GetLookups(Vault vault, PropertyDef propertyDef, object result, ResultType resultType, int resultObjectTypeOrValueListID, int resultObjClassID)
		{
			List<Lookup> res = null;

			// Falls back to the property's own value list when no object type or value list was
			// given.
			if (resultObjectTypeOrValueListID == -1)
				resultObjectTypeOrValueListID = propertyDef.ValueList;

			var valueList = vault.ValueListOperations.GetValueList(resultObjectTypeOrValueListID);

			// Name results must be a sequence of strings and ID results a sequence of ints;
			// anything else, null included, counts as no results.
			if (resultType == ResultType.ObjectName || resultType == ResultType.ValueListItemName)
			{
				// Handle multiple object names
				var resultObjNames = result as IEnumerable<string>;
				if (resultObjNames == null)
					resultObjNames = new string[] { };

				// The HashSet drops duplicates, so names ["A","A","B"] give at most two lookups,
				// and set order decides which comes first.
				var objNames = new HashSet<string>(resultObjNames);
				res = new List<Lookup>();
				foreach (var objName in objNames)
				{
					var itemId = vault.TryGetObjOrValueListItem(valueList, resultObjClassID, objName);
					if (itemId.HasValue == false)
						continue;

					res.Add(new Lookup()
					{
						Item = itemId.Value,
						ObjectType = valueList.ID
					});
				}

			}
			else
			{
				var resultIds = result as IEnumerable<int>;
				if (resultIds == null)
					resultIds = new int[] { };

				// Handle multiple object ids
				var objIds = new HashSet<int>(resultIds);
				res = new List<Lookup>();
				foreach (var objId in objIds)
				{
					var itemId = vault.TryGetObjOrValueListItem(valueList, objId);
					if (itemId.HasValue == false)
						continue;

					res.Add(new Lookup()
					{
						Item = itemId.Value,
						ObjectType = valueList.ID
					});
				}
			}

			return res;
		}

	}
}
