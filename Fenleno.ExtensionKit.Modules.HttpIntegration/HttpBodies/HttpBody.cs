using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using Fenleno.ExtensionKit.Common.Config.Http.Body;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Enums;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Exceptions;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Extensions;
using Fenleno.VAF.Helpers.Placeholders;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.HttpBodies
{
    /// <summary>
    /// Class encapsulating handling of body for HTTP requests.
    /// </summary>
    public abstract class HttpBody<V, S, A>
        where V : HttpBodyVariable<V, S, A>
        where S : HttpBodySimpleParameter
        where A : HttpBodyArrayParameter<V, S, A>
    {
        /// <summary>
        /// LOGGER
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region BodyConstruction

        /// <summary>
        /// Constructs the HTTP request body using selected elements.
        /// </summary>
        /// <param name="obj">Source object</param>
        /// <param name="bodyTemplate">Http body template.</param>
        /// <param name="variables">Body variables.</param>
        /// <param name="removeEmptyElements"><c>true</c> to remove empty elements, <c>false</c> otherwise.</param>
        /// <returns>Resulting body string.</returns>
        protected string ConstructBody(
            ObjVerEx obj,
            string bodyTemplate,
            IEnumerable<V> variables,
            bool removeEmptyElements
        )
        {
            // With a null object the template is not expanded and body stays null, so the method
            // returns null when no variables are configured.
            var body = obj?.ExpandPlaceholderText(bodyTemplate);
            var vars = variables?.ToList();
            // Without variables the expanded template is returned as is; empty-element removal is
            // skipped too, even when requested.
            if (vars == null || !vars.Any())
                return body;

            // Order matters: single values are substituted first, array-item parameters are
            // rewritten to their item placeholders, and only then is the body parsed and arrays
            // expanded; the parse in the array step needs those placeholders already in place to
            // match template properties.
            ResolveBodyVariables(obj, vars, ref body);
            Logger.Trace("Http body after resolving simple variables: {HttpBody}", body);

            ResolveArrayVariables(obj, vars, ref body);
            Logger.Trace("Http body after resolving array variables: {HttpBody}", body);

            // Runs after array expansion so that item placeholders still left in the body (for
            // example in arrays that got no lookups) fall back to their default or are blanked
            // instead of being sent literally.
            ResolveUnresolvedVariables(vars, ref body);
            Logger.Trace("Http body after removal of unused variables: {HttpBody}", body);

            if (removeEmptyElements)
            {
                RemoveEmptyElementsFromBody(ref body);
                Logger.Trace("Http body after removal of empty elements: {HttpBody}", body);
            }

            return body;
        }

        /// <summary>
        /// Removes empty elements from the body.
        /// </summary>
        /// <param name="body">Http body.</param>
        protected void RemoveEmptyElementsFromBody(ref string body)
        {
            body = RemoveEmptyElements(body);
        }

        #region VariableResolutionAndCreation

        #region SimpleVariables

        /// <summary>
        /// Resolves all the body variables and replaces it in the request body.
        /// Multi simple variables are left untouched in the body.
        /// </summary>
        /// <param name="obj">Source object.</param>
        /// <param name="vars">Body variables.</param>
        /// <param name="body">Body string.</param>
        protected void ResolveBodyVariables(ObjVerEx obj, IEnumerable<V> vars, ref string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return;

            var variables = vars as List<V> ?? vars?.ToList();
            if (variables == null || !variables.Any())
                return;
            var parameters = variables.Where(v => v?.Cardinality == VariableCardinality.Single && v.SingleValue != null)
                                      .Select(s => s.SingleValue)
                                      .ToList();
            if (parameters.Any())
            {
                // Longest names are replaced first so that a shorter name which is a prefix of a
                // longer one (e.g. "@Id" inside "@IdList") does not corrupt the longer
                // placeholder; removing the ordering would change output whenever names share a
                // prefix.
                foreach (var parameter in parameters.OrderByDescending(v => v?.Name?.Length))
                {
                    if (string.IsNullOrWhiteSpace(parameter?.Name))
                        continue;
                    var value = parameter.ToString(obj);
                    body = body.Replace($"@{parameter.Name}", value);
                }
            }

            var arrays = variables
                         .Where(v => v?.Cardinality == VariableCardinality.Array && v.ArrayValue != null)
                         .ToList();
            // Parameters nested under array variables are not filled with object values here; they
            // are renamed to their array item placeholders, which the array expansion later
            // matches against cloned template properties.
            foreach (var array in arrays)
                if (array?.ArrayValue?.Values != null)
                    ResolveBodyVariables(array, array.ArrayValue.Values, ref body);
        }

        /// <summary>
        /// Replaces the variables of an array variable with their array item placeholders.
        /// </summary>
        /// <param name="parent">Parent variable.</param>
        /// <param name="variables">Variables.</param>
        /// <param name="body">Body string.</param>
        protected void ResolveBodyVariables(V parent, IEnumerable<HttpBodyVariable<V, S, A>> variables, ref string body)
        {
            if (body == null)
                return;

            var vars = variables?.ToList();
            if (vars == null || !vars.Any())
                return;

            // Unlike the top-level overload, SingleValue may be null here; the name check below
            // skips those entries.
            var parameters = vars.Where(v => v?.Cardinality == VariableCardinality.Single)
                                 .Select(s => s.SingleValue)
                                 .OrderByDescending(v => v?.Name?.Length)
                                 .ToList();
            foreach (var parameter in parameters.OrderByDescending(v => v?.Name?.Length))
            {
                if (string.IsNullOrWhiteSpace(parameter?.Name))
                    continue;
                // Replacement uses the top-level parent's item placeholder format for every
                // nesting depth, because the recursion below passes the same parent down.
                if (parent?.ArrayValue != null)
                    body = body.Replace($"@{parameter.Name}", ((HttpBodyArrayParameter<V, S, A>)parent.ArrayValue)
                                .ArrayItemPlaceholder(parameter));
            }

            var arrays = vars
                         .Where(v => v?.Cardinality == VariableCardinality.Array).Select(v => v.ArrayValue)
                         .ToList();
            foreach (var arrayValue in arrays)
                if (arrayValue != null)
                    ResolveBodyVariables(parent, arrayValue.Values, ref body);
        }

        #endregion

        #region MultiVariables

        #region ArrayHandling

        /// <summary>
        /// Resolved all array variables.
        /// </summary>
        /// <param name="obj">Source object.</param>
        /// <param name="variables">Variables.</param>
        /// <param name="bodyStr">Body string.</param>
        protected void ResolveArrayVariables(
            ObjVerEx obj,
            IEnumerable<V> variables,
            ref string bodyStr
        )
        {
            if (string.IsNullOrWhiteSpace(bodyStr))
                return;

            var arrayVars = variables?.Where(v => v?.Cardinality == VariableCardinality.Array && v.ArrayValue != null)
                                      .ToList();
            if (arrayVars == null || !arrayVars.Any())
                return;

            // A body that the concrete type cannot parse is left unchanged rather than failing, so
            // array placeholders stay in the string and are handled by the unresolved-variable
            // step.
            var body = LoadBodyToObject(bodyStr);
            if (body == null)
                return;
            ResolveArrayVariables(obj, arrayVars, ref body);
            bodyStr = ObjectToString(body);
        }

        private void ResolveArrayVariables(ObjVerEx obj, IEnumerable<V> arrayVars, ref object body)
        {
            // Variables whose GetLookups returns null are skipped; that only happens for a null
            // object, whereas an empty lookup list still reaches AddArrayItem and removes the
            // template element, leaving an empty array.
            arrayVars ??= new V[0];

            foreach (var variable in arrayVars)
            {
                if (variable?.Cardinality != VariableCardinality.Array)
                    continue;

                var lookups = GetLookups(obj, variable.ArrayValue);
                if (lookups == null)
                    continue;

                var variableParents = GetVariableParents(variable, body);
                if (variableParents == null)
                    continue;

                foreach (var variableParent in variableParents)
                    AddArrayItem(obj, variable, lookups.ToList(), variableParent);
            }
        }

        #endregion

        #region ArrayHandlingHelpers

        /// <summary>
        /// Gets the lookup collection from the list of lookups and list of expressions.
        /// </summary>
        /// <param name="obj">Source object.</param>
        /// <param name="variableArrayValue">Variable array value.</param>
        /// <returns>Resulting lookups enumerable.</returns>
        private static IEnumerable<Lookup>? GetLookups(ObjVerEx obj, A? variableArrayValue)
        {
            if (obj == null)
                return null;

            // Keyed by ItemGUID so that the same object reached through several expressions
            // becomes one array item; a later duplicate overwrites the earlier entry, and lookups
            // without a GUID are dropped.
            var lookupCollection = new Dictionary<string, Lookup>();
            var placeholderSettings = Defaults.DefaultPlaceholderTemplateSettings(true);
            IEnumerable<string>? expressions = variableArrayValue is HttpBodyArrayParameter<V, S, A> bodyArray
                ? bodyArray.LookupsExpressions
                : null;
            // With no expressions configured the result is an empty, non-null collection, so the
            // caller still runs and clears the template element.
            expressions ??= new List<string>();

            foreach (var lookupExpression in expressions)
            {
                // A blank expression stands for the source object itself, so an array can be built
                // from the current object alone.
                if (string.IsNullOrWhiteSpace(lookupExpression))
                {
                    var lookup = obj.ToLookup();
                    if (!string.IsNullOrWhiteSpace(lookup?.ItemGUID))
                        lookupCollection[lookup.ItemGUID] = lookup;
                    continue;
                }

                var templateEvaluation = obj.ExpandPlaceholders(lookupExpression, placeholderSettings);
                var lookupEvaluationResults = templateEvaluation?.GetExpandedValues<Lookup>();
                if (lookupEvaluationResults == null)
                    continue;
                foreach (var lookupItem in lookupEvaluationResults)
                {
                    if (string.IsNullOrWhiteSpace(lookupItem?.ItemGUID))
                        continue;
                    lookupCollection[lookupItem.ItemGUID] = lookupItem;
                }
            }

            return lookupCollection.Values;
        }

        /// <summary>
        /// Adds an array item for each lookup to the parent array.
        /// </summary>
        /// <param name="obj">Obj.</param>
        /// <param name="variable">Array variable.</param>
        /// <param name="lookups">Lookups for which items are added.</param>
        /// <param name="parent">Parent array.</param>
        private void AddArrayItem(ObjVerEx obj, V variable, IEnumerable<Lookup> lookups, object parent)
        {
            if (parent == null)
                return;

            var hasChildren = ArrayHasChildren(parent);
            // An array without children has no template element to clone, so it is left untouched.
            if (!hasChildren)
                return;

            var template = GetFirstArrayElement(parent);
            var singleParameters = variable?.ArrayValue?.Values?.Where(v => v?.Cardinality == VariableCardinality.Single)
                              .Select(s => s.SingleValue)
                              .ToList();
            if (singleParameters == null)
                return;
            var lookupsEnumeration = lookups ?? new Lookup[0];
            ObjType? ot = null;
            foreach (var lookup in lookupsEnumeration)
            {
                // The object type is fetched only once, from the first lookup, and is reused for
                // all later lookups; this assumes every lookup in one array shares an object type.
                ot ??= obj.Vault.ObjectTypeOperations?.GetObjectType(lookup.ObjectType);
                // If the type cannot be resolved the method returns before
                // RemoveTemplateFromArray, so the template element stays in the array.
                if (ot == null)
                    return;

                var children = new List<object>();

                // A non-object template (for example a plain string entry) produces one scalar per
                // lookup from the first single parameter only; other parameters are ignored.
                if (!IsObject(template))
                {
                    var simpleParameter = singleParameters.FirstOrDefault();
                    children.Add(CreateSimpleArrayElement(simpleParameter, lookup, ot, obj.Vault));
                }
                else
                {
                    // When any parameter reads file content or a file path, each selected file
                    // becomes its own array element, so an object with three matching files yields
                    // three elements, and an object with no matching files yields none.
                    var objectFileSelectors = variable.ArrayValue?.Values?.Where(v => v?.Cardinality == VariableCardinality.Single
                                                                                     && v.SingleValue?.Mode == ParameterMode.Dynamic
                                                                                     && (v.SingleValue?.DynamicType == DynamicParameterType.File
                                                                                         || v.SingleValue?.DynamicType == DynamicParameterType.Filename))
                                                      .ToList()
                                                      .Any()
                                                   ?? false;
                    if (objectFileSelectors)
                    {
                        var selectors = variable.ArrayValue.Files;
                        var objectFiles = selectors?.GetSelectedFiles(new ObjVerEx(obj.Vault, lookup)) ?? new ObjectFile[0];
                        var enumerableFiles = objectFiles ?? new ObjectFile[0].AsEnumerable();
                        foreach (var objectFile in enumerableFiles)
                            children.Add(CreateObjectArrayElement(variable, lookup, ot, obj.Vault, template, objectFile));
                    }
                    else
                    {
                        children.Add(CreateObjectArrayElement(variable, lookup, ot, obj.Vault, template, null));
                    }
                }

                // Items are appended after the template, which is removed only after all lookups
                // are processed, so the first element stays a valid template throughout the loop.
                foreach (var child in children)
                    AppendArray(parent, child);
            }

            RemoveTemplateFromArray(parent);
        }

        #endregion

        /// <summary>
        /// Creates simple array element.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        /// <param name="lookup">Lookup.</param>
        /// <param name="ot">ObjType.</param>
        /// <param name="vault">Vault.</param>
        protected object? CreateSimpleArrayElement(S? parameter, Lookup? lookup, ObjType? ot, Vault? vault)
        {
            if (vault == null || lookup == null || ot == null || parameter == null)
                return null;
            // Real objects are formatted through the parameter against the referenced object;
            // value list items have no object version, so only title or ID can be produced for
            // them.
            if (ot.RealObjectType)
                return parameter.FormatStringValue(new ObjVerEx(vault, lookup));
            return ValueListItemLookupValue(lookup, parameter);
        }

        /// <summary>
        /// Creates an object array element by cloning the template body from the array variable.
        /// </summary>
        /// <param name="variable">Template variable.</param>
        /// <param name="lookup">Object lookup.</param>
        /// <param name="ot">Object type.</param>
        /// <param name="vault">Vault.</param>
        /// <param name="template">Template element.</param>
        /// <param name="objectFile">Selected object file.</param>
        protected object? CreateObjectArrayElement(
            V? variable,
            Lookup? lookup,
            ObjType? ot,
            Vault? vault,
            object? template,
            ObjectFile? objectFile
        )
        {
            if (vault == null || lookup == null || ot == null || variable == null || template == null)
                return null;

            // Each element works on its own clone so that replacing placeholders never changes the
            // template shared by later lookups.
            var cloned = Clone(template);

            var singleParameters = variable.ArrayValue?.Values?.Where(v => v?.Cardinality == VariableCardinality.Single)
                                      .Select(s => s.SingleValue) ?? new List<S>();
            foreach (var singleParameter in singleParameters)
            {
                if (singleParameter == null)
                    continue;

                // The selected file is set on the shared parameter instance before formatting; a
                // null file clears any file set by an earlier element.
                singleParameter.SetSelectedFile(objectFile);
                var value = ot.RealObjectType
                    ? singleParameter.FormatStringValue(new ObjVerEx(vault, lookup))
                    : ValueListItemLookupValue(lookup, singleParameter);

                // Properties are read again for each parameter because an earlier SetPropValue may
                // already have replaced values in the clone.
                var properties = GetAllObjectProperties(cloned) ?? new List<object>();
                foreach (var prop in properties)
                    if ((dynamic)GetPropValue(prop) == variable.ArrayValue?.ArrayItemPlaceholderValue(singleParameter))
                        SetPropValue(prop, value);
            }

            var objVerEx = new ObjVerEx(vault, lookup);
            var arrayVariables = variable.ArrayValue?.Values?.Where(v => v?.Cardinality == VariableCardinality.Array)?.ToList();
            var childArrayVariables = (arrayVariables ?? new List<V>()).ToList();
            // Nested arrays are resolved against the referenced object rather than the source
            // object, so inner lookup expressions are evaluated relative to each item.
            foreach (var childArrayVariable in childArrayVariables)
            {
                var childArrayValue = childArrayVariable.ArrayValue;

                var childArrayValues = childArrayValue?.Values?.ToList();
                if (childArrayValues == null || !childArrayValues.Any())
                    continue;
                var childLookups = GetLookups(objVerEx, childArrayValue);
                if (childLookups == null)
                    continue;
                var variableParents = GetVariableParents(childArrayVariable, cloned);
                if (variableParents == null)
                    continue;
                foreach (var variableParent in variableParents)
                    AddArrayItem(objVerEx, childArrayVariable, childLookups.ToList(), variableParent);
            }

            return cloned;
        }

        #endregion

        #region UnresolvedVariables

        /// <summary>
        /// Function that removes unused body variable placeholders.
        /// </summary>
        /// <param name="variables">Body variables</param>
        /// <param name="body">Body string.</param>
        protected void ResolveUnresolvedVariables(IEnumerable<HttpBodyVariable<V, S, A>> variables, ref string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return;

            var vars = variables?.ToList();
            if (vars == null || !vars.Any())
                return;

            var arrayParams = vars.Where(v => v?.Cardinality == VariableCardinality.Array)
                                  .Select(v => v.ArrayValue)
                                  .ToList();
            foreach (var arrayParam in arrayParams)
            {
                if (arrayParam == null)
                    continue;

                var variableParameters = arrayParam.Values?.ToList() ?? new List<V>();
                var unresolvedArrayItemVariables = variableParameters.Where(v => v?.Cardinality == VariableCardinality.Single
                                                                                 && v.SingleValue != null);
                foreach (var unresolvedArrayItemVariable in unresolvedArrayItemVariables)
                {
                    // Placeholders with no default become an empty string; otherwise the default's
                    // string form is used.
                    if (unresolvedArrayItemVariable.SingleValue?.DefaultValue == null)
                    {
                        ResolveUnresolvedVariable(ref body,
                            arrayParam.ArrayItemPlaceholder(unresolvedArrayItemVariable.SingleValue),
                            "");
                        continue;
                    }

                    ResolveUnresolvedVariable(ref body,
                        arrayParam.ArrayItemPlaceholder(unresolvedArrayItemVariable.SingleValue),
                        unresolvedArrayItemVariable.SingleValue.DefaultValue.ToString());
                }

                var multiVariables = variableParameters.Where(v => v?.Cardinality == VariableCardinality.Array);
                // Recursion covers arrays nested inside arrays, which use the same item
                // placeholder mechanism.
                ResolveUnresolvedVariables(multiVariables, ref body);
            }
        }

        /// <summary>
        /// Removes variable from body if the appropriate placeholder is present.
        /// </summary>
        /// <param name="body">Body string.</param>
        /// <param name="placeholder">Placeholder text.</param>
        /// <param name="replacement">Replacement text.</param>
        protected void ResolveUnresolvedVariable(ref string body, string placeholder, string replacement)
        {
            if (string.IsNullOrWhiteSpace(body) || string.IsNullOrWhiteSpace(placeholder))
                return;

            // The check keeps the warning from being logged for placeholders that are not present
            // in the body.
            if (!body.Contains(placeholder))
                return;

            Logger.Warn("Unresolved variable placeholder {Placeholder} removed from http body.", placeholder);
            body = body.Replace(placeholder, replacement);
        }
        #endregion VariableResolution

        #region LookupHandling

        /// <summary>
        /// Gets the display value or the ID of the lookup, depending on the parameter's dynamic value.
        /// </summary>
        /// <param name="lookup">Lookup.</param>
        /// <param name="parameter">Parameter.</param>
        /// <returns>Display value, ID or <c>null</c>.</returns>
        protected static object? ValueListItemLookupValue(Lookup? lookup, HttpBodySimpleParameter parameter)
        {
            // Only the exact "%OBJTITLE%" and "%OBJID%" dynamic values are supported for value
            // list items; any other value yields null.
            var isTitle = parameter?.DynamicValue == "%OBJTITLE%";
            if (isTitle)
                return lookup?.DisplayValue;
            var isId = parameter?.DynamicValue == "%OBJID%";
            if (!isId)
                return null;

            // A missing DisplayID becomes an empty string, which fails the parse and returns null.
            var displayId = lookup?.DisplayID;
            if (displayId == null)
                displayId = "";

            var parse = int.TryParse(displayId, out var lookupId);
            if (!parse)
                return null;

            // The ID is returned as a boxed int rather than a string so the element can be written
            // as a number.
            return lookupId;
        }

        #endregion
        #endregion VariableResolutionAndCreation

        #endregion BodyConstruction

        #region ObjectBodyHelpers

        /// <summary>
        /// Loads the body string and transforms it to a <see cref="object" />.
        /// </summary>
        /// <param name="bodyStr">Body string value.</param>
        /// <returns>Body object.</returns>
        protected abstract object? LoadBodyToObject(string bodyStr);

        /// <summary>
        /// Transforms the body object back to a string.
        /// </summary>
        /// <param name="obj">Body object.</param>
        /// <returns>Body string.</returns>
        protected abstract string ObjectToString(object obj);

        /// <summary>
        /// Removes empty elements from the body.
        /// </summary>
        /// <param name="bodyStr">Body string value.</param>
        protected abstract string RemoveEmptyElements(string bodyStr);

        /// <summary>
        /// Gets the object properties to which we can append a value.
        /// </summary>
        /// <param name="variable">Variable for which we are evaluating the body addition.</param>
        /// <param name="obj">Body object.</param>
        /// <returns>Parent elements.</returns>
        protected abstract IEnumerable<object>? GetVariableParents(V variable, object obj);

        /// <summary>
        /// Gets if the array has children elements.
        /// </summary>
        /// <param name="array">Array.</param>
        /// <returns><c>true</c> if the array has children, <c>false</c> otherwise.</returns>
        protected abstract bool ArrayHasChildren(object array);

        /// <summary>
        /// Gets the first template element from the body.
        /// </summary>
        /// <param name="array">Array.</param>
        /// <returns>First element.</returns>
        protected abstract object? GetFirstArrayElement(object array);

        /// <summary>
        /// Removes the template 
        /// </summary>
        /// <param name="array">Array.</param>
        protected abstract void RemoveTemplateFromArray(object array);

        /// <summary>
        /// Appends the element to the end of the array.
        /// </summary>
        /// <param name="array">Array.</param>
        /// <param name="element">Element.</param>
        protected abstract void AppendArray(object array, object element);

        /// <summary>
        /// Gets if the object is an object.
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <returns><c>true</c> if the parameter is an object, <c>false</c> otherwise.</returns>
        protected abstract bool IsObject(object? obj);

        /// <summary>
        /// Gets a clone of the object.
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <returns>Cloned object.</returns>
        protected abstract object? Clone(object obj);

        /// <summary>
        /// Gets a list of all object properties.
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <returns>Object properties.</returns>
        protected abstract IEnumerable<object>? GetAllObjectProperties(object obj);

        /// <summary>
        /// Sets the object property value.
        /// </summary>
        /// <param name="property">Object property.</param>
        /// <param name="value">Value.</param>
        protected abstract void SetPropValue(object? property, object? value);

        /// <summary>
        /// Gets the property value from the <see cref="object"/>
        /// </summary>
        /// <param name="prop">Object property.</param>
        /// <returns>Property value.</returns>
        protected abstract object? GetPropValue(object prop);

        #endregion
    }
}
