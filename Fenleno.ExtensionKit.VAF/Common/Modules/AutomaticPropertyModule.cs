/*
 * Computes a property value for a property-based rule by asking the subclass's
 * CalculateAutoProperty for it, then falling back to the rule's static default value when the
 * result holds no data. It also supplies the rules that are flagged for daily recalculation. Rules
 * are validated before calculation, so subclasses receive a non-null object and a rule whose
 * property has an ID.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.VAF.Common.Modules
{
	public abstract class AutomaticPropertyModule<C, R, A> : PropertyBasedModule<C, R, A>
		where C : PropertyBasedModuleConfig<R, A>
		where R : AutoPropertyRule
		where A : AdvancedModuleSettings, new()
	{
		protected abstract TypedValue CalculateAutoProperty(ObjVerEx obj, R propertyRule);

		protected AutomaticPropertyModule(MFiles.VAF.IApplicationLicense license, Fenleno.ExtensionKit.VAF.Config.Configuration config) : base(license, config)
		{
		}

		protected override TypedValue CalculateProperty(ObjVerEx obj, R rule)
		{
			if (rule == null)
				throw new ArgumentNullException(nameof(rule));
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
			// The property must resolve to an ID, because the static default below is built for
			// that ID.
			if (rule.Property == null || rule.Property.IsIDAvailable == false)
				throw new ArgumentException("Invalid property", nameof(rule));

			var v = CalculateAutoProperty(obj, rule);
			// The computed value is returned as is when it holds data, or when there is no static
			// default to fall back on, so a null or empty result with a non-static default mode
			// passes through unchanged.
			if ((v != null && v.IsNULL() == false && v.IsUninitialized() == false) || rule.DefaultValue == null || rule.DefaultValue.Mode != TypedValueSettingMode.Static)
				return v;
			var pv = rule.DefaultValue.CreateStaticPropertyValue(rule.Property.ID, obj.Vault, true);
			// A null property value from the default yields null here rather than an exception.
			return pv?.TypedValue;
		}

		protected override IEnumerable<PropertyBasedRule> PropertiesForPeriodicRecalculation()
		{
			// A config of another type, or one with no rules, yields an empty array rather than
			// null, so callers can enumerate the result directly.
			return (Config as PropertyBasedModuleConfig<R, A>)?.Rules
				?.Where(r => r != null && r.RecalculateDaily) ?? new R[0];
		}
	}
}
