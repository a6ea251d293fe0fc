/*
 * Holds a configured choice of one object status property (ID, display ID, type, version or
 * deleted flag). It can read that property from an object version or add a search condition
 * matching it. Field holds the configured choice, and MFField maps it to the M-Files status type.
 * GetValue reads the value through that mapping, and TryGetValue turns any failure into null.
 * AddToSearchConditions adds one equality condition built from the given object's own value.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    /// <summary>
    /// Serialized as configuration; the editor shows Field as the name of each entry.
    /// </summary>
    [DataContract, JsonConfEditor(NameMember = "Field")]
    public class StatusField
    {

        /// <summary>
        /// Nullable so an unset entry can be stored; reading MFField throws while this is null.
        /// </summary>
        [DataMember(Order = 1, Name = "Field"), JsonConfEditor(IsRequired = true, HelpText = "Status field.")]
        public StatusFieldType? Field { get; set; }

        /// <summary>
        /// Not serialized; it is computed from Field on every read.
        /// </summary>
        [IgnoreDataMember]
        public MFStatusType? MFField
        {
            get
            {
                // The getter either returns one of the five mapped values or throws, so an unset
                // or unknown Field is an exception, never a null result.
                if (Field == null)
                    throw new ArgumentOutOfRangeException("Field", "Invalid status field.");

                switch (Field.Value)
                {
                    case StatusFieldType.ID:
                        return MFStatusType.MFStatusTypeObjectID;
                    case StatusFieldType.ExternalID:
                        return MFStatusType.MFStatusTypeExtID;
                    case StatusFieldType.Type:
                        return MFStatusType.MFStatusTypeObjectTypeID;
                    case StatusFieldType.Version:
                        return MFStatusType.MFStatusTypeObjectVersionID;
                    case StatusFieldType.Deleted:
                        return MFStatusType.MFStatusTypeDeleted;
                    default:
                        throw new ArgumentOutOfRangeException("Field", "Invalid status field.");
                }

            }
        }

        /// <summary>
        /// An unset Field gives an empty string rather than null.
        /// </summary>
        public override string ToString() => Field?.ToString() ?? string.Empty;

        /// <summary>
        /// Any exception, including one from an invalid Field, becomes null, so callers cannot tell
        /// a failure from a value that is null, such as a missing DisplayID.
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

        public virtual object GetValue(ObjVerEx obj)
        {
            // A null object returns null before Field is checked, so an invalid Field goes
            // unreported here.
            if (obj == null) return null;
            if (MFField == null) throw new ArgumentOutOfRangeException("Field", "Invalid status field.");

            // The return type varies by case: int for ID and version, string for display ID and
            // type, bool for deleted.
            switch (MFField.Value)
            {
                case MFStatusType.MFStatusTypeObjectID:
                    return obj.ID;
                case MFStatusType.MFStatusTypeExtID:
                    return obj.Info?.DisplayID;
                case MFStatusType.MFStatusTypeObjectTypeID:
                    // Prefers the object type's singular name from the vault; if any link in that
                    // chain is null, type 5 comes back as the text "5".
                    return obj.Vault?.ObjectTypeOperations?.GetObjectType(obj.Type)?.NameSingular ?? obj.Type.ToString();
                case MFStatusType.MFStatusTypeObjectVersionID:
                    return obj.Version;
                case MFStatusType.MFStatusTypeDeleted:
                    return obj.IsDeleted;
                default:
                    throw new ArgumentOutOfRangeException("Field", "Invalid status field.");
            }
        }

        /// <summary>
        /// The data type passed in each case matches the value supplied. The Type case passes the
        /// numeric obj.Type as a lookup, while GetValue returns the type's name.
        /// </summary>
        public virtual void AddToSearchConditions(SearchConditions conditions, ObjVerEx obj)
        {
            // Null conditions or a null object leave the collection unchanged.
            if (conditions == null || obj == null) return;
            // Reading MFField throws when Field is unset or unknown, so an invalid configuration
            // raises here instead of returning quietly.
            if (MFField == null) return;
            if (Field == null) return;

            switch (Field.Value)
            {
                case StatusFieldType.ID:
                    {
                        conditions.AddStatusCondition(MFField.Value, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeInteger, obj.ID);
                        break;
                    }
                case StatusFieldType.ExternalID:
                    {
                        conditions.AddStatusCondition(MFField.Value, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeText,
                            obj.Info?.DisplayID);
                        break;
                    }
                case StatusFieldType.Type:
                    {
                        conditions.AddStatusCondition(MFField.Value, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeLookup, obj.Type);
                        break;
                    }
                case StatusFieldType.Version:
                    {
                        conditions.AddStatusCondition(MFField.Value, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeInteger,
                            obj.Version);
                        break;
                    }
                case StatusFieldType.Deleted:
                    {
                        conditions.AddStatusCondition(MFField.Value, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeBoolean,
                            obj.IsDeleted);
                        break;
                    }
                default:
                    return;
            }
        }
    }
}
