// Stand-in for MFiles.VAF.Configuration.JsonEditor: options offered by an "options" editor.
using System.Collections.Generic;
using MFiles.VAF.Configuration.AdminConfigurations;

namespace MFiles.VAF.Configuration.JsonEditor
{
	/// <summary>One selectable option: the label shown and the value stored.</summary>
	public partial class ValueOption
	{
		public string Label { get; set; }
		public object Value { get; set; }
		public string HelpText { get; set; }
		public override string ToString() => Label ?? Value?.ToString();
	}

	/// <summary>Gives the options of an editor (same options for the same input).</summary>
	public interface IStableValueOptionsProvider
	{
		IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context);
	}
}
