/*
 * Describes one non-working day rule and answers whether a date matches it by delegating to the
 * sub-configuration that Occurrence selects. Each occurrence kind has its own member, and the
 * editor shows only the member for the selected kind; the other members are ignored during
 * matching even when set.
 */
using System;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.Calendar
{
    [DataContract]
    public class NonWorkingDay: IDate
    {
        /// <summary>
        /// Nullable so an unset value can be told apart; DateMatches throws when it is null.
        /// </summary>
        [DataMember(Order = 0, Name = "Occurrence")]
        [JsonConfEditor(Label = "Occurrence", IsRequired = true)]
        public NonWorkingDayType? Occurrence { get; set; }

        [DataMember(Order = 11, Name = "WeeklyDate")]
        [JsonConfEditor(Label = "Date", Hidden = true,
            ShowWhen = ".parent._children{.key == 'Occurrence' && .value == 'Weekly' }")]
        public WeeklyDate WeeklyDate { get; set; }

        [DataMember(Order = 12, Name = "MonthlyDate")]
        [JsonConfEditor(Label = "Date", Hidden = true,
            ShowWhen = ".parent._children{.key == 'Occurrence' && .value == 'Monthly' }")]
        public MonthlyDate MonthlyDate { get; set; }

        [DataMember(Order = 13, Name = "YearlyDate")]
        [JsonConfEditor(Label = "Date", Hidden = true,
            ShowWhen = ".parent._children{.key == 'Occurrence' && .value == 'Yearly' }")]
        public YearlyDate YearlyDate { get; set; }

        [DataMember(Order = 14, Name = "OneTimeDate")]
        [JsonConfEditor(Label = "Date", Hidden = true,
            ShowWhen = ".parent._children{.key == 'Occurrence' && .value == 'Once' }")]
        public Date OneTimeDate { get; set; }

        [DataMember(Order = 14, Name = "Holiday")]
        [JsonConfEditor(Label = "Date", Hidden = true,
            ShowWhen = ".parent._children{.key == 'Occurrence' && .value == 'Holiday' }")]
        public Holiday Holiday { get; set; }

        /// <summary>
        /// Precondition: the member for the selected occurrence must be set, since it is called
        /// without a null check; for example, Occurrence Monthly with MonthlyDate null ends in a
        /// NullReferenceException rather than false. Each case returns the delegated result
        /// directly.
        /// </summary>
        public bool DateMatches(MFilesAPI.Vault vault, DateTime date)
        {
            if (this.Occurrence.HasValue)
            {
                switch (this.Occurrence.Value)
                {
                    case NonWorkingDayType.Weekly:
                        return WeeklyDate.DateMatches(vault, date);

                    case NonWorkingDayType.Monthly:
                        return MonthlyDate.DateMatches(vault, date);

                    case NonWorkingDayType.Yearly:
                        return YearlyDate.DateMatches(vault, date);

                    case NonWorkingDayType.Once:
                        return OneTimeDate.DateMatches(vault, date);

                    case NonWorkingDayType.Holiday:
                        return Holiday.DateMatches(vault, date);

                    default:
                        break;
                }
            }

            // Reached when Occurrence is null or holds a value not handled above; both are treated
            // as configuration errors, not as non-matching dates.
            throw new Exception(string.Format("Invalid occurrence: {0}", this.Occurrence));
        }
    }
}
