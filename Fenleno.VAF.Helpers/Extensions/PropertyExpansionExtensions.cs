using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Placeholders;
using MFilesAPI;
using Fenleno.VAF.Helpers.Helpers;
using Fenleno.VAF.Helpers.Placeholders;

namespace Fenleno.VAF.Helpers.Extensions
{
    public static class PropertyExpansionExtensions
    {
        public static string LastPropertyInExpression(string expression)
        {

            if (expression == null)
                return null;

            // For "%PROPERTY_{x}%" this takes the text between the last PROPERTY_ and the last
            // percent sign, then drops one brace from each end.
            int start = expression.LastIndexOf("PROPERTY_") + "PROPERTY_".Length;
            int end = expression.LastIndexOf("%");

            // Null is returned when there is no closing percent sign or nothing lies between the
            // marker and it.
            if (end < 0 || !(start < end))
            {
                return null;
            }

            return expression.Substring(start, end - start).TrimStart(1, '{').TrimEnd(1, '}');
        }

        /// <summary>
        /// Expands the reference tree of an MFileObjectVersion according to a list of property expressions.
        /// The result is a list of lookups for the last property expression, expanded from this object. 
        /// </summary>
        /// <param name="obj">The MFile object version to expand.</param>
        /// <param name="propExpressions">List of property expressions (e.g. PROPERTY_{32.111}).</param>
        /// <returns> the list of lookups lists, expanded from this object for the last property expression.</returns>
        public static List<Lookup> ExpandReferenceTreeChainAsLookups(this ObjVerEx obj, IEnumerable<string> propExpressions)
        {
            if (obj == null || propExpressions == null)
            {
                return null;
            }

            // All but the last expression are followed as references; the last one supplies the
            // returned values.
            List<ObjVerEx> expandedObjects = ExpandReferenceTreeChain(obj, propExpressions.Take(propExpressions.Count() - 1));
            // An empty chain result gives an empty list, not null, so callers can enumerate it
            // directly.
            if (expandedObjects == null || !expandedObjects.Any())
            {
                return new List<Lookup>();
            }

            return expandedObjects.SelectMany(o => o.ExpandReferenceTreeAsLookups(propExpressions.Last(), true)).ToList();
        }

        /// <summary>
        /// Expands the reference tree of an MFileObjectVersion according to a list of property expressions.
        /// The result is a list of strings for the last property expression, expanded from this object. 
        /// </summary>
        /// <param name="obj">The MFile object version to expand.</param>
        /// <param name="propExpressions">List of property expressions (E.G. PROPERTY_{31.15}.PROPERTY_{32.111}).</param>
        /// <returns> the list of strings, expanded from this object for the last property expression.</returns>
        public static List<string> ExpandReferenceTreeChainAsStrings(this ObjVerEx obj, IEnumerable<string> propExpressions)
        {
            if (obj == null || propExpressions == null)
            {
                return null;
            }

            List<ObjVerEx> expandedObjects = ExpandReferenceTreeChain(obj, propExpressions.Take(propExpressions.Count() - 1));
            if(expandedObjects == null || !expandedObjects.Any())
            {
                return new List<string>();
            }

            return expandedObjects.SelectMany(o => o.ExpandReferenceTreeAsStrings(propExpressions.Last())).ToList();
        }

        /// <summary>
        /// Expands the reference tree of an MFileObjectVersion according to the list of property expressions.
        /// The property expressions can be following the references (such as PROPERTY_32.111.135)
        /// or directly (such as PROPERTY_{38.29.30})
        /// </summary>
        /// <param name="obj">The MFile object version to expand.</param>
        /// <param name="propExpressions">List of property expressions (E.G. PROPERTY_31.15.32.19).</param>
        /// <returns>The list of lists of MFile objects expression, expanded from this object.</returns>
        public static List<ObjVerEx> ExpandReferenceTreeChain(this ObjVerEx obj, IEnumerable<string> propExpressions)
        {
            if (obj == null || propExpressions == null)
            {
                return null;
            }

            var result = new List<ObjVerEx> { obj };

            foreach (var prop in propExpressions)
            {
                // Each step replaces the current set with every object it references, so the list
                // can grow or become empty.
                result = result?.SelectMany(o => o.ExpandReferenceTree(prop, true))?.ToList() ?? new List<ObjVerEx>();
            }

            return result;
        }

        /// <summary>
        /// For a given expression of the form PROPERTY_X and ObjVer return the set of possible strings  
        /// underlying the property expression lookups (ValueList or Object)
        /// </summary>
        /// <param name="obj">An MFile object version as a starting point.</param>
        /// <param name="propsExpression">An MFile property expression to follow and expand (e.g. PROPERTY_124.56.89).</param>
        /// <returns>The list of possible expressions strings or null</returns>
        public static List<string> ExpandReferenceTreeAsStrings(this ObjVerEx obj, string propsExpression)
        {
            if (obj == null || propsExpression == null) 
            { 
                return null; 
            }

            // Nine is the length of "PROPERTY_"; the text after the last marker, without percent
            // signs or braces, is taken as the ID or alias. Of several dotted IDs, as in
            // "124.56.89", the last one is taken; an alias keeps its dots.
            var idAsString = propsExpression.Substring(propsExpression.LastIndexOf("PROPERTY_") + 9)
                .Trim(new char[] { '%', '{', '}' });
            if (idAsString.Split('.').All(part => int.TryParse(part, out _)))
                idAsString = idAsString.Split('.').Last();

            var propDef = obj.Vault.GetPropDefByIdOrAlias(idAsString);
            if (propDef == null)
            {
                return null;
            }

            return obj.ExpandReferenceTreeAsStrings(propsExpression, propDef);
        }

        private static List<string> ExpandReferenceTreeAsStrings(this ObjVerEx obj, string propExpression, PropertyDef propDef)
        {
            var valueListOids = obj.Vault.ObjectTypeOperations.GetObjectTypes()?.Cast<ObjType>().Select(ot => ot.ID);

            IEnumerable<string> lValues = null;

            // When the property points to an object type the titles of the objects are returned;
            // for value lists the lookup display values are used.
            if (valueListOids.Contains(propDef.ValueList))
            {
                lValues = (obj.ExpandReferenceTree(propExpression, true) ?? new List<ObjVerEx>()).Select(o => o.Title);
            }
            else
            {
                lValues = (obj.ExpandReferenceTreeAsLookups(propExpression, true) ?? new List<Lookup>()).Select(o => o.DisplayValue);
            }

            return lValues?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// For ObjVer and text containing property expressions of the form PROPERTY_X
        /// return the list of lookups underlying the property expressions
        /// </summary>
        /// <param name="obj">ObjVer object version as a starting point</param>
        /// <param name="text">Text containing PROPERTY_X expressions</param>
        /// <returns>List of lookups</returns>
        public static List<Lookup> ExpandReferenceTreeAsLookups(this ObjVerEx obj, string text, bool hideMissingValues = true)
        {
            // With hideMissingValues set, missing values are left out of the expansion instead of
            // being shown.
            PlaceholderTemplateSettings settings = Placeholders.Defaults.DefaultPlaceholderTemplateSettings(hideMissingValues);

            return obj
                ?.ExpandPlaceholders(text, settings)
                ?.GetExpandedValues<Lookup>()
                ?.ToList();
        }
    }
}
