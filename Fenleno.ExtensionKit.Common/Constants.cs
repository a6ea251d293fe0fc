/*
 * Each read builds and returns a new array, so a caller that changes its copy does not affect
 * later reads.
 */
namespace Fenleno.ExtensionKit.Common
{
    public static class Constants
    {
        public static int[] PropertiesToRemoveOnObjectCreation => new int[]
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
            22,
        };
    }
}
