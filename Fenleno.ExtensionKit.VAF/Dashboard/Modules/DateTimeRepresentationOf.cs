namespace Fenleno.ExtensionKit.VAF.Dashboard.Modules
{
	/// <summary>
	/// What to represent as DateTime in results sets
	/// </summary>
	public enum DateTimeRepresentationOf
	{
		/// <summary>
		/// Take the time of the most recent execution.
		/// </summary>
		LastRun,
		/// <summary>
		/// Take the scheduled time of the next execution.
		/// </summary>
		NextRun
	}
}
