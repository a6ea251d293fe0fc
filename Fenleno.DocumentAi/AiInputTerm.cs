/*
 * Turns input labels into JSON schema strings that constrain a model's structured output,
 * serialized with Newtonsoft.Json. For classification, the distinct class labels of the example
 * documents become an enum on a single required "__CLASS__" property. For extraction, each term's
 * dot-separated label is a path: every segment but the last becomes an object node (an array of
 * objects when it ends in "[]"), and the last becomes a string or string-array leaf. Nested
 * property dictionaries and required lists are shared by reference, so later terms extend the
 * nodes earlier terms created. Labels are processed in input order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using NLog;

namespace Fenleno.DocumentAi;

public class AiInputTerm
{
    public string Label { get; set; }
    public string Description { get; set; } = string.Empty;

    public AiInputTerm(string label)
    {
        Label = label;
    }

    public AiInputTerm(string label, string description)
    {
        Label = label;
        Description = description;
    }
}

public partial class AiInputTermSchemaBuilder
{
    /// <summary>
    /// Builds a JSON schema string for classification based on the provided class examples.
    /// </summary>
    /// <param name="classifyExamples">Collection of documents, each with a label representing the class.</param>
    /// <returns>JSON schema as a string with an enum of distinct class labels.</returns>
    public static string BuildJsonSchemaClassify(IEnumerable<AiDocument> classifyExamples)
    {
        // The input is materialized once so it is not enumerated twice; a null or empty input
        // gives an empty string rather than a schema.
        var exampleList = classifyExamples?.ToList();
        if (exampleList == null || !exampleList.Any())
        {
            return string.Empty;
        }
        // Blank labels are dropped, and Distinct uses ordinal, case-sensitive string equality, so
        // "Invoice" and "invoice" both remain.
        var enumValues = exampleList?
            .Where(e => !string.IsNullOrWhiteSpace(e.ClassLabel))
            .Select(e => e.ClassLabel)
            .Distinct()
            .ToList();

        var properties = new Dictionary<string, object>
            {
                { "type", "string" },
                { "description", "The classification label for the document" }
            };
        // If every label was blank, no enum is emitted and the schema accepts any string for the
        // class.
        if (enumValues?.Count > 0)
        {
            properties["enum"] = enumValues;
        }

        var propertiesDictionary = new Dictionary<string, object>
        {
            { "__CLASS__",  properties}
        };

        var schemaObject = new
        {
            type = "object",
            properties = propertiesDictionary,
            required = new List<string> { "__CLASS__" },
            additionalProperties = false
        };

        return JsonConvert.SerializeObject(schemaObject, Formatting.Indented);
    }

    /// <summary>
    /// Builds a JSON schema string for extraction based on the dot-separated keys in the provided dictionary.
    /// </summary>
    /// <param name="inputTerms">Enumerable of AiInputTerm objects where keys are dot-separated field names.</param>
    /// <returns>JSON schema as a string.</returns>
    public static string BuildJsonSchemaExtract(IEnumerable<AiInputTerm> inputTerms)
    {
        var properties = new Dictionary<string, object>();
        var required = new List<string>();

        // A null sequence yields an object schema with empty properties and required.
        foreach (var inputTerm in inputTerms ?? Enumerable.Empty<AiInputTerm>())
        {
            ProcessInputTerm(properties, required, inputTerm);
        }

        var schemaObject = new
        {
            type = "object",
            properties,
            required,
            additionalProperties = false
        };

        return JsonConvert.SerializeObject(schemaObject, Formatting.Indented);
    }

    /// <summary>
    /// Walks one label's path, moving the current properties/required pair down a level at each
    /// non-leaf segment. Example: "invoice.lines[].amount" creates object "invoice",
    /// array-of-objects "lines" inside it, and string "amount" inside the array items; a later
    /// "invoice.number" reuses the existing "invoice" node and adds "number" beside "lines".
    /// </summary>
    private static void ProcessInputTerm(
        Dictionary<string, object> properties,
        List<string> required,
        AiInputTerm inputTerm)
    {
        // Null terms and blank labels are skipped silently.
        if (inputTerm == null || string.IsNullOrWhiteSpace(inputTerm.Label))
        {
            return;
        }

        var parts = inputTerm.Label.Split('.');
        var currentProperties = properties;
        var currentRequired = required;

        for (int i = 0; i < parts.Length; i++)
        {
            var (key, isArray) = ParsePart(parts[i]);
            var isLeaf = i == parts.Length - 1;

            // Every key on the path is marked required at its own level; the Contains check stops
            // duplicates when several labels share a prefix.
            if (!currentRequired.Contains(key))
            {
                currentRequired.Add(key);
            }

            if (isLeaf)
            {
                // The description is attached only at the leaf, and this assignment replaces any
                // node already stored under the key.
                currentProperties[key] = isArray
                    ? CreateArrayNode(inputTerm.Description)
                    : CreateStringNode(inputTerm.Description);
            }
            else
            {
                (currentProperties, currentRequired) = GetOrCreateNestedProperties(currentProperties, key, isArray);
            }
        }
    }

    /// <summary>
    /// Only a trailing "[]" marks an array: "items[]" gives ("items", true) and "items" gives
    /// ("items", false).
    /// </summary>
    private static (string key, bool isArray) ParsePart(string part)
    {
        var isArray = part.EndsWith("[]");
        var key = isArray ? part.Substring(0, part.Length - 2) : part;
        return (key, isArray);
    }

    private static Dictionary<string, object> CreateStringNode(string description)
    {
        var propertyNode = new Dictionary<string, object>
        {
            ["type"] = "string"
        };
        if (!string.IsNullOrWhiteSpace(description))
        {
            propertyNode["description"] = description;
        }
        return propertyNode;
    }

    /// <summary>
    /// The description is placed on the items node, not on the array node itself.
    /// </summary>
    private static Dictionary<string, object> CreateArrayNode(string description)
    {
        var itemsNode = new Dictionary<string, object>
        {
            ["type"] = "string"
        };
        if (!string.IsNullOrWhiteSpace(description))
        {
            itemsNode["description"] = description;
        }

        return new Dictionary<string, object>
        {
            ["type"] = "array",
            ["items"] = itemsNode
        };
    }

    /// <summary>
    /// The properties dictionary and required list created here are later fetched by
    /// GetNestedPropertiesAndRequired and filled in place.
    /// </summary>
    private static Dictionary<string, object> CreateObjectNode()
    {
        var nestedProperties = new Dictionary<string, object>();
        return new Dictionary<string, object>
        {
            ["type"] = "object",
            ["properties"] = nestedProperties,
            ["required"] = new List<string>(),
            ["additionalProperties"] = false
        };
    }

    /// <summary>
    /// Like CreateObjectNode, but the object schema sits under "items", so the array's elements
    /// carry the nested fields.
    /// </summary>
    private static Dictionary<string, object> CreateArrayObjectNode()
    {
        var nestedProperties = new Dictionary<string, object>();
        return new Dictionary<string, object>
        {
            ["type"] = "array",
            ["items"] = new Dictionary<string, object>
            {
                ["type"] = "object",
                ["properties"] = nestedProperties,
                ["required"] = new List<string>(),
                ["additionalProperties"] = false
            }
        };
    }

    /// <summary>
    /// Returns the properties/required pair into which the next path segment is written, creating
    /// the node if the key is absent.
    /// </summary>
    private static (Dictionary<string, object> properties, List<string> required) GetOrCreateNestedProperties(
        Dictionary<string, object> properties,
        string key,
        bool isArray)
    {
        if (!properties.TryGetValue(key, out var nodeObj))
        {
            var newNode = isArray ? CreateArrayObjectNode() : CreateObjectNode();
            properties[key] = newNode;
            return GetNestedPropertiesAndRequired(newNode, isArray);
        }

        // The cast gives null if the stored value is not a dictionary; the helpers below treat
        // null as a case of their own.
        var node = nodeObj as Dictionary<string, object>;

        // A string leaf made by an earlier shorter label (for example "a" before "a.b") is rebuilt
        // in place as an object; its description is removed because it described the leaf value.
        if (node != null && !isArray && node.TryGetValue("type", out var nodeType) && nodeType as string == "string")
        {
            node["type"] = "object";
            node["properties"] = new Dictionary<string, object>();
            node["required"] = new List<string>();
            node["additionalProperties"] = false;
            node.Remove("description");
        }

        // Handles the array form of the same upgrade, for example "tags[]" followed by
        // "tags[].name".
        var converted = ConvertPrimitiveArrayToObject(node, isArray);
        if (converted != null)
            return converted.Value;

        return GetNestedPropertiesAndRequired(node, isArray);
    }

    /// <summary>
    /// Returns null unless the node is an array whose items are of type "string", letting the
    /// caller fall back to the plain lookup; otherwise it turns the items into an empty object
    /// schema in place.
    /// </summary>
    private static (Dictionary<string, object> properties, List<string> required)? ConvertPrimitiveArrayToObject(
        Dictionary<string, object> node,
        bool isArray)
    {
        if (node == null || !isArray)
            return null;

        if (!node.TryGetValue("items", out var itemsObj))
            return null;

        var itemsNode = itemsObj as Dictionary<string, object>;
        if (itemsNode == null)
            return null;

        if (!itemsNode.TryGetValue("type", out var typeObj))
            return null;

        if (typeObj is not string typeString || typeString != "string")
            return null;

        itemsNode["type"] = "object";
        itemsNode["properties"] = new Dictionary<string, object>();
        itemsNode["required"] = new List<string>();
        itemsNode["additionalProperties"] = false;
        itemsNode.Remove("description");

        return (
            itemsNode["properties"] as Dictionary<string, object>,
            itemsNode["required"] as List<string>
        );
    }

    /// <summary>
    /// For arrays the nested containers are read from the "items" node, otherwise from the node
    /// itself; any missing or mistyped entry falls back to new empty containers.
    /// </summary>
    private static (Dictionary<string, object> properties, List<string> required) GetNestedPropertiesAndRequired(
        Dictionary<string, object> node,
        bool isArray)
    {
        if (node == null)
            return (new Dictionary<string, object>(), new List<string>());

        var objectNode = isArray && node.TryGetValue("items", out var items) ? items as Dictionary<string, object> : node;

        if (objectNode == null)
            return (new Dictionary<string, object>(), new List<string>());

        var nestedProperties = objectNode.TryGetValue("properties", out var propsObj)
            ? propsObj as Dictionary<string, object> ?? new Dictionary<string, object>()
            : new Dictionary<string, object>();

        var requiredList = objectNode.TryGetValue("required", out var reqObj)
            ? reqObj as List<string> ?? new List<string>()
            : new List<string>();

        return (nestedProperties, requiredList);
    }
}
