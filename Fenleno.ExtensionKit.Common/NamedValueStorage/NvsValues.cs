/*
 * Data classes with public getters and setters for values kept in named value storage. The two
 * classes that derive from NvsValue pass their timestamp to its constructor, which is what lets
 * RemoveExpiredValuesFromNVS age them out. The other classes carry no timestamp.
 */
using System;
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Common.NamedValueStorage
{
    public class OAuthTokens
    {
        public string AccessToken { get; set; }

        public DateTime? Expiration { get; set; }

        public string RefreshToken { get; set; }
    }

    public class EventHandlerNvsValue : NvsValue
    {
        public string RuleName { get; set; }

        public TriggerMatchType MatchType { get; set; }

        /// <summary>
        /// Json.NET uses a public parameterless constructor when one exists, so deserialized
        /// instances get their properties only from the JSON.
        /// </summary>
        public EventHandlerNvsValue()
        {
        }
        public EventHandlerNvsValue(string ruleName, TriggerMatchType matchType, DateTime? timestamp)
            : base(timestamp)
        {
            RuleName = ruleName;
            MatchType = matchType;
        }
    }

    public class TransactionRollbackNvsValue : NvsValue
    {
        public List<RuleRollback> Rules { get; set; }

        /// <summary>
        /// Deserialized instances come through this constructor, so Rules is null unless the JSON
        /// contains it.
        /// </summary>
        public TransactionRollbackNvsValue()
        {
        }

        public TransactionRollbackNvsValue(DateTime? timestamp)
            : base(timestamp)
        {
            Rules = new List<RuleRollback>();
        }

        public TransactionRollbackNvsValue(string moduleName, string ruleName, string data, DateTime? timestamp)
            : this(timestamp)
        {
            // Rules is never null here because the chained constructor has already created it.
            Rules?.Add(new RuleRollback(moduleName, ruleName, data));
        }

        public TransactionRollbackNvsValue(IEnumerable<RuleRollback> rules, DateTime? timestamp)
            : this(timestamp)
        {
            // A null rules argument is treated as an empty sequence, which leaves Rules empty
            // instead of throwing.
            Rules?.AddRange(rules ?? new List<RuleRollback>());
        }
    }

    public class RuleRollback
    {
        public string ModuleName { get; set; }
        public string RuleName { get; set; }
        public string Data { get; set; }

        public RuleRollback()
        {
        }
        public RuleRollback(string moduleName, string ruleName, string data)
        {
            ModuleName = moduleName;
            RuleName = ruleName;
            Data = data;
        }
    }

    public class AutoNumberPropertyValues
    {
        /// <summary>
        /// Initialized so that a new instance starts with an empty dictionary rather than null.
        /// </summary>
        public Dictionary<string, string> Filters { get; set; } = new Dictionary<string, string>();
    }

    public class EmailNotificationNvs
    {
        public string ObjVerID { get; set; }

        public int TotalNotifications { get; set; }

        public int ProcessedNotifications { get; set; }

        public bool SaveDeliveryNotification { get; set; }
    }
}
