/*
 * Parses log lines into events and condenses a set of them into summary figures for one period.
 * ModuleEvent splits a semicolon-separated line into a timestamp, a Serilog level and a module
 * name. ModuleEventsSummary takes a sequence of these events and derives the last execution, total
 * and error counts and a success percentage.
 */
using System;
using System.Linq;
using Serilog;
using Serilog.Events;

namespace Fenleno.ExtensionKit.VAF.Dashboard
{
    public class ModuleEvent
    {
        private string _timestamp;
        private LogEventLevel _level;
        private string _module;

        public string Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }
        
        public LogEventLevel Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public string Module
        {
            get { return _module; }
            set { _module = value; }
        }

        /// <summary>
        /// The switch fills fields from the highest part down by falling through. For
        /// "t;Warning;Sync;x", Module is "Sync", Level is Warning and Timestamp is "t", and later
        /// parts are ignored. A level that fails to parse, or a null line, leaves Level at its
        /// default of Verbose.
        /// </summary>
        public ModuleEvent(string log)
        {
            if (log == null)
            {
                return;
            }

            var logEvent = log.Split(';');
            switch (logEvent.Length)
            {
                default:
                    Module = logEvent[2];
                    goto case 2;
                case 2:
                    if (Enum.TryParse(logEvent[1], out LogEventLevel level))
                    {
                        Level = level;
                    }
                   goto case 1;
                case 1:
                    Timestamp = logEvent[0];
                    break;
                case 0:
                    break;
            }
        }

        /// <summary>
        /// Level is not checked here. A line with fewer than three parts has no module, so it
        /// always counts as invalid.
        /// </summary>
        public bool IsValid()
        {
            return !(string.IsNullOrWhiteSpace(Module)
                || string.IsNullOrWhiteSpace(Timestamp));

        }
    }

    public class ModuleEventsSummary
    {
        private int _daysPeriod;
        private string _lastExecution;
        private long _totalEvents;
        private long _totalErrors;
        private decimal _successRate;

        public int DaysPeriod
        {
            get { return _daysPeriod; }
            set { _daysPeriod = value; }
        }

        public string LastExecution
        {
            get { return _lastExecution; }
            set { _lastExecution = value; }
        }

        public long TotalEvents
        {
            get { return _totalEvents; }
            set { _totalEvents = value; }
        }

        public long TotalErrors
        {
            get { return _totalErrors; }
            set { _totalErrors = value; }
        }

        public decimal SuccessRate
        {
            get { return _successRate; }
            set { _successRate = value; }
        }

        /// <summary>
        /// The sequence is enumerated several times, so its order and content must stay stable.
        /// LastExecution is the timestamp of the final element. Warning, Error and Fatal count as
        /// errors. For 8 events with 2 errors, the rate is 6 / 8 * 100 = 75.00. A null or empty
        /// sequence gives zero counts and a rate of 100.
        /// </summary>
        public ModuleEventsSummary(System.Collections.Generic.IEnumerable<ModuleEvent> events, int period)
        {
            DaysPeriod = period;
            LastExecution = events?.LastOrDefault()?.Timestamp;
            TotalEvents = events?.Count() ?? 0;
            TotalErrors = events?.Where(l => l.Level > LogEventLevel.Information)?.Count() ?? 0;
            SuccessRate = TotalEvents == 0
                ? 100
                : Math.Round((decimal)(TotalEvents - TotalErrors) / TotalEvents * 100, 2);
        }

        /// <summary>
        /// Only the period is set. Counts stay zero, SuccessRate stays 0 rather than 100, and
        /// LastExecution stays null.
        /// </summary>
        public ModuleEventsSummary(int daysPeriod)
        {
            DaysPeriod = daysPeriod;
        }

    }
}
