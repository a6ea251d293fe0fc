using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.VAF.Helpers.Extensions
{
    /// <summary>
    /// Class related to the concatenation of properties and expansion of their values.
    /// </summary>
    public static class PropertyConcatenation
    {
        /// <summary>
        /// Expands the correct property using a text marker and concatenates it into the final string.
        /// </summary>
        /// <param name="objVerEx">The object version to be expanded.</param>
        /// <param name="input">Input string containing expressions to be replaced.</param>
        /// <param name="dateFormat">Format specifier to be used to format date/time-based properties (null to use the configured properties).</param>
        /// <param name="numberFormat">Format specifier to be used to format number properties (null to use the configured properties).</param>
        /// <returns>Text comprising the given input with each found expression replaced with a corresponding property value.</returns>
        /// <remarks>
        /// This method allows concatenating more properties into one string and obtaining their values in any object.
        /// <code>
        /// For example objVerEx.ExpandPropertyConcatenation("%OBJID%-%PROPERTY_1164.PROPERTY_100%_%PROPERTY_{OTK_ID_TYPE}%");
        /// </code>
        /// Each expression inside the input string is expanded separately and only then the entire string is assembled.
        /// </remarks>
        public static string ExpandPropertyConcatenation(this ObjVerEx objVerEx, string input, string dateFormat = null, string numberFormat = null)
        {
            if (objVerEx == null)
                throw new ArgumentNullException(nameof(objVerEx));

            if (input == null)
                throw new ArgumentNullException(nameof(input));

            // Matches OBJID, OBJVER or any run after PROPERTY_ up to the next percent sign; text
            // between markers is left as it is. The timeout keeps a long input from blocking the
            // call.
            var regex = new Regex("%(PROPERTY_[^%]+|OBJID|OBJVER)%", options: RegexOptions.None, matchTimeout: Constants.Defaults.RegexTimeout);
            var matches = regex.Matches(input);

            // Each marker is replaced everywhere it occurs, so a marker repeated in the input is
            // expanded once per match; later matches of the same text then find nothing left to
            // replace.
            for (int i = 0; i < matches.Count; i++)
            {
                input = input.Replace(matches[i].Value, ExpandExpression(objVerEx, matches[i].Value, dateFormat, numberFormat: numberFormat));
            }

            return input;
        }

        private static string ExpandExpression(ObjVerEx objVerEx, string expression, string dateFormat = null, string numberFormat = null)
        {
            if (objVerEx == null)
                throw new ArgumentNullException(nameof(objVerEx));

            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            // Only the outer percent signs are stripped, so "%OBJID%" becomes "OBJID" before the
            // comparison.
            expression = expression.Trim('%');

            if (expression == "OBJID")
                return objVerEx.ID.ToString();
            else if (expression == "OBJVER")
                return objVerEx.Version.ToString();

            else
                return ExpandPropertyExpression(objVerEx, expression, dateFormat, numberFormat: numberFormat);
        }

        private static string ExpandPropertyExpression(ObjVerEx obj, string expression, string dateFormat = null, string numberFormat = null)
        {
            if (obj == null)
                return "";

            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            // "PROPERTY_1164.PROPERTY_100" splits into "1164." and "100"; the trailing dots are
            // then removed, giving the chain 1164 then 100.
            IEnumerable<string> properties = expression.Split(new string[] { "PROPERTY_" }, StringSplitOptions.RemoveEmptyEntries)
                ?? new string[] { };
            properties = properties.Select(p => p.TrimEnd('.'));

            // Every part but the last names a reference to follow; the last part names the
            // property read on each object reached.
            var referencingObjects = GetTargetObjects(obj, properties.Take(properties.Count() - 1));
            if (referencingObjects == null || !referencingObjects.Any())
                return "";

            var prop = GetProperty(properties.Last());
            if (prop == null)
                return "";

            prop.Resolve(obj.Vault, typeof(PropertyDef));
            var propDef = obj.Vault.PropertyDefOperations.GetPropertyDef((int)prop);
            if (propDef == null)
                return "";

            // Values from several reached objects are joined with semicolons, for example "A;B"
            // when the chain leads to two objects.
            return string.Join(";", referencingObjects.Select(o => GetPropertyValueAsText(o, propDef, dateFormat, numberFormat: numberFormat)));
        }

        private static IEnumerable<ObjVerEx> GetTargetObjects(ObjVerEx obj, IEnumerable<string> properties)
        {
            IEnumerable<ObjVerEx> objects = new List<ObjVerEx>() { obj };

            foreach (var propertyString in properties)
            {
                var prop = GetProperty(propertyString);
                if (prop == null)
                    return null;

                // The query is deferred, so references are only read when the result is
                // enumerated; each step fans out from every object of the previous step.
                objects = objects.SelectMany(o => o.GetDirectReferences(prop, false, true));
                if (objects == null)
                    return null;
            }

            return objects;
        }

        private static MFIdentifier GetProperty(string expression)
        {
            // Braces mark an alias or GUID kept as text; a bare number is taken as an ID; anything
            // else yields null and the whole expression expands to an empty string.
            if (expression.StartsWith("{") && expression.EndsWith("}"))
            {
                return new MFIdentifier(expression.Substring(1, expression.Length - 2));
            }
            else if (int.TryParse(expression, out int id))
            {
                return new MFIdentifier(id);
            }
            else
                return null;
        }

        private static string GetPropertyValueAsText(ObjVerEx obj, PropertyDef propDef, string dateFormat = null, string numberFormat = null)
        {
            // A format is applied only when one is given and the data type matches; every other
            // case falls back to the property's display text.
            if (numberFormat != null &&
                propDef.DataType == MFDataType.MFDatatypeInteger)
            {
                return obj
                    .GetProperty(propDef.ID)
                    ?.AsInt()
                    ?.ToString(numberFormat)
                    ?? "";
            }
            else if (numberFormat != null &&
                propDef.DataType == MFDataType.MFDatatypeInteger64)
            {
                return obj
                    .GetProperty(propDef.ID)
                    ?.AsLong()
                    ?.ToString(numberFormat)
                    ?? "";
            }
            else if (numberFormat != null &&
                propDef.DataType == MFDataType.MFDatatypeFloating)
            {
                return obj
                    .GetProperty(propDef.ID)
                    ?.AsDouble()
                    ?.ToString(numberFormat)
                    ?? "";
            }
            else if (dateFormat != null &&
                (propDef.DataType == MFDataType.MFDatatypeDate || propDef.DataType == MFDataType.MFDatatypeTimestamp))
            {
                return obj
                    .GetProperty(propDef.ID)
                    ?.AsDateTime()
                    ?.ToString(dateFormat)
                    ?? "";
            }

            // Missing values come back as an empty string rather than null, so concatenation never
            // inserts the word null.
            return obj.GetPropertyText(propDef.ID) ?? "";
        }
    }
}
