/*
 * Applies versioned JSON change sets to a JSON configuration and checks a result against a JSON
 * schema. The versioned Remap picks the difference chunks between two versions, and the
 * two-argument Remap feeds them one by one through RemapTo. RemapTo reads each chunk's "changes"
 * array and hands it to RemapActions, which resolves each change to paths. RemapOnPath then turns
 * the "action" name into a mapping-action object whose Modify edits the parsed configuration in
 * place. The configuration is serialized again between chunks, so each chunk sees the output of
 * the one before. TryRemap adds logging, and the two schema methods check a finished
 * configuration.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NLog;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.RemoveAction;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.OtherAction;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.ChangeAction;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.AddAction;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingCondition;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.MoveAction;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.ArrayValuesAction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Fenleno.ExtensionKit.ConfigurationMapper.Exceptions;
using Newtonsoft.Json.Schema;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.OnPath.CastAction;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.Anywhere;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.AddAction;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.ArrayValuesAction;
using Fenleno.ExtensionKit.ConfigurationMapper.MappingAction.CastAction;


namespace Fenleno.ExtensionKit.ConfigurationMapper
{
    public static class Mapper
    {
        /// <summary>
        /// Only the TryRemap overloads write to this logger, and only as warnings.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// <para>
        /// Attempts to map the given configuration using the differences that apply
        /// after fromVersion up to and including toVersion.
        /// </para>
        /// <para>
        /// Errors are logged and reported through the return value instead of being thrown.
        /// </para>
        /// </summary>
        /// <param name="configuration">The current app configuration as a JSON string.</param>
        /// <param name="mapped">The configuration JSON after being remapped. NOT AT ALL VALIDATED.
        /// Result is NULL if the method returns false.</param>
        /// <returns>True if successfully mapped, otherwise false.</returns>
        public static bool TryRemap(string configuration, string allDifferences, Version fromVersion, Version toVersion,
            out string mapped)
        {
            // Any exception from the whole pipeline is caught here and logged with both versions,
            // including a bad version string or an unknown action. It becomes a false result with
            // a null output.
            try
            {
                mapped = Remap(configuration, allDifferences, fromVersion, toVersion);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Error mapping configuration from version {PrevVer} to {CurrVer}.", fromVersion, toVersion);
                mapped = null;
                return false;
            }
        }

        /// <summary>
        /// Same contract as the versioned overload, but it applies every chunk in differences, in
        /// array order, with no version filter.
        /// </summary>
        public static bool TryRemap(string configuration, string differences, out string mapped)
        {
            try
            {
                mapped = Remap(configuration, differences);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Error mapping configuration.");
                mapped = null;
                return false;
            }
        }

        /// <summary>
        /// <para>
        /// Remaps the given configuration with the difference chunks whose version is
        /// above fromVersion and not above toVersion.
        /// </para>
        /// </summary>
        /// <returns>The remapped configuration as a JSON string.</returns>
        public static string Remap(string configuration, string allDifferences, Version fromVersion, Version toVersion)
        {
            var diffsFoundBetweenVersions = new List<JToken>();
            JArray differences = JArray.Parse(allDifferences);
            // The chunks are walked from the last array element to the first, and the walk stops
            // at the first chunk above toVersion. Selection therefore works only when the array
            // lists the newest versions first; the kept chunks then come out oldest to newest.
            IEnumerable<JToken> reverseDifferences = differences?.Reverse();

            foreach (JToken differenceChunk in reverseDifferences ?? new JToken[] {})
            {
                // Each chunk needs a "version" string that Version.Parse accepts. A missing or
                // malformed one throws here, and that exception is not wrapped in a
                // MapperException.
                Version diffVersion = Version.Parse(differenceChunk?["version"]?.Value<string>());

                if (diffVersion > toVersion)
                {
                    break;
                }

                // Example: stored [2.0, 1.2, 1.1, 1.0], from 1.0 to 1.2. The walk skips 1.0, which
                // is not above fromVersion, keeps 1.1, then keeps 1.2 and stops because it equals
                // toVersion. So 1.1 and then 1.2 are applied.
                if (diffVersion == toVersion)
                {
                    if (diffVersion > fromVersion)
                        diffsFoundBetweenVersions.Add(differenceChunk);

                    break;
                }

                // Chunks at or below fromVersion are skipped rather than ending the walk, because
                // newer chunks follow them in walk order. If nothing is kept, the empty array
                // makes the configuration come back unchanged.
                if (diffVersion > fromVersion)
                {
                    diffsFoundBetweenVersions.Add(differenceChunk);
                }
            }

            // Add only to chunks to the new json array
            var differenceData = new JArray();
            foreach (JToken diff in diffsFoundBetweenVersions)
            {
                differenceData.Add(diff);
            }

            // The kept chunks go through a string, so they are parsed again and the two-argument
            // overload is the single place where chunks are applied.
            return Remap(configuration, differenceData.ToString());
        }

        public static string Remap(string configuration, string differences)
        {
            JArray differenceData;
            try
            {
                differenceData = JArray.Parse(differences);
            }
            catch (JsonReaderException e)
            {
                // Only malformed difference JSON is wrapped here; errors inside a chunk are
                // already wrapped by RemapTo.
                throw new MapperException("Error in difference json structure", e);
            }

            // Chunks apply strictly in array order, and the configuration string is replaced after
            // each one. A later chunk therefore works on keys renamed or moved by an earlier one.
            foreach (JToken changeSet in differenceData ?? new JArray())
            {
                configuration = RemapTo(configuration, changeSet?.ToString());
            }

            return configuration;
        }

        public static string RemapTo(string configuration, string difference)
        {
            // Both strings must parse as JSON objects, and the chunk must hold a non-empty
            // "changes" array. Every failure is rethrown as a MapperException with the original as
            // inner exception. This covers the check below, a "changes" value that is not an
            // array, and any error from an action.
            try
            {
                JObject jsonConfiguration = JObject.Parse(configuration);
                JObject jsonDifference = JObject.Parse(difference);
                JArray changeSet = (JArray) jsonDifference?["changes"];
                if (changeSet == null || changeSet?.Count == 0)
                    throw new JsonKeyNotFoundException("No changes key found in diff.json file.");

                RemapActions(jsonConfiguration, changeSet);

                // The result is the edited object serialized anew, so the input's formatting is
                // not kept.
                return jsonConfiguration?.ToString();
            }
            catch (Exception e)
            {
                throw new MapperException("Error remapping configuration", e);
            }
        }

        /// <summary>
        /// Remaps all "paths" in the diff.json "changes" section. Each change
        /// is a map of action => attributes where the attributes define the
        /// keys and optional param for the action.
        /// </summary>
        public static void RemapActions(this JObject json, JArray changes)
        {
            // Changes run one after another on the same JObject, and each change's paths are
            // searched only when its turn comes. A searchPath therefore sees the edits of earlier
            // changes.
            foreach (JToken change in changes)
            {
                string action = change?["action"]?.Value<string>();
                string key  = change?["key"]?.Value<string>();
                string newKey  = change?["newKey"]?.Value<string>();

                // A change that yields no path is skipped silently: it has neither "path" nor any
                // searchPath match. Its action is never dispatched, so even an unknown action name
                // in it raises nothing.
                HashSet<string> paths = SearchPaths(change, json);
                if (paths != null)
                {
                    // The action runs once for each resolved path, and a later path sees the edits
                    // made for an earlier one.
                    foreach (string p in paths)
                    {
                        json.RemapOnPath(action, p, key, newKey, change);                        
                    }
                }
            }
        }

        /// <summary>
        /// Builds the set of paths a change applies to. These are its literal "path", if present,
        /// plus the JSON path of each value found under a property named by "searchPath", with
        /// array indices removed.
        /// </summary>
        private static HashSet<string> SearchPaths(JToken token, JObject json)
        {
            var tempPath = new HashSet<string>();
            var path = token?["path"]?.Value<string>();
            if (path != null) {
                tempPath.Add(path);
            }

            var searchPath = token?["searchPath"]?.Value<string>();

            if (!string.IsNullOrWhiteSpace(searchPath))
            {
                // Removes bracketed numeric indices, so matches at "servers[0].port" and
                // "servers[3].port" both become "servers.port". Through the set they form one
                // entry, and the path ends with the searched name itself.
                Regex rx = new Regex(@"\[\d+\]");

                List<JToken> matchingTokens = json?.FindTokens(searchPath) ?? new List<JToken>();

                foreach (JToken s in matchingTokens)
                {
                    if (s == null || string.IsNullOrEmpty(s.Path)) continue;

                    tempPath.Add(rx.Replace(s.Path, string.Empty));
                }
            }

            // An empty set becomes null, which RemapActions treats as nothing to do.
            return tempPath.Any() ? tempPath : null;
        }


        /// <summary>
        /// Parses a given action, creating the equivalent
        /// mapping action and calling
        /// modify. If said action is unsupported, an exception is thrown.
        /// </summary>
        private static void RemapOnPath(this JObject json, string action, string path, string key, string newKey, JToken token)
        {
            // Each case reads its own extra fields from the change and builds one action object.
            // key and newKey arrive already read, and a missing field arrives as null.
            switch (action)
            {
                case "removeKey": new RemoveKey(json, path, key).Modify(); break;
                // splitKey ignores newKey and reads newKey1 and newKey2 instead.
                case "splitKey":
                    string newKey1 = token?["newKey1"]?.Value<string>();
                    string newKey2 = token?["newKey2"]?.Value<string>();

                    new SplitKey(json, path, key, newKey1, newKey2).Modify();                    
                    break;
                case "changeKey": new ChangeKeyName(json, path, key, newKey).Modify(); break;
                // Only a string-to-string change does anything. Any other oldType and newType
                // pairing, or missing types, falls through silently.
                case "changeValue":
                    string oldType = token?["oldType"]?.Value<string>();
                    string newType = token?["newType"]?.Value<string>();

                    if (oldType == "string")
                    {
                        string oldValue = token?["oldValue"]?.Value<string>();

                        if (newType == "string")
                        {
                            string newValue = token?["newValue"]?.Value<string>();

                            new ChangeKeyValue<string, string>(json, path, key, oldValue, newValue).Modify();
                        }
                    }

                    break;
                case "prefixKeyWithSiblingValue":
                    string sibling = token?["sibling"]?.Value<string>();
                    new PrefixKeyWithSiblingValue(json, path, key, sibling).Modify();
                    break;
                case "addArrayKey": new AddArrayKey(json, path, key).Modify(); break;
                case "addObjKeyAndValue":
                    string newVal = token?["value"]?.Value<string>();

                    new AddObjectKeyAndValue(json, path, key, newVal).Modify();
                    break;
                case "addObjKey": new AddObjectKey(json, path, key).Modify(); break;
                case "addObjKeyToArray": new AddObjectKeyToArray(json, path, key).Modify(); break;
                case "addObjKeyAndGuidValue": new AddObjectKeyAndGuidValue(json, path, key).Modify(); break;
                case "addArrayKeyToArray": new AddArrayKeyToArray(json, path, key).Modify(); break;
                case "moveKey":
                    string newPath = token?["newPath"]?.Value<string>();
                    new MoveKey(json, path, key, newPath).Modify();
                    break;
                case "pushUp": new PushUp(json, path, key).Modify(); break;
                // PushDown takes pushTo before key, unlike the constructors that take key right
                // after path.
                case "pushDown":
                    string pushTo = token?["pushTo"]?.Value<string>();
                    new PushDown(json, path, pushTo, key).Modify();
                    break;
                case "moveKeys":
                    // moveKeys reads the same "newPath" field as moveKey.
                    string newPath1 = token?["newPath"]?.Value<string>();
                    new MoveKeys(json, path, key, newPath1).Modify();
                    break;
                case "joinValues":
                    string separator = token?["separator"]?.Value<string>();
                    new JoinArrayValues(json, path, key, separator).Modify();
                    break;
                case "addPrefixToValues":
                    string prefix = token?["prefix"]?.Value<string>();
                    new AddPrefixToArrayValues(json, path, key, prefix).Modify();
                    break;
                case "addSuffixToValues":
                    string suffix = token?["suffix"]?.Value<string>();
                    new AddSuffixToArrayValues(json, path, key, suffix).Modify();
                    break;
                case "valuesToObject":
                    string newPropertyName = token?["newPropertyName"]?.Value<string>();
                    new ArrayElementToObject(json, path, key, newPropertyName).Modify();
                    break;
                case "castValue":
                    string toType = token?["toType"]?.Value<string>();
                    // A missing or unlisted toType does nothing and never reaches the
                    // unknown-action exception.
                    switch (toType)
                    {
                        case "array": new CastValueToArray(json, path, key).Modify(); break;
                        case "boolean": new CastValueToBoolean(json, path, key).Modify(); break;
                        case "bytes": new CastValueToBytes(json, path, key).Modify(); break;
                        case "integer": new CastValueToInteger(json, path, key).Modify(); break;
                        case "float": new CastValueToFloat(json, path, key).Modify(); break;
                        case "string": new CastValueToString(json, path, key).Modify(); break;
                        case "date": new CastValueToDateTime(json, path, key).Modify(); break;
                        case "guid": new CastValueToGuid(json, path, key).Modify(); break;
                        case "timespan": new CastValueToTimeSpan(json, path, key).Modify(); break;
                    }
                    break;
                case "replaceByKey":
                    // Both replace actions are built without the path. They still run only when
                    // the change resolves to a path, and once for each resolved path.
                    string replacementValue = token?["newValue"]?.Value<string>();
                    new ReplaceByKey(json, key, replacementValue).Modify();
                    break;
                case "replaceByKeyAndValue":
                    string oldValue1 = token?["oldValue"]?.Value<string>();
                    string newValue1 = token?["newValue"]?.Value<string>();
                    new ReplaceByKeyAndValue(json, key, oldValue1, newValue1).Modify();
                    break;
                case "conditional":
                    // Without a "condition" value, the default collection is used: quantifier All
                    // over an empty list.
                    ConditionCollection conditions = new ConditionCollection();
                    string conditionsJson = token?["condition"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(conditionsJson))
                    {
                        conditions = JsonConvert.DeserializeObject<ConditionCollection>(conditionsJson);
                    }

                    JToken actionsTrue = token?["actionsTrue"];
                    JToken actionsFalse = token?["actionsFalse"];

                    // A missing actionsTrue or actionsFalse is passed as null, and a value that is
                    // not an array fails the cast.
                    new ConditionalActions(json, path, key, conditions, (JArray) actionsTrue, (JArray) actionsFalse).Modify();
                    break;
                // Reached by any action name not listed above, including a null action, but only
                // for a change that resolved at least one path.
                default: throw new InvalidOrUnsupportedMappingActionException(action);
            }
        }

        /// <summary>
        /// Checks that a given configuration JSON obeys the schema document provided.
        /// </summary>
        /// <param name="schema">The JSchema object used for validating the configuration.</param>
        /// <param name="configuration">The configuration JSON.</param>
        /// <param name="messages">
        /// Any validation errors present in configuration.
        /// </param>
        /// <returns>True if the configuration is valid per the given schema, otherwise false.</returns>
        public static bool IsConfigurationValid(JSchema schema, string configuration, out IList<string> messages)
        {
            // The configuration must be a JSON object, and parse errors are not caught here. The
            // result and messages come from the Json.NET Schema IsValid extension.
            JObject configObj = JObject.Parse(configuration);
            return configObj.IsValid(schema, out messages);
        }

        /// <summary>
        /// Checks that a given configuration JSON does not contain ANY key not included
        /// in the scheme definition. If this check fails, that means the Remap is invalid
        /// and must be fixed.
        /// </summary>
        /// <param name="schema">The JSchema object used for validating the configuration.</param>
        /// <param name="configuration">The configuration JSON.</param>
        /// <param name="messages">
        /// Any invalid, unused keys NOT included in the scheme definition.
        /// </param>
        /// <returns>True if there are no unused, non-scheme keys in the given configuration, otherwise false.</returns>
        public static bool AnyUnusedKeysInConfiguration(JSchema schema, string configuration, out IList<string> messages)
        {
            // Stays true until a configuration property name is missing from the schema set. Each
            // such name adds a message, so every unknown key is reported, not just the first.
            bool state = true;
            JObject configObj = JObject.Parse(configuration);

            var allPropertiesFromJSchema = new HashSet<string>();
            var allPropertiesFromConfig = new HashSet<string>();

            // Both name sets are filled by helpers on MappingActionOnPath. The check is plain
            // string membership, so a name matches only when both helpers produce it in the same
            // form.
            MappingActionOnPath.GetAllPropertiesFromSchema(schema, allPropertiesFromJSchema, new HashSet<JSchema>());
            // The parsed object is turned into a string-to-object dictionary, the input that
            // GetAllPropertiesFromConfig takes.
            var dic = JObject.FromObject(configObj).ToObject<Dictionary<string, object>>();
            MappingActionOnPath.GetAllPropertiesFromConfig(dic, allPropertiesFromConfig);

            messages = new List<string>();
            foreach (var item in allPropertiesFromConfig.Where(item => !allPropertiesFromJSchema.Contains(item)))
            {
                messages.Add($"Key '{item}' is not in schema");
                state = false;
            }

            return state;
        }
    }
}
