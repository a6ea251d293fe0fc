/*
 * Condition that fires when a monitored property has changed between an object's previous and
 * current versions. It can optionally require that the property value also satisfy a comparison.
 * The comparison operator is kept as its enum name chosen from a dropdown and parsed on each read.
 * The expected value comes from the source object, and the value tested comes from either the
 * current or the previous version of the target object. Matches runs in a fixed order: basic
 * checks, then the change check, then the optional comparison.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Operators;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
	[DataContract()]
	[JsonConfEditor(NameMember = nameof(Property))]
	public class MonitoredPropertyCondition : PropertyConditionBase<MFConditionType>
	{
		/// <summary>
		/// Excluded from serialization, so this condition never stores a value-source setting.
		/// </summary>
		[IgnoreDataMember]
		public override ValueFrom ConditionFor { get; set; }

		[DataMember(Order = 2, Name = nameof(MonitorType))]
		[JsonConfEditor(
			Label = "Monitor type",
			DefaultValue = MonitorType.AnyChange,
			IsRequired = false,
			HelpText = "Controls how property will be monitored.\n" +
					   "- Any change - all changes will be monitored and rule will be triggered on any property change \n" +
					   "- With condition - rule will be triggered on property change only if specified condition is satisfied")]
		public MonitorType MonitorType { get; set; }

		/// <summary>
		/// Serialized under the key "ConditionVersion"; it only matters when the monitor type is
		/// WithCondition, matching when the editor shows it.
		/// </summary>
		[DataMember(Order = 3, Name = nameof(ConditionVersion))]
		[JsonConfEditor(Label = "Value from",
			IsRequired = false,
			DefaultValue = ConditionVersion.CurrentVersion,
			Hidden = true,
			ShowWhen = ".parent{ ._children{ .key == '" + nameof(MonitorType) + "' && .value == '" + nameof(MonitorType.WithCondition) + "' } }",
			HelpText = "Execute condition for property value in selected object version.")]
		public ConditionVersion Version { get; set; }

		/// <summary>
		/// Stores the enum member name as text; the dropdown offers ten of the comparison
		/// operators, with equality as the default.
		/// </summary>
		[DataMember(Order = 4, Name = nameof(Operator))]
		[JsonConfEditor(TypeEditor = "options",
			Options = "{selectOptions:[" +
							"{label:\"=\", value:\"MFConditionTypeEqual\"}," +
							"{label:\"!=\", value:\"MFConditionTypeNotEqual\"}," +
							"{label:\">\", value:\"MFConditionTypeGreaterThan\"}," +
							"{label:\"<\", value:\"MFConditionTypeLessThan\"}," +
							"{label:\">=\", value:\"MFConditionTypeGreaterThanOrEqual\"}," +
							"{label:\"<=\", value:\"MFConditionTypeLessThanOrEqual\"}," +
							"{label:\"Contains\", value:\"MFConditionTypeContains\"}," +
							"{label:\"Does not contain\", value:\"MFConditionTypeDoesNotContain\"}," +
							"{label:\"Starts with\", value:\"MFConditionTypeStartsWith\"}," +
							"{label:\"Does not start with\", value:\"MFConditionTypeDoesNotStartWith\"}]}",
				DefaultValue = nameof(MFConditionType.MFConditionTypeEqual),
				Hidden = true,
				ShowWhen = ".parent{ ._children{ .key == '" + nameof(MonitorType) + "' && .value == '" + nameof(MonitorType.WithCondition) + "' } }",
				HelpText = "Operator for monitored property condition.")]
		public override string OperatorDropdown { get; set; } = nameof(MFConditionType.MFConditionTypeEqual);

		[IgnoreDataMember]
		public override MFConditionType Operator
		{
			get
			{
				// Any text that does not parse, such as null or "foo", falls back to equality;
				// "MFConditionTypeLessThan" gives the less-than operator.
				var validOperator = Enum.TryParse(OperatorDropdown, out MFConditionType conditionType);
				if (!validOperator)
					return MFConditionType.MFConditionTypeEqual;

				return conditionType;
			}
		}

		[DataMember(Order = 5, Name = nameof(Value))]
		[ValueSetter(IsRequired = false,
					PropertyDefReferencePath = ".parent._children{.key == 'Property' }",
					AllowedModes = new[] { TypedValueSettingMode.DynamicProperty, TypedValueSettingMode.ValueList, TypedValueSettingMode.StaticValue },
					Hidden = true,
					ShowWhen = ".parent{ ._children{ .key == '" + nameof(MonitorType) + "' && .value == '" + nameof(MonitorType.WithCondition) + "' } }",
					HelpText = "Property value to use in condition. Can be static or dynamic (from current object).")]
		public override TypedValueSetter Value { get; set; }


		/// <summary>
		/// Uses the same object both as the one being checked and as the source of the expected
		/// value.
		/// </summary>
		public override bool Matches(ObjVerEx obj) => Matches(obj, obj);

		public override bool Matches(ObjVerEx targetObj, ObjVerEx sourceObj)
		{
			// Without a property that has a usable ID there is nothing to monitor, so the
			// condition cannot match.
			if (Property == null || !Property.IsIDAvailable || targetObj == null)
				return false;

			// The change test runs first, so an unchanged property never matches, whatever the
			// condition.
			if (!ObjectHelpers.HasPropertyChanged(targetObj, targetObj.PreviousVersion, Property.ID))
				return false;

			// Any monitor type other than WithCondition needs only the change, with no value
			// comparison.
			if (MonitorType != MonitorType.WithCondition)
				return true; // Matches anything

			// An operator the factory cannot supply makes the condition fail instead of throwing.
			var conditionOperator = OperatorsFactory.GetOperator(Operator);
			if (conditionOperator == null)
				return false;

			// The expected value is built from the source object, which can differ from the object
			// being tested.
			var targetValue = CreateTypedValue(sourceObj);

			ObjVerEx conditionObj = GetConditionVersionOfObject(targetObj);
			// Yields a null value when the chosen version is null or lacks the property, and the
			// operator receives that null.
			TypedValue objValue = conditionObj?.GetProperty(Property) is IPropertyValue objProperty ? objProperty.TypedValue : null;

			// The object's own value is the left operand and the configured value is the right
			// one, which matters for ordering operators such as greater-than.
			return conditionOperator.Compare(objValue, targetValue);
		}

		/// <summary>
		/// Gets object version based on condition.
		/// </summary>
		/// <param name="obj">Current version of object.</param>
		/// <returns>Version of the object based on condition.</returns>
		private ObjVerEx GetConditionVersionOfObject(ObjVerEx obj) => GetConditionVersionOfObject(obj?.PreviousVersion, obj);

		/// <summary>
		/// Gets object version based on condition.
		/// </summary>
		/// <param name="prev">Previous version of the object.</param>
		/// <param name="curr">Current version of the object.</param>
		/// <returns>Version of the object based on condition.</returns>
		private ObjVerEx GetConditionVersionOfObject(ObjVerEx prev, ObjVerEx curr)
		{
			switch (Version)
			{
				case ConditionVersion.CurrentVersion:
					return curr;
				case ConditionVersion.PreviousVersion:
					// This is null when the given object is null; Matches copes with a null result
					// through its null-conditional property read.
					return prev;
				default:
					// An unrecognised version setting throws instead of falling back to either
					// version.
					throw new Exception($"Unsupported condition version: {Version}.");
			}
		}
	}
}
