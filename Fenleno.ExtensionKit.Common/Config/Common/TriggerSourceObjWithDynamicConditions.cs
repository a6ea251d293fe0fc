/*
 * Extends a trigger source configuration with a list of additional property conditions that narrow
 * both matching and searching. When an object version is checked, it must pass the base check and
 * every non-null condition. For searches, the base search builders are built first, and then each
 * condition adds its own filter to every builder, using the context object or only the vault.
 * FindFirst returns the first hit across builders, while Find merges the hits of all builders.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Core;
using Fenleno.ExtensionKit.ConfigurationMapper;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public class TriggerSourceObjWithDynamicConditions : TriggerSourceObj
    {
        /// <summary>
        /// Starts as an empty list, so a configuration without this section behaves like the base
        /// trigger.
        /// </summary>
        IEnumerable<PropertyCondition> propertyConditions = new List<PropertyCondition>();

        /// <summary>
        /// Serialized under the name "AdditionalConditions" instead of the property name.
        /// </summary>
        [DataMember(Order = 104, Name = "AdditionalConditions")]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = null, ChildName = "Dynamic condition", Label = "Dynamic conditions", HelpText = "Additional property conditions.")]
        public IEnumerable<PropertyCondition> PropertyConditions
        {
            get { return propertyConditions; }
            set { propertyConditions = value; }
        }

        #region Evaluation

        protected override bool IsVersionExactMatch(ObjVerEx source)
        {
            // The base check runs first, so the conditions only narrow what the base already
            // accepts.
            if (!base.IsVersionExactMatch(source))
                return false;

            // A null list is treated as empty, so only the base check decides. Null entries are
            // skipped, and any failing condition rejects the version.
            foreach (var condition in PropertyConditions ?? new List<PropertyCondition>())
            {
                if (condition != null && !condition.Matches(source))
                {
                    return false;
                }
            }
            return true;
        }


        #endregion

        #region Find

        /// <summary>
        /// Finds first occurrence of reference matching this configuration
        /// </summary>
        /// <param name="obj">Context object</param>
        /// <returns>ObjVerEx of referenced object, otherwise null</returns>
        public ObjVerEx FindFirst(ObjVerEx obj, int searchTimeoutInSeconds)
        {
            // Builders run in order and stop at the first hit. For example, if the second of three
            // builders finds an object, the third never runs.
            foreach (var searchQuery in GetSearchConditions(obj) ?? new List<MFSearchBuilder>())
            {
                ObjVerEx objectInQuestion = searchQuery != null
                        ? searchQuery.ExecuteSearchOne(this.LookIn, searchTimeoutInSeconds)
                        : null;

                if (objectInQuestion != null)
                {
                    return objectInQuestion;
                }
            }

            return null;
        }

        public HashSet<ObjVerEx> Find(ObjVerEx obj, int searchTimeoutInSeconds)
        {
            // The set merges hits from all builders, so an object found by several searches
            // appears once, by ObjVerEx equality.
            var undeliveredNotifications = new HashSet<ObjVerEx>();
            foreach (var searchQuery in GetSearchConditions(obj) ?? new List<MFSearchBuilder>())
            {
                List<ObjVerEx> objectInQuestion = searchQuery != null
                        ? searchQuery.ExecuteSearch(this.LookIn, searchTimeoutInSeconds)
                        : null;

                objectInQuestion = objectInQuestion ?? new List<ObjVerEx>();
                foreach (var o in objectInQuestion)
                {
                    undeliveredNotifications.Add(o);
                }

            }
            return undeliveredNotifications;
        }

        #endregion

        #region GetSearchConditions


        protected IEnumerable<MFSearchBuilder> GetSearchConditions(ObjVerEx obj)
        {
            // This calls the base vault overload directly rather than the override below, so each
            // condition is added once, with the context object, and not a second time as
            // vault-only.
            var conditions = base.GetSearchConditions(obj.Vault);
            if (PropertyConditions == null || PropertyConditions.Any() == false)
            {
                return conditions;
            }

            // Builders are changed in place, and the same sequence is returned.
            foreach (var searchBuilder in conditions ?? new List<MFSearchBuilder>())
            {
                foreach (var condition in PropertyConditions)
                {
                    if (condition == null)
                        continue;
                    condition.AddToSearchBuilder(searchBuilder, obj);
                }
            }
            return conditions;
        }
        protected override IEnumerable<MFSearchBuilder> GetSearchConditions(MFilesAPI.Vault vault)
        {
            // Used when no context object exists, so conditions get only the vault.
            var conditions = base.GetSearchConditions(vault);
            if (PropertyConditions == null || PropertyConditions.Any() == false)
            {
                return conditions;
            }

            foreach (var searchBuilder in conditions ?? new List<MFSearchBuilder>())
            {
                foreach (var condition in PropertyConditions)
                {
                    if (condition == null)
                        continue;
                    condition.AddToSearchBuilder(searchBuilder, vault);
                }
            }
            return conditions;
        }

        #endregion
    }
}
