/*
 * Maps a configured status field (object ID, object type or version) onto the matching M-Files
 * status type. It then uses that mapping either to read the value from an object or to add an
 * equality search condition for it. MFField translates the configured enum and throws when Field
 * is unset. GetValue switches on that translation, and TryGetValue wraps GetValue so that any
 * exception becomes null. AddToSearchConditions returns without change when the conditions, the
 * object or the field is missing.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    /// <summary>
    /// https://www.m-files.com/mfws/resources/enumerations/mfstatustype.html
    /// </summary>
    public enum StatusFieldType
    {
        ID,
        Type,
        Version
    }

    [DataContract]
    [JsonConfEditor(NameMember = nameof(Field))]
    public class StatusField
    {
        /// <summary>
        /// Status field to set.
        /// </summary>
        [JsonConfEditor(IsRequired = true, HelpText = "Status field.")]
        [DataMember(Order = 1, Name = nameof(Field), IsRequired = false)]
        public StatusFieldType? Field { get; set; } = default;

        /// <summary>
        /// Not serialized and derived from Field on each read; a null Field matches no case and
        /// reaches the throw, so callers check Field.HasValue first or go through TryGetValue.
        /// </summary>
        [IgnoreDataMember]
        public MFilesAPI.MFStatusType? MFField
        {
            get
            {
                switch (Field)
                {
                    case StatusFieldType.ID:
                        return MFilesAPI.MFStatusType.MFStatusTypeObjectID;
                    case StatusFieldType.Type:
                        return MFilesAPI.MFStatusType.MFStatusTypeObjectTypeID;
                    case StatusFieldType.Version:
                        return MFilesAPI.MFStatusType.MFStatusTypeObjectVersion;
                }
                throw new ArgumentOutOfRangeException(nameof(Field), "Invalid status field.");
            }
        }

        public override string ToString()
        {
            // Returns an empty string when Field is unset.
            return Field?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Any failure, including an unset Field or an error from the vault lookup, gives null
        /// instead of an exception.
        /// </summary>
        public object TryGetValue(ObjVerEx obj)
        {
            try
            {
                return GetValue(obj);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object GetValue(ObjVerEx obj)
        {
            // A null object returns before MFField is read, so an unset Field does not throw in
            // this case.
            if (obj == null) return null;

            switch(MFField)
            {
                case MFilesAPI.MFStatusType.MFStatusTypeObjectID:
                    return obj.ID;
                case MFilesAPI.MFStatusType.MFStatusTypeObjectVersion:
                    return obj.Version;
                case MFilesAPI.MFStatusType.MFStatusTypeObjectTypeID:
                    // The object type is returned as a name string when the vault resolves it,
                    // unlike the ID and version, which come back as integers.
                    var name = obj.Vault?.ObjectTypeOperations?.GetObjectType(obj.Type)?.NameSingular;
                    return name ?? obj.Type.ToString(); // If not found in vault, using the ID for backwards compatibility.
            }
            throw new ArgumentOutOfRangeException(nameof(Field), "Invalid status field.");
        }

        public virtual void AddToSearchConditions(MFilesAPI.SearchConditions conditions, ObjVerEx obj)
        {
            if (conditions == null) return;
            if (obj == null) return;
            if (!Field.HasValue) return;
            if (MFField == null) return;

            // The type condition compares the numeric type ID as a lookup, while ID and version
            // compare as integers; the search therefore matches on the type ID even though
            // GetValue reports the type by name.
            switch (Field.Value)
            {
                case StatusFieldType.ID:
                    conditions.AddStatusCondition(
                                    MFField.Value,
                                    MFilesAPI.MFConditionType.MFConditionTypeEqual,
                                    MFilesAPI.MFDataType.MFDatatypeInteger,
                                    obj.ID);
                    break;
                case StatusFieldType.Type:
                    conditions.AddStatusCondition(
                                    MFField.Value,
                                    MFilesAPI.MFConditionType.MFConditionTypeEqual,
                                    MFilesAPI.MFDataType.MFDatatypeLookup,
                                    obj.Type);
                    break;
                case StatusFieldType.Version:
                    conditions.AddStatusCondition(
                                    MFField.Value,
                                    MFilesAPI.MFConditionType.MFConditionTypeEqual,
                                    MFilesAPI.MFDataType.MFDatatypeInteger,
                                    obj.Version);
                    break;
            }
        }
    }
}
