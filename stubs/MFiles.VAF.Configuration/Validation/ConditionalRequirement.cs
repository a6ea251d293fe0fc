// Stand-in for MFiles.VAF.Configuration.Validation: members required only when a condition holds.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MFiles.VAF.Configuration.Validation
{
	/// <summary>A condition under which a member is required.</summary>
	public interface IConditionalRequirement
	{
		/// <summary>Text of the condition, for messages.</summary>
		string Description { get; }
		/// <summary>The same condition as an editor path expression.</summary>
		string JsPath { get; }
		/// <summary>Whether the member is required in the given (parent) object.</summary>
		bool IsRequired(object conf);
	}

	/// <summary>The member is required when the condition type says so.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public partial class RequireWhenAttribute : Attribute
	{
		public RequireWhenAttribute(Type conditionType)
		{
			if (conditionType == null || !typeof(IConditionalRequirement).IsAssignableFrom(conditionType))
				throw new ArgumentException("The type must implement IConditionalRequirement.");
			ConditionType = conditionType;
		}

		public Type ConditionType { get; }

		public IConditionalRequirement Condition => (IConditionalRequirement)Activator.CreateInstance(ConditionType);
	}

	/// <summary>Checks the [RequireWhen] members of an object.</summary>
	public static partial class ConditionalRequirementValidator
	{
		public static IEnumerable<ValidationFinding> Validate(object conf)
		{
			if (conf == null) yield break;
			foreach (var p in conf.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				foreach (RequireWhenAttribute a in p.GetCustomAttributes(typeof(RequireWhenAttribute), true))
				{
					var condition = a.Condition;
					if (!condition.IsRequired(conf)) continue;
					var value = p.GetIndexParameters().Length == 0 ? p.GetValue(conf) : null;
					if (value == null || (value is string s && string.IsNullOrWhiteSpace(s)))
						yield return new ValidationFinding(ValidationFindingType.RequiredFieldMissing, p.Name,
							$"'{p.Name}' is required when {condition.Description}.");
				}
			}
		}
	}
}
