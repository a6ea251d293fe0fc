/*
 * Holds a set of search conditions as a serializable configuration member. The conditions object
 * is created up front, so a new Filter does not start with null SearchConditions.
 */
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class Filter
    {
        private SearchConditionsJA _searchConditions = new SearchConditionsJA();

        [DataMember]
        public SearchConditionsJA SearchConditions
        {
            get { return _searchConditions; }
            set { _searchConditions = value; }
        }
    }
}
