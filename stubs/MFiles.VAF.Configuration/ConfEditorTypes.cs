// Stands in for MFiles.VAF.Configuration.ConfEditorTypes (names of the configuration editor's type editors),
// as its callers use them: Fenleno.ExtensionKit.Modules.Reporting sets JsonConfEditor(TypeEditor = ConfEditorTypes.PlaceholderText); the other
// parts spell the same editor "placeholderText".
namespace MFiles.VAF.Configuration
{
	public static partial class ConfEditorTypes
	{
		public const string PlaceholderText = "placeholderText";
	}
}
