/*
 * Base configuration type for a named rule group that can be switched off, with helpers that give
 * each group a display name and fall back to a numbered label when no name is set.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class Group
    {
        [DataMember(Order = 0, Name = "Name")]
        [TextEditor(IsRequired = false, HelpText = "Group name.")]
        public virtual string Name { get; set; }

        [DataMember(Order = 1, Name = "Enabled")]
        [JsonConfEditor(DefaultValue = true, HelpText = "Specifies whether the rules in group are in use.")]
        public bool Enabled { get; set; } = true;

        public string GetRuleGroupName(int idx)
        {
            return GetRuleGroupName(Name, idx);
        }

        public static string GetRuleGroupName(string name, int idx)
        {
            // Whitespace-only names count as missing, e.g. name "  " with idx 2 gives "Group [2]".
            return !string.IsNullOrWhiteSpace(name) ? name : $"Group [{idx}]";
        }

        public static IEnumerable<string> GetRuleGroupNames<G>(IEnumerable<G> groups)
            where G : Group
        {
            int i = 0;
            foreach (var group in groups ?? new List<G>())
            {
                // The counter is increased before yielding, so labels are 1-based: the first
                // unnamed group is "Group [1]", and null groups still use up a number.
                ++i;

                yield return GetRuleGroupName(group?.Name, i);
            }

            yield break;
        }
    }
}
