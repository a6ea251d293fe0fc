/*
 * Configuration models for labelled HTTP body variables in JSON, raw and XML forms, all built on
 * one generic base. Each variable holds either a single parameter or an array parameter, chosen by
 * Cardinality, and the editor shows only the matching member. The raw form marks its Cardinality
 * and ArrayValue overrides as IgnoreDataMember.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
namespace Fenleno.ExtensionKit.Common.Config.Http.Variables
{
    /// <summary>
    /// Uses self-referencing type parameters. T is the concrete variable, S its simple parameter,
    /// and A an array parameter built over the same T, S and A, which ties each form's variables
    /// and array parameters to one body format.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Label" )]
    public abstract class HttpBodyVariable<T,S,A> 
        where T : HttpBodyVariable<T,S,A> 
        where S : HttpBodySimpleParameter
        where A : HttpBodyArrayParameter<T,S,A>
    {
        [DataMember(Order = 0)]
        [JsonConfEditor(Label = "Label",
            HelpText = "User friendly label."
        )]
        public string Label { get; set; }

        /// <summary>
        /// Virtual so RawHttpBodyVariable can override it with IgnoreDataMember and a fixed Single
        /// initializer.
        /// </summary>
        [DataMember(Order = 1)]
        [JsonConfEditor( DefaultValue = VariableCardinality.Single)]
        public virtual VariableCardinality Cardinality { get; set; } = VariableCardinality.Single;

        [DataMember(Order = 2)]
        [JsonConfEditor(
            Label = "Value",
            HelpText = "Value.",
            Hidden = false,
            HideWhen = ".parent { ._children{ .key == 'Cardinality' && .value == 'Array' } }"
        )]
        public S SingleValue { get; set; }

        /// <summary>
        /// Shares Order 2 with SingleValue. Setting Cardinality to Array shows this member and
        /// hides SingleValue.
        /// </summary>
        [DataMember(Order = 2)]
        [JsonConfEditor(
            Label = "Array",
            HelpText = "Array.",
            Hidden = true,
            ShowWhen = ".parent { ._children{ .key == 'Cardinality' && .value == 'Array' } }"
        )]
        public virtual A ArrayValue { get; set; }
    }

    [DataContract]
    public class JsonHttpBodyVariable : HttpBodyVariable<JsonHttpBodyVariable, JsonHttpBodySimpleParameter, JsonHttpBodyArrayParameter>
    {
    }

    [DataContract]
    public class RawHttpBodyVariable : HttpBodyVariable<RawHttpBodyVariable, RawHttpBodySimpleParameter, RawHttpBodyArrayParameter>
    {
        [IgnoreDataMember]
        public override VariableCardinality Cardinality { get; set; } = VariableCardinality.Single;

        /// <summary>
        /// Starts as null and is excluded from the data contract, leaving SingleValue as the value
        /// a raw variable holds.
        /// </summary>
        [IgnoreDataMember]
        public override RawHttpBodyArrayParameter ArrayValue { get; set; } = null;
    }

    [DataContract]
    public class XmlHttpBodyVariable : HttpBodyVariable<XmlHttpBodyVariable, XmlHttpBodySimpleParameter, XmlHttpBodyArrayParameter>
    {

    }
}
