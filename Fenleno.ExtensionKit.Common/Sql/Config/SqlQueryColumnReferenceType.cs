/*
 * Chooses whether a query column is referenced by index or by name.
 */
namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    public enum SqlQueryColumnReferenceType
    {
        Index,
        Name
    }
}
