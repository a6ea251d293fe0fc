/*
 * Collects the values of one lookup parameter for an object. The value from the current version
 * comes first. When an earlier version exists, the value from the immediately preceding version
 * follows it, so callers can compare old and new values. If no parameter is configured, the result
 * is an empty sequence.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    [DataContract]
    public class LookupFunctionParameters : FunctionParameters
    {
        [DataMember(Order = 1, Name = "Parameters")]
        [JsonConfEditor(Label = "Parameters", ChildName = "Parameter", HelpText = "Property parameter to use in function.")]
        public LookupFunctionParameter Parameters { get; set; }

        public override IEnumerable<TypedValue> GetParameterValues(MFiles.VAF.Common.ObjVerEx obj)
        {
            if (Parameters == null)
            {
                return Enumerable.Empty<TypedValue>();
            }

            var parameters = new List<TypedValue>();
            parameters.Add(Parameters.GetParameterValue(obj));

            // Version 1 has no predecessor, so only one value is returned. For example, version 5
            // yields the values from versions 5 and 4, in that order.
            if (obj.ObjVer.Version > 1)
            {
                var prevOv = new ObjVer();
                prevOv.SetIDs(obj.ObjVer.Type, obj.ObjVer.ID, obj.ObjVer.Version - 1);
                var prevObj = new MFiles.VAF.Common.ObjVerEx(obj.Vault, prevOv);
                parameters.Add(Parameters.GetParameterValue(prevObj));
            }

            return parameters;
        }
    }
}
