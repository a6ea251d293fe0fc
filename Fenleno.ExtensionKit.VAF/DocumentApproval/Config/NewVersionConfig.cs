/*
 * Declares the data contracts that the M-Files configuration editor stores for the new-version
 * feature. NewVersionConfig groups the vault structure settings with a list of state action
 * entries. VaultStructure holds three optional vault identifiers: a class and two property
 * definitions. AdvancedConfig separately carries a retry interval for failed actions.
 */
using MFiles.VAF;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.DocumentApproval.Config.StateActions;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    [DataContract]
    public class NewVersionConfig
    {
        [DataMember(Order = 1, Name = "VaultStructure")]
        [JsonConfEditor(Label = "Vault structure")]
        public VaultStructure VaultStructure { get; set; } = new VaultStructure();

        /// <summary>
        /// Stored configuration binds to the serialized name "NewVersion", not to the property
        /// name. Renaming the C# property keeps existing data, but changing Name would orphan it. A
        /// newly constructed instance starts with an empty list.
        /// </summary>
        [DataMember(Order = 1, Name = "NewVersion")]
        [JsonConfEditor(Label = "New Version", ChildName = "State")]
        public IEnumerable<NewVersionStateActionConfig> States { get; set; } = 
            new List<NewVersionStateActionConfig> { };

    }
    [DataContract]
    public class AdvancedConfig
    {
        /// <summary>
        /// The initializer matches the editor's DefaultValue of 5000, so instances built in code
        /// and in the editor agree. Min = 0 keeps negative intervals out of the editor.
        /// </summary>
        [DataMember(Order = 1, IsRequired = false, Name = "RetryInterval")]
        [JsonConfIntegerEditor(
            Label = "Retry interval (milliseconds)",
            Min = 0,
            IsRequired = false,
            DefaultValue=5000,
            HelpText =@"Retry time interval for failed actions.")]
        public int RetryInterval { get; set; } = 5000;

    }
    [DataContract]
    public class VaultStructure
    {

        /// <summary>
        /// AllowEmpty together with IsRequired = false lets each of these three identifiers be left
        /// unset in the editor.
        /// </summary>
        [DataMember(Order = 1, Name = "VersionsCollectionClass")]
        [MFClass(AllowEmpty = true)]
        [JsonConfEditor(Label = "Versions collection class",
            IsRequired = false,
            HelpText = @"Class of versions object."
            )]
        public MFIdentifier VersionsCollectionClass { get; set; }
        [DataMember(Order = 2, Name = "MajorVersionProperty")]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(
            Label = "Major version property",
            IsRequired = false,
            HelpText = @"Property that will contain major version number." 
            )]
        public MFIdentifier MajorVersionProperty { get; set; }

        /// <summary>
        /// The serialized name "ReferenceToVersionsObject" differs from the property name, so
        /// renaming VersionsProperty does not affect stored configuration.
        /// </summary>
        [DataMember(Order = 3, Name = "ReferenceToVersionsObject")]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(
            Label = "Reference to versions object",
            IsRequired = false,
            HelpText = @"Property that will be point to versions object."
            )]
        public MFIdentifier VersionsProperty { get; set; }
    }
}
