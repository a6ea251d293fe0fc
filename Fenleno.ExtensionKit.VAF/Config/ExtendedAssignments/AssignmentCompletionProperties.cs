/*
 * Holds the vault property definitions the extended-assignments module uses to describe a
 * completion object: its name, the user, the local and UTC date and time, a timestamp, the
 * assignment reference and an identifier. Each member is an MFIdentifier backed by a private
 * field. In the configuration editor it is picked through MFPropertyDef, which narrows the choices
 * by data type where one is given. Every member allows an empty value, so any of them can be left
 * unset.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.VAF.Common;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.ExtendedAssignments
{
    [DataContract]
    public class AssignmentCompletionProperties
    {
        private MFIdentifier completionName;

        /// <summary>
        /// No data type filter is set here, so any property definition can be picked for the
        /// completion name. All members share Order = 1, so DataContractSerializer falls back to
        /// alphabetical order of the member names.
        /// </summary>
        [OptionallyRequired]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false, Label = "Completion Name")]
        [DataMember(Order = 1, Name = "CompletionName")]
        public MFIdentifier CompletionName { get => completionName; set => completionName = value; }

        private MFIdentifier completionUser;
        /// <summary>
        /// Limited to single and multi-select lookup properties, so the chosen definition can hold
        /// a reference value.
        /// </summary>
        [OptionallyRequired]
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup }, Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label = "Completion User")]
        [DataMember(Order = 1, Name = "CompletionUser")]
        public MFIdentifier CompletionUser { get => completionUser; set => completionUser = value; }

        private MFIdentifier completionDate;
        /// <summary>
        /// Only date-typed property definitions are offered; the UTC variant below uses the same
        /// filter.
        /// </summary>
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeDate }, Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label = "Completion Date", IsRequired = false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "CompletionDate")]
        public MFIdentifier CompletionDate { get => completionDate; set => completionDate = value; }

        private MFIdentifier completionDateUTC;
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeDate }, Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label = "Completion Date UTC", IsRequired = false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "CompletionDateUTC")]
        public MFIdentifier CompletionDateUTC { get => completionDateUTC; set => completionDateUTC = value; }

        private MFIdentifier completionTime;
        /// <summary>
        /// Only time-typed property definitions are offered, the same for the local and UTC
        /// variants.
        /// </summary>
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeTime }, Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label = "Completion Time", IsRequired = false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "CompletionTime")]
        public MFIdentifier CompletionTime { get => completionTime; set => completionTime = value; }

        private MFIdentifier completionTimeUTC;
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeTime }, Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label = "Completion Time UTC", IsRequired = false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "CompletionTimeUTC")]
        public MFIdentifier CompletionTimeUTC { get => completionTimeUTC; set => completionTimeUTC = value; }

        private MFIdentifier completionTimestamp;
        /// <summary>
        /// Only timestamp-typed definitions qualify, unlike the date and time pairs above.
        /// </summary>
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeTimestamp }, Required = false, AllowEmpty = true)]
        [JsonConfEditor(Label = "Completion Timestamp", IsRequired = false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "CompletionTimestamp")]
        public MFIdentifier CompletionTimestamp { get => completionTimestamp; set => completionTimestamp = value; }

        private MFIdentifier assignment;
        /// <summary>
        /// Lookup-typed like CompletionUser, so it can point at the assignment object.
        /// </summary>
        [MFPropertyDef(Datatypes = new[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup }, Required = false, AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "Assignment")]
        public MFIdentifier Assignment { get => assignment; set => assignment = value; }

        private MFIdentifier identifier;
        /// <summary>
        /// No data type filter and no label, matching CompletionName in accepting any property
        /// definition.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "Identifier")]
        public MFIdentifier Identifier { get => identifier; set => identifier = value; }
    }
}
