/*
 * Turns a file wildcard into an anchored regex pattern, so "*.txt" becomes "^.*\.txt$"; null or
 * blank patterns come back unchanged.
 */
namespace Fenleno.VAF.Helpers.Helpers
{
    public static class FileHelpers
    {
        public static string WildcardToRegex(string pattern)
        {
            if (string.IsNullOrWhiteSpace(pattern))
                return pattern;

            return "^" + System.Text.RegularExpressions.Regex.Escape(pattern).
            Replace("\\*", ".*").
            Replace("\\?", ".") + "$";
        }
    }
}
