/*
 * Configuration entry that names one object status field (ID, external ID, type, version or
 * deleted flag) and maps it to the matching MFStatusType. The mapping drives both reading that
 * field's value from a source object and adding an equality search condition on it. TryGetValue
 * wraps GetValue so that any failure becomes null.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using MFilesAPI;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    [JsonConfEditor(NameMember = "Field")]
    public class TargetVaultStatusField
    {
        [DataMember(Order = 1, Name = "Field")]
        [JsonConfEditor(IsRequired = true, HelpText = "Status field.")]
        public StatusFieldType? Field { get; set; }

        /// <summary>
        /// Never returns null: a null or unlisted Field falls to the default branch and throws.
        /// </summary>
        [IgnoreDataMember]
        public MFStatusType? MFField
        {
            get
            {
                switch (Field)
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
                        throw new ArgumentOutOfRangeException("Field", $"Invalid status field.");
                }
            }
        }

        /// <summary>
        /// Gives an empty string when no field is chosen.
        /// </summary>
        public override string ToString() => Field?.ToString() ?? string.Empty;

        /// <summary>
        /// Returns null for a null source object; an unset Field throws through MFField. For
        /// example, Field = Version on version 3 of an object returns 3.
        /// </summary>
        public virtual object GetValue(Vault targetVault, ObjVerEx sourceObj)
        {
            if (sourceObj == null)
                return null;

            var mfField = MFField;
            switch (mfField)
            {
                case MFStatusType.MFStatusTypeObjectID:
                    return sourceObj.ID;
                case MFStatusType.MFStatusTypeExtID:
                    return sourceObj.Info.DisplayID;
                case MFStatusType.MFStatusTypeObjectVersionID:
                    return sourceObj.Version;
                case MFStatusType.MFStatusTypeObjectTypeID:
                    // Returns the object type's singular name and falls back to the numeric type
                    // ID as text if any link in the lookup chain is null.
                    return sourceObj.Vault?.ObjectTypeOperations?.GetObjectType(sourceObj.Type)?.NameSingular ?? sourceObj.Type.ToString();
                case MFStatusType.MFStatusTypeDeleted:
                    return sourceObj.IsDeleted;
                default:
                    throw new ArgumentOutOfRangeException("Field", $"Invalid status field.");
            }
        }

        /// <summary>
        /// Appends one "equals" status condition whose value is taken from the source object, so a
        /// search matches objects that share that status value. Nothing is added for null
        /// conditions or a null source object.
        /// </summary>
        public virtual void AddToSearchConditions(SearchConditions conditions, Vault targetVault, ObjVerEx sourceObj)
        {
            if (conditions == null || sourceObj == null)
                return;

            var mfField = MFField;
            if (mfField == null)
                return;

            switch (Field)
            {
                case StatusFieldType.ID:
                    conditions.AddStatusCondition(MFField.Value, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeInteger, sourceObj.ID);
                    break;
                case StatusFieldType.ExternalID:
                    conditions.AddStatusCondition(MFField.Value, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeText, sourceObj.Info.DisplayID);
                    break;
                // Unlike GetValue, which returns the type's name, this compares by the numeric
                // object type ID as a lookup.
                case StatusFieldType.Type:
                    conditions.AddStatusCondition(MFField.Value, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeLookup, sourceObj.Type);
                    break;
                case StatusFieldType.Version:
                    conditions.AddStatusCondition(MFField.Value, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeInteger, sourceObj.Version);
                    break;
                case StatusFieldType.Deleted:
                    conditions.AddStatusCondition(MFField.Value, MFConditionType.MFConditionTypeEqual, MFDataType.MFDatatypeBoolean, sourceObj.IsDeleted);
                    break;
            }
        }

        /// <summary>
        /// Returns null both for a null source object and for any exception, including an unset
        /// Field, so callers cannot tell these cases apart.
        /// </summary>
        public object TryGetValue(Vault targetVault, ObjVerEx sourceObj)
        {
            try
            {
                return GetValue(targetVault, sourceObj);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
