// The multi-level references of the setter with update behaviour, which Fenleno.ExtensionKit.Modules.DocumentAi
// (AiSuggestedProperties) and Fenleno.ExtensionKit.Modules.XmlProcessing (XMLProperties) pass on to ValueFromExt.GetObjects, in the
// manner of PropertySetterWithUpdateBehaviorExt.MultiLevelReferences.
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.Target;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    public partial class PropertySetterWithUpdateBehavior
    {
        /// <summary>
        /// Reference connections followed from the source to find the objects the value comes from (shown when Value
        /// from is 'Reference').
        /// </summary>
        [DataMember(Order = 6, Name = "MultiLevelReferences")]
        [JsonConfEditor(IsRequired = false, Hidden = true, Label = "Multi-level References", ChildName = "Multi-level Reference", HelpText = "Setup multi-level reference connections between objects for finding targets. Objects can be filtered on each level and they can be connected directly or indirectly.", ShowWhen = ".parent{  ._children{ .key == 'ValueFrom' && .value == 'Reference' }}")]
        public IEnumerable<TargetObjectMultiLevelExt> MultiLevelReferences { get; set; }
    }
}
