/*
 * Checks an object graph by reflection and reports an error finding for each property marked with
 * this attribute whose value is null. Validate walks public instance properties recursively,
 * children first, and returns the findings as a list instead of throwing.
 */
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MFilesAPI;
using System.Xml.Serialization;

namespace Fenleno.ExtensionKit.Common
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionallyRequiredAttribute : Attribute
    {
        /// <summary>
        /// Depth counts recursion levels; past 100 a branch is cut off and yields no findings.
        /// </summary>
        public static List<ValidationFinding> Validate(object obj, int depth = 0)
        {
            var findings = new List<ValidationFinding>();

            if (obj == null) return findings;
            if (depth > 100) return findings;

            Type type = obj?.GetType();

            try
            {
                // Indexers are filtered out, so collection elements are never visited; only a
                // collection's plain properties such as Count are read.
                foreach (var prop in type?.GetProperties(BindingFlags.Public | BindingFlags.Instance)?
                    .Where(p => p.GetIndexParameters().Length == 0) ?? new PropertyInfo[] { })
                {
                    if (prop != null)
                    {
                        // Check children
                        var value = prop.GetValue(obj);
                        // A value-type property whose value has the declaring type, such as a
                        // struct exposing a copy of itself, would recurse endlessly, so it is not
                        // descended into.
                        if (!(value is ValueType && value.GetType() == type))
                        {
                            findings.AddRange(Validate(value, depth + 1));
                        }
                        // Check current property
                        if (Attribute.GetCustomAttribute(prop, typeof(OptionallyRequiredAttribute)) is OptionallyRequiredAttribute)
                        {
                            // Only null counts as missing here; an empty string passes.
                            if (prop.GetValue(obj) is null)
                            {
                                findings.Add(new ValidationFinding(ValidationFindingType.Error, prop.Name, "The value of the \"" + prop.Name + "\" key in the \"" + type.Name + "\" element is null or empty."));
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            // An exception from any getter ends the scan at this level, and only the findings
            // gathered before it are returned.
            return findings;
        }
    }
}
