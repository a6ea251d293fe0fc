/*
 * Two plain data holders: a limit described by a type, an optional numeric value and a period, and
 * a counter that holds a count with the UTC start of its current period.
 */
using System;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.ConfigurationMapper.Attributes;

namespace Fenleno.ExtensionKit.Common
{
    public class FoundryLimitConfig
    {
        public string LimitType
        {
            get; set;
        }

        /// <summary>
        /// Nullable, so a missing value can be told apart from zero.
        /// </summary>
        public int? LimitValue
        {
            get; set;
        }

        public string LimitPeriod
        {
            get; set;
        }
    }

    public class FoundryLimitCounter
    {
        public int Count
        {
            get; set;
        }

        public DateTime PeriodStartUtc
        {
            get; set;
        }
    }
}
