/*
 * Adds a ValueFrom setting to the numeric function parameter, which picks the object the value is
 * read from, and returns that one value as a sequence.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    /// <summary>A numeric function parameter read from the source object or from the vault search result.</summary>
    [DataContract]
    public class NumericFunctionParameterExt : NumericFunctionParameter
    {
        /// <summary>
        /// Source is 0 in the enum, so a configuration saved without this member also reads as
        /// Source.
        /// </summary>
        [DataMember(Order = 10, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFrom.Source, HelpText = "Object the parameter value is read from: the source object or the vault search result.")]
        public ValueFrom ValueFrom { get; set; }

        /// <summary>
        /// The result always holds exactly one value, read from whichever object
        /// ValueFrom.GetObject returns for the two candidates.
        /// </summary>
        public IEnumerable<TypedValue> GetParameterValues(ObjVerEx source, ObjVerEx searchResult)
            => new[] { GetParameterValue(ValueFrom.GetObject(source, searchResult)) };
    }
}
