/*
 * Enumerates two query kinds: plain query text or stored procedure.
 */
namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    public enum QueryType
    {
        Query,
        StoredProcedure
    }
}
