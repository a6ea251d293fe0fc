/*
 * Builds an HTTP request body from a text template by filling in placeholders with values taken
 * from an M-Files object and its vault. ConstructBody runs the steps in a fixed order. It expands
 * object placeholders, replaces simple "@Name" variables, and turns the simple values inside array
 * variables into array-item placeholders. It then parses the body into a format-specific object
 * tree in which each array is rebuilt by cloning its first element once per lookup. Finally it
 * swaps any leftover item placeholders for defaults and can strip empty elements. Parsing,
 * cloning, property access and serialization are abstract, so a subclass supplies the concrete
 * body format.
 */
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Placeholders;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Placeholders;
using Vault = MFilesAPI.Vault;

namespace Fenleno.ExtensionKit.Common.HttpBodies
{
    /// <summary>
    /// The three type parameters refer to each other, so a variable can hold either a single simple
    /// parameter or an array parameter whose values are again variables of the same kind.
    /// </summary>
    public abstract class HttpBody<V, S, A>
        where V : HttpBodyVariable<V, S, A>
        where S : HttpBodySimpleParameter
        where A : HttpBodyArrayParameter<V, S, A>
    {
        #region Body loading

        /// <summary>
        /// The order of the steps matters: simple-variable resolution writes the array-item
        /// placeholders that array expansion later matches in cloned elements, and any placeholders
        /// still left afterwards are replaced with defaults. With neither a vault nor an object the
        /// template is returned as given, and object placeholders are only expanded when obj is
        /// set.
        /// </summary>
        protected string ConstructBody(
            string bodyTemplate,
            IEnumerable<V> variables,
            bool removeEmptyElements,
            Vault vault,
            ObjVerEx obj = null)
        {
            // Resolve placeholders in template
            var body = obj != null ? obj.ExpandPlaceholderText(bodyTemplate, true, false) : bodyTemplate;

            if (vault != null || obj != null)
            {
                // Materialized once so every later step works on the same list of variables.
                var bodyVars = variables?.ToList();

                if (bodyVars != null && bodyVars.Any())
                {
                    // Resolve "normal"/simple variables
                    ResolveBodyVariables(vault, obj, bodyVars, ref body);
                    Log.Debug("Http body after resolving simple variables: {HttpBody}", body);

                    // Resolve variables of array type
                    ResolveArrayVariables(obj, bodyVars, ref body);
                    Log.Debug("Http body after resolving array variables: {HttpBody}", body);

                    // Remove variables that were not resolved
                    ResolveUnresolvedVariables(bodyVars, ref body);
                    Log.Debug("Http body after removal of unused variables: {HttpBody}", body);

                    // Empty-element removal runs only when at least one variable was processed.
                    if (removeEmptyElements)
                    {
                        RemoveEmptyElementsFromBody(ref body);
                        Log.Trace("Http body after removal of empty elements: {HttpBody}", body);
                    }
                }
            }

            return body;
        }

        /// <summary>
        /// Delegates to the format-specific RemoveEmptyElements implementation.
        /// </summary>
        protected void RemoveEmptyElementsFromBody(ref string body)
        {
            body = RemoveEmptyElements(body);
        }

        protected void ResolveBodyVariables(Vault vault, ObjVerEx obj, IEnumerable<V> vars, ref string body)
        {
            // Do not proceed if the body is null or empty
            if (string.IsNullOrWhiteSpace(body))
                return;

            // Do not proceed if there are no body variables
            if (!(vars?.ToList() is { } variables))
                return;

            // Resolve simple variables
            body = ResolveSimpleParameters(vault, obj, body,
                (from v in variables
                 where v is { Cardinality: VariableCardinality.Single, SingleValue: { } }
                 select v.SingleValue).ToList());

            // Check for array variables && resolve simple values that are used in array variables
            var arrayVariables = variables.Where(v => v is { Cardinality: VariableCardinality.Array, ArrayValue: { } }).ToList();
            if (arrayVariables.Any())
            {
                foreach (var arrayVariable in arrayVariables)
                {
                    // Each array variable is passed as the parent, so its children at every
                    // nesting depth get placeholders from this outer array's ArrayValue.
                    if (arrayVariable?.ArrayValue?.Values != null)
                        ResolveBodyVariables(arrayVariable, arrayVariable.ArrayValue.Values, ref body);
                }
            }
        }

        protected void ResolveBodyVariables(V parent, IEnumerable<HttpBodyVariable<V, S, A>> variables, ref string body)
        {
            // Do not proceed if the body is null
            if (body == null)
                return;

            // Do not proceed if there are no body variables
            if (variables?.ToList() is not { } bodyVars || !bodyVars.Any())
                return;

            // If parent is an array variable, resolve all simple values
            foreach (var simpleValue in bodyVars
                                        .Where(v => v is { Cardinality: VariableCardinality.Single })
                                        .Select(s => s.SingleValue)
                                        .OrderByDescending(v => v?.Name?.Length))
                if (!string.IsNullOrWhiteSpace(simpleValue?.Name) && parent?.ArrayValue != null)
                    body = body.Replace($"@{simpleValue.Name}", parent.ArrayValue.ArrayItemPlaceholder(simpleValue));

            // Recursively resolve sub array variables
            foreach (var arrayChild in bodyVars.Where(v => v is { Cardinality: VariableCardinality.Array }).Select(v => v.ArrayValue))
                if (arrayChild != null)
                    ResolveBodyVariables(parent, arrayChild.Values, ref body);
        }

        /// <summary>
        /// Longest names go first for the same prefix reason as above. A parameter whose
        /// ToString(obj) returns null deletes its token, because string.Replace treats a null
        /// replacement as empty.
        /// </summary>
        private static string ResolveSimpleParameters(Vault vault, ObjVerEx obj, string body, List<S> simpleParams)
        {
            if (simpleParams.Any())
                foreach (var param in simpleParams.OrderByDescending(v => v?.Name?.Length))
                    if (!string.IsNullOrWhiteSpace(param?.Name))
                    {
                        var paramToString = param.ToString(obj);
                        body = body.Replace($"@{param.Name}", paramToString);
                    }

            return body;
        }

        #endregion Body loading

        #region Array variables

        /// <summary>
        /// Runs only with an object, a non-blank body and at least one array variable that has an
        /// ArrayValue. The body is parsed, the tree is changed in place, and it is then serialized
        /// back. If parsing returns null, bodyStr keeps its old text.
        /// </summary>
        protected void ResolveArrayVariables(ObjVerEx obj, IEnumerable<V> variables, ref string bodyStr)
        {
            if (obj is null ||
                string.IsNullOrWhiteSpace(bodyStr) ||
                !(variables?
                    .Where(v => v is {Cardinality: VariableCardinality.Array, ArrayValue: { }})
                    .ToList() is { } arrayVariables) ||
                !arrayVariables.Any())
                return;

            var body = LoadBodyToObject(bodyStr);
            if (body is null)
                return;
            ResolveArrayVariables(obj, arrayVariables, ref body);

            bodyStr = ObjectToString(body);
        }

        private void ResolveArrayVariables(ObjVerEx obj, IEnumerable<V> arrayVars, ref object body)
        {
            // Lookups are computed once per array variable and then reused for every node in the
            // tree that GetVariableParents maps to that variable.
            foreach (var variable in arrayVars ?? Array.Empty<V>())
            {
                if (variable?.Cardinality != VariableCardinality.Array)
                    continue;

                // Get lookups for full array
                var lookups = GetLookups(obj, variable.ArrayValue)?.ToList();
                if (lookups is null)
                    continue;

                var parents = GetVariableParents(variable, body);
                if (parents != null)
                    foreach (var parent in parents)
                        AddArrayItem(obj, variable, lookups, parent);
            }
        }

        /// <summary>
        /// Collects the objects an array iterates over, keyed by ItemGUID, so an object produced by
        /// more than one expression appears once and the later entry wins. A blank expression
        /// stands for the document object itself. Lookups without a GUID are dropped, and a null
        /// obj gives an empty result rather than null.
        /// </summary>
        private static IEnumerable<Lookup> GetLookups(ObjVerEx obj, A variableArrayValue)
        {
            if (obj is null)
                return Enumerable.Empty<Lookup>();

            Dictionary<string, Lookup> ret = new();
            // One settings instance is shared by every expression's expansion.
            var templateSettings = Defaults.DefaultPlaceholderTemplateSettings(true);
            // The foreach casts each string to EkPlaceholderText, so ToRawText works on the
            // converted expression.
            foreach (EkPlaceholderText expression in variableArrayValue?.LookupsExpressions ?? Enumerable.Empty<string>())
            {
                var rawExpression = expression.ToRawText();
                if (string.IsNullOrWhiteSpace(rawExpression))
                {
                    // Property is not used in template, use the object from document as is.
                    var lookup = Helpers.ObjectHelpers.ToLookup(obj, false);
                    if (!string.IsNullOrWhiteSpace(lookup?.ItemGUID))
                        ret[lookup.ItemGUID] = lookup;

                    continue ;
                }

                var expanded = obj.ExpandPlaceholders(rawExpression, templateSettings);
                var lookups = expanded?.GetExpandedValues<Lookup>();
                if (lookups != null)
                    foreach (var lookup in lookups)
                        AddLookupToDictionary(lookup, ret);
            }

            return ret.Values;
        }
        private static void AddLookupToDictionary(Lookup lookup, Dictionary<string, Lookup> ret)
        {
            if (lookup is not null && !string.IsNullOrWhiteSpace(lookup.ItemGUID))
                ret[lookup.ItemGUID] = lookup;
        }

        /// <summary>
        /// Uses the first existing child as a template for new items, appends the generated
        /// elements, and then removes the template. A missing or empty array is left untouched,
        /// since there is no template to copy.
        /// </summary>
        private void AddArrayItem(ObjVerEx obj, V variable, IEnumerable<Lookup> lookups, object parent)
        {
            if (parent is null || !ArrayHasChildren(parent))
                return;

            // Property can not have children without having a template. The first child is serving as the
            // template parameter in array item creation
            var template = GetFirstArrayElement(parent);

            // Get simple values from array variables
            var simpleValues = variable?.ArrayValue?.Values?
                .Where(v => v?.Cardinality == VariableCardinality.Single)
                .Select(v => v.SingleValue)
                .ToList();
            // This is null only when the variable, its ArrayValue or its Values is null, and in
            // that case the array is left as it is.
            if (simpleValues is null)
                return;

            ObjType lookupObjectType = null;
            foreach (var lookup in lookups ?? Array.Empty<Lookup>())
            {
                // The object type is resolved from the first lookup and reused for the rest. If it
                // cannot be resolved, the method returns before the template is removed, so the
                // template element stays in the array.
                lookupObjectType ??= obj.Vault.ObjectTypeOperations?.GetObjectType(lookup.ObjectType);
                if (lookupObjectType is null)
                    return ;

                foreach (var element in CreateArrayElement(variable, lookup, lookupObjectType, obj, template, simpleValues))
                    AppendArray(parent, element);
            }

            RemoveTemplateFromArray(parent);
        }

        #region Array element creation

        /// <summary>
        /// An object template gives one element per lookup. If any simple child is a dynamic File
        /// or Filename parameter, it instead gives one element per selected file of the lookup's
        /// object, which means zero elements when no file is selected. A scalar template gives one
        /// value built from the first simple parameter only.
        /// </summary>
        private List<object> CreateArrayElement(V variable,
            Lookup lookup,
            ObjType lookupObjectType,
            ObjVerEx obj,
            object template,
            List<S> simpleValues)
        {
            var ret = new List<object>();

            if (IsObject(template))
            {
                if (variable.ArrayValue.Values.Any(v =>
                    v is { Cardinality: VariableCardinality.Single } 
                    && v.SingleValue?.Mode == ParameterMode.Dynamic 
                    && v.SingleValue.DynamicType is DynamicParameterType.File or DynamicParameterType.Filename))
                {
                    var files = variable.ArrayValue.Files?.GetSelectedFiles(new ObjVerEx(obj.Vault, lookup));
                    foreach (var file in files ?? Array.Empty<ObjectFile>())
                        ret.Add(CreateObjectArrayElement(variable, lookup, lookupObjectType, obj.Vault, template, file));
                }
                else
                    ret.Add(CreateObjectArrayElement(variable, lookup, lookupObjectType, obj.Vault, template, null));
            }
            else
            {
                ret.Add(CreateSimpleArrayElement(simpleValues.FirstOrDefault(), lookup, lookupObjectType, obj.Vault));
            }

            return ret;
        }

        /// <summary>
        /// Real object types are formatted through an ObjVerEx for the lookup. Value-list items
        /// have no object, so only their title or ID can be produced. Any missing input gives null.
        /// </summary>
        protected static object CreateSimpleArrayElement(S parameter, Lookup lookup, ObjType ot, Vault vault)
        {
            if (vault is null || lookup is null || ot is null || parameter is null)
                return null;

            return ot.RealObjectType
                    ? parameter.FormatStringValue(new ObjVerEx(vault, lookup))
                    : ValueListItemLookupValue(lookup, parameter);
        }

        /// <summary>
        /// Clones the template, then for each simple child sets every property whose current value
        /// equals that child's item-placeholder value to the computed value. Properties are re-read
        /// from the clone on each pass. Nested arrays inside the clone are expanded afterwards.
        /// </summary>
        protected object CreateObjectArrayElement(V variable, Lookup lookup, ObjType ot, Vault vault, object template, ObjectFile objectFile)
        {
            if (vault is null || lookup is null || ot is null || variable is null || template is null)
                return null;

            object ret = Clone(template);

            // Fill in variable values
            var simpleValues = variable.ArrayValue?.Values?.Where(v => v?.Cardinality == VariableCardinality.Single).Select(v => v.SingleValue);
            foreach (var simpleValue in simpleValues ?? new List<S>())
            {
                if (simpleValue is null)
                    continue;
                
                // This sets the file on the shared parameter instance before formatting, so File
                // and Filename values reflect this element's file. The value passed is null when
                // the element was not built per file.
                simpleValue.SetSelectedFile(objectFile);
                object value = ot.RealObjectType
                    ? simpleValue.FormatStringValue(new ObjVerEx(vault, lookup))
                    : ValueListItemLookupValue(lookup, simpleValue);

                var properties = GetAllObjectProperties(ret);
                foreach (var property in properties ?? new List<object>())
                    if (GetPropValue(property) == variable.ArrayValue?.ArrayItemPlaceholderValue(simpleValue))
                        SetPropValue(property, value);
            }

            return UpdateArrayValuesInObject(variable, lookup, vault, ret);
        }

        /// <summary>
        /// Nested array variables are expanded against the item's own object, so their lookups come
        /// from the lookup object rather than the original document. Their parents are searched
        /// only within this cloned element.
        /// </summary>
        private object UpdateArrayValuesInObject(V variable, Lookup lookup, Vault vault, object token)
        {
            var obj = new ObjVerEx(vault, lookup);

            var arrayValues = variable.ArrayValue?.Values?.Where(v => v?.Cardinality == VariableCardinality.Array);
            foreach (var arrayValue in arrayValues ?? new List<V>())
            {
                var arrayParam = arrayValue.ArrayValue;
                var childValues = arrayParam?.Values?.ToList();
                // Nested arrays with no child values are skipped, and their template stays in the
                // clone.
                if (childValues != null && childValues.Any())
                {
                    var lookups = GetLookups(obj, arrayParam)?.ToList();
                    if (lookups is null)
                        continue;

                    var parents = GetVariableParents(arrayValue, token);
                    if(parents != null)
                        foreach (var parent in parents)
                            AddArrayItem(obj, arrayValue, lookups, parent);
                }


            }

            return token;
        }

        #endregion Array element creation

        /// <summary>
        /// For each array variable, replaces any item placeholder of its simple children that is
        /// still in the body with that child's DefaultValue text, then recurses into nested arrays.
        /// A null default removes the placeholder. Placeholders of top-level single variables are
        /// not touched here.
        /// </summary>
        protected void ResolveUnresolvedVariables(IEnumerable<HttpBodyVariable<V, S, A>> variables, ref string body)
        {
            // Do not proceed if the body is null or empty
            if (string.IsNullOrWhiteSpace(body))
                return;

            // Do not proceed if there are no body variables
            if (!(variables?.ToList() is { } variableList) || !variableList.Any())
                return;

            // Resolve children of array variables
            foreach (var array in variableList
                                          .Where(v => v is { Cardinality: VariableCardinality.Array })
                                          .Select(v => v.ArrayValue)
                                          .ToList())
            {
                if (array is null)
                    continue;

                var childValues = array.Values?.ToList() ?? new List<V>();

                // Remove variables from simple values
                foreach (var singleValue in childValues
                              .Where(v => v?.Cardinality == VariableCardinality.Single))
                    if (singleValue.SingleValue is not null)
                        ResolveUnresolvedVariable(ref body, array.ArrayItemPlaceholder(singleValue.SingleValue), singleValue.SingleValue.DefaultValue?.ToString());

                // Recursively remove variables that were not resolved inside array values
                var subValues = childValues.Where(v => v?.Cardinality == VariableCardinality.Array);
                ResolveUnresolvedVariables(subValues, ref body);
            }
        }

        /// <summary>
        /// A warning is logged only when the placeholder is actually present and about to be
        /// replaced.
        /// </summary>
        protected static void ResolveUnresolvedVariable(ref string body, string placeholder, string replacement)
        {
            // Do not proceed if the body or variable is null or empty or body does not contain the placeholder
            if (string.IsNullOrWhiteSpace(body) ||
                string.IsNullOrWhiteSpace(placeholder) ||
                !body.Contains(placeholder))
                return;

            Log.Warn("Unresolved variable placeholder {Placeholder} removed from http body.", placeholder);
            body = body.Replace(placeholder, replacement);
        }

        #endregion Array variables

        #region Helpers

        /// <summary>
        /// Only two dynamic values give a result: the title returns DisplayValue, and the ID
        /// returns DisplayID parsed as an int. Everything else returns null.
        /// </summary>
        protected static object ValueListItemLookupValue(Lookup lookup, HttpBodySimpleParameter parameter)
        {
            if (parameter?.DynamicValue == "%OBJTITLE%")
                return lookup?.DisplayValue;

            if (parameter?.DynamicValue == "%OBJID%")
            {
                var val = lookup?.DisplayID ?? "";
                // For example, DisplayID "42" returns the boxed int 42, while an empty or
                // non-numeric ID returns null.
                return int.TryParse(val, out var id) ? id : null;
            }

            return null;
        }
        #endregion Helpers

        /// <summary>
        /// Returning null here makes array expansion leave the body text unchanged.
        /// </summary>
        protected abstract object LoadBodyToObject(string bodyStr);
        protected abstract string ObjectToString(object obj);
        protected abstract string RemoveEmptyElements(string bodyStr);
        /// <summary>
        /// Must return the array nodes bound to the variable within the given tree, which is either
        /// the whole body or a single cloned element.
        /// </summary>
        protected abstract IEnumerable<object> GetVariableParents(V variable, object obj);
        protected abstract bool ArrayHasChildren(object array);
        protected abstract object GetFirstArrayElement(object array);
        /// <summary>
        /// Called after the new items are appended, and expected to remove the first element that
        /// served as the template.
        /// </summary>
        protected abstract void RemoveTemplateFromArray(object array);

        protected abstract void AppendArray(object array, object element);

        protected abstract bool IsObject(object obj);

        /// <summary>
        /// Each array item is filled in by overwriting properties of the returned object, so the
        /// copy must not share nodes with the template.
        /// </summary>
        protected abstract object Clone(object obj);
        protected abstract IEnumerable<object> GetAllObjectProperties(object obj);
        protected abstract void SetPropValue(object property, object value);
        /// <summary>
        /// The result is compared with the item-placeholder value to decide which properties to
        /// fill in.
        /// </summary>
        protected abstract dynamic GetPropValue(object prop);

        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    }
}
