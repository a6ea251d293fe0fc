/*
 * Defines which vault property definitions receive each piece of completion data: name, user, date
 * and time in local and UTC forms, timestamp, the related assignment and an identifier. Each
 * member is an MFIdentifier that points at a property definition. Its MFPropertyDef attribute
 * limits the choice to a matching data type. Every member allows an empty value, so any field that
 * is not needed can be left blank.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common;

namespace Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config
{
    /// <summary>
    /// Every member below shares DataMember Order = 1, so Order does not fix their relative
    /// sequence. The Name values, not the C# property names, are the serialized keys.
    /// </summary>
    [DataContract]
    public class AssignmentCompletionProperties
    {
        [OptionallyRequired]
        [MFPropertyDef( AllowEmpty = true )]
        [JsonConfEditor( IsRequired = false, Label = "Completion Name" )]
        [DataMember( Order = 1, Name = "CompletionName" )]
        public MFIdentifier CompletionName { get; set; }

        /// <summary>
        /// Only lookup and multi-select lookup property definitions can be picked here, so a plain
        /// text property cannot be chosen for the user.
        /// </summary>
        [OptionallyRequired]
        [MFPropertyDef( Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeLookup, MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup },
                        Required = false,
                        AllowEmpty = true )]
        [JsonConfEditor( Label = "Completion User" )]
        [DataMember( Order = 1, Name = "CompletionUser" )]
        public MFIdentifier CompletionUser { get; set; }

        /// <summary>
        /// Paired with CompletionDateUTC below. Both accept only date-typed property definitions
        /// and default to null, so each can be configured or left out on its own.
        /// </summary>
        [MFPropertyDef( Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeDate },
                        Required = false,
                        AllowEmpty = true )]
        [JsonConfEditor( Label = "Completion Date", IsRequired = false, DefaultValue = null )]
        [DataMember( Order = 1, Name = "CompletionDate" )]
        public MFIdentifier CompletionDate { get; set; }

        [MFPropertyDef( Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeDate },
                        Required = false,
                        AllowEmpty = true )]
        [JsonConfEditor( Label = "Completion Date UTC", IsRequired = false, DefaultValue = null)]
        [DataMember( Order = 1, Name = "CompletionDateUTC" )]
        public MFIdentifier CompletionDateUTC { get; set; }

        /// <summary>
        /// The time members accept only time-typed property definitions, kept separate from the
        /// date members above.
        /// </summary>
        [MFPropertyDef( Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeTime },
                        Required = false,
                        AllowEmpty = true )]
        [JsonConfEditor( Label = "Completion Time", IsRequired = false, DefaultValue = null )]
        [DataMember( Order = 1, Name = "CompletionTime" )]
        public MFIdentifier CompletionTime { get; set; }

        [MFPropertyDef( Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeTime },
                        Required = false,
                        AllowEmpty = true )]
        [JsonConfEditor( Label = "Completion Time UTC", IsRequired = false, DefaultValue = null )]
        [DataMember( Order = 1, Name = "CompletionTimeUTC" )]
        public MFIdentifier CompletionTimeUTC { get; set; }


        /// <summary>
        /// Restricted to timestamp-typed definitions, distinct from the separate date and time
        /// pairs.
        /// </summary>
        [MFPropertyDef( Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeTimestamp },
                        Required = false,
                        AllowEmpty = true )]
        [JsonConfEditor( Label = "Completion Timestamp", IsRequired = false, DefaultValue = null )]
        [DataMember( Order = 1, Name = "CompletionTimestamp" )]
        public MFIdentifier CompletionTimestamp { get; set; }

        /// <summary>
        /// Accepts lookup or multi-select lookup property definitions, the same constraint as
        /// CompletionUser.
        /// </summary>
        [MFPropertyDef( Datatypes = new MFilesAPI.MFDataType[] { MFilesAPI.MFDataType.MFDatatypeLookup, MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup },
                        Required = false,
                        AllowEmpty = true )]
        [JsonConfEditor( IsRequired = false, DefaultValue = null )]
        [DataMember( Order = 1, Name = "Assignment" )]
        public MFIdentifier Assignment { get; set; }

        /// <summary>
        /// Unlike the typed members above, no data type restriction is set, so any property
        /// definition can be chosen.
        /// </summary>
        [MFPropertyDef( AllowEmpty = true )]
        [JsonConfEditor( IsRequired = false, DefaultValue = null )]
        [DataMember( Order = 1, Name = "Identifier" )]
        public MFIdentifier Identifier { get; set; }
    }
}
