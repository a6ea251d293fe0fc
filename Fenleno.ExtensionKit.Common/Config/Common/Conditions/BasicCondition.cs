using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Fenleno.VAF.Kit;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    /// <summary>
    /// Condition evaluated by search conditions against either the trigger source object or a vault
    /// search result.
    /// </summary>
    [DataContract]
    public class BasicCondition : Filter, ICondition
    {

        /// <summary>
        /// Gets or sets values origin.
        /// </summary>
        [DataMember(Order = 1, Name = "ConditionFor")]
        [JsonConfEditor(
        Label = "Condition for",
            IsRequired = false,
            DefaultValue = ValueFrom.Source,
            HelpText = "Whether to check this condition against trigger source object, or against vault search.")]
        public ValueFrom ConditionFor { get; set; }

        #region Overrides
        /// <summary>Search conditions for use when searching for the check condition (i.e. whether source object matches the search conditions).</summary>
        /// <remarks>
        /// For example, if you're on a configuration page for a workflow where the workflow source object
        /// type is "Document" and this value is set to Name_Or_Title "Is_X" "Test", the source document
        /// will need to be a document with name (or title) "Test".
        /// 
        /// Empty condition set applies to all objects.
        /// </remarks>
        [DataMember(Order = 2, Name = "SearchConditions")]
        [JsonConfEditor(
                    Label = "Search conditions",
                    HelpText = "Search conditions to check for.")]
        public override SearchConditionsJA SearchConditions { get; set; } = new SearchConditionsJA();

        #endregion Overrides

        #region ICondition


        /// <summary>
        /// ConditionFor picks which of the two objects the condition is tested against.
        /// </summary>
        public ObjVerEx GetConditionSource(ObjVerEx source, ObjVerEx vaultSearchResult)
        {
            return ConditionFor.GetObject(source, vaultSearchResult);
        }
        /// <summary>
        /// Valid whenever SearchConditions is set; an empty set is valid and applies to all
        /// objects.
        /// </summary>
        public bool IsValid()
        {
            return SearchConditions != null;
        }
        #endregion ICondition
    }
}
