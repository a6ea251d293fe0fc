/*
 * Option lists for duplication settings: what drives the iteration and where interval values come
 * from.
 */
namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config.DuplicateAction
{
	public enum IteratorType
	{
		LookupProperty,
		IntegerProperty,
		Static,
		Interval
	}

	public enum IntervalPropertiesFrom
	{
		Static,
		FromSource,
		FromReferenceOnSource,
		FromVaultSearch,
		FromSearch
	}
}
