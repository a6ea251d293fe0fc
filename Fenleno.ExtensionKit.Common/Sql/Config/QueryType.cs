/*
 * Chooses between running a plain query and a stored procedure.
 */
namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    public enum QueryType
    {
        Query,
        StoredProcedure
    }
}
