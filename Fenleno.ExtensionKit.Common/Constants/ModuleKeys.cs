/*
 * Holds string keys that name modules, and tells which of them belong to the after-check-in group.
 */
namespace Fenleno.ExtensionKit.Common.Constants
{
    public static class ModuleKeys
    {
        public const string ExcelReader = "ExcelIntegration";
        public const string AutoStateTransition = "AutoStateTransition";
        public const string PropertyOperations = "CopyProperties";
        public const string Validation = "Validator";

        /// <summary>
        /// The comparison is exact and case-sensitive, so the Validation key and null both return
        /// false.
        /// </summary>
        public static bool IsAfterCheckInChangesModule(string key)
            => key == ExcelReader
            || key == AutoStateTransition
            || key == PropertyOperations;
    }
}
