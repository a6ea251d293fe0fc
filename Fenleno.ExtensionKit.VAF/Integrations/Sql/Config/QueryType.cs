/*
 * Whether SQL runs as a query or as a stored procedure.
 */
namespace Fenleno.ExtensionKit.VAF.Integrations.Sql.Config
{
    public enum QueryType
    {
        Query,
        StoredProcedure
    }
}
