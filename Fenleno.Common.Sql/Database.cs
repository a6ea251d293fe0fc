/*
 * Lists the four database engines that connection creation can choose between.
 */
namespace Fenleno.Common.Sql;
public enum Database
{
    SqlServer,
    PostgreSql,
    MySql,
    Oracle
}
