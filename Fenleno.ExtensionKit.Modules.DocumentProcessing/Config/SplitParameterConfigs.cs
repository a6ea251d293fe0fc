/*
 * Configuration entries for document splitting. PageSplitPoints describes one split point, whose
 * value can be a fixed page number, a property of the object or a property holding split
 * instructions. FileNameParameter describes one value inserted into the split file names. In both
 * classes a type enum picks the source and the other members hold that source's data. RequireWhen
 * validators make each page split member required according to its condition type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Validation;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.RequiredProperties;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    // Split configuration entries, read by Common/BuildPageGroups.cs, Config/SplitOptionsConfig.cs and
    // Config/SaveOptionsConfig.cs.

    /// <summary>
    /// One fixed split point: the last page of a part.
    /// </summary>
    [DataContract]
    public class PageSplitPoints
    {
        /// <summary>
        /// These members carry only Order, so each stored key is the property name and renaming a
        /// property changes that key. DefaultValue applies in the configuration editor only; an
        /// instance created in code holds the enum's zero value.
        /// </summary>
        [DataMember(Order = 0)]
        [JsonConfEditor(Label = "Page split point value type", DefaultValue = PageSplitValueTypeExt.Static)]
        public PageSplitValueTypeExt SplitPointValueType { get; set; }

        /// <summary>
        /// A plain int, so an omitted value reads as 0.
        /// </summary>
        [DataMember(Order = 1)]
        [RequireWhen(typeof(RequiredIfPageSplitPointIsStatic))]
        [JsonConfEditor(Label = "Page split point")]
        public int StaticValue { get; set; }

        [DataMember(Order = 2)]
        [RequireWhen(typeof(RequiredIfPageSplitPointIsDynamic))]
        [MFPropertyDef]
        [JsonConfEditor(Label = "Page split point property")]
        public MFIdentifier DynamicValue { get; set; }

        [DataMember(Order = 3)]
        [RequireWhen(typeof(RequiredIfPageSplitPointIsParseFromProperty))]
        [MFPropertyDef]
        [JsonConfEditor(Label = "Split instructions property")]
        public MFIdentifier ParseFromProperty { get; set; }
    }

    /// <summary>
    /// One parameter of the split file name template; NameRaw is replaced by the resolved value.
    /// </summary>
    [DataContract]
    public class FileNameParameter
    {
        [DataMember(Order = 0)]
        [JsonConfEditor(Label = "Name")]
        public string NameRaw { get; set; }

        /// <summary>
        /// Selects which of the expression, property or source file members below supplies the
        /// value.
        /// </summary>
        [DataMember(Order = 1)]
        [JsonConfEditor(Label = "Parameter type", DefaultValue = SplitFileNameParameterType.FromSourceFile)]
        public SplitFileNameParameterType ParameterType { get; set; }

        [DataMember(Order = 2)]
        [JsonConfEditor(Label = "Expression")]
        public EkPlaceholderText DynamicExpression { get; set; }

        [DataMember(Order = 3)]
        [JsonConfEditor(Label = "Property")]
        public DynamicProperty DynamicProperty { get; set; }

        [DataMember(Order = 4)]
        [JsonConfEditor(Label = "Source file value", DefaultValue = SourceFileParameterType.Filename)]
        public SourceFileParameterType FileParameterType { get; set; }
    }
}
