/*
 * Defines a serializable configuration entry that pairs a required alias with a required
 * collection of non-working days. The DataMember orders put Alias first in serialized output, and
 * the JsonConfEditor labels set how each field appears in the configuration editor.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Calendar;

namespace Fenleno.ExtensionKit.Common.Config.Environments
{
    [DataContract]
    public class CalendarEnvironment
    {
        private string _alias;
        [DataMember(Order = 0, Name = "Alias")]
        [JsonConfEditor(Label = "Alias", IsRequired = true)]
        public string Alias
        {
            get => _alias;
            set => _alias = value;
        }

        /// <summary>
        /// Holds the whole collection as given, with no copy or check for null or empty.
        /// </summary>
        private IEnumerable<NonWorkingDay> _nonWorkingDays;
        [DataMember(Order = 1, Name = "NonWorkingDays")]
        [JsonConfEditor(Label = "Non-working days", HelpText = "Non-working days used in environment",
            IsRequired = true, ChildName = "Non-working day")]
        public IEnumerable<NonWorkingDay> NonWorkingDays
        {
            get => _nonWorkingDays;
            set => _nonWorkingDays = value;
        }
    }
}
