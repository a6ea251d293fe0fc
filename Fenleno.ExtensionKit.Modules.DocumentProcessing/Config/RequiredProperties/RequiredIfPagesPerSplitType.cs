/*
 * Conditional requirements on SplitOptionsConfig.PagesPerSplitType. One makes a field required
 * when the type is Dynamic and the other when it is Static, in the editor through JsPath and on
 * the server through IsRequired.
 */
using MFiles.VAF.Configuration.Validation;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.RequiredProperties
{
    public class RequiredIfPagesPerSplitTypeIsDynamic : IConditionalRequirement
    {
        public string Description => "'Pages per split type' is set to 'Dynamic'";

        public string JsPath => $".parent._children{{.key == 'PagesPerSplitType' && .value == 'Dynamic' }}";

        /// <summary>
        /// A conf that is not a SplitOptionsConfig yields null, which never equals an enum value,
        /// so the result is false.
        /// </summary>
        public bool IsRequired(object conf) => (conf as SplitOptionsConfig)?.PagesPerSplitType == PageSplitValueType.Dynamic;
    }

    public class RequiredIfPagesPerSplitTypeIsStatic : IConditionalRequirement
    {
        public string Description => "'Pages per split type' is set to 'Static'";

        public string JsPath => $".parent._children{{.key == 'PagesPerSplitType' && .value == 'Static' }}";

        public bool IsRequired(object conf) => (conf as SplitOptionsConfig)?.PagesPerSplitType == PageSplitValueType.Static;
    }
}
