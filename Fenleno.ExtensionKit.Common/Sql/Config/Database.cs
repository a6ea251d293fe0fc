/*
 * Lists four SQL database kinds, Oracle, MySQL, PostgreSQL and SQL Server, numbered 0 to 3.
 */
namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    public enum Database
    {
        Oracle,
        MySql,
        PostgreSql,
        SqlServer
    }
}
