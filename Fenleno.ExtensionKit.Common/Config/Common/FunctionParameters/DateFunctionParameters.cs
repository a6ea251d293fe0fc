/*
 * Configures a date function with a date operand, an amount to add, and optional non-working-day
 * rules. GetParameterValues gives exactly two values, the date first and the amount second, both
 * read from the same object. Non-working days come from one of two places. They can come from
 * CalendarEnvironment, which is not serialized and so is set in code rather than read from the
 * configuration. They can also come from the NonWorkingDays list written into the configuration
 * itself.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Common.Calendar;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    [DataContract(Name = "DateFunctionParameters")]
    public class DateFunctionParameters : FunctionParameters
    {
        [DataMember(Order = 1, Name = nameof(Date))]
        [JsonConfEditor(Label = "Date")]
        public DateParameter Date { get; set; } = new DateParameter();

        [DataMember(Order = 2, Name = nameof(ValueToAdd))]
        [JsonConfEditor(Label = "Value to add")]
        public AdditionValueParameter ValueToAdd { get; set; } = new AdditionValueParameter();

        [DataMember(Order = 3, Name = nameof(ExcludeNonWorking))]
        [JsonConfEditor(Label = "Exclude non working days", DefaultValue = false)]
        public bool ExcludeNonWorking { get; set; } = false;

        /// <summary>
        /// The serialized name "NonWorkingDaysRuleSource" is the key that the ShowWhen expressions
        /// on CalendarAlias and NonWorkingDays test. Renaming it would stop those editors from
        /// showing.
        /// </summary>
        [DataMember(Order = 4, Name = "NonWorkingDaysRuleSource")]
        [JsonConfEditor(Label = "Non working days configuration", Hidden = true, ShowWhen = ".parent._children{ .key == 'ExcludeNonWorking' && .value == true }")]
        public SettingSource SettingSource { get; set; }

        [DataMember(Order = 5, Name = nameof(CalendarAlias))]
        [JsonConfEditor(Label = "Calendar environment alias", Hidden = true, ShowWhen = ".parent{._children{ .key == 'ExcludeNonWorking' && .value == true } && ._children{ .key == 'NonWorkingDaysRuleSource' && .value == 'FromEnvironment' }}")]
        public string CalendarAlias { get; set; }

        [DataMember(Order = 6, Name = nameof(NonWorkingDays))]
        [JsonConfEditor(Label = "Non working days", Hidden = true, ShowWhen = ".parent{._children{ .key == 'ExcludeNonWorking' && .value == true } && ._children{ .key == 'NonWorkingDaysRuleSource' && .value == 'FromRule' }}")]
        public IEnumerable<NonWorkingDay> NonWorkingDays { get; set; } = null;

        /// <summary>
        /// This is excluded from serialization, so it stays null unless code assigns it. While it
        /// is null, the FromEnvironment case returns no days.
        /// </summary>
        [IgnoreDataMember]
        public CalendarEnvironment CalendarEnvironment { get; set; }

        public override IEnumerable<TypedValue> GetParameterValues(ObjVerEx obj)
        {
            // Position matters here. TypedValueFunctionSetter.Calculate takes the input data type
            // from the first value, so the Date operand sets that type.
            return new TypedValue[] { Date.GetParameterValue(obj), ValueToAdd.GetParameterValue(obj) };
        }

        public IEnumerable<NonWorkingDay> GetNonWorkingDays()
        {
            switch (this.SettingSource)
            {
                case SettingSource.FromEnvironment:
                    var calendarEnv = this.CalendarEnvironment;

                    // Without an assigned environment the method returns null instead of throwing.
                    if (calendarEnv == null)
                        return null;

                    // The environment's list goes through the same helper as the list that comes
                    // from the rule.
                    return NonWorkingDayHelper.GetNonWorkingDays(calendarEnv.NonWorkingDays);

                case SettingSource.FromRule:

                    return NonWorkingDayHelper.GetNonWorkingDays(this.NonWorkingDays);

                default:
                    // Any SettingSource other than FromEnvironment or FromRule throws here.
                    throw new Exception($"Invalid rule source type: {this.SettingSource}.");
            }
        }
    }
}
