namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    /// <summary>
    /// Date functions type.
    /// </summary>
    public enum DateFunctions
    {
        /// <summary>
        /// Names match the DateTime AddDays, AddMonths and AddYears methods.
        /// </summary>
        AddDays,
        AddMonths,
        AddYears
    }
}
