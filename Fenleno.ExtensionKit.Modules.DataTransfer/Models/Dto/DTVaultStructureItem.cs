/*
 * Holds the identity shared by the vault structure DTOs: an optional id, a name, an alias and a
 * GUID. The public constructor insists on a name. The protected parameterless one lets subclasses
 * fill the properties from vault definitions instead.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto
{
    public abstract class DTVaultStructureItem
    {
        private string _alias;
        private string _guid;
        private int? _id;
        private string _name;

        protected DTVaultStructureItem(int? id, string name, string alias, string guid)
        {
            this.Id = id;
            this.Name = name ?? throw new System.ArgumentNullException(nameof(name));
            this.Alias = alias;
            this.Guid = guid;
        }

        protected DTVaultStructureItem()
        {
        }

        public int? Id
        {
            get => this._id;
            set => this._id = value;
        }

        public string Name 
        {
            get => this._name;
            set => this._name = value;
        }

        public string Alias
        {
            get => this._alias;
            // Blank or whitespace aliases are stored as null, so a null test on Alias is enough
            // elsewhere.
            set => this._alias = string.IsNullOrWhiteSpace(value) ? null : value;
        }

        public string Guid
        {
            get => this._guid;
            set => this._guid = string.IsNullOrWhiteSpace(value) ? null : value;
        }

        /// <summary>
        /// Returns the first usable identifier in the order Alias, Guid, Name, Id, or an empty
        /// string if none is usable. For example, Alias "  " (stored as null), Guid null and Name
        /// "Invoice" gives "Invoice".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(this.Alias) == false)
            {
                return this.Alias;
            }

            if (string.IsNullOrWhiteSpace(this.Guid) == false)
            {
                return this.Guid;
            }

            if (string.IsNullOrWhiteSpace(this.Name) == false)
            {
                return this.Name;
            }

            if (this.Id != null)
            {
                return this.Id.ToString();
            }

            return string.Empty;
        }
    }
}
