// Stand-in for MFiles.VAF.Configuration.Placeholders: the data-only kinds used by the placeholder
// commands (the commands themselves and their contexts are in MFiles.VAF.Placeholders).
namespace MFiles.VAF.Configuration.Placeholders
{
	/// <summary>Kind of value a placeholder level works on / produces.</summary>
	public enum ExpansionContextType
	{
		None = 0,
		GeneralExpansion,
		Text,
		Date,
		Time,
		Object,
		ObjectWithProperties,
		ObjVerExReadCache
	}

	/// <summary>Kind of a level in a placeholder path.</summary>
	public enum PlaceholderLevelType
	{
		Text = 0,
		Command,
		Event
	}

	/// <summary>A problem found in a placeholder template.</summary>
	public partial class PlaceholderTemplateIssue
	{
		public PlaceholderTemplateIssue() { }
		public PlaceholderTemplateIssue(string message, int position = -1) { Message = message; Position = position; }
		public string Message { get; set; }
		/// <summary>Character position in the template; -1 if unknown.</summary>
		public int Position { get; set; } = -1;
		public bool IsError { get; set; } = true;
		public override string ToString() => Position >= 0 ? $"{Message} (at {Position})" : Message;
	}
}
