// Stand-in for MFiles.VAF.Configuration.AdminConfigurations.JsonConfigurations: options of an editor
// taken from an enum or a fixed list.
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration.JsonEditor;

namespace MFiles.VAF.Configuration.AdminConfigurations.JsonConfigurations
{
	/// <summary>Options from the members of an enum (label from [ItemLabel] when present).</summary>
	public partial class EnumValueOptionsProvider<TEnum> : IStableValueOptionsProvider where TEnum : struct
	{
		public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context)
		{
			foreach (var name in Enum.GetNames(typeof(TEnum)))
			{
				var field = typeof(TEnum).GetField(name);
				var label = field.GetCustomAttributes(typeof(ItemLabelAttribute), false).OfType<ItemLabelAttribute>().FirstOrDefault();
				yield return new ValueOption { Label = label?.Label ?? name, Value = label?.JsonValue ?? name };
			}
		}
	}
}
