/*
 * Extension methods that clean and traverse Newtonsoft.Json token trees. CollapseNulls repeats
 * passes. Each pass uses InvokeOnNullObjectProperties to find objects whose properties are all
 * null or blank and replaces them with null. It then uses InvokeOnNullArrayElements to find null
 * or empty array elements and removes them from their arrays. The finders only report tokens
 * through callbacks, and the caller changes the tree after each walk ends. RemoveEmptyOrNullParams
 * is a separate single-pass cleanup that deletes null and empty-string properties in place.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Helpers
{
	public static class JsonHelpers
	{		
		/// <summary>
		/// Only the root's property values are walked, so the root itself is never replaced. For
		/// {"a":{"b":{"c":null}}}, pass one nulls {"c":null}, pass two nulls {"b":null}, and pass
		/// three finds nothing and returns.
		/// </summary>
		public static void CollapseNulls(this JObject o)
		{
			while (o != null)
			{
				List<JToken> toReplace = new List<JToken>();
				foreach (var prop in o.Children().Cast<JProperty>().ToList())
				{
					if (prop != null)
						prop.Value.InvokeOnNullObjectProperties(i => toReplace.Add(i));
				}
				foreach (var i in toReplace)
				{
					if (i == null)
						continue;

					i.Replace(null);
				}
				// Remove items from array if fully null / empty.
				List<JToken> toRemove = new List<JToken>();
				foreach (var prop in o.Children().Cast<JProperty>())
				{
					if (prop != null)
					{
						prop.Value.InvokeOnNullArrayElements(i =>
						{
							if (i == null || i.IsNullOrEmpty())
								toRemove.Add(i);
						});
					}
				}
				// Elements are removed through their parent array once the walk is done; a token
				// whose parent is not an array is skipped.
				foreach (var rem in toRemove)
				{
					if (rem?.Parent is JArray parent)
						parent.Remove(rem);
				}


				// Repeats until a pass finds no all-empty objects or empty array elements; replacing
				// an object with null or emptying an array can leave its parent all-empty, so each
				// pass collapses one more level.
				if (!toReplace.Any() && !toRemove.Any()) return;
			}
		}

		/// <summary>
		/// Returns true only for null, a null token, a blank string, or an empty array or object.
		/// An object with properties reports false even when all of them are null, so its parent
		/// waits for a later CollapseNulls pass.
		/// </summary>
		public static bool InvokeOnNullObjectProperties(this JToken node, Action<JObject> objectAction = null)
		{
			bool allNull = true;

			if(node == null || node.Type != JTokenType.Object)
			{
				if (node == null)
					return true;
				if (node.Type == JTokenType.Array)
				{
					foreach (var child in node.Children())
					{
						child.InvokeOnNullObjectProperties(objectAction);
					}
				}
				return node.IsNullOrWhitespace();
			}

			var children = node.Children<JProperty>();

			foreach (JProperty prop in children)
			{
				// The recursive call comes first, so every property is searched even after allNull
				// turns false.
				allNull = prop.Value.InvokeOnNullObjectProperties(objectAction) && allNull;
			}

			// The node is an object and all the properties were null or empty objects, itself being what should be removed
			if (allNull && objectAction != null)
				objectAction((JObject)node);
			
			return node.IsNullOrWhitespace();
		}
		/// <summary>
		/// Children&lt;JProperty&gt; yields nothing for arrays and values, so only objects are
		/// descended here. Elements that are null, empty strings or empty containers are reported
		/// and not descended; whitespace-only strings are not reported.
		/// </summary>
		public static void InvokeOnNullArrayElements(this JToken node, Action<JToken> childAction = null)
		{
			if (node == null)
				return;

			var children = node.Children<JProperty>();

			foreach (JProperty prop in children)
			{
				prop.Value.InvokeOnNullArrayElements(childAction);
			}

			if (node.Type != JTokenType.Array)
				return;
			var elements = node.Children();

			foreach (var child in elements)
			{
				if (child == null || child.IsNullOrEmpty())
				{
					if(childAction != null)
						childAction(child);
				} else
				{
					child.InvokeOnNullArrayElements(childAction);
				}
			}
		}

		/// <summary>
		/// Calls the action on each property before descending into its value, including properties
		/// of objects inside arrays.
		/// </summary>
		public static void WalkNode(this JToken node, Action<JProperty> propertyAction = null)
		{
			if (node == null)
				return;

			var children = node.Children<JProperty>();
			foreach (JProperty child in children)
			{
				if (propertyAction != null)
					propertyAction(child);
				child.Value.WalkNode(propertyAction);
			}
			if (node.Type != JTokenType.Array)
				return;

			var elements = node.Children();

			foreach (var child in elements)
			{
				child.WalkNode(propertyAction);
			}
		}
		/// <summary>
		/// Collects the same pre-order sequence as WalkNode into a new list; null input gives an
		/// empty list.
		/// </summary>
		public static IEnumerable<JProperty> GetAllTokenProperties(this JToken node)
		{
			List<JProperty> props = new List<JProperty>();
			if (node == null)
				return props;

			var children = node.Children<JProperty>();
			foreach (JProperty child in children)
			{
				props.Add(child);
				props.AddRange(child.Value.GetAllTokenProperties() ?? new JProperty[0]);
			}
			if (node.Type != JTokenType.Array)
				return props;

			var elements = node.Children();

			foreach (var child in elements)
			{
				props.AddRange(child.GetAllTokenProperties() ?? new JProperty[0]);
			}
			return props;
		}
		/// <summary>
		/// Checks one level only: {"a":{"b":null}} is not empty because the nested object has a
		/// property, while {"a":null,"b":""} is.
		/// </summary>
		public static bool IsNullOrEmpty(this JObject obj)
		{
			if(obj == null)
				return true;
			foreach (var t in obj)
			{
				if (t.Value != null)
					if (!t.Value.IsNullOrEmpty())
						return false;
			}
			return true;
		}

		public static bool IsNullOrWhitespace(this JObject obj)
		{
			if (obj == null)
				return true;
			foreach (var t in obj)
			{
				if (t.Value != null)
					if (!t.Value.IsNullOrWhitespace())
						return false;
			}
			return true;
		}

		public static bool IsNullOrEmpty(this JToken token)
		{
			return (token == null) ||
				   (token.Type == JTokenType.Array && !token.HasValues) ||
				   (token.Type == JTokenType.Object && !token.HasValues) ||
				   (token.Type == JTokenType.String && token.ToString() == String.Empty) ||
				   (token.Type == JTokenType.Null);
		}

		/// <summary>
		/// Matches IsNullOrEmpty, except that a whitespace-only string such as " " also counts.
		/// </summary>
		public static bool IsNullOrWhitespace(this JToken token)
		{
			return (token == null) ||
				   (token.Type == JTokenType.Array && !token.HasValues) ||
				   (token.Type == JTokenType.Object && !token.HasValues) ||
				   (token.Type == JTokenType.String && string.IsNullOrWhiteSpace(token.ToString())) ||
				   (token.Type == JTokenType.Null);
		}

		/// <summary>
		/// Nested objects are cleaned before their property is tested. An object emptied this way
		/// stays, and whitespace strings are kept, so {"a":"","b":{"c":null}} becomes {"b":{}}.
		/// </summary>
		public static void RemoveEmptyOrNullParams(this JObject obj)
		{
			// The ToList snapshot lets prop.Remove run inside the loop.
			var paramsWithoutData = obj.Properties().ToList();
			foreach (JProperty prop in paramsWithoutData)
			{
				if (prop.Value.Type == JTokenType.Object)
				{
					RemoveEmptyOrNullParams((JObject)prop.Value);
				}
				else if (prop.Value.Type == JTokenType.Array)
				{
					RemoveEmptyOrNullParamsFromArray(prop);
				}

				//remove null or empty string values
				if (prop.Value.Type == JTokenType.Null || 
					(prop.Value.Type == JTokenType.String && String.IsNullOrEmpty((string)prop.Value)))
				{
					prop.Remove();
				}
			}
        }
		/// <summary>
		/// Cleans object elements in place but leaves the array's own elements, including nulls and
		/// nested arrays, as they are.
		/// </summary>
		private static void RemoveEmptyOrNullParamsFromArray(JProperty prop)
        {
			var arrItems = ((JArray)prop.Value);
			foreach(var child in arrItems)
            {
				switch (child.Type)
				{
					case JTokenType.Object:
						RemoveEmptyOrNullParams((JObject)child);
						break;
				}

			}
		}
	}
}
