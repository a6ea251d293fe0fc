/*
 * Generic configuration for a body parameter that expands into an array. Lookup expressions and a
 * file selector pick the source items, and Values holds the variables for each element. The three
 * type parameters link a body format's variable, simple parameter and array types, so each format
 * derives with its own matching set. ArrayItemPlaceholderValue builds the marker text for an item
 * value, and ArrayItemPlaceholder wraps that marker in double quotes; subclasses can override the
 * wrapping.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;

namespace Fenleno.ExtensionKit.Common.Config.Http.Parameters.Array
{
    [DataContract]
    [JsonConfEditor]
    public class HttpBodyArrayParameter<T, S, A>
        where T : HttpBodyVariable<T, S, A>
        where S : HttpBodySimpleParameter
        where A : HttpBodyArrayParameter<T, S, A>
    {
        #region MEMBERS
        /// <summary>
        /// Lookup property expressions that yield array.
        /// </summary>
        [DataMember(Order = 0, Name = "LookupsExpressions")]
        [JsonConfEditor(IsRequired = false, ChildTypeEditor = "placeholderText", Label = "Lookups expressions", HelpText =
            "M-Files expressions pointing to lookup based property to use as array.")]
        public IEnumerable<string> LookupsExpressions { get; set; }

        /// <summary>
        /// Required. Selector for target object files.
        /// </summary>
        [DataMember(Order = 1, Name = "FilesSelector")]
        [JsonConfEditor(Label = "Files selector", HelpText = "Object files selector.")]
        public ObjectFileSelector Files { get; set; }

        /// <summary>
        /// Required. Values that are to be used as array table element.
        /// </summary>
        [DataMember(Order = 10, Name = "Values")]
        [JsonConfEditor(Label = "Values", HelpText = "Value.")]
        public IEnumerable<T> Values { get; set; }
        #endregion

        /// <summary>
        /// Example: a parameter named Id gives the text "__{Id}__", including the surrounding
        /// double quotes.
        /// </summary>
        public virtual string ArrayItemPlaceholder(HttpBodySimpleParameter parameter)
        {
            return $"\"{ArrayItemPlaceholderValue(parameter)}\"";
        }

        public string ArrayItemPlaceholderValue(HttpBodySimpleParameter parameter)
        {
            // The tripled braces produce literal braces around the name. A null parameter makes ?.
            // yield null, which interpolation renders as empty, giving __{}__.
            return $"__{{{parameter?.Name}}}__";
        }
    }
}
