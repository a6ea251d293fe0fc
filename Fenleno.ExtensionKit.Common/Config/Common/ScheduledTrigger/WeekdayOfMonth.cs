/*
 * Holds a configurable day pattern such as the first Monday of a month, pairing a week-of-month
 * value with a weekday for the configuration editor and data contract serialization.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger
{
    [DataContract]
    public class WeekdayOfMonth
    {
        /// <summary>
        /// Starts at the enum's default value, which the editor's First default need not match.
        /// </summary>
        WeekOfMonth weekOfMonth;
        DayOfWeek weekday = System.DayOfWeek.Monday;

        /// <summary>
        /// Serialized names come from nameof, so renaming a property also renames its stored key.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(WeekOfMonth))]
        [JsonConfEditor(Label = "Week of month", DefaultValue = WeekOfMonth.First)]
        public WeekOfMonth WeekOfMonth 
        {
            get
            {
                return weekOfMonth;
            }
            set
            {
                weekOfMonth = value;
            } 
        }

        [DataMember(Order = 2, Name = nameof(Weekday))]
        [JsonConfEditor(Label = "Day of week", DefaultValue = System.DayOfWeek.Monday)]
        public DayOfWeek Weekday 
        {
            get
            {
                return weekday;
            }
            set
            {
                weekday = value;
            }
        }
    }
}
