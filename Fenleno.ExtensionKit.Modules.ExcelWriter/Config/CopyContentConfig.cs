/*
 * Holds the settings for one content copy from a source Excel document to a target. These settings
 * are serialized as a data contract and edited in the M-Files configuration editor. The
 * CopyActionType value decides which pair of name fields the editor shows. The range pair is
 * hidden for any value other than Range, and the sheet pair is shown only for Sheet, so the two
 * pairs never appear together.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Modules.ExcelWriter.Config.CopyContent;

namespace Fenleno.ExtensionKit.Modules.ExcelWriter.Config
{
    [DataContract]
    public class CopyContentConfig
    {
		/// <summary>
		/// A new instance starts as Range, so the editor first shows the range fields and hides the
		/// sheet fields.
		/// </summary>
		[DataMember(Order = 1)]
		[JsonConfEditor(IsRequired = false, DefaultValue = CopyActionType.Range, Label = "Action type", HelpText = "Choose type of content copy action that you want to execute from source excel document " +
			"to target excel document.", Hidden = false)]
		public CopyActionType CopyActionType { get; set; } = CopyActionType.Range;

		/// <summary>
		/// HideWhen hides this field whenever the action type is anything but Range, for example
		/// Sheet.
		/// </summary>
		[DataMember(Order = 2)]
		[JsonConfEditor(ClearOnCopy = false, IsRequired = false, Label = "Range name", HelpText = "Name of the range content will be copied from.", Hidden = false,
			HideWhen = ".parent._children{.key == 'CopyActionType' && .value != 'Range' }")]
		public string SourceRange { get; set; }

		[DataMember(Order = 3)]
		[JsonConfEditor(ClearOnCopy = false, IsRequired = false, Label = "Target range name", HelpText = "Name of the range content will be copied to. " +
			"When name of target range is the same as in source document you can leave it empty.", Hidden = false, HideWhen = ".parent._children{.key == 'CopyActionType' && .value != 'Range' }")]
		public string TargetRange { get; set; }

		/// <summary>
		/// This field is hidden by default and revealed only through ShowWhen when the action type
		/// is Sheet. It shares Order 2 with SourceRange.
		/// </summary>
		[DataMember(Order = 2)]
		[JsonConfEditor(ClearOnCopy = false, IsRequired = false, Label = "Sheet", HelpText = "Name of the sheet content will be copied from.", Hidden = true,
			ShowWhen = ".parent._children{.key == 'CopyActionType' && .value == 'Sheet' }")]
		public string SourceSheet { get; set; }

		/// <summary>
		/// This field follows the same Sheet-only visibility as SourceSheet and shares Order 3 with
		/// TargetRange.
		/// </summary>
		[DataMember(Order = 3)]
		[JsonConfEditor(ClearOnCopy = false, IsRequired = false, Label = "Target sheet", HelpText = "Name of the sheet content will be copied to. When name of target " +
			"sheet is the same as in source document you can leave it empty.", Hidden = true, ShowWhen = ".parent._children{.key == 'CopyActionType' && .value == 'Sheet' }")]
		public string TargetSheet { get; set; }
	}
}
