/*
 * Extension methods that prune and inspect Newtonsoft JSON trees in place. CollapseNulls drives
 * the pruning: on each pass it uses InvokeOnNullObjectProperties to find objects whose properties
 * all hold nothing and replaces them. It then uses InvokeOnNullArrayElements to find empty array
 * elements and removes them. All the walkers, including WalkNode and GetAllTokenProperties,
 * recurse through objects and arrays alike, but act only on objects, properties or array items.
 * The IsNullOrEmpty and IsNullOrWhitespace overloads define what counts as nothing: null, JSON
 * null, empty arrays and objects, and empty or blank strings.
 */
using System;
using System.Linq;

using System.Collections.Generic;

/*
 * JSON
 * LINQ
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenleno.ExtensionKit.VAF.Common.Helpers {
    public static class JsonHelpers {
        /// <summary>
        /// Works only on tokens beneath o's properties; o itself is never replaced. Each pass sees
        /// only one level of emptiness. In {"a":{"b":{"c":null}}} the first pass replaces
        /// {"c":null}, and the enclosing object can only be judged on a later pass, after that
        /// replacement.
        /// </summary>
        public static void CollapseNulls(this JObject o) {
            if(o == null) {
                return;
            }
            List<JToken> nullCollection;
            List<JToken> removalCollection;
            // Repeats while either step found something. An array that removals leave empty can
            // itself be removed on a later pass if it sits inside another array.
            do {
                nullCollection = new List<JToken>();
                // Candidates are collected first and replaced afterwards, so the tree is not
                // changed while it is being enumerated.
                foreach(var child in o.Children().Cast<JProperty>().ToList()
                ) {
                    if(child == null) {
                        continue;
                    }
                    var node = child.Value;
                    node.InvokeOnNullObjectProperties(i => nullCollection.Add(i));
                }
                foreach(var node in nullCollection) {
                    if(node == null) {
                        continue;
                    }
                    node.Replace(null);
                }
                removalCollection = new List<JToken>();
                foreach(var child in o.Children().Cast<JProperty>()) {
                    if(child == null) {
                        continue;
                    }
                    var node = child.Value;
                    node.InvokeOnNullArrayElements(i => removalCollection.Add(i));
                }
                // Removal also waits until the walk is finished. Elements whose parent is not an
                // array are skipped.
                foreach(var node in removalCollection) {
                    if(node == null) {
                        continue;
                    }
                    var arrayNode = node.Parent as JArray;
                    if(arrayNode == null) {
                        continue;
                    }
                    arrayNode.Remove(node);
                }
            } while(nullCollection.Any() || removalCollection.Any());
        }

        /// <summary>
        /// Returns whether node itself is null or blank by the JToken overload. Separately, it
        /// invokes objectAction bottom-up on each object whose properties are all blank by that
        /// same test, including an empty {}. An object that has properties never counts as blank
        /// here: {"a":null} is reported to the action but returns false to its parent.
        /// </summary>
        public static bool InvokeOnNullObjectProperties(this JToken node, Action<JObject> objectAction = null) {
            bool result = false;
            if(node != null && node.Type == JTokenType.Object) {
                var properties = node.Children<JProperty>();
                result = true;
                foreach(var property in properties) {
                    // The recursive call comes first in the &&, so it still runs for every
                    // property after result turns false, and nested objects are still visited and
                    // reported.
                    result = InvokeOnNullObjectProperties(property == null ? null : property.Value, objectAction)
                    && result;
                }
                if(result && objectAction != null) {
                    objectAction.Invoke(node as JObject);
                }
            } else if(node != null && node.Type == JTokenType.Array) {
                // Array items are walked only to reach nested objects; their return values are
                // ignored.
                var arrayItems = node.Children();
                foreach(var childItem in arrayItems) {
                    InvokeOnNullObjectProperties(childItem, objectAction);
                }
            }
            return node == null || node.IsNullOrWhitespace();
        }

        /// <summary>
        /// Reports each array element that is empty by the JToken IsNullOrEmpty test, such as null,
        /// [], {} or "", and recurses into non-empty elements and into object properties.
        /// Whitespace strings such as " " are kept, unlike in the object test above.
        /// </summary>
        public static void InvokeOnNullArrayElements(this JToken node, Action<JToken> childAction = null) {
            if(node != null && node.Type == JTokenType.Object) {
                var properties = node.Children<JProperty>();
                foreach(var property in properties) {
                    InvokeOnNullArrayElements(property == null ?
                            null :
                            property.Value, childAction);
                }
            } else if(node != null && node.Type == JTokenType.Array) {
                var arrayItems = node.Children();
                foreach(var childItem in arrayItems) {
                    if(childItem != null && !childItem.IsNullOrEmpty()) {
                        InvokeOnNullArrayElements(childItem, childAction);
                        continue;
                    }
                    if(childAction == null) {
                        continue;
                    }
                    childAction.Invoke(childItem);
                }
            }
        }

        /// <summary>
        /// Depth-first and pre-order: the action sees each property before any property nested in
        /// its value. Arrays are passed through without an action call.
        /// </summary>
        public static void WalkNode(this JToken node, Action<JProperty> propertyAction = null) {
            if(node != null && node.Type == JTokenType.Object) {
                var properties = node.Children<JProperty>();
                foreach(var property in properties) {
                    if(propertyAction != null) {
                        propertyAction.Invoke(property);
                    }
                    WalkNode(property == null ? null : property.Value, propertyAction);
                }
            } else if(node != null && node.Type == JTokenType.Array) {
                var arrayItems = node.Children();
                foreach(var childItem in arrayItems) {
                    WalkNode(childItem, propertyAction);
                }
            }
        }
        /*
         * Find all JToken Properties
         */
        public static IEnumerable<JProperty> GetAllTokenProperties(this JToken node) {
            // Collects properties in the same pre-order as WalkNode. Scalars and null give an
            // empty list.
            List<JProperty> returnCollection = new List<JProperty>();
            if(node != null && node.Type == JTokenType.Object) {
                var properties = node.Children<JProperty>();
                foreach(var property in properties) {
                    returnCollection.Add(property);
                    returnCollection.AddRange(
                        GetAllTokenProperties(property == null
                            ? null
                            : property.Value) ??
                        new JProperty[0]);
                }
            } else if(node != null && node.Type == JTokenType.Array) {
                var arrayItems = node.Children();
                foreach(var childItem in arrayItems) {
                    returnCollection.AddRange(
                        GetAllTokenProperties(childItem) ??
                        new JProperty[0]);
                }
            }
            return returnCollection;
        }

        /// <summary>
        /// Unlike the JToken overload, which treats any object with properties as non-empty, this
        /// asks whether every property value is empty, one level deep. So {"a":null} is empty,
        /// while {"a":{"b":null}} is not, because the inner object has a property. Which overload
        /// runs depends on the receiver's static type.
        /// </summary>
        public static bool IsNullOrEmpty(this JObject obj) {
            if(obj == null) {
                return true;
            }
            foreach(var pair in obj) {
                if(pair.Value == null) {
                    continue;
                }
                if(!pair.Value.IsNullOrEmpty()) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same rule as the JObject IsNullOrEmpty, except that blank strings such as " " also count
        /// as empty.
        /// </summary>
        public static bool IsNullOrWhitespace(this JObject obj) {
            if(obj == null) {
                return true;
            }
            foreach(var pair in obj) {
                if(pair.Value == null) {
                    continue;
                }
                if(!pair.Value.IsNullOrWhitespace()) {
                    return false;
                }
            }
            return true;
        }
        /*
         * JToken
         */
        public static bool IsNullOrEmpty(this JToken token) {
            // Numbers and booleans, including 0 and false, are never empty.
            return (token == null) ||
                (token.Type == JTokenType.Array && !token.HasValues) ||
                (token.Type == JTokenType.Object && !token.HasValues) ||
                (token.Type == JTokenType.String &&
                 token.ToString() == string.Empty) ||
                token.Type == JTokenType.Null;
        }
        public static bool IsNullOrWhitespace(this JToken token) {
            // Differs from IsNullOrEmpty only for strings: whitespace-only text counts as blank
            // here.
            return (token == null) ||
                (token.Type == JTokenType.Array && !token.HasValues) ||
                (token.Type == JTokenType.Object && !token.HasValues) ||
                (token.Type == JTokenType.String &&
                 string.IsNullOrWhiteSpace(token.ToString())) ||
                    token.Type == JTokenType.Null;
        }
    }
}
