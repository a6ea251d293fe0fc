/*
 * Holds a list of text inputs plus the separator the text functions receive, and resolves those
 * inputs against an object in configured order. RegexFunctionParemeters extends this class, so
 * regex functions share the same inputs and separator.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Common.TypedValueFunctionSetters
{
    [DataContract]
    public class TextFunctionParemeters : FunctionParameters
    {

        [DataMember(Order = 1, Name = "Parameters")]
        [JsonConfEditor(
            Label = "Parameters",
            ChildName = "Parameter",
            HelpText = "Property or constant parameters to use in function.")]
        public IEnumerable<TextFunctionParameter> Parameters
        {
            get
            {
                return parameters;
            }
            set
            {
                parameters = value;
            }
        }

        private IEnumerable<TextFunctionParameter> parameters;

        [DataMember(Order = 2, Name = "Separator")]
        [JsonConfEditor(Label = "Separator",
                             DefaultValue = ";",
                             HelpText = "When operating on multiple parameters, specified separator is used to concatenate results.")]
        public string Separator
        {
            get
            {
                return separator;
            }
            set
            {
                separator = value;
            }
        }

        /// <summary>
        /// Matches the editor default of a semicolon.
        /// </summary>
        private string separator = ";";

        public override IEnumerable<TypedValue> GetParameterValues(ObjVerEx obj)
        {

            var parameters = this.Parameters;

            // Yields null when no list is set, which Calculate treats as having no parameters.
            // Otherwise each TextFunctionParameter is resolved lazily, once per enumeration.
            return parameters?.Select(p => p.GetParameterValue(obj));

        }
    }
}
