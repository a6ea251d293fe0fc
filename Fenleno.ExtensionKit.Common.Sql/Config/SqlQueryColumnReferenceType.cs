/*
 * Enumerates two ways to reference a result column: index, name.
 */
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Common.Sql.Config
{
    public enum SqlQueryColumnReferenceType
    {
        Index,
        Name
    }
}
