/*
 * JSON form of a multi-select lookup: a list of referenced objects and the GUID of the vault they
 * belong to. ToCanonical opens one connection for that vault and resolves each listed object in
 * turn, building the list for the canonical DTLookupsProperty. A single unresolved item stops the
 * whole conversion with NotFoundHttpException.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Common.FileTransfer.Models;
using Fenleno.ExtensionKit.Common.HTTP.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Managers;
using DTDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using PropertyPVDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties.DTLookupsProperty;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    [Description("Lookups")]
    [SuppressMessage("Blocker Code Smell", "S3459:Unassigned members should be removed", Justification = "It is a JSON object."), ExcludeFromCodeCoverage]
    public class DTJsonLookupsProperty
        : DTJsonProperty
    {
        public DTJsonLookupsProperty()
        {
        }

        public DTJsonLookupsProperty(PropertyPVDto dto) : base(dto)
        {
            this.DataType = DTJsonDataType.Lookups;
            this.VaultGuid = dto?.VaultGuid;
            this.Value = dto?.LookupValues;
        }

        
        /// <summary>
        /// "vaultGuid" must be present and non-null in JSON. "value" may be omitted because its
        /// Required setting is Default.
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "vaultGuid")]
        public string VaultGuid { get; set; }
        
        [JsonProperty(Required = Required.Default, PropertyName = "value")]
        public List<IFileSystemObject> Value { get; set; }

        public override object GetValue()
        {
            return this.Value;
        }

        public override DTDto.Properties.DTProperty ToCanonical(FileSystemConnection connection)
        {
            List<IFileSystemObject> lookupValues = null;
            // With no vault GUID the canonical list stays null, unlike the empty list produced
            // when the GUID is set but no items are given.
            if (this.VaultGuid != null)
            {
                // The connection is resolved once per call and reused for every item.
                IFileSystemConnection lookupConnection = connection?.VaultManager?.SessionManager?.GetConnection(this.VaultGuid);
                if (lookupConnection == null)
                {
                    throw new NotFoundHttpException($"Invalid lookup property '{this.Name}' value vault GUID '{this.VaultGuid}'.");
                }

                lookupValues = new List<IFileSystemObject>();
                // A null Value gives an empty result list whenever VaultGuid is set, because "value"
                // is optional in JSON.
                foreach (IFileSystemObject item in this.Value ?? new List<IFileSystemObject>())
                {
                    IFileSystemObject lookupValue = lookupConnection.GetObject(item.GetLookup());
                    if (lookupValue == null)
                    {
                        throw new NotFoundHttpException($"Invalid lookup property '{this.Name}' goup item {item}.");
                    }
                    
                    // Items keep their input order, and duplicates are looked up and added again.
                    // A result is therefore as long as the input.
                    lookupValues.Add(lookupValue);
                }
            }

            return new PropertyPVDto(this.ID, this.Name, this.Alias, this.Guid, lookupValues);
        }
    }
}
