/*
 * Weekday of a holiday, given as a name string and a numeric string.
 */
namespace Fenleno.ExtensionKit.Common.Holidays
{
    public class WeekdayResponse
    {
        public string Name { get; set; }
        public string Numeric { get; set; }
    }
}
