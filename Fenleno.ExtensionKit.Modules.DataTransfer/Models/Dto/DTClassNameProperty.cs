/*
 * Wraps a vault property definition as its identity plus a data type. It can be built from
 * explicit values or from a PropertyDefAdmin read through the M-Files API, and the second path
 * converts the M-Files type with ToDTDataType.
 */
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto
{
    public class DTClassNameProperty
        : DTVaultStructureItem
    {
        private DTDataType _dataType;
        
        public DTDataType DataType
        {
            get => this._dataType;
            set => this._dataType = value;
        }

        public DTClassNameProperty(int? id, string name, string alias, string guid, DTDataType dataType)
            : base(id, name, alias, guid)
        {
            this.DataType = dataType;
        }

        public DTClassNameProperty(PropertyDefAdmin def)
        {
            // The null-conditional check rejects both a null def and a def without a PropertyDef,
            // throwing before any field is set.
            if (def?.PropertyDef == null)
            {
                throw new System.ArgumentNullException(nameof(def), "Empty property definition.");
            }

            this.Name = def.PropertyDef.Name;
            this.Guid = def.PropertyDef.GUID;
            this.Id = def.PropertyDef.ID;
            this.Alias = def.SemanticAliases?.Value;
            // Throws DataTransferException for an M-Files type with no mapping, so a property of
            // an unsupported type cannot be wrapped.
            this.DataType = def.PropertyDef.DataType.ToDTDataType();
        }
    }
}
