/*
 * Defines one trigger-based reporting rule as stored in configuration. It covers which objects
 * trigger or feed the rule, which file the report starts from, simple or advanced report data,
 * output format, destination, and the properties set on the source object afterwards. Editor
 * visibility rules tie the fields to each other: when ReportType is Advanced, only
 * AdvancedExportData is shown, and ExportData and FileFormatSettings are hidden. ExecutionMode is
 * worked out from ExecutionModeConfig. The two error-handling behaviours are fixed: Continue for
 * the rule and Stop for property setting. The type is not serialized itself, and none of these
 * three values can be configured.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Attributes;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.DataExport;
using Fenleno.ExtensionKit.Modules.Reporting.Config.AdvancedReport;
using Fenleno.ExtensionKit.Modules.Reporting.Config.Source;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config
{
	[DataContract]
	[JsonConfEditor(NameMember = nameof(Name))]
	public class ExtendedReportingRule : TriggerBasedRule
	{
		private TriggerSourceObj _triggerObj;
		/// <summary>
		/// Each settings object starts non-null, so a rule created in code can be read without null
		/// checks until a setter replaces it with null.
		/// </summary>
		private SourceFile _sourceFile = new SourceFile();
		private ReportType _reportType;
		private AdvancedExportSettings _advancedExportData = new AdvancedExportSettings();
		private ExportData<PropertyForExportWithStyle> _exportData = new ExportData<PropertyForExportWithStyle>();
		private ExportFileFormatSettings _fileFormatSettings = new ExportFileFormatSettings();
		private ExportDestinationSettings _exportDestinationSettings = new ExportDestinationSettings();
		private List<PropertySetterWithUpdateBehavior> _properties = new List<PropertySetterWithUpdateBehavior>();
		private bool _updateMetadataInFiles;
		/// <summary>
		/// Starts as Background, the same value the editor offers as its default.
		/// </summary>
		private BackgroundExecutionMode _executionModeConfig = BackgroundExecutionMode.Background;
		/// <summary>
		/// A fresh random GUID for each new instance; a stored value replaces it when one is
		/// assigned.
		/// </summary>
		private string _arrayElementGuid = System.Guid.NewGuid().ToString();

		/// <summary>
		/// Hidden for Orchestrated and ObjectLeftState triggers, and also in Simple configuration
		/// mode when the trigger is RunOnce or Scheduled.
		/// </summary>
		[DataMember(Order = 13, Name = "Source")]
		[JsonConfEditor(IsRequired = false, Label = "Trigger source",
			HelpText =
				"For event based triggers, these filters define source object whose change will trigger rule execution. " +
				"\nFor Scheduled and RunOnce triggers, these filters will be used to find objects rule will be executed on. Export will be generated for each found object.",
			Hidden = false, HideWhen =
				".parent{" +
				" " +
				" (._children{ .key == 'Trigger' && (.value == 'Orchestrated' || .value == 'ObjectLeftState' ) })" +
				" || " +
				" (._children{ .key == 'ConfigurationMode' && .value == 'Simple' } && ._children{ .key == 'Trigger' && ( .value == 'RunOnce' || .value == 'Scheduled' ) })" +
				" }")]
		public override TriggerSourceObj TriggerObjConfig
		{
			get => _triggerObj;
			set => _triggerObj = value;
		}

		/// <summary>
		/// Hidden under the same Simple mode with RunOnce or Scheduled condition as the trigger
		/// source, but not for Orchestrated or ObjectLeftState triggers.
		/// </summary>
		[DataMember(Order = 14, Name = "SourceFile")]
		[JsonConfEditor(Label = "Source file", IsRequired = false,
			HelpText = "Source file report will be generated in.",
			Hidden = false, HideWhen =
				".parent{" +
				" " +
				" (._children{ .key == 'ConfigurationMode' && .value == 'Simple' } && ._children{ .key == 'Trigger' && ( .value == 'RunOnce' || .value == 'Scheduled' ) })" +
				" }")]
		public SourceFile SourceFile
		{
			get => _sourceFile;
			set => _sourceFile = value;
		}

		/// <summary>
		/// The editor DefaultValue only pre-fills the editor; a rule built in code gets the enum's
		/// zero value from the backing field.
		/// </summary>
		[DataMember(Order = 100, Name = "ReportType")]
		[JsonConfEditor(Label = "Report type", DefaultValue = ReportType.Simple,
			HelpText = "Type of the report.")]
		public ReportType ReportType
		{
			get => _reportType;
			set => _reportType = value;
		}

		/// <summary>
		/// The counterpart of the two hidden fields below: it is shown only when ReportType is
		/// Advanced.
		/// </summary>
		[DataMember(Order = 101, Name = "AdvancedExportData")]
		[JsonConfEditor(Label = "Advanced export data", Hidden = true,
			ShowWhen = ".parent{ ._children{ .key == 'ReportType' && .value == 'Advanced' } }",
			HelpText = "Advanced report settings.")]
		public AdvancedExportSettings AdvancedExportData
		{
			get => _advancedExportData;
			set => _advancedExportData = value;
		}

		[DataMember(Order = 102, Name = "ExportData")]
		[JsonConfEditor(Label = "Export data", Hidden = false,
			HideWhen =
				".parent{" +
				" ._children{ .key == 'ReportType' && .value == 'Advanced' } }",
			HelpText = "Data that will be exported.")]
		public ExportData<PropertyForExportWithStyle> ExportData
		{
			get => _exportData;
			set => _exportData = value;
		}

		/// <summary>
		/// Marked required, yet hidden when ReportType is Advanced, so an advanced rule can be
		/// saved with it left unset.
		/// </summary>
		[DataMember(Order = 103, Name = "ExportFileFormatSettings")]
		[JsonConfEditor(IsRequired = true, Label = "Export file format", Hidden = false,
			HideWhen =
				".parent{" +
				" ._children{ .key == 'ReportType' && .value == 'Advanced' } }",
			HelpText = "Export file format settings.")]
		public ExportFileFormatSettings FileFormatSettings
		{
			get => _fileFormatSettings;
			set => _fileFormatSettings = value;
		}

		[DataMember(Order = 104, Name = "ExportDestinationSettings")]
		[JsonConfEditor(IsRequired = true, Label = "Export destination",
			HelpText = "Export destination settings.")]
		public ExportDestinationSettings ExportDestinationSettings
		{
			get => _exportDestinationSettings;
			set => _exportDestinationSettings = value;
		}

		/// <summary>
		/// Hidden for RunOnce and Scheduled triggers. This condition reads .parent._children
		/// directly instead of wrapping it in .parent{ }.
		/// </summary>
		[DataMember(Order = 105, Name = "Properties")]
		[JsonConfEditor(ChildName = "Property setter", Label = "Properties", Hidden = false,
			HideWhen = ".parent._children{ .key == 'Trigger' && ( .value == 'RunOnce' || .value == 'Scheduled' ) }",
			HelpText = "Properties that will be set on source object.")]
		public List<PropertySetterWithUpdateBehavior> Properties
		{
			get => _properties;
			set => _properties = value;
		}

		/// <summary>
		/// The high Order value puts this member late in the serialized order.
		/// </summary>
		[DataMember(Order = 9999, Name = "ExecutionMode")]
		[JsonConfEditor(IsRequired = false, DefaultValue = BackgroundExecutionMode.Background,
			Label = "Execution mode",
			HelpText =
				"Defines when rule is executed: " +
				"\n- Background: in background, with no transaction. " +
				"\n- BackgroundTransaction: in background transaction.", Hidden = true,
			ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
		public BackgroundExecutionMode ExecutionModeConfig
		{
			get => _executionModeConfig;
			set => _executionModeConfig = value;
		}

		/// <summary>
		/// EmitDefaultValue is false, so a null id is left out of the serialized output.
		/// ClearOnCopy marks the value for clearing when the editor copies the array element.
		/// </summary>
		[DataMember(Name = "arrayElementGuid", EmitDefaultValue = false, Order = 10999)]
		[JsonConfEditor(TypeEditor = "guid", Hidden = true, IsRequired = true, ClearOnCopy = true)]
		public string ArrayElementGuid
		{
			get => _arrayElementGuid;
			set => _arrayElementGuid = value;
		}

		/// <summary>
		/// Hidden in the editor and defaulting to false, so it changes only when the configuration
		/// is edited directly.
		/// </summary>
		[DataMember(Order = 106, Name = "UpdateMetadataInFiles")]
		[JsonConfEditor(IsRequired = false, Label = "Update metadata in file",
			HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false)]
		public override bool UpdateMetadataInFiles
		{
			get => _updateMetadataInFiles;
			set => _updateMetadataInFiles = value;
		}

		/// <summary>
		/// Worked out again on every read from the serialized ExecutionModeConfig; it is never
		/// stored itself.
		/// </summary>
		[IgnoreDataMember]
		public override ExecutionMode ExecutionMode => ExecutionModeConfig.ToExecutionMode();

		[IgnoreDataMember]
		public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviour.Continue;

		[IgnoreDataMember]
		public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => ErrorHandlingBehaviour.Stop;
	}
}
