/*
 * Settings that decide how a source document is cut into pieces, either at a fixed interval of
 * pages or at listed split points. The interval size comes from a static number or from an integer
 * property on the source, as chosen by PagesPerSplitType. HideWhen and ShowWhen expressions show
 * only the fields that fit the chosen mode. RequireWhen with the RequiredIfPagesPerSplitType
 * classes makes the matching size field required.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Validation;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Enums;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config.RequiredProperties;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    public class SplitOptionsConfig
    {
        [DataMember(Order = 1, Name = "SplitMode", IsRequired = false)]
        [JsonConfEditor(Label = "Split mode", DefaultValue = SplitMode.Interval, IsRequired = false, HelpText = "How should the source document be split up. " +
                                                                         "\nInterval - splits the document in equal page parts (default: split on every page) " +
                                                                         "\nFixedPoints - splits the document on certain page numbers (ex. split on page 5)")]
        public SplitMode SplitMode { get; set; }

        /// <summary>
        /// Used only in Interval mode; the editor hides it for FixedPoints.
        /// </summary>
        [DataMember(Order = 2, Name = "PagesPerSplitType", IsRequired = false)]
        [JsonConfEditor(Label = "Pages per split type", DefaultValue = PageSplitValueType.Static, IsRequired = false,HideWhen = ".parent{ ._children{ .key == 'SplitMode' && .value == 'FixedPoints' } }", HelpText = "Choose how number of pages after which the document will be split are defined. " +
                                                                         "\nStatic - Static value " +
                                                                         "\nDynamic - Dynamic value from property on source " +
                                                                         "\n")]
        public PageSplitValueType PagesPerSplitType { get; set; }

        /// <summary>
        /// The default of 1 splits after every page. The field is shown only for Interval with a
        /// static size, and its requirement follows PagesPerSplitType alone, not SplitMode.
        /// </summary>
        [DataMember(Order = 3, Name = "PagesPerSplit")]
        [RequireWhen(typeof(RequiredIfPagesPerSplitTypeIsStatic))]
        [JsonConfEditor(Label = "Pages per split", DefaultValue = 1, HideWhen = ".parent{ ._children{ .key == 'SplitMode' && .value == 'FixedPoints' } || (._children{ .key == 'SplitMode' && .value == 'Interval' } && ._children{ .key == 'PagesPerSplitType' && .value == 'Dynamic' }) }",HelpText = "Number of pages after which the document will be split.")]
        public int PagesPerSplit { get; set; } = 1;

        /// <summary>
        /// Shares Order 3 with PagesPerSplit, and the editor shows only one of the two at a time.
        /// It must name an integer property on the source that holds the page count.
        /// </summary>
        [DataMember(Order = 3, Name = "DynamicPagesPerSplit")]
        [RequireWhen(typeof(RequiredIfPagesPerSplitTypeIsDynamic))]
        [JsonConfEditor(Label = "Pages per split", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'SplitMode' && .value == 'Interval' } && ._children{ .key == 'PagesPerSplitType' && .value == 'Dynamic' } }",HelpText = "Property on the source object, that holds number of pages after which the document will be split.")]
        [MFPropertyDef(Required = false, AllowEmpty = true, Datatypes = new[] { MFDataType.MFDatatypeInteger })]
        public MFIdentifier DynamicPagesPerSplit { get; set; }

        /// <summary>
        /// Starts as an empty list. Each entry is a PageSplitPoints, whose fields are checked by
        /// the RequiredIfPageSplitPoint requirements against its SplitPointValueType.
        /// </summary>
        [DataMember(Order = 4, Name = "PageSplitPoints", IsRequired = false)]
        [JsonConfEditor(Label = "Page split points", ChildName = "Page split point", Hidden = true, IsRequired = false, ShowWhen = ".parent{ ._children{ .key == 'SplitMode' && .value == 'FixedPoints' } }", HelpText = "Pages where the document should be split.")]
        public IEnumerable<PageSplitPoints> PageSplitPoints { get; set; } = new List<PageSplitPoints>();

    }
}
