namespace Fenleno.Common.Sql;

public static class Extensions
{
    /// <summary>
    /// Extension method to compare two strings ignoring case. Example: s1.IgnoreCaseEquals(s2), which is equivalent to ((string)s1).toLower() == ((string)s2).toLower(),
    /// but we don't need to cast the first operand.
    /// </summary>
    public static bool IgnoreCaseEquals(this string s1, string s2)
    {
        // Null equals null, and null never equals a non-null string; lowering uses the current
        // culture.
        return s1?.ToLower() == s2?.ToLower();
    }
}
