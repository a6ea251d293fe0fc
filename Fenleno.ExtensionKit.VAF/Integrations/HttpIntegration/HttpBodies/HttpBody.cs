/*
 * Builds an HTTP request body from a text template for one M-Files object. Placeholders are
 * expanded first, then each simple variable's @Name token is replaced with its value, and the
 * @Name tokens of array members are turned into array-item placeholders. The text is then parsed
 * into an object tree through the abstract members a format-specific subclass supplies, and each
 * array is refilled with one element per lookup, using its first element as a template and
 * recursing into nested arrays. Any array-item placeholders still left are then replaced by
 * defaults and logged.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Placeholders;
using MFilesAPI;
using Newtonsoft.Json.Serialization;
using Serilog;
using SerilogTimings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.VAF.Config.Http.Variables;
using Fenleno.ExtensionKit.VAF.Config.Integrations;
using Fenleno.VAF.Helpers.Mfiles;
using Fenleno.VAF.Helpers.Placeholders;

namespace Fenleno.ExtensionKit.VAF.Integrations.HttpIntegration.HttpBodies
{
    /// <summary>
    /// The base holds no state: all work passes through the ref body string or the parsed tree. A
    /// subclass only supplies parsing, serialization and navigation of that tree for its body
    /// format.
    /// </summary>
    public abstract class HttpBody<V, S, A>
        where V : HttpBodyVariable<V, S, A>
        where S : HttpBodySimpleParameter
        where A : HttpBodyArrayParameter<V, S, A>
    {
        /// <summary>
        /// The three variable steps run in a fixed order. The text step writes the array-item
        /// markers, the tree step fills arrays by matching against them, and the cleanup step then
        /// clears any marker no lookup consumed.
        /// </summary>
        protected string ConstructBody(ObjVerEx obj, string bodyTemplate, IEnumerable<V> variables)
        {
            // A null obj yields a null body, which every later step leaves untouched because each
            // one returns on a blank body.
            string body = obj?.ExpandPlaceholderText(bodyTemplate, true, false);
            if (variables != null)
            {
                List<V> vars;
                if ((vars = variables?.ToList()) != null && vars.Any())
                {
                    ResolveBodyVariables(obj, vars, ref body);
                    Log.Verbose("Http body after resolving simple variables: {HttpBody}", body);
                    ResolveArrayVariables(obj, vars, ref body);
                    Log.Verbose("Http body after resolving array variables: {HttpBody}", body);
                    ResolveUnresolvedVariables(vars, ref body);
                    Log.Verbose("Http body after removal of unused variables: {HttpBody}", body);
                }
            }
            return body;
        }

        protected void ResolveBodyVariables(ObjVerEx obj, IEnumerable<V> vars, ref string body)
        {
            if (!String.IsNullOrWhiteSpace(body))
            {
                if (vars == null)
                    return;
                List<V> templateVars;
                if ((templateVars = vars?.ToList()) == null) return;
                List<S> nonArrayParameters;
                if ((nonArrayParameters = templateVars?.Where(v => v != null && v.Cardinality == VariableCardinality.Single && v.SingleValue != null).Select(v => v.SingleValue).ToList()).Any())
                {
                    // Longest names go first so that shorter names that are prefixes do no damage.
                    // With Id and IdType, replacing @Id first would turn @IdType into the id value
                    // followed by the text Type.
                    foreach (var parameter in nonArrayParameters.OrderByDescending(s => s?.Name?.Length))
                    {
                        if (!String.IsNullOrWhiteSpace(parameter?.Name))
                        {
                            string value = parameter.ToString(obj);
                            body = body.Replace($"@{parameter.Name}", value);
                        }
                    }
                }
                List<V> arrayVariables;
                if ((arrayVariables = templateVars?.Where(v => v?.Cardinality == VariableCardinality.Array && v?.ArrayValue != null).ToList()).Any())
                {
                    foreach (V first in arrayVariables)
                    {
                        if (first?.ArrayValue?.Values != null)
                        {
                            // The array variable is passed as parent, so its members' tokens
                            // become that array's item placeholders rather than values of the root
                            // object.
                            ResolveBodyVariables(first, first.ArrayValue.Values, ref body);
                        }
                    }
                }
            }
        }

        protected void ResolveBodyVariables(V parent, IEnumerable<HttpBodyVariable<V, S, A>> variables, ref string body)
        {
            if (body == null) return;
            if (variables == null) return;
            List<HttpBodyVariable<V, S, A>> templateVars;
            if ((templateVars = variables?.ToList()) == null || !templateVars.Any())
            {
                return;
            }
            List<S> nonArrayParameters;
            // Single variables whose SingleValue is null stay in the list as null entries; the
            // Name check below skips them.
            if ((nonArrayParameters = templateVars?.Where(v => v?.Cardinality == VariableCardinality.Single).Select(v => v.SingleValue).OrderByDescending(s => s?.Name?.Length).ToList()) != null)
            {
                foreach (S parameter in nonArrayParameters)
                {
                    if (!String.IsNullOrWhiteSpace(parameter?.Name))
                    {
                        if (parent?.ArrayValue != null)
                        {
                            body = body.Replace($"@{parameter.Name}", parent.ArrayValue.ArrayItemPlaceholder(parameter));
                        }
                    }
                }
            }
            List<A> arrayVariables;
            if ((arrayVariables = templateVars?.Where(v => v?.Cardinality == VariableCardinality.Array && v?.ArrayValue != null).Select(v => v.ArrayValue).ToList()) == null) return;
            foreach (A parameter in arrayVariables)
            {
                if (parameter != null)
                {
                    // Nested arrays receive the same parent, so their simple members are also
                    // marked through the outer parent's ArrayValue.
                    ResolveBodyVariables(parent, parameter.Values, ref body);
                }
            }
        }

        protected void ResolveArrayVariables(ObjVerEx obj, IEnumerable<V> variables, ref string bodyStr)
        {
            if (String.IsNullOrWhiteSpace(bodyStr))
            {
                return;
            }

            // The body is only parsed and re-serialized when at least one array variable exists,
            // so bodies without arrays keep their exact text.
            List<V> arrayVariables = variables?.Where(v => v != null && v.Cardinality == VariableCardinality.Array && v.ArrayValue != null).ToList();
            if (arrayVariables == null || !arrayVariables.Any())
            {
                return;
            }

            // A null result from parsing makes this return with the string unchanged.
            object body = LoadBodyToObject(bodyStr);
            if (body == null)
            {
                return;
            }

            ResolveArrayVariables(obj, arrayVariables, ref body);
            bodyStr = ObjectToString(body);
        }

        private void ResolveArrayVariables(ObjVerEx obj, IEnumerable<V> arrayVars, ref object body)
        {
            if (arrayVars == null)
                arrayVars = new V[0];
            foreach (V variable in arrayVars)
            {
                if (variable == null || variable.Cardinality != VariableCardinality.Array)
                {
                    continue;
                }
                // Top-level lookups are expanded against the root object.
                List<Lookup> lookups = GetLookups(obj, variable.ArrayValue);
                if (lookups != null)
                {
                    // One variable may match several arrays in the body; each of them receives the
                    // full lookup list.
                    IEnumerable<Object> parents = GetVariableParents(variable, body);
                    if (parents != null)
                    {
                        foreach (Object parent in parents)
                        {
                            AddArrayItem(obj, variable, lookups, parent);
                        }
                    }
                }
            }
        }

        private static List<Lookup> GetLookups(ObjVerEx obj, A variableArrayValue)
        {
            PlaceholderTemplateSettings placeholderTemplateSettings = Fenleno.VAF.Helpers.Placeholders.Defaults.DefaultPlaceholderTemplateSettings(true);
            if (obj == null)
            {
                return null;
            }
            // A missing LookupsExpression is expanded as an empty string rather than passed on as
            // null.
            ExpandedPlaceholderTemplate node = obj.ExpandPlaceholders(variableArrayValue?.LookupsExpression ?? "", placeholderTemplateSettings);
            IEnumerable<Lookup> values;
            // Null is returned when nothing expands; callers then skip the variable, and its
            // template element stays in the array.
            if (node != null && (values = node.GetExpandedValues<Lookup>()) != null)
            {
                return values.ToList();
            }
            return null;
        }

        private void AddArrayItem(ObjVerEx obj, V variable, List<Lookup> lookups, Object parent)
        {
            // An array without elements has no template to copy, so it is left as it is.
            if (parent == null || !ArrayHasChildren(parent))
            {
                return;
            }
            // The template is captured before any element is appended.
            Object firstChild = GetFirstArrayElement(parent);

            List<S> parameters = variable.ArrayValue?.Values?.Where(v => v?.Cardinality == VariableCardinality.Single)?.Select(v => v.SingleValue)?.ToList();
            // Returning here also skips the template's removal.
            if (parameters == null)
                return;
            foreach (var lookup in lookups)
            {
                // An object template is cloned and filled with every simple parameter; a scalar
                // template instead becomes a value built from the first simple parameter only.
                Object element = IsObject(firstChild) ? CreateObjectArrayElement(variable, lookup, obj.Vault, firstChild) : CreateSimpleArrayElement(parameters.FirstOrDefault(), lookup, obj.Vault);
                AppendArray(parent, element);
            }
            // Removal runs after the loop even when lookups is empty, so an array with no lookups
            // keeps none of its template.
            RemoveTemplateFromArray(parent);
        }

        protected object CreateSimpleArrayElement(S parameter, Lookup lookup, Vault vault)
        {
            Object element = null;
            if (vault != null && lookup != null && parameter != null)
            {
                // The lookup's object type decides the path: items of value lists are not real
                // objects and cannot be loaded as ObjVerEx.
                var type = vault.ObjectTypeOperations?.GetObjectType(lookup.ObjectType);
                if (type == null)
                    return null;

                // For value-list items only the title or the id taken from the lookup itself is
                // available.
                if (!type.RealObjectType)
                {
                    return ValueListItemLookupValue(lookup, parameter as HttpBodySimpleParameter);
                }

                // Format parameter string value
                return parameter.FormatStringValue(new ObjVerEx(vault, lookup));
            }
            return element;
        }

        protected object CreateObjectArrayElement(V variable, Lookup lookup, Vault vault, object template)
        {
            if (vault == null || lookup == null || variable == null || template == null)
            {
                return null;
            }
            // Each lookup works on a fresh clone, so the template keeps its placeholders for the
            // next lookup.
            Object element = Clone(template);
            var type = vault.ObjectTypeOperations?.GetObjectType(lookup.ObjectType);
            if (type == null)
                return null;

            var parameters = variable.ArrayValue?.Values?.Where(v => v?.Cardinality == VariableCardinality.Single)?.Select(v => v.SingleValue);
            foreach (var parameter in parameters ?? new List<S>())
            {
                object newValue;
                if (!type.RealObjectType)
                    newValue = ValueListItemLookupValue(lookup, parameter as HttpBodySimpleParameter);
                else
                    newValue = parameter?.FormatStringValue(new ObjVerEx(vault, lookup));

                // A property is overwritten only when its current value equals this parameter's
                // item placeholder. The comparison is bound at run time through dynamic, so string
                // values are compared by content.
                IEnumerable<Object> properties = GetAllObjectProperties(element);
                foreach (Object prop in properties ?? new List<object>())
                {
                    // Check if old value is equal to placeholder name and set new value
                    if ((dynamic)GetPropValue(prop) == variable.ArrayValue?.ArrayItemPlaceholderValue(parameter))
                    {
                        SetPropValue(prop, newValue);
                    }
                }
            }
            // Nested arrays expand their lookups against the current item's object, not the root
            // object. Each element therefore gets its own nested list.
            ObjVerEx objVerEx = new ObjVerEx(vault, lookup);
            IEnumerable<V> arrayVariables = variable.ArrayValue?.Values?.Where(v => v?.Cardinality == VariableCardinality.Array);
            foreach (V nestedArrayVariable in arrayVariables ?? new List<V>())
            {
                A nestedArray = nestedArrayVariable.ArrayValue;
                List<V> nestedValues = nestedArray?.Values?.ToList();
                if (nestedValues != null && nestedValues.Any())
                {
                    List<Lookup> lookups = GetLookups(objVerEx, nestedArray);

                    if (lookups != null)
                    {
                        // Parents are searched inside the clone, so nested arrays are filled
                        // within this element alone.
                        var variableParents = GetVariableParents(nestedArrayVariable, element);
                        if (variableParents != null)
                        {
                            foreach (Object parent in variableParents)
                            {
                                AddArrayItem(objVerEx, nestedArrayVariable, lookups, parent);
                            }
                        }
                    }
                }
            }
            return element;
        }
        /// <summary>
        /// Clears the array-item placeholders that were not consumed while filling arrays, for
        /// example when an array had no lookups or could not be parsed.
        /// </summary>
        protected void ResolveUnresolvedVariables(IEnumerable<HttpBodyVariable<V, S, A>> variables, ref string body)
        {
            if (!String.IsNullOrWhiteSpace(body))
            {
                if (variables == null)
                    return;
                List<HttpBodyVariable<V, S, A>> variableList;
                if ((variableList = variables?.ToList()) == null || !variableList.Any())
                {
                    return;
                }
                foreach (var item in variableList.Where(v => v?.Cardinality == VariableCardinality.Array).Select(v => v?.ArrayValue).ToList())
                {
                    if (item != null)
                    {
                        var args = (item.Values ?? new List<V>()).ToList() ?? new List<V>();

                        foreach (V arg in args.Where(v => v?.Cardinality == VariableCardinality.Single))
                        {
                            S singleValue;
                            if ((object)(singleValue = arg?.SingleValue) != null)
                            {
                                // Each leftover placeholder gets the parameter's DefaultValue as
                                // text. A null default is passed to string.Replace as null, which
                                // removes the placeholder.
                                ResolveUnresolvedVariable(ref body, item.ArrayItemPlaceholder(arg?.SingleValue), arg?.SingleValue?.DefaultValue?.ToString());
                            }
                        }

                        IEnumerable<V> nestedArrayVariables = args.Where(v => v?.Cardinality == VariableCardinality.Single);
                        ResolveUnresolvedVariables(nestedArrayVariables, ref body);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces unresolved placeholder template pieces
        /// </summary>
        protected void ResolveUnresolvedVariable(ref string body, string placeholder, string replacement)
        {
            // A warning is logged only when the placeholder actually occurs, once per placeholder
            // and not per occurrence.
            if (!String.IsNullOrWhiteSpace(body) && !String.IsNullOrWhiteSpace(placeholder) && body.Contains(placeholder))
            {
                Log.Warning("Unresolved variable placeholder {Placeholder} removed from http body.", placeholder);
                body = body.Replace(placeholder, replacement);
            }
        }

        /// <summary>
        /// Only the %OBJTITLE% and %OBJID% dynamic values are supported for value-list items; any
        /// other parameter yields null.
        /// </summary>
        protected static object ValueListItemLookupValue(Lookup lookup, HttpBodySimpleParameter parameter)
        {
            if (parameter?.DynamicValue == "%OBJTITLE%")
            {
                return lookup?.DisplayValue;
            }
            if (parameter?.DynamicValue == "%OBJID%")
            {
                string text = lookup?.DisplayID ?? "";
                int id;
                // DisplayID "42" becomes the int 42, so formats that keep types write a number; a
                // non-numeric id gives null.
                if (int.TryParse(text, out id))
                {
                    return id;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Parses the body text into the tree that the navigation members below work on; returning
        /// null leaves the body text as it is.
        /// </summary>
        protected abstract object LoadBodyToObject(string bodyStr);
        protected abstract string ObjectToString(object obj);

        /// <summary>
        /// Returns the arrays in obj that belong to the variable. It is called on the whole body
        /// for top-level variables and on a cloned element for nested ones.
        /// </summary>
        protected abstract IEnumerable<object> GetVariableParents(V variable, object obj);
        protected abstract bool ArrayHasChildren(object array);
        protected abstract object GetFirstArrayElement(object array);
        /// <summary>
        /// Called after all lookups have been appended, so it must remove the original first
        /// element, not the last one.
        /// </summary>
        protected abstract void RemoveTemplateFromArray(object array);
        protected abstract void AppendArray(object array, object element);

        protected abstract bool IsObject(object obj);
        protected abstract object Clone(object obj);
        protected abstract IEnumerable<object> GetAllObjectProperties(object obj);
        protected abstract void SetPropValue(object property, object value);
        /// <summary>
        /// The result is compared at run time through dynamic against the parameter's
        /// ArrayItemPlaceholderValue.
        /// </summary>
        protected abstract object GetPropValue(object prop);
    }
}
