using Fenleno.ExtensionKit.ConfigurationMapper.Exceptions;

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction
{
    /// <summary>
    /// Base for actions that act on a key found under a dotted path in a JSON document. Subclasses
    /// put their work in ExecuteAction and report whether anything was attempted.
    /// </summary>
    public abstract class MappingActionOnPath : IMappingAction
    {
        protected readonly string _path;
        protected readonly string _key;

        protected MappingActionOnPath(string path, string key)
        {
            _path = path;
            _key = key;
        }

        public bool Modify()
        {
            try
            {
                // Any exception from a subclass is wrapped with the action type, path and key, so
                // the caller can tell which mapping step failed.
                return ExecuteAction();
            }
            catch (Exception e)
            {
                throw new MappingActionException(GetType().Name, _path, _key, e);
            }
        }

        protected abstract bool ExecuteAction();

        /// <summary>
        ///     Retrieves the object stored underneath a specific path from the JSON. Stores info about how object was retrieved
        /// </summary>
        /// <param name="json">JSON</param>
        /// <param name="path">Path relative to the root of the JSON structure</param>
        public static Queue<JObjectExt> TraverseToPathIdx(JObject json, string path)
        {
            var currentNodes = new Queue<JObjectExt>();
            // The root starts with an empty array trail; each array item visited adds its index to
            // the trail.
            currentNodes.Enqueue(new JObjectExt(json, ""));
            //If no path specified assume root object
            if (string.IsNullOrEmpty(path))
                return currentNodes;

            try
            {
                // Each path segment moves every current node one level down, so one path can
                // resolve to many nodes when it crosses arrays.
                foreach (var pathPart in path.Split('.'))
                {
                    var newCurrentNodes = new Queue<JObjectExt>();
                    while (currentNodes.Count() != 0)
                    {
                        // A numeric segment keeps the current node instead of stepping into a
                        // property named after the number.
                        var isInt = int.TryParse(pathPart, out var number);
                        var currentNode = currentNodes.Dequeue();
                        if (currentNode?.Token?[pathPart]?.Type == JTokenType.Array)
                        {
                            JToken array;
                            if (isInt)
                                array = ((JArray) currentNode.Token)[number];
                            else
                                array = currentNode.Token[pathPart];

                            if (array != null)
                                // Add each item in array as you always want to peek into each item in an array
                                for (var i = 0; i < array.Count(); i++)
                                {
                                    // The index is recorded so that PushUp and PushDown can pair
                                    // nodes from two traversals by where they sit in arrays.
                                    var newArr = JObjectExt.AddArrStr(currentNode.PrevArr, i.ToString());
                                    newCurrentNodes.Enqueue(new JObjectExt(array[i], newArr));
                                }
                        }
                        else
                        {
                            var nextNode = new JObjectExt(currentNode);
                            if (!isInt)
                                nextNode.Token = currentNode.Token?[pathPart];
                            else
                                nextNode.Token = currentNode.Token;

                            if (nextNode.Token != null)
                                newCurrentNodes.Enqueue(nextNode);
                        }
                    }

                    currentNodes = newCurrentNodes;
                }
            }
            catch (Exception e)
            {
                // Any failure during the walk, such as a bad cast or index, surfaces as
                // JsonPathNotFoundException carrying the full path.
                throw new JsonPathNotFoundException(path, e);
            }

            // Segments that match nothing drop that branch, so a missing path returns an empty
            // queue rather than throwing.
            return currentNodes;
        }

        /// <summary>
        ///     Retrieves the object stored underneath a specific path from the JSON
        /// </summary>
        /// <param name="json">JSON</param>
        /// <param name="path">Path relative to the root of the JSON structure</param>
        public static Queue<JToken> TraverseToPath(JObject json, string path)
        {
            var currentNodes = new Queue<JToken>();
            currentNodes.Enqueue(json);

            //If no path specified assume root object
            if (string.IsNullOrEmpty(path))
                return currentNodes;

            try
            {
                foreach (var pathPart in path.Split('.'))
                {
                    var newCurrentNodes = new Queue<JToken>();
                    while (currentNodes.Count() != 0)
                    {
                        var isInt = int.TryParse(pathPart, out var number);
                        var currentNode = currentNodes.Dequeue();
                        if (currentNode?[pathPart]?.Type == JTokenType.Array)
                        {
                            JToken array;
                            if (isInt)
                                array = ((JArray) currentNode)[number];
                            else
                                array = currentNode[pathPart];

                            if (array != null) foreach (var child in array) newCurrentNodes.Enqueue(child);
                        }
                        else
                        {
                            JToken jToken;
                            if (!isInt)
                                jToken = currentNode?[pathPart];
                            else
                                jToken = currentNode;

                            if (jToken != null) newCurrentNodes.Enqueue(jToken);
                        }
                    }

                    currentNodes = newCurrentNodes;
                }
            }
            catch (Exception e)
            {
                throw new JsonPathNotFoundException(path, e);
            }

            return currentNodes;
        }

        /// <summary>
        ///     Retrieves the array object stored underneath a specific path from the JSON
        /// </summary>
        /// <param name="json">JSON</param>
        /// <param name="path">Path relative to the root of the JSON structure</param>
        public static Queue<JToken> TraverseToArray(JObject json, string path)
        {
            var currentNodes = new Queue<JToken>();
            currentNodes.Enqueue(json);

            //If no path specified return path of root object json
            if (string.IsNullOrEmpty(path))
                return currentNodes;

            try
            {
                foreach (var pathPart in path.Split('.'))
                {
                    var newCurrentNodes = new Queue<JToken>();
                    while (currentNodes.Count() != 0)
                    {
                        var currentNode = currentNodes.Dequeue();
                        if (currentNode.Type == JTokenType.Array)
                            foreach (var child in currentNode)
                            {
                                // Items without the property are skipped, so arrays of mixed
                                // shapes still traverse.
                                if (child?[pathPart] != null) newCurrentNodes.Enqueue(child?[pathPart]);
                            }
                        else
                            if (currentNode[pathPart] != null)
                                newCurrentNodes.Enqueue(currentNode[pathPart]);
                    }

                    currentNodes = newCurrentNodes;
                }
            }
            catch (Exception e)
            {
                throw new JsonPathNotFoundException(path, e);
            }

            return currentNodes;
        }

        /// <summary>
        /// Collects every property name in the schema tree. The visited set guards against
        /// recursive schema references that would otherwise loop forever.
        /// </summary>
        public static void GetAllPropertiesFromSchema(JSchema schema, HashSet<string> properties,
            HashSet<JSchema> visitedSchemas)
        {
            if (schema == null || visitedSchemas.Contains(schema))
                return;

            visitedSchemas.Add(schema);

            if (schema.Properties != null)
            {
                foreach (var prop in schema.Properties)
                {
                    properties.Add(prop.Key);
                    GetAllPropertiesFromSchema(prop.Value, properties, visitedSchemas);
                }
            }

            if (schema.Items != null)
                foreach (var item in schema.Items)
                    GetAllPropertiesFromSchema(item, properties, visitedSchemas);
        }

        /// <summary>
        /// Collects property names from a deserialized configuration, descending into nested
        /// objects and into objects inside arrays.
        /// </summary>
        public static void GetAllPropertiesFromConfig(IDictionary<string, object> config, HashSet<string> properties)
        {
            foreach (var prop in config)
            {
                properties.Add(prop.Key);
                // By not searching these properties we dont need to make a JSchema that captures the search and filter conditions,
                //  as excluding them from the whitelist/blacklist would cause them to be removed
                if (prop.Key == "SearchConditions"
                    || prop.Key == "FilterConditions"
                    || prop.Key.ToLower() == "typedvalue")
                    continue;

                // Strings cannot hold properties, so only other values are searched further.
                if (prop.Value?.GetType() != typeof(string))
                {
                    if (prop.Value?.GetType() == typeof(JObject))
                        GetAllPropertiesFromConfig(JObject.FromObject(prop.Value).ToObject<Dictionary<string, object>>(),
                            properties);
                    if (prop.Value?.GetType() == typeof(JArray))
                    {
                        var jarr = JArray.FromObject(prop.Value).ToObject<List<object>>();
                        if (jarr != null)
                            foreach (var arrMember in jarr)
                                if (arrMember?.GetType() == typeof(JObject))
                                    GetAllPropertiesFromConfig(
                                        JObject.FromObject(arrMember).ToObject<Dictionary<string, object>>(),
                                        properties);
                    }
                }
            }
        }

        // A parent path is shared between two objects when one object's path is a subset of another
        public static bool SameParentPath(string shortPath, string longPath)
        {
            // Ensure shorterPath and longerPath are correctly assigned
            if (shortPath == null || longPath == null)
                return false;

            // Arguments may come in either order; after the swap shortPath is the shorter string.
            if (shortPath.Length > longPath.Length)
            {
                var temp = shortPath;
                shortPath = longPath;
                longPath = temp;
            }

            // Use string.Split and return an IEnumerable<string>
            IEnumerable<string> longerParts = longPath.Split('.');
            IEnumerable<string> shorterParts = shortPath.Split('.');

            // First element is the file name, we always want this to match and never want to compare it 
            if (longerParts.First() != shorterParts.First())
                return false;

            // Use Zip to iterate over the zipped elements
            foreach (var pair in shorterParts.Zip(longerParts, (first, second) => new {Item1 = first, Item2 = second}))
                // Compare elements
                if (pair.Item1 != pair.Item2)
                    // If no match false
                    return false;

            return true;
        }
    }
}
