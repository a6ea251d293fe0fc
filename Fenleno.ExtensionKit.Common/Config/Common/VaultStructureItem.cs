/*
 * Identifies one vault structure element, an object type, class or property definition, by any of
 * alias, GUID, ID or name, and resolves it against a vault. The three Resolve methods share one
 * pattern: pick the first filled identifier, turn it into a numeric ID, then load the element by
 * that ID and wrap any failure in an exception naming the element kind. ToString gives a display
 * label using a different precedence than resolution.
 */
using MFilesAPI;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public class VaultStructureItem
    {
        #region Config
        [DataMember(Order = 10, Name = "Alias")]
        [JsonConfEditor(
            Label = "Alias",
            HelpText = "Alias.",
            IsRequired = false)]
        public string Alias { get; set; }

        [DataMember(Order = 11, Name = "Guid")]
        [JsonConfEditor(
            Label = "Guid",
            HelpText = "Guid.",
            IsRequired = false)]
        public string Guid { get; set; }

        [DataMember(Order = 12, Name = "Id")]
        [JsonConfIntegerEditor(
            Label = "Id",
            HelpText = "Id.",
            IsRequired = false,
            Min = 0)]
        public int? Id { get; set; }

        [DataMember(Order = 13, Name = "Name")]
        [JsonConfEditor(
            Label = "Name",
            HelpText = "Name.",
            IsRequired = false)]
        public string Name { get; set; }
        #endregion

        /// <summary>
        /// Precedence here is Alias, Guid, Name, then Id, with whitespace-only strings treated as
        /// empty. An item with only Id 0 prints "0", and an item with nothing set prints an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(Alias))
                return Alias;
            else if (!string.IsNullOrWhiteSpace(Guid))
                return Guid;
            else if (!string.IsNullOrWhiteSpace(Name))
                return Name;
            else if (Id != null)
                return Id.ToString();
            else
                return string.Empty;
        }

        /// <summary>
        /// Resolution tries Alias, Guid, Id, then Name, so an item with both Id 7 and a Name
        /// resolves by 7 and ignores the name. Name matching is exact against the singular name and
        /// takes the first match. A null vault or an unmatched name leaves the ID null, which ends
        /// in the wrapped exception.
        /// </summary>
        public ObjType ResolveObjType(Vault vault)
        {
            int? objTypeId = null;
            ObjType objType = null;
            if (!string.IsNullOrWhiteSpace(Alias))
                objTypeId = vault?.ObjectTypeOperations?.GetObjectTypeIDByAlias(Alias);
            else if (!string.IsNullOrWhiteSpace(Guid))
                objTypeId = vault?.ObjectTypeOperations?.GetObjectTypeIDByGUID(Guid);
            else if (Id != null)
                objTypeId = Id;
            else if (!string.IsNullOrWhiteSpace(Name))
                objTypeId = vault?.ObjectTypeOperations?.GetObjectTypes()?.Cast<ObjType>()?
                    .FirstOrDefault(o => o?.NameSingular == Name)?.ID;

            // Only the load by ID sits inside this try. A null or negative ID, or a null result,
            // becomes "Invalid object type set." with the cause as inner exception, while failures
            // of the alias and GUID lookups above propagate unwrapped.
            try
            {
                if (objTypeId != null && objTypeId >= 0)
                    objType = vault?.ObjectTypeOperations?.GetObjectType(objTypeId.Value);
                if (objType == null)
                    throw new Exception("Not resolved.");
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid object type set.", ex);
            }
            return objType;
        }

        /// <summary>
        /// Class names are searched type by type: for each object type its classes are listed, and
        /// the loop stops at the first type holding a class with that exact name. A name shared by
        /// classes of two types therefore resolves to the class under the type listed first.
        /// </summary>
        public ObjectClass ResolveObjClass(Vault vault)
        {
            int? objClassId = null;
            ObjectClass objClass = null;
            if (!string.IsNullOrWhiteSpace(Alias))
                objClassId = vault?.ClassOperations?.GetObjectClassIDByAlias(Alias);
            else if (!string.IsNullOrWhiteSpace(Guid))
                objClassId = vault?.ClassOperations?.GetObjectClassIDByGUID(Guid);
            else if (Id != null)
                objClassId = Id;
            else if (!string.IsNullOrWhiteSpace(Name))
                foreach (var classId in vault?.ObjectTypeOperations?.GetObjectTypes()?.Cast<ObjType>()?.Select(o => o?.ID) ?? new List<int?>())
                    if (classId != null && (objClassId = vault?.ClassOperations?.GetObjectClasses(classId.Value)?.Cast<ObjectClass>()?
                        .FirstOrDefault(o => o?.Name == Name)?.ID) != null)
                        break;

            try
            {
                if (objClassId != null && objClassId >= 0)
                    objClass = vault?.ClassOperations?.GetObjectClass(objClassId.Value);
                if (objClass == null)
                    throw new Exception("Not resolved.");
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid object class set.", ex);
            }
            return objClass;
        }

        /// <summary>
        /// Follows the same pattern for property definitions, matching Name exactly against each
        /// definition's name and wrapping failures as "Invalid property set."
        /// </summary>
        public PropertyDef ResolveProperty(Vault vault)
        {
            int? propId = null;
            PropertyDef prop = null;
            if (!string.IsNullOrWhiteSpace(Alias))
                propId = vault?.PropertyDefOperations?.GetPropertyDefIDByAlias(Alias);
            else if (!string.IsNullOrWhiteSpace(Guid))
                propId = vault?.PropertyDefOperations?.GetPropertyDefIDByGUID(Guid);
            else if (Id != null)
                propId = Id;
            else if (!string.IsNullOrWhiteSpace(Name))
                propId = vault?.PropertyDefOperations?.GetPropertyDefs()?.Cast<PropertyDef>()?
                    .FirstOrDefault(o => o?.Name == Name)?.ID;

            try
            {
                if (propId != null && propId >= 0)
                    prop = vault?.PropertyDefOperations?.GetPropertyDef(propId.Value);
                if (prop == null)
                    throw new Exception("Not resolved.");
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid property set.", ex);
            }
            return prop;
        }
    }
}
