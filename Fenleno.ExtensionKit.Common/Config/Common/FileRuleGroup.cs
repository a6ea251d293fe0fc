/*
 * Generic group of file-based rules that adds a Rules list to the Group base type.
 */
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    public class FileRuleGroup<R> : Group where R: FileBasedRule
    {   
        /// <summary>
        /// A newly constructed group starts with an empty list; the setter accepts any value,
        /// including null.
        /// </summary>
        private List<R> rules = new List<R>();

        /// <summary>
        /// Order = 2 places Rules after the members that Group serializes, assuming Group uses
        /// lower orders.
        /// </summary>
        [DataMember(Order = 2, Name = "Rules")]
        [JsonConfEditor(IsRequired = false, ChildName = "Rule", Label = "Rules")]
        public virtual List<R> Rules 
        { 
            get => rules; 
            set => rules = value; 
        }
    }
}
