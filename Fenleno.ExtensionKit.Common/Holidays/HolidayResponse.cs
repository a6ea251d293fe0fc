/*
 * Holds one holiday entry with its dates, country, subdivisions, weekday and any error or warning
 * text, plus a helper that gives a compact name key.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Holidays
{
    public class HolidayResponse
    {
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public DateTime Observed { get; set; }
        public bool Public { get; set; }
        public string Country { get; set; }
        public string Uuid { get; set; }
        public WeekdayResponse Weekday { get; set; }
        public string Error { get; set; }
        public string Warning { get; set; }
        public string[] Subdivisions { get; set; }

        /// <summary>
        /// Removes double quotes, spaces and apostrophes, then lowercases with the current culture;
        /// a null Name gives null. Example: "New Year's Day" becomes "newyearsday".
        /// </summary>
        public string GetNameSanitized()
        {
            string name = Name;
            if(name == null)
            {
                return null;
            }

            return name
                .Replace("\"", "")
                .Replace(" ", "")
                .Replace("'", "")
                .ToLower();
        }
    }
}
