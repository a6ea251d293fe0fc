using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Common
{
    public static class Constants
    {
        /// <summary>
        /// Builds a new array on every read, so callers may modify it without affecting other
        /// callers.
        /// </summary>
        public static int[] PropertiesToRemoveOnObjectCreation
        {
            get
            {
                return new int[] {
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
    }
}
