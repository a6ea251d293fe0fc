using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Operators;
using Fenleno.ExtensionKit.Common.Config.Extensions;
using Fenleno.ExtensionKit.Common.Config.Xml;

namespace Fenleno.ExtensionKit.Common.Config.Common.Search
{
    /// <summary>
    /// Duplicate search whose filter conditions are taken from values in an XML file.
    /// </summary>
    [DataContract]
    public class XmlDuplicateSearch : Search
    {
        /// <summary>
        /// May be null when not configured, since no default list is assigned.
        /// </summary>
        [DataMember(Order = 2, Name = "FilterConditions")]
        [JsonConfEditor(Label = "Search conditions from Xml file", IsRequired = false, ChildName = "Filter condition", HelpText = "Duplicate search conditions from Xml file.")]
        public IEnumerable<StatusFieldProperty> FilterConditions { get; set; }

        /// <summary>
        /// The first object found by this search (run on the vault) whose properties equal the given
        /// property values: all of them, or any one when the conjunction is "or".
        /// </summary>
        public ObjVerEx FindFirst(Vault vault, List<PropertyValue> conditions, string conjunction, int? indentationLevel, VaultSearchSort sort, int searchTimeout, LookIn lookIn)
            => FirstMatch(Find(vault, sort, searchTimeout), conditions, conjunction);

        /// <summary>
        /// As above, with the search run for the host object (its placeholders and exclusion).
        /// </summary>
        public ObjVerEx FindFirst(ObjVerEx host, List<PropertyValue> conditions, string conjunction, int? indentationLevel, VaultSearchSort sort, int searchTimeout, bool excludeSource, LookIn lookIn)
            => FirstMatch(Find(host, sort, searchTimeout, excludeSource), conditions, conjunction);

        private static ObjVerEx FirstMatch(IEnumerable<ObjVerEx> found, List<PropertyValue> conditions, string conjunction)
        {
            var conds = conditions?.Where(c => c != null).ToList() ?? new List<PropertyValue>();
            var equal = MFConditionTypeExt.MFConditionTypeEqual.GetOperator();
            bool matches(ObjVerEx o, PropertyValue c) => equal.Compare(o.Properties?.SearchForPropertyEx(c.PropertyDef, true)?.Value, c.Value);
            var any = string.Equals(conjunction?.Trim(), "or", System.StringComparison.OrdinalIgnoreCase);
            return (found ?? Enumerable.Empty<ObjVerEx>()).FirstOrDefault(o => o != null &&
                (conds.Count == 0 || (any ? conds.Any(c => matches(o, c)) : conds.All(c => matches(o, c)))));
        }
    }
}
