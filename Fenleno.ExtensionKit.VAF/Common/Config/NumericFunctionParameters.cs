/*
 * Evaluates a configurable list of numeric parameters against one object version, giving one
 * TypedValue per parameter in list order.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class NumericFunctionParameters : FunctionParameters
    {
        [DataMember(Name = "Parameters", Order = 1)]
        [JsonConfEditor(Label = "Parameters", ChildName = "Parameter")]
        public IEnumerable<NumericFunctionParameter> Parameters { get; set; }

        public override IEnumerable<TypedValue> GetParameterValues(ObjVerEx obj)
        {
            // An unset list yields null, not an empty sequence, so callers must check for it.
            if (Parameters == null)
                return null;

            // Select is lazy: every enumeration re-reads the properties and re-parses the
            // constants.
            return Parameters.Select(p => p.GetParameterValue(obj));
        }
    }
}
