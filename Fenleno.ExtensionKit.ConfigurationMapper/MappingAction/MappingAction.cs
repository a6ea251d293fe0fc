/*
 * Defines the base for JSON mapping actions and the helpers they share. Subclasses put their
 * change in ExecuteAction, and callers run it through Modify, which reports any failure with the
 * action's type name, path and key. Three traversal helpers turn a dot-separated path into a queue
 * of matching tokens, walking breadth first, one segment at a time, over every token found so far.
 * They differ in how they handle arrays and in whether they record array indices. Two recursive
 * helpers collect every property name in a JSON schema or a parsed configuration into a shared
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Fenleno.ExtensionKit.ConfigurationMapper.Exceptions;

namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction
{
    public abstract class MappingAction
    {
        /// <summary>
        /// Modify reports these when an action fails, and several subclasses also read them.
        /// </summary>
        protected readonly string _path;
        protected readonly string _key;

        protected MappingAction(string path, string key)
        {
            _path = path;
            _key = key;
        }

        protected abstract void ExecuteAction();

        public void Modify()
        {
            try
            {
                ExecuteAction();
            }
            catch (Exception e)
            {
                // Nested actions, such as the steps of SplitKey, are wrapped again at each level,
                // so every failure leaves Modify as this exception type.
                throw new MappingActionException(GetType().Name, _path, _key, e);
            }
        }

        /// <summary>
        /// Works like TraverseToPath, but carries each token in a JObjectExt whose PrevArr string
        /// is built up from element indices as arrays are entered. PushUp and PushDown compare
        /// these strings to pair entries from two paths.
        /// </summary>
        public static Queue<JObjectExt> TraverseToPathIdx(JObject json, string path)
        {
            try
            {
                var queueToActOn = new Queue<JObjectExt>();
                // The root starts with an empty index string.
                queueToActOn.Enqueue(new JObjectExt(json, ""));
                if (string.IsNullOrEmpty(path)) return queueToActOn;

                foreach (var pathPart in path.Split('.'))
                {
                    var nextBatch = new Queue<JObjectExt>();

                    while (queueToActOn.Count() != 0)
                    {
                        var current = queueToActOn.Dequeue();

                        // A segment that parses as an integer counts as an index. On an object
                        // with no key of that name, such a segment leaves the current token in
                        // place.
                        var isArray = int.TryParse(pathPart, out var idx);

                        // When the segment names an array, its elements are queued instead of the
                        // array itself. Each element gets an index string that AddArrStr builds
                        // from the current one and the element's position. For example,
                        // {"a":[{},{}]} with path "a" yields two entries, with positions 0 and 1.
                        if (current.Token?[pathPart]?.Type == JTokenType.Array)
                        {
                            var nextToken = isArray ? ((JArray) current.Token)[idx] : current.Token[pathPart];
                            if (nextToken == null) continue;
                            for (var i = 0; i < nextToken.Count(); i++)
                            {
                                var childIdx = JObjectExt.AddArrStr(current.PrevArr, i.ToString());
                                nextBatch.Enqueue(new JObjectExt(nextToken[i], childIdx));
                            }

                            continue;
                        }

                        // A non-array step copies the current entry and swaps in the child token.
                        // Missing children are dropped, so a path that is not found gives an empty
                        // queue rather than an error.
                        var pathEnqueue = new JObjectExt(current);
                        if (!isArray)
                            pathEnqueue.Token = current.Token?[pathPart];
                        else
                            pathEnqueue.Token = current.Token;

                        if (pathEnqueue.Token != null)
                            nextBatch.Enqueue(pathEnqueue);
                    }

                    queueToActOn = nextBatch;
                }

                return queueToActOn;
            }
            catch (Exception e)
            {
                // Any exception during the walk is reported as JsonPathNotFoundException for the
                // whole path.
                throw new JsonPathNotFoundException(path, e);
            }
        }

        /// <summary>
        /// Returns the tokens at the path. Arrays met along the way are replaced by their elements,
        /// so later segments apply to every element. For example, on {"a":[{"b":{}},{"b":{}}]} with
        /// path "a.b", step "a" queues both elements and step "b" queues both inner objects.
        /// </summary>
        public static Queue<JToken> TraverseToPath(JObject json, string path)
        {
            try
            {
                var queueToActOn = new Queue<JToken>();
                queueToActOn.Enqueue(json);


                // A null or empty path selects the root object itself.
                if (string.IsNullOrEmpty(path)) return queueToActOn;

                foreach (var pathPart in path.Split('.'))
                {
                    var nextBatch = new Queue<JToken>();

                    while (queueToActOn.Count() != 0)
                    {
                        var current = queueToActOn.Dequeue();

                        var isArray = int.TryParse(pathPart, out var idx);

                        if (current?[pathPart]?.Type == JTokenType.Array)
                        {
                            var nextToken = isArray ? ((JArray) current)[idx] : current[pathPart];
                            if (nextToken == null) continue;

                            foreach (var nextObject in nextToken)
                                nextBatch.Enqueue(nextObject);

                            continue;
                        }

                        // An integer segment keeps the current token, so after an array segment
                        // every element continues, not only the one at that index.
                        var childToken = isArray ? current : current?[pathPart];

                        // Missing children are dropped here, so an unmatched path yields an empty
                        // queue.
                        if (childToken != null)
                            nextBatch.Enqueue(childToken);
                    }

                    queueToActOn = nextBatch;
                }

                return queueToActOn;
            }
            catch (Exception e)
            {
                throw new JsonPathNotFoundException(path, e);
            }
        }

        /// <summary>
        /// Unlike TraverseToPath, queues an array reached by a segment whole, and the next segment
        /// then looks up its name in each element. So path "a.list" on {"a":{"list":[1,2]}} returns
        /// the single JArray.
        /// </summary>
        public static Queue<JToken> TraverseToArray(JObject json, string path)
        {
            try
            {
                var queueToActOn = new Queue<JToken>();
                queueToActOn.Enqueue(json);
                if (string.IsNullOrEmpty(path)) return queueToActOn;

                foreach (var pathPart in path.Split('.'))
                {
                    var nextBatch = new Queue<JToken>();

                    while (queueToActOn.Count() != 0)
                    {
                        var current = queueToActOn.Dequeue();

                        if (current.Type == JTokenType.Array)
                        {
                            // Elements that lack the segment are skipped. A value found inside an
                            // element is queued as is, even if it is an array.
                            foreach (var element in (JArray) current)
                                if (element?[pathPart] != null)
                                    nextBatch.Enqueue(element?[pathPart]);

                            continue;
                        }

                        if (current[pathPart] != null)
                            nextBatch.Enqueue(current[pathPart]);
                    }

                    queueToActOn = nextBatch;
                }

                return queueToActOn;
            }
            catch (Exception e)
            {
                throw new JsonPathNotFoundException(path, e);
            }
        }

        /// <summary>
        /// Adds every property name in the schema tree to the set, descending into nested
        /// properties and into the properties of each item schema. Because the set is a HashSet, a
        /// name found at several depths is stored once.
        /// </summary>
        public static void GetAllPropertiesFromSchema(IDictionary<string, JSchema> schema, HashSet<string> properties)
        {
            // This guard is what ends the recursion. The check further down lets a null Properties
            // through, because null != 0 is true.
            if (schema == null) return;
            
            foreach (var pair in schema)
            {
                var key = pair.Key;
                var value = pair.Value;

                properties.Add(key);

                // Item schemas are searched only for their properties, not for items of their own.
                if (value?.Items != null)
                    foreach (var valueItem in value.Items)
                        GetAllPropertiesFromSchema(valueItem?.Properties, properties);

                if (value?.Properties?.Count != 0)
                    GetAllPropertiesFromSchema(value?.Properties, properties);
            }
        }

        /// <summary>
        /// Adds every key of the configuration to the set, descending into values that are exactly
        /// JObject and into the JObject elements of JArray values. The config must not be null,
        /// because nothing here guards against it.
        /// </summary>
        public static void GetAllPropertiesFromConfig(IDictionary<string, object> config, HashSet<string> properties)
        {
            foreach (var pair in config)
            {
                var key = pair.Key;
                var value = pair.Value;

                properties.Add(key);
                // Condition and typed value keys are not searched further; the keys listed after
                // them in the same object are still collected.
                if (key == "SearchConditions" || key == "FilterConditions") continue;

                // This match ignores letter case, so "TypedValue" is caught too; the key itself
                // has already been collected.
                if (key.ToLower() == "typedvalue") continue;

                if (value?.GetType() == typeof(string)) continue;

                // Containers are re-read as Dictionary<string, object> so the same method can walk
                // them. A value of any other type, such as a number, ends the descent for that
                // key.
                if (value?.GetType() == typeof(JObject))
                    GetAllPropertiesFromConfig(JObject.FromObject(value).ToObject<Dictionary<string, object>>(),
                        properties);

                if (value?.GetType() != typeof(JArray)) continue;
                // Only the object elements of an array are searched; nested arrays and scalars
                // inside it are skipped.
                var mappedList = JArray.FromObject(value).ToObject<List<object>>();
                if (mappedList == null) continue;
                foreach (var mapped in from mapped in mappedList
                    where mapped?.GetType() == typeof(JObject)
                    select mapped)
                    GetAllPropertiesFromConfig(
                        JObject.FromObject(mapped).ToObject<Dictionary<string, object>>(), properties);
            }
        }
    }
}
