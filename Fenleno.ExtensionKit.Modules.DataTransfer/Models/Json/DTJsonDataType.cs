/*
 * Lists the same ten value kinds, in the same order, for JSON models.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json
{
	public enum DTJsonDataType
	{
		Text,
		MultilineText,
		Integer,
		Double,
		Boolean,
		Date,
		Time,
		Timestamp,
		Lookup,
		Lookups
	}
}
