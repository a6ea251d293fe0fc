/*
 * Names used to register extension methods, plus the property ids that are removed when an object
 * is created. Each constant equals its own name because it comes from nameof, and Rule builds the
 * matching name from a module key, e.g. "MacroProperties" gives "MacroPropertiesRule".
 */
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Constants
{
    public static class ExtensionMethods
    {
        public const string ExecuteAndCommit = nameof(ExecuteAndCommit);
        public const string AutoNumberingPropertiesRule = nameof(AutoNumberingPropertiesRule);
        public const string SqlPropertyBuilderRule = nameof(SqlPropertyBuilderRule);
        public const string MacroPropertiesRule = nameof(MacroPropertiesRule);
        public static string Rule(string moduleKey)
        {
            return $"{moduleKey}Rule";
        }
    }

    public static class Properties
    {
        /// <summary>
        /// Builds a new array on each access, so a caller that changes it does not affect other
        /// callers.
        /// </summary>
        public static int[] RemoveOnObjectCreation => new int[]
        {
            20,
            25,
            21,
            23,
            24,
            27,
            28,
            37,
            40,
            22
        };
    }

}
