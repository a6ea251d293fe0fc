/*
 * Configures how search results are ordered: by the value of one property, ascending or
 * descending. SortSearchResults resolves the property definition from the vault and sorts the
 * results in memory.
 */
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Search
{
    [DataContract]
    public class VaultSearchSort
    {
        private MFIdentifier _propDef;
        private SortType _sort;

        [DataMember(Order = 3, Name = "SortBy", IsRequired = false)]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false, Label = "Sort by", DefaultValue = null)]
        public MFIdentifier SortByProperty
        {
            get { return _propDef; }
            set { _propDef = value; }
        }

        [DataMember(Order = 4, IsRequired = false, Name = "SortDirection")]
        [JsonConfEditor(Label = "Sort direction", DefaultValue = SortType.Ascending)]
        public SortType Sort
        {
            get { return _sort; }
            set { _sort = value; }
        }

        /// <summary>
        /// Without SortByProperty, or with a Sort value that is neither Ascending nor Descending,
        /// the results are returned in their original order. Ordering is done in memory and
        /// materialized into a list.
        /// </summary>
        public IEnumerable<ObjVerEx> SortSearchResults(IEnumerable<ObjVerEx> results, Vault vault)
        {
            if (SortByProperty == null)
                return results;
            // The property definition is fetched once per call and supplies both the ID and the
            // data type for every result's sort key. A vault is required whenever SortByProperty
            // is set.
            PropertyDef pd = vault.PropertyDefOperations.GetPropertyDef(SortByProperty.ID);

            if (Sort == SortType.Ascending)
                results = results.OrderBy(r => r.GetProperty(pd.ID).GetPropertyValue(pd.DataType)).ToList();
            else if (Sort == SortType.Descending)
                results = results.OrderByDescending(r => r.GetProperty(pd.ID).GetPropertyValue(pd.DataType)).ToList();

            return results;
        }
    }
}
