/*
 * Holds the list of numeric function inputs; each configured parameter is resolved against the
 * object, and the results come back in configured order.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    [DataContract]
    public class NumericFunctionParameters : FunctionParameters
    {

        [DataMember(Order = 1, Name = "Parameters")]
        [JsonConfEditor(
            Label = "Parameters",
            ChildName = "Parameter")]
        public IEnumerable<NumericFunctionParameter> Parameters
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

        private IEnumerable<NumericFunctionParameter> parameters;

        public override IEnumerable<TypedValue> GetParameterValues(ObjVerEx obj)
        {

            // Returns null rather than an empty sequence when no list is set. The Select is lazy,
            // so values are read only when the caller enumerates them.
            return this.Parameters?.Select(p => p.GetParameterValue(obj));

        }
    }

}
