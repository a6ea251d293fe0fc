/*
 * Describes an object type by id, name, alias and GUID, built from explicit values or from an
 * ObjTypeAdmin definition.
 */
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto
{
    public class DTObjectType
        : DTVaultStructureItem
    {
        public DTObjectType(int? id, string name, string alias, string guid)
            : base(id, name, alias, guid)
        {
        }

        public DTObjectType(ObjTypeAdmin def)
        {
            if (def?.ObjectType == null)
            {
                throw new System.ArgumentNullException(nameof(def), "Empty object definition.");
            }
            
            // The singular form of the type name is used as Name.
            this.Name = def.ObjectType.NameSingular;
            this.Id = def.ObjectType.ID;
            this.Alias = def.SemanticAliases?.Value;
            this.Guid = def.ObjectType.GUID;
        }
    }
}
