/*
 * Configures an array in a JSON HTTP body by adding a JsonPath expression to the inherited lookups
 * expression and per-item values. It is serialized with order 1, so it sits between
 * LookupsExpression (0) and Values (10).
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.VAF.Config.Http.Variables;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array
{
    /// <summary>
    /// Keeps the inherited placeholder, so a parameter named Id yields "__{Id}__" with its quotes,
    /// which reads as a JSON string.
    /// </summary>
    [DataContract]
    public class JsonHttpBodyArrayParameter : HttpBodyArrayParameter<JsonHttpBodyVariable, JsonHttpBodySimpleParameter, JsonHttpBodyArrayParameter>
    {
        private string jsonPathExpressionValue;

        /// <summary>
        /// Returns or sets the value of the jsonPathExpression parameter.
        /// </summary>
        [DataMember(Order = 1, Name = "JsonPathExpression")]
        [JsonConfEditor(Label = "JsonPath expression", HelpText = "JsonPath expression pointing to json array.")]
        public string JsonPathExpression { get => jsonPathExpressionValue; set => jsonPathExpressionValue = value; }
    }
}
