/*
 * Configuration listing text function parameters plus a separator that defaults to ";".
 * GetParameterValues turns each configured parameter into one TypedValue for a given object,
 * keeping list order. Separator is not read by any method here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Kit;
using Fenleno.VAF.Helpers.Extensions.MFilesObject;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    [DataContract]
    public class TextFunctionParemeters : FunctionParameters
    {
        /// <summary>
        /// Parameters for function used in calculation.
        /// </summary>
        [DataMember(Order = 1, Name = "Parameters")]
        [JsonConfEditor(
         Label = "Parameters",
         ChildName = "Parameter",
         HelpText = "Property or constant parameters to use in function.")]
        public IEnumerable<TextFunctionParameter> Parameters { get; set; }

        /// <summary>
        /// Separator used when multiple parameters produce multiple values and the
        /// same need to be stored as single string.
        /// </summary>
        [DataMember(Order = 2, Name = "Separator")]
        [JsonConfEditor(
        Label = "Separator",
        DefaultValue = ";",
        HelpText = "When operating on multiple parameters, specified separator is used to concatenate results.")]
        public string Separator { get; set; } = ";";
        
        public override IEnumerable<TypedValue> GetParameterValues(ObjVerEx obj)
        {
            // Reading the property once means the null check and the Select use the same
            // reference.
            var parameters = Parameters;
            // With no parameters configured the result is null rather than an empty sequence, so
            // callers must check for null.
            if (parameters == null)
                return null;
            // Select is lazy: each GetParameterValue call, and any exception it throws, happens
            // only when the caller enumerates, and again on every enumeration. Two parameters
            // yield two values in the same order.
            return parameters.Select(p => p.GetParameterValue(obj));
        }
    }
}
