/*
 * Walks an object's public instance properties recursively and reports an error finding for each
 * null property not marked with this attribute. Marked properties are exempt from the null check,
 * but their values are still walked.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fenleno.ExtensionKit.VAF.Common
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionallyRequiredAttribute : Attribute
    {
        public static List<ValidationFinding> Validate(object obj, int depth = 0)
        {
            
            List<ValidationFinding> validationFindings = new List<ValidationFinding>();
            if (obj == null)
                return validationFindings;
            // Nesting deeper than 100 levels stops the walk, which bounds recursion on cyclic
            // object graphs.
            if (depth > 100)
            {
                return validationFindings;
            }
            var type = obj?.GetType();
            try
            {
                // Indexers are skipped because GetValue without index arguments would throw for
                // them.
                foreach (var p in type?.GetProperties(BindingFlags.Public | BindingFlags.Instance)?.Where(x => x.GetIndexParameters().Length == 0) ?? new PropertyInfo[] { })
                {
                    if (p == null)
                        continue;
                    var value = p.GetValue(obj);
                    // A value-type property that returns the object's own type, such as
                    // DateTime.Date, would repeat the same walk at every level, so it is not
                    // descended into.
                    if (!(value is ValueType && value.GetType() == type))
                        validationFindings.AddRange(Validate(value, depth + 1));
                    if (System.Attribute.GetCustomAttribute(p, typeof(OptionallyRequiredAttribute)) != null)
                        continue;
                    if (p.GetValue(obj) == null)
                        validationFindings.Add(new ValidationFinding(ValidationFindingType.Error, p.Name, $"The value of the \"{p.Name}\" key in the \"{type.Name}\" element is null or empty."));
                }

            }
            catch(Exception)
            {
            }

            return validationFindings;
        }
    }
}
