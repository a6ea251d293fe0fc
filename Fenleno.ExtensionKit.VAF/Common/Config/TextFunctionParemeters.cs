/*
 * Holds a list of text parameters plus a separator string. It evaluates the parameters against one
 * object version, giving one TypedValue per parameter in list order.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class TextFunctionParemeters : FunctionParameters
    {
        /// <summary>
        /// Starts as a semicolon, matching the editor's DefaultValue. GetParameterValues does not
        /// read it and returns the values unjoined.
        /// </summary>
        private string _separator = ";";

        [DataMember(Name = "Parameters", Order = 1)]
        [JsonConfEditor(Label = "Parameters", ChildName = "Parameter")]
        public IEnumerable<TextFunctionParameter> Parameters { get; set; }

        [DataMember(Name = "Separator", Order = 2)]
        [JsonConfEditor(Label = "Separator", DefaultValue = ";")]
        public string Separator
        {
            get { return _separator; }
            set { _separator = value; }
        }
        public override IEnumerable<TypedValue> GetParameterValues(ObjVerEx obj)
        {
            // An unset list yields null. Otherwise the values are produced lazily, again on each
            // enumeration.
            if (Parameters == null)
                return null;

            return Parameters.Select(p => p.GetParameterValue(obj));
        }
    }
}
