/*
 * Conditional requirements keyed on a PageSplitPoints entry's SplitPointValueType, one for each of
 * Dynamic, Static and ParseFromProperty. Each pairs a server-side IsRequired check with a JsPath
 * that the configuration editor evaluates.
 */
using MFiles.VAF.Configuration.Validation;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.RequiredProperties
{
    public class RequiredIfPageSplitPointIsDynamic : IConditionalRequirement
    {
        public string Description => "'Page split point value type' is set to 'Dynamic'";

        /// <summary>
        /// The doubled braces in the interpolated string become literal braces, giving .parent{
        /// ._children{ .key == 'SplitPointValueType' &amp;&amp; .value == 'Dynamic' } }. The quoted
        /// value is compared as text with the selected enum name.
        /// </summary>
        public string JsPath => $".parent{{ ._children{{.key == 'SplitPointValueType' && .value == 'Dynamic' }} }}";

        /// <summary>
        /// Any object that is not a PageSplitPoints makes the cast null, so the comparison is false
        /// and the field is not required.
        /// </summary>
        public bool IsRequired(object conf) => (conf as PageSplitPoints)?.SplitPointValueType == PageSplitValueTypeExt.Dynamic;
    }


    public class RequiredIfPageSplitPointIsStatic : IConditionalRequirement
    {
        public string Description => "'Page split point value type' is set to 'Static'";

        public string JsPath => $".parent{{ ._children{{.key == 'SplitPointValueType' && .value == 'Static' }} }}";

        public bool IsRequired(object conf) => (conf as PageSplitPoints)?.SplitPointValueType == PageSplitValueTypeExt.Static;
    }

    public class RequiredIfPageSplitPointIsParseFromProperty : IConditionalRequirement
    {
        public string Description => "'Page split point value type' is set to 'ParseFromProperty'";

        public string JsPath => $".parent{{ ._children{{.key == 'SplitPointValueType' && .value == 'ParseFromProperty' }} }}";

        public bool IsRequired(object conf) =>
            (conf as PageSplitPoints)?.SplitPointValueType == PageSplitValueTypeExt.ParseFromProperty;
    }
}
