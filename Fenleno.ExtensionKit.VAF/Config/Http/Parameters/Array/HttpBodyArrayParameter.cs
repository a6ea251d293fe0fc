using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.VAF.Config.Http.Variables;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Parameters.Array
{
    /// <summary>
    /// Parameter that generates array item placeholders for http body.
    /// The placeholders have following format:
    /// __{HttpBodySimpleParameter.Name}__
    /// The format is suitable for simple string replace when the body is constructed.
    /// </summary>
    [DataContract]
    [JsonConfEditor]
    public class HttpBodyArrayParameter<T, S, A> where T: HttpBodyVariable<T, S, A> where S: HttpBodySimpleParameter where A: HttpBodyArrayParameter<T, S, A>
    {
        private string lookupsExpressionValue;

		/// <summary>
		/// Returns or sets the value of the lookupsExpression parameter.
		/// </summary>
		[DataMember(Order = 0, Name = "LookupsExpression")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Lookups expression", HelpText = "M-Files expression pointing to lookup based property to use as array.")]
        public string LookupsExpression { get => lookupsExpressionValue; set => lookupsExpressionValue = value; }

		/// <summary>
		/// Item value definitions, typed by T so each body format keeps its own variable kind.
		/// </summary>
		private IEnumerable<T> valuesValue;

		/// <summary>
		/// Returns or sets the value of the values parameter.
		/// </summary>
		[DataMember(Order = 10, Name = "Values")]
        [JsonConfEditor(Label = "Values", HelpText = "Value.")]
        public IEnumerable<T> Values { get => valuesValue; set => valuesValue = value; }

        /// <summary>
        /// Subclasses override this to choose whether the placeholder carries quotes; the XML array
        /// does so per part.
        /// </summary>
        public virtual string ArrayItemPlaceholder(HttpBodySimpleParameter parameter)
        {
            // Wraps the placeholder in double quotes so it can stand in a JSON string slot; for a
            // parameter named Id the result is "__{Id}__" with the quotes included.
            return $"\"{ArrayItemPlaceholderValue(parameter)}\"";
        }

        public string ArrayItemPlaceholderValue(HttpBodySimpleParameter parameter)
        {
            // The doubled braces are literal braces in the interpolated string, so Name Id gives
            // __{Id}__. A null parameter still yields __{}__ rather than throwing.
            return $"__{{{(parameter != null ? parameter.Name : null)}}}__";
        }
    }
}
