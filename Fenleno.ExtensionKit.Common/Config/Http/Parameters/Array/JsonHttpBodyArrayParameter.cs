/*
 * JSON form of the array body parameter. It adds a JsonPath expression that points to the array in
 * the body, and it keeps the base placeholder, which is wrapped in double quotes.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;

namespace Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array
{
    [DataContract]
    public class JsonHttpBodyArrayParameter : HttpBodyArrayParameter<JsonHttpBodyVariable, JsonHttpBodySimpleParameter, JsonHttpBodyArrayParameter>
    {
        /// <summary>
        /// JsonPath expression that is to be used to extract JSON array.
        /// </summary>
        [DataMember(Order = 1, Name = "JsonPathExpression")]
        [JsonConfEditor(Label = "JsonPath expression", HelpText = "JsonPath expression pointing to json array.")]
        public string JsonPathExpression { get; set; }
    }
}
