/*
 * Holds up to four identifiers (alias, GUID, id, name) for an object type, class or property,
 * either given directly or copied from configuration, and tests them against the module's DTO
 * identifiers and M-Files admin objects. Each Matches overload tries the identifiers in the order
 * alias, GUID, id, name. It returns true at the first identifier that is set on this source and
 * equal to its counterpart. Identifiers left blank or null are skipped, so a source with none set
 * never matches anything. Class GUIDs are not read from the class admin object but resolved
 * through a vault, which is why that overload takes an optional vault.
 */
using System;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Mapping
{
    public class MappingSource
    {
        public MappingSource(string alias, string guid, int? id, string name)
        {
            Alias = alias;
            Guid = guid;
            Id = id;
            Name = name;
        }

        /// <summary>
        /// A null config leaves every identifier null, giving a source that ToString renders as an
        /// empty string and that no Matches overload accepts.
        /// </summary>
        public MappingSource(Config.Mapping.MappingSource config)
        {
            Alias = config?.Alias;
            Guid = config?.Guid;
            Id = config?.Id;
            Name = config?.Name;
        }

        /// <summary>
        /// The alias.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// The GUID.
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// The object type or class Id.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// The name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Returns the first non-blank identifier, but in the order alias, GUID, name, id, so name
        /// takes precedence over id here, unlike in Matches; for example Alias " ", Guid null, Name
        /// "Invoice" and Id 5 gives "Invoice".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(Alias))
                return Alias;
            if (!string.IsNullOrWhiteSpace(Guid))
                return Guid;
            if (!string.IsNullOrWhiteSpace(Name))
                return Name;
            if (Id != null)
                return Id.ToString();
            return string.Empty;
        }

        #region Matches

        /// <summary>
        /// Matching is an OR over the set identifiers: a source with Alias "a" and Id 5 matches a
        /// type whose alias is "b" but whose Id is 5. String identifiers are compared with ==,
        /// which is ordinal and case-sensitive. A null argument makes every comparison against a
        /// set identifier fail, so the result is false.
        /// </summary>
        public bool Matches(DTObjectType identifier)
        {
            if (!string.IsNullOrWhiteSpace(Alias))
                if (Alias == identifier?.Alias)
                    return true;
            if (!string.IsNullOrWhiteSpace(Guid))
                if (Guid == identifier?.Guid)
                    return true;
            if (Id != null)
                if (Id == identifier?.Id)
                    return true;
            if (!string.IsNullOrWhiteSpace(Name))
                if (Name == identifier?.Name)
                    return true;
            return false;
        }

        public bool Matches(DTObjectClass identifier)
        {
            if (!string.IsNullOrWhiteSpace(Alias))
                if (Alias == identifier?.Alias)
                    return true;
            if (!string.IsNullOrWhiteSpace(Guid))
                if (Guid == identifier?.Guid)
                    return true;
            if (Id != null)
                if (Id == identifier?.Id)
                    return true;
            if (!string.IsNullOrWhiteSpace(Name))
                if (Name == identifier?.Name)
                    return true;
            return false;
        }

        public bool Matches(DTProperty identifier)
        {
            if (!string.IsNullOrWhiteSpace(Alias))
                if (Alias == identifier?.Alias)
                    return true;
            if (!string.IsNullOrWhiteSpace(Guid))
                if (Guid == identifier?.Guid)
                    return true;
            if (Id != null)
                if (Id == identifier?.Id)
                    return true;
            if (!string.IsNullOrWhiteSpace(Name))
                if (Name == identifier?.Name)
                    return true;
            return false;
        }

        /// <summary>
        /// The alias is compared against the whole SemanticAliases.Value string rather than against
        /// individual entries within it.
        /// </summary>
        public bool Matches(MFilesAPI.IPropertyDefAdmin identifier)
        {
            if (!string.IsNullOrWhiteSpace(Alias))
                if (Alias == identifier?.SemanticAliases?.Value)
                    return true;
            if (!string.IsNullOrWhiteSpace(Guid))
                if (Guid == identifier?.PropertyDef?.GUID)
                    return true;
            if (Id != null)
                if (Id == identifier?.PropertyDef?.ID)
                    return true;
            if (!string.IsNullOrWhiteSpace(Name))
                if (Name == identifier?.PropertyDef?.Name)
                    return true;
            return false;
        }

        /// <summary>
        /// Only the singular name of the object type is compared, so a configured plural name does
        /// not match.
        /// </summary>
        public bool Matches(MFilesAPI.IObjectTypeAdmin identifier)
        {
            if (!string.IsNullOrWhiteSpace(Alias))
                if (Alias == identifier?.SemanticAliases?.Value)
                    return true;
            if (!string.IsNullOrWhiteSpace(Guid))
                if (Guid == identifier?.ObjectType?.GUID)
                    return true;
            if (Id != null)
                if (Id == identifier?.ObjectType?.ID)
                    return true;
            if (!string.IsNullOrWhiteSpace(Name))
                if (Name == identifier?.ObjectType?.NameSingular)
                    return true;
            return false;
        }

        public bool Matches(MFilesAPI.IObjectClassAdmin identifier, MFilesAPI.Vault vault = null)
        {
            if (!string.IsNullOrWhiteSpace(Alias))
                if (Alias == identifier?.SemanticAliases?.Value)
                    return true;
            // Without a vault, GetClassGuid returns null, so a source that has only a GUID cannot
            // match a class, and matching falls through to the Id and Name checks.
            if (!string.IsNullOrWhiteSpace(Guid))
                if (Guid == GetClassGuid(identifier, vault))
                    return true;
            if (Id != null)
                if (Id == identifier?.ID)
                    return true;
            if (!string.IsNullOrWhiteSpace(Name))
                if (Name == identifier?.Name)
                    return true;
            return false;
        }

        /// <summary>
        /// Resolves the class ID to its GUID through the vault. Any exception during resolution is
        /// caught and turned into null, so a failed lookup makes only the GUID comparison fail.
        /// </summary>
        private static string GetClassGuid(MFilesAPI.IObjectClassAdmin identifier, MFilesAPI.Vault vault)
        {
            if (vault == null || identifier == null) return null;
            try
            {
                var mfi = new MFiles.VAF.Configuration.MFIdentifier(identifier.ID);
                mfi.Resolve(vault, typeof(MFilesAPI.ObjectClass), false);
                return mfi.Guid;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion Matches
    }
}
