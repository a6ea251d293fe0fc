/*
 * Adds regular-expression settings to the text parameter set, so a regex function gets the same
 * inputs and separator as the text functions plus a pattern, a match group and a start index.
 * TypedValueFunctionSetter passes all four values to the Extract function.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.TypedValues;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    [DataContract]
    public class RegexFunctionParemeters : TextFunctionParemeters
    {
        /// <summary>
        /// Data member orders 3 to 5 continue after the inherited Parameters (1) and Separator (2).
        /// </summary>
        [DataMember(Order = 3, Name = "Regex")]
        [JsonConfEditor(Label = "Regex expression",
                             DefaultValue = ".*",
                             HelpText = "Regex expression to match.")]
        public string Regex
        {
            get
            {
                return regex;
            }
            set
            {
                regex = value;
            }
        }

        /// <summary>
        /// Matches the editor default, so an object built in code also starts with the
        /// match-anything pattern.
        /// </summary>
        private string regex = ".*";

        [DataMember(Order = 4, Name = "MatchGroup")]
        [JsonConfIntegerEditor(Label = "Match group",
                             DefaultValue = 0,
                             Min = 0,
                             HelpText = "Function will use the specified matched group (zero based).")]
        public int MatchGroup
        {
            get
            {
                return matchGroup;
            }
            set
            {
                matchGroup = value;
            }
        }

        /// <summary>
        /// Stays 0 unless configured, which equals the editor's default and its minimum.
        /// </summary>
        private int matchGroup;

        [DataMember(Order = 5, Name = "Start")]
        [JsonConfIntegerEditor(Label = "Start",
                            DefaultValue = 0,
                            Min = 0,
                            HelpText = "Function will start matching regex in parameter values at specified zero based index.")]
        public int Start
        {
            get
            {
                return start;
            }
            set
            {
                start = value;
            }
        }

        /// <summary>
        /// Like MatchGroup, defaults to 0, the editor's default and lowest allowed value.
        /// </summary>
        private int start;

    }

}
