/*
 * Maps each part of a completion record onto a vault property definition: name, user, local and
 * UTC dates and times, a timestamp, the assignment reference and an identifier. This lets the
 * configuration editor offer a property picker for each part. Each setting is a
 * data-contract-serialized MFIdentifier backed by a private field. Most pickers are narrowed to
 * property definitions whose data type fits the value they will hold.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Assignments.Config
{
    /// <summary>
    /// Serialized by data contract, so the DataMember Name values, not the C# property names, are
    /// the keys in stored configuration; changing a Name leaves values saved under the old key
    /// unread.
    /// </summary>
    [DataContract]
    public class AssignmentCompletionProperties
    {
        #region-Class Properties Definitions-



        /// <summary>
        /// No Datatypes filter is set, so any property definition can be picked for the completion
        /// name; AllowEmpty lets the setting stay blank.
        /// </summary>
        [OptionallyRequired]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false,Label ="Completion Name")]
        [DataMember(Order = 1, Name = "CompletionName")]
        public MFIdentifier CompletionNameProp { get => completionNameProperty; set => completionNameProperty = value; }

        /// <summary>
        /// Limited to single- or multi-select lookups, since a user has to be referenced as a
        /// lookup value.
        /// </summary>
        [OptionallyRequired]
        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup },Required =false,AllowEmpty =true)]
        [JsonConfEditor(Label ="Completion User")]
        [DataMember(Order = 1, Name = "CompletionUser")]
        public MFIdentifier CompletionUserProp { get => completionUserProperty; set => completionUserProperty = value; }


        /// <summary>
        /// Every member in this class uses Order = 1; when orders are equal, the data contract
        /// serializer sorts the members alphabetically by their serialized names.
        /// </summary>
        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeDate },Required =false,AllowEmpty =true)]
        [JsonConfEditor(Label ="Completion Date",IsRequired =false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "CompletionDate")]
        public MFIdentifier CompletionDateProp { get => completionDateProperty; set => completionDateProperty = value; }


        /// <summary>
        /// Shares the Date data type with the local date setting and differs from it only in label
        /// and key, so nothing here stops both from naming the same property.
        /// </summary>
        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeDate },Required =false,AllowEmpty =true)]
        [JsonConfEditor(Label ="Completion Date UTC",IsRequired =false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "CompletionDateUTC")]
        public MFIdentifier CompletionDateUTCProp { get => completionDateUTCProperty; set => completionDateUTCProperty = value; }


        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeTime },Required =false,AllowEmpty =true)]
        [JsonConfEditor(Label ="Completion Time",IsRequired =false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "CompletionTime")]
        public MFIdentifier CompletionTimeProp { get => completionTimeProperty; set => completionTimeProperty = value; }


        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeTime },Required =false,AllowEmpty =true)]
        [JsonConfEditor(Label ="Completion Time UTC",IsRequired =false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "CompletionTimeUTC")]
        public MFIdentifier CompletionTimeUTCProp { get => completionTimeUTCProperty; set => completionTimeUTCProperty = value; }

         
        /// <summary>
        /// Timestamp is its own data type, so this picker offers a different set of property
        /// definitions from the date and time pickers above.
        /// </summary>
        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeTimestamp },Required =false,AllowEmpty =true)]
        [JsonConfEditor(Label ="Completion Timestamp",IsRequired =false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "CompletionTimestamp")]
        public MFIdentifier CompletionTimestampProp { get => completionTimestampProperty; set => completionTimestampProperty = value; }


        
        /// <summary>
        /// Restricted to lookup types like the completion user; no Label is set, unlike the date
        /// and time settings.
        /// </summary>
        [MFPropertyDef(Datatypes = new MFDataType[] { MFDataType.MFDatatypeLookup, MFDataType.MFDatatypeMultiSelectLookup },Required = false,AllowEmpty =true)]
        [JsonConfEditor(IsRequired = false,DefaultValue = null)]
        [DataMember(Order = 1, Name = "Assignment")]
        public MFIdentifier AssignmentProp { get => assignmentProperty; set => assignmentProperty = value; }


        /// <summary>
        /// Like the completion name, this picker is not restricted by data type.
        /// </summary>
        [MFPropertyDef(AllowEmpty=true)]
        [JsonConfEditor(IsRequired = false, DefaultValue = null)]
        [DataMember(Order = 1, Name = "Identifier")]
        public MFIdentifier IdentifierProp { get => identifierProperty; set => identifierProperty = value; }

        #endregion-End Class Properties Definitions-

        /// <summary>
        /// None of the backing fields has an initializer, so each setting is null until it is
        /// assigned or read from stored configuration.
        /// </summary>
        MFIdentifier completionNameProperty;
        MFIdentifier completionUserProperty;
        MFIdentifier completionDateProperty;
        MFIdentifier completionDateUTCProperty;
        MFIdentifier completionTimeProperty;
        MFIdentifier completionTimeUTCProperty;
        MFIdentifier completionTimestampProperty;
        MFIdentifier assignmentProperty;
        MFIdentifier identifierProperty;
    }
}
