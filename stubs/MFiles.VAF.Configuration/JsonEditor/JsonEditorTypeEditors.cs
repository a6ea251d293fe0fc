// Stand-in for MFiles.VAF.Configuration.JsonEditor.JsonEditorTypeEditors: names of the configuration
// editor's type editors, as the Fenleno.ExtensionKit.Modules.DocumentAi Document AI settings use them (TypeEditor = ...Options, the same
// "options" editor other settings name as a string).
namespace MFiles.VAF.Configuration.JsonEditor
{
    public static partial class JsonEditorTypeEditors
    {
        public const string Options = "options";
    }
}
