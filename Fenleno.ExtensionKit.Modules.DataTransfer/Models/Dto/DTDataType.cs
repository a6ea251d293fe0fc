/*
 * Lists ten value kinds, from text and numbers to dates and lookups.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto
{
	public enum DTDataType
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
