/*
 * JSON form of a single-select lookup: the referenced object plus the GUID of the vault that holds
 * it. ToCanonical resolves the reference in that vault through the connection's session manager.
 * The canonical DTLookupProperty therefore holds the object as found in the vault, not the copy
 * read from JSON.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Fenleno.ExtensionKit.Common.FileTransfer.Models;
using Fenleno.ExtensionKit.Common.HTTP.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Managers;
using DTDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using PropertyPVDto = Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties.DTLookupProperty;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Json.Properties
{
    [Description("Lookup")]
    [SuppressMessage("Blocker Code Smell", "S3459:Unassigned members should be removed", Justification = "It is a JSON object."), ExcludeFromCodeCoverage]
    public class DTJsonLookupProperty
        : DTJsonProperty
    {
        public DTJsonLookupProperty()
        {
        }

        public DTJsonLookupProperty(PropertyPVDto dto) : base(dto)
        {
            this.DataType = DTJsonDataType.Lookup;
            this.VaultGuid = dto?.VaultGuid;
            this.Value = dto?.LookupValue;
        }

        /// <summary>
        /// Required.Always demands that "vaultGuid" and "value" be present and non-null in JSON.
        /// The null checks in ToCanonical still matter for instances built from a dto or set in
        /// code.
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "vaultGuid")]
        public string VaultGuid { get; set; }
        
        [JsonProperty(Required = Required.Always, PropertyName = "value")]
        public IFileSystemObject Value { get; set; }

        public override object GetValue()
        {
            return this.Value;
        }

        public override DTDto.Properties.DTProperty ToCanonical(FileSystemConnection connection)
        {
            IFileSystemObject lookupValue = null;
            // With no vault GUID no lookup is attempted, and the canonical value is null.
            if (this.VaultGuid != null)
            {
                // A null link anywhere in the chain, or a GUID with no session, yields null and
                // the exception below.
                IFileSystemConnection lookupConnection = connection?.VaultManager?.SessionManager?.GetConnection(this.VaultGuid);
                if (lookupConnection == null)
                {
                    throw new NotFoundHttpException($"Invalid lookup property '{this.Name}' value vault GUID '{this.VaultGuid}'.");
                }

                // With a valid vault but a null Value, the vault is still checked and the
                // canonical value is null.
                if (this.Value != null)
                {
                    // GetLookup turns the JSON object into a lookup that the target vault
                    // resolves; a null result means the object is not found there.
                    lookupValue = lookupConnection.GetObject(this.Value.GetLookup());
                    if (lookupValue == null)
                    {
                        throw new NotFoundHttpException($"Invalid lookup property '{this.Name}' value '{this.Value}'.");
                    }
                }
            }

            return new PropertyPVDto(this.ID, this.Name, this.Alias, this.Guid, lookupValue);
        }
    }
}
