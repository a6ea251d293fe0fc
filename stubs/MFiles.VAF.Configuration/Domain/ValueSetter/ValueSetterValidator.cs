// Stand-in for MFiles.VAF.Configuration.Domain.ValueSetter: checks of value setters against the modes
// their [ValueSetter] attribute allows.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MFiles.VAF.Configuration.Domain.ValueSetter
{
	public static partial class ValueSetterValidator
	{
		/// <summary>Findings for the TypedValueSetter members of an object whose mode is not allowed or that miss a required value.</summary>
		public static IEnumerable<ValidationFinding> Validate(object conf)
		{
			if (conf == null) yield break;
			foreach (var p in conf.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (p.PropertyType != typeof(TypedValueSetter) || p.GetIndexParameters().Length > 0) continue;
				var a = p.GetCustomAttribute<ValueSetterAttribute>(true);
				if (a == null) continue;
				var setter = (TypedValueSetter)p.GetValue(conf);
				if (setter == null)
				{
					if (a.IsRequired) yield return new ValidationFinding(ValidationFindingType.RequiredFieldMissing, p.Name, $"'{a.Label ?? p.Name}' must have a value.");
					continue;
				}
				if (a.AllowedModes != null && a.AllowedModes.Length > 0 && !a.AllowedModes.Contains(setter.Mode))
					yield return new ValidationFinding(ValidationFindingType.Error, p.Name, $"Mode '{setter.Mode}' is not allowed for '{a.Label ?? p.Name}'.");
				if (setter.IsDynamic && a.IsRequired && string.IsNullOrWhiteSpace(setter.DynamicValue))
					yield return new ValidationFinding(ValidationFindingType.RequiredFieldMissing, p.Name, $"'{a.Label ?? p.Name}' needs an expression.");
			}
		}
	}
}
