/*
 * Lists the database kinds for Excel, of which SqlServer, with value zero, is the only one.
 */
namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    public enum ExcelDatabase
    {
        SqlServer
    }
}
