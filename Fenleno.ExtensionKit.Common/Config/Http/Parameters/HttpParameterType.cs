/*
 * Enumerates the value types an HTTP parameter can hold, plus a function kind.
 */
namespace Fenleno.ExtensionKit.Common.Config.Http.Parameters
{
    public enum HttpParameterType
    {
        Text = 0,
        Boolean = 1,
        Integer = 2,
        Decimal = 3,
        Date = 4,
        Time = 5,
        Timestamp = 6,
        Function = 7
    }
}
