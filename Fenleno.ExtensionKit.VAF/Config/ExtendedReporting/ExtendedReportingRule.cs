/*
 * Describes one extended reporting rule: which objects trigger it, an optional source file to
 * build the report in, what data to export, the file format and the destination. It extends
 * TriggerBasedRule and overrides the trigger source and the metadata flag to attach its own editor
 * attributes. It also fixes execution to background mode. Each setting is kept in a private
 * backing field that its property reads and writes directly.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.Source;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class ExtendedReportingRule : TriggerBasedRule
    {
        /// <summary>
        /// Not initialized, so TriggerObj is null until the configuration sets it, unlike the other
        /// settings, which start as new objects.
        /// </summary>
        private TriggerSourceObj _triggerSourceObj;
        private SourceFile _sourceFileSettings = new SourceFile();
        private ExportData _exportData = new ExportData();
        private ExportFileFormatSettings _exportFileFormatSettings = new ExportFileFormatSettings();
        private ExportDestinationSettings _exportDestinationSettings = new ExportDestinationSettings();
        private bool _updateMetadataInFiles;

        #region Configuration properties

        /// <summary>
        /// Hidden only when the rule is in Simple configuration mode and its trigger is RunOnce or
        /// Scheduled; any other combination shows it.
        /// </summary>
        [DataMember(Order = 13, Name = "Source")]
        [JsonConfEditor(IsRequired = false, Label = "Trigger source",
            HelpText = "For event based triggers, these filters define source object whose change will trigger rule execution. \n" +
            "For Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on. Export will be generated for each found object.",
            Hidden = false, HideWhen = ".parent{ ._children{ .key == 'ConfigurationMode' && .value == 'Simple' } && ._children{ .key == 'Trigger' && ( .value == 'RunOnce' || .value == 'Scheduled' ) } }")]
        public override TriggerSourceObj TriggerObj
        {
            get { return _triggerSourceObj; }
            set { _triggerSourceObj = value; }
        }

        /// <summary>
        /// Uses the same hide condition as the trigger source.
        /// </summary>
        [DataMember(Name = "SourceFile", Order = 14)]
        [JsonConfEditor(Label = "Source file", IsRequired = false, Hidden = false,
            HelpText = "Source file report will be generated in.",
            HideWhen = ".parent{ ._children{ .key == 'ConfigurationMode' && .value == 'Simple' } && ._children{ .key == 'Trigger' && ( .value == 'RunOnce' || .value == 'Scheduled' ) } }")]
        public SourceFile SourceFile
        { 
            get { return _sourceFileSettings;}
            set { _sourceFileSettings = value; }
        }

        [DataMember(Order = 100, Name = "ExportData")]
        [JsonConfEditor(Label = "Export data", HelpText = "Data that will be exported.")]
        public ExportData ExportData
        {
            get { return _exportData; }
            set { _exportData = value; }
        }

        /// <summary>
        /// DataConverterFactory on this object throws if its FileFormat is left unset, so
        /// IsRequired here matches a runtime requirement.
        /// </summary>
        [DataMember(Order = 101, Name = "ExportFileFormatSettings")]
        [JsonConfEditor(IsRequired = true, Label = "Export file format",
            HelpText = "Export file format settings.")]
        public ExportFileFormatSettings FileFormatSettings
        {
            get { return _exportFileFormatSettings; }
            set { _exportFileFormatSettings = value; }
        }

        [DataMember(Order = 102, Name = "ExportDestinationSettings")]
        [JsonConfEditor(IsRequired = true, Label = "Export destination",
            HelpText = "Export destination settings.")]
        public ExportDestinationSettings ExportDestinationSettings
        {
            get { return _exportDestinationSettings; }
            set { _exportDestinationSettings = value; }
        }

        /// <summary>
        /// Hidden in the editor and false by default.
        /// </summary>
        [DataMember(Order = 103, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Update metadata in file",
            HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false)]
        public override bool UpdateMetadataInFiles
        {
            get { return _updateMetadataInFiles; }
            set { _updateMetadataInFiles = value; }
        }

        #endregion

        /// <summary>
        /// Computed, not stored: IgnoreDataMember keeps it out of the saved configuration, and
        /// every rule of this type reports Background.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionMode.Background;
    }
}
