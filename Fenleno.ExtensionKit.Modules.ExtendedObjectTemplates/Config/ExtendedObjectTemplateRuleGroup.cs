/*
 * A named rule group from the configuration editor whose only added member is an ordered list of
 * template rules, one "Rule" child per entry.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config
{
    public class ExtendedObjectTemplateRuleGroup : Group
    {
        /// <summary>
        /// Starts as an empty list, so a group built in code never has null Rules.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(Rules))]
        [JsonConfEditor(IsRequired = false, ChildName = "Rule", Label = "Rules" )]
        public IEnumerable<ExtendedObjectTemplatesRule> Rules { get; set; } = new List<ExtendedObjectTemplatesRule>();
    }
}
