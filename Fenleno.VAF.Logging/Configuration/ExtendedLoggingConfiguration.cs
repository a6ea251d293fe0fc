/*
 * Defines the logging settings editor of the vault application: it extends the NLog logging
 * configuration with one list per target type, including Seq targets, plus default and advanced
 * settings. Each member carries data contract attributes that fix its serialized name and order,
 * editor attributes that supply labels and visibility, and security attributes that set who may
 * view or change it. Every section starts hidden and is shown only when the sibling Enabled value
 * is true. Lists are initialised empty, so an unconfigured section deserializes to an empty
 * collection rather than null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Logging;
using MFiles.VAF.Configuration.Logging.NLog.Configuration;
using MFiles.VAF.Configuration.Logging.Targets;
using Fenleno.VAF.Logging.Configuration.Targets;

namespace Fenleno.VAF.Logging.Configuration
{
    /// <summary>
    /// Serialized with DataContract rules, so only members marked DataMember are written, in
    /// ascending Order.
    /// </summary>
    [DataContract]
    public class ExtendedLoggingConfiguration : NLogLoggingConfiguration
    {
        /// <summary>
        /// Settings applied to the default target; only the vault owner may view or change them.
        /// The editor shows the DefaultValue text when nothing has been configured.
        /// </summary>
        [DataMember(Order = 1)]
        [JsonConfEditorAttribute(      
            Label = "$$NLog_DefaultTargetConfiguration_Label",
            HelpText = "$$NLog_DefaultTargetConfiguration_HelpText",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Enabled' && .value == true }",
            DefaultValue = "(not configured, not enabled)")]
        [SecurityAttribute( 
            ChangeBy = SecurityAttribute.UserLevel.Owner,
            ViewBy = SecurityAttribute.UserLevel.Owner )]
        public DefaultTargetConfiguration DefaultTargetConfiguration { get; set; } = new DefaultTargetConfiguration();
        
        /// <summary>
        /// File targets are open to administrators as well as the owner. ChildName labels each
        /// entry in the editor list.
        /// </summary>
        [DataMember(Order = 2)]
        [JsonConfEditorAttribute(      
            Label = "$$NLog_FileTargetConfiguration_Label",
            HelpText = "$$NLog_FileTargetConfiguration_HelpText",
            ChildName = "$$NLog_FileTargetConfiguration_ChildName",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Enabled' && .value == true }")]
        [SecurityAttribute(ChangeBy = SecurityAttribute.UserLevel.Administrator, ViewBy = SecurityAttribute.UserLevel.Administrator)]
        public List<FileTargetConfiguration> FileTargetConfigurations { get; set; } = new List<FileTargetConfiguration>();
        
        /// <summary>
        /// Event log targets, viewable and editable at administrator level.
        /// </summary>
        [DataMember(Order = 3)]		
        [JsonConfEditorAttribute(
            Label = "$$NLog_EventLogConfiguration_Label",
            HelpText = "$$NLog_EventLogConfiguration_HelpText",
            ChildName = "$$NLog_EventLogConfiguration_ChildName",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Enabled' && .value == true }")]
        [SecurityAttribute(ChangeBy = SecurityAttribute.UserLevel.Administrator, ViewBy = SecurityAttribute.UserLevel.Administrator)]
        public List<EventLogTargetConfiguration> EventLogTargetConfigurations { get; set; } = new List<EventLogTargetConfiguration>();
        
        /// <summary>
        /// Database targets are limited to the owner level.
        /// </summary>
        [DataMember(Order = 4)]
        [JsonConfEditorAttribute(
            Label = "$$NLog_DatabaseTargetConfiguration_Label",
            HelpText = "$$NLog_DatabaseTargetConfiguration_HelpText",
            ChildName = "$$NLog_DatabaseTargetConfiguration_ChildName",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Enabled' && .value == true }")]
        [SecurityAttribute(ChangeBy = SecurityAttribute.UserLevel.Owner, ViewBy = SecurityAttribute.UserLevel.Owner)]
        public List<DatabaseTargetConfiguration> DatabaseTargetConfigurations { get; set; } = new List<DatabaseTargetConfiguration>();
        
        /// <summary>
        /// This list has the same Order value as the database list, and DataContract then sorts
        /// members of equal order by name, so DatabaseTargetConfigurations is written before
        /// MailTargetConfiguration. Owner level only.
        /// </summary>
        [DataMember(Order = 4)]		
        [JsonConfEditorAttribute(
            Label = "$$NLog_MailTargetConfiguration_Label",
            HelpText = "$$NLog_MailTargetConfiguration_HelpText",
            ChildName = "$$NLog_MailTargetConfiguration_ChildName",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Enabled' && .value == true }")]
        [SecurityAttribute(
            ChangeBy = SecurityAttribute.UserLevel.Owner,
            ViewBy = SecurityAttribute.UserLevel.Owner)]
        public List<MailTargetConfiguration> MailTargetConfiguration { get; set; } = new List<MailTargetConfiguration>();
        
        /// <summary>
        /// Order 100 places the Seq list after the built-in target lists. The explicit Name keeps
        /// the serialized key fixed even if the property is renamed. Labels are literal text, not
        /// $$ resource keys.
        /// </summary>
        [DataMember(Order = 100, Name = "SeqTargetConfigurations")]
        [JsonConfEditorAttribute(
            Label = "Seq Targets",
            HelpText = "Seq targets.",
            ChildName = "Target",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Enabled' && .value == true }")]
        [SecurityAttribute(ChangeBy = SecurityAttribute.UserLevel.Administrator, ViewBy = SecurityAttribute.UserLevel.Administrator)]
        public List<SeqTargetConfiguration> SeqTargetConfigurations { get; set; } = new List<SeqTargetConfiguration>();
        
        /// <summary>
        /// Order int.MaxValue keeps the advanced block last in the serialized output and in the
        /// editor.
        /// </summary>
        [DataMember(Order = int.MaxValue)]
        [JsonConfEditorAttribute(      
            Label = "$$MFiles_VaultApplications_Logging_Advanced_Label",
            HelpText = "$$MFiles_VaultApplications_Logging_Advanced_HelpText",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Enabled' && .value == true }")]
        [SecurityAttribute( 
            ChangeBy = SecurityAttribute.UserLevel.Owner,
            ViewBy = SecurityAttribute.UserLevel.Owner )]
        public AdvancedConfiguration Advanced { get; set; } = new AdvancedConfiguration();
    }
}
