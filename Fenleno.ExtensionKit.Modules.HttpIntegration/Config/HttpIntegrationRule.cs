/*
 * Describes one HTTP integration rule: the request to send, an optional rollback request, and what
 * to write back from the response as properties, files or new objects. The serialized *Config
 * properties hold the stored values. Read-only overrides of the base rule's ExecutionMode,
 * ErrorHandlingBehaviour and PropertyErrorHandlingBehaviour return those values and are marked
 * IgnoreDataMember, so each value is stored under one key. Several editor fields are hidden or
 * shown depending on the values of sibling keys.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Http;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class HttpIntegrationRule : IntegrationRule
    {
        [DataMember(Order = 10000, Name = "HttpSettings")]
        [JsonConfEditor(Label = "HTTP settings", IsRequired = false, HelpText = "HTTP settings.")]
        public HttpSettings HttpSettings
        {
            get => httpSettings;

            set => httpSettings = value;
        }

        /// <summary>
        /// The backing field has no initializer, so this stays null unless a rollback request is
        /// configured.
        /// </summary>
        [DataMember(Order = 10001, Name = "RollbackHttpSettings")]
        [JsonConfEditor(Label = "Rollback HTTP settings", IsRequired = false,
            HelpText = "HTTP settings for rollback request to invoke in case of an error.")]
        public HttpSettings RollbackHttpSettings
        {
            get => rollbackHttpSettings;

            set => rollbackHttpSettings = value;
        }

        /// <summary>
        /// The stored key is SetProperties, not the property name, so saved configurations depend
        /// on that key.
        /// </summary>
        [DataMember(Order = 10002, Name = "SetProperties")]
        [JsonConfEditor(Label = "Set properties", HelpText = "Set static properties or from HTTP response.")]
        public IEnumerable<TargetProperty> ResultProperties
        {
            get => resultProperties;
            set => resultProperties = value;
        }

        [DataMember(Order = 10003, Name = "SaveFiles")]
        [JsonConfEditor(Label = "Save files", HelpText = "Save files from HTTP response.")]
        public IEnumerable<Common.Config.Http.File> ResultFiles { get => resultFiles; set => resultFiles = value; }

        [DataMember(Order = 10004, Name = "SaveObjects")]
        [JsonConfEditor(Label = "Save objects", HelpText = "Save objects from HTTP response.")]
        public IEnumerable<HttpNewObjectRule> ResultObjects { get => resultObjects; set => resultObjects = value; }

        /// <summary>
        /// The editor hides this field until the sibling SaveFiles key holds a non-null value; per
        /// the help text, conversion applies only when the object has exactly one file.
        /// </summary>
        [DataMember(Order = 10005, Name = "ConvertToSfd")]
        [JsonConfEditor(IsRequired = false, Label = "Convert object to single-file document", DefaultValue = false, HelpText = "Convert document type object to single-file document. \nWhen set to true, the object will be converted to single-file document if it contains only one file.", Hidden = true, ShowWhen = ".parent{._children{.key == 'SaveFiles' && .value != 'null' }}")]
        public bool ConvertToSfd
        {
            get => convertToSfd;
            set => convertToSfd = value;
        }

        /// <summary>
        /// The editor default is Source, but the backing field has no initializer, so an instance
        /// built in code holds the enum's zero value until it is set.
        /// </summary>
        [DataMember(Order = 10006, Name = "SetPropertiesOn")]
        [JsonConfEditor(Label = "Set properties and files on", IsRequired = false,
            DefaultValue = ValueFrom.Source, HelpText = "Object to set properties and files on.")]
        public ValueFrom SetPropertiesOn
        {
            get => setPropertiesOn;
            set => setPropertiesOn = value;
        }

        /// <summary>
        /// The editor hides this field while the sibling ErrorHandlingBehaviour key is Stop.
        /// </summary>
        [DataMember(Order = 10007, Name = "PropertyErrorHandlingBehaviour")]
        [JsonConfEditor(Label = "Property error handling behaviour", IsRequired = false,
            DefaultValue = ErrorHandlingBehaviour.Stop, HelpText = "Defines how errors in setting properties are handled: \n- Stop: if there is error in updating one property no properties will be updated. \n- Continue: if there is error in updating one property others will be updated.", HideWhen = ".parent{._children{.key == 'ErrorHandlingBehaviour' && .value == 'Stop' }}")]
        public ErrorHandlingBehaviour PropertyErrorHandlingBehaviourConfig
        {
            get => propertyErrorHandlingBehaviour;
            set => propertyErrorHandlingBehaviour = value;
        }

        [DataMember(Order = 10008, Name = "ExecutionMode")]
        [JsonConfEditor(Label = "Execution mode", IsRequired = false, DefaultValue = ExecutionMode.EventHandler,
            HelpText = "Defines when rule is executed: \n- EventHandler: during object check in. \n- BackgroundTransaction: in background transaction, after object has been checked in.")]
        public ExecutionMode ExecutionModeConfig { get => executionMode; set => executionMode = value; }

        /// <summary>
        /// This overrides the base member, so base rule logic reads the value stored here; it is
        /// hidden and defaults to false.
        /// </summary>
        [DataMember(Order = 10009, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Update metadata in file", HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false)]
        public override bool UpdateMetadataInFiles { get => updateMetadataInFile; set => updateMetadataInFile = value; }

        /// <summary>
        /// IgnoreDataMember keeps this base-declared property out of the serialized form; its value
        /// is saved and loaded through ExecutionModeConfig.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionModeConfig;

        /// <summary>
        /// The editor shows this field only when a sibling ConfigurationMode key equals Advanced.
        /// </summary>
        [DataMember(Order = 10010, Name = "ErrorHandlingBehaviour")]
        [JsonConfEditor(IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Stop,
                Label = "Rule error handling behaviour",
                HelpText = "Defines how errors in event handlers are handled: \n- Continue: log errors and continue execution. \n- Suspend transaction: rollback transaction and show error message.",
                Hidden = true, ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }")]
        public ErrorHandlingBehaviour ErrorHandlingBehaviourConfig
        {
            get => errorHandlingBehaviour;
            set => errorHandlingBehaviour = value;
        }

        /// <summary>
        /// This returns the serialized ErrorHandlingBehaviourConfig, so the value is stored only
        /// once.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviourConfig;

        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => PropertyErrorHandlingBehaviourConfig;

        private HttpSettings httpSettings;

        private HttpSettings rollbackHttpSettings;

        /// <summary>
        /// The three result collections start as empty lists so that constructed rules can be
        /// enumerated without null checks.
        /// </summary>
        private IEnumerable<TargetProperty> resultProperties = new List<TargetProperty>();

        private IEnumerable<Common.Config.Http.File> resultFiles = new List<Common.Config.Http.File>();

        private IEnumerable<HttpNewObjectRule> resultObjects = new List<HttpNewObjectRule>();

        private bool convertToSfd;

        private ValueFrom setPropertiesOn;

        private ErrorHandlingBehaviour propertyErrorHandlingBehaviour;

        private ExecutionMode executionMode;

        private bool updateMetadataInFile = false;

        /// <summary>
        /// Only this enum field gets an explicit initial value, which matches its editor default;
        /// the other enum fields start at their zero value.
        /// </summary>
        private ErrorHandlingBehaviour errorHandlingBehaviour = ErrorHandlingBehaviour.Stop;
    }
}
