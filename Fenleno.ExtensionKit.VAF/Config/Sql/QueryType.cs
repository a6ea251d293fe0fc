/*
 * Whether SQL runs as query text or as a stored procedure.
 */
namespace Fenleno.ExtensionKit.VAF.Config.Sql
{
    #region Enums

    public enum QueryType
    {
        Query = 0,
        StoredProcedure = 1
    }
    #endregion Enums
}
