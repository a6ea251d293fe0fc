/*
 * Describes one Excel integration rule: a target type that chooses between updating M-Files
 * objects or an SQL database, plus two independent action lists, one per target. The configuration
 * editor uses the target type to decide which list is shown. Both lists keep their values when the
 * target type changes, so a rule can hold actions for the target that is not selected.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.Database;
using Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class ExcelIntegrationRule : IntegrationsRule
    {

        /// <summary>
        /// DefaultValue only tells the editor what to show; the field initializer below supplies
        /// MFiles for instances built through the constructor.
        /// </summary>
        [DataMember(Order = 100, Name = "TargetType")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = ExcelIntegrationTargetType.MFiles,
            Label = "Target type",
            HelpText = "Target type for excel integration actions.\n" +
                       " - MFiles: update M-Files object properties with data from excel sheet.\n" +
                       " - Database: update data in SQL database with data from excel sheet.\n")]
        public ExcelIntegrationTargetType TargetType
        {
            get => this.targetType;
            set => this.targetType = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExcelIntegrationTargetType targetType = ExcelIntegrationTargetType.MFiles;

        /// <summary>
        /// HideWhen looks at the sibling TargetType entry: the list is hidden when it is Database
        /// and shown for MFiles.
        /// </summary>
        [DataMember(Order = 101, Name = "ExcelActions")]
        [JsonConfEditor(
            IsRequired = false,
            ChildName = "Excel action",
            Label = "M-Files excel actions",
            HideWhen = ".parent._children{.key == 'TargetType' && .value == 'Database' }",
            Hidden = false,
            HelpText = "Actions for mapping data from excel source file to objects in M-Files vault.")]
        public IEnumerable<Excel2MFilesAction> Excel2MFilesActions
        {
            get => this.excel2MFilesActions;
            set => this.excel2MFilesActions = value;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IEnumerable<Excel2MFilesAction> excel2MFilesActions;

        /// <summary>
        /// This shares Order 101 with the M-Files list. It starts hidden and becomes visible only
        /// when the sibling TargetType is Database, the mirror of the M-Files list's rule.
        /// </summary>
        [DataMember(Order = 101, Name = "Excel2DatabaseActions")]
        [JsonConfEditor(
            IsRequired = false,
            ChildName = "Excel action",
            Label = "Database excel actions",
            ShowWhen = ".parent._children{.key == 'TargetType' && .value == 'Database' }",
            Hidden = true,
            HelpText = "Actions for mapping data from excel source file to SQL database.")]
        public List<Excel2DatabaseAction> Excel2DatabaseActions
        {
            get => this.excel2DatabaseActions;
            set => this.excel2DatabaseActions = value;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Excel2DatabaseAction> excel2DatabaseActions;
    }
}
