/*
 * Base for the typed property wrappers. It holds the identity of a vault property definition (ID,
 * name, semantic alias, GUID) and requires subclasses to expose a typed value and a conversion
 * back to a vault PropertyValue. It also offers helpers that resolve an object's owner or parent
 * chain into lookup IDs.
 */
using System;
using MFilesAPI;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties {
    public abstract class DTProperty {
        public abstract DTDataType DataType { get; }
        public string Name { get; set; }
        public int Id { get; set; }
        public string Alias { get; set; }
        public string Guid { get; set; }
        public abstract object Value { get; }
        public abstract PropertyValue ToMFilesProperty(Vault vault);

        protected DTProperty(int id, string name, string alias, string guid) {
            Id = id;
            // Name is the only identity field that must be non-null here; alias and GUID may be
            // null.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Alias = alias;
            Guid = guid;
        }
        protected DTProperty(PropertyDefAdmin def) {
            if(def?.PropertyDef == null) {
                throw new ArgumentNullException(nameof(def),"Empty property definition.");
            }
            Name = def.PropertyDef.Name;
            Guid = def.PropertyDef.GUID;
            Id = def.PropertyDef.ID;
            // Alias takes the SemanticAliases text, or null when none is set.
            Alias = def.SemanticAliases?.Value;
        }
        /// <summary>
        /// Returns the most specific available identifier: alias first, then GUID, then a
        /// non-negative ID, then the name. With a blank alias and GUID and an Id of 5, the result
        /// is "5". The name is reached only when Id is negative.
        /// </summary>
        public override string ToString() {
            if (!string.IsNullOrWhiteSpace(Alias)) {
                return Alias;
            }
            if (!string.IsNullOrWhiteSpace(Guid)) {
                return Guid;
            }
            if (Id >= 0) {
                return Id.ToString();
            }
            if (!string.IsNullOrWhiteSpace(Name)) {
                return Name;
            }
            return string.Empty;

        }

        /// <summary>
        /// Walks up the owner chain recursively. The owner's owner is resolved first so its lookup
        /// ID can be passed into the conversion of the owner's title, with -1 when there is none.
        /// Returns null when obj or its owner is null.
        /// </summary>
        protected int? GetOrCreateOwner(DTObject obj,Vault vault) {

            int? ownerOwnerId=
                obj?.Owner!=null
                && obj.Owner.Owner!=null
                ? GetOrCreateOwner(obj.Owner, vault):
                null;
            TypedValue ownerValue = 
                obj==null || obj.Owner==null
                ? null
                : obj.Owner.Title.ConvertTo(
                        MFDataType.MFDatatypeLookup,
                        vault,
                        true,
                        obj?.Owner?.Type?.Id ?? -1,
                        obj?.Owner?.Class?.Id ?? -1,
                        true,
                        60,
                        ownerOwnerId ?? -1
                    );
            return ownerValue?.GetLookupID();
        }
        /// <summary>
        /// Mirrors GetOrCreateOwner for the parent chain. It passes -1 in the argument position
        /// that GetOrCreateOwner uses for the owner's owner, and puts the parent-of-parent ID in
        /// the next position.
        /// </summary>
        protected int? GetOrCreateParent(DTObject obj, Vault vault) {

            int? parentOfParentId =
                obj?.Parent != null
                && obj.Parent.Parent != null
                ? GetOrCreateParent(obj.Parent, vault) :
                null;
            TypedValue parentValue =
                obj == null || obj.Parent == null
                ? null
                : obj.Parent.Title.ConvertTo(
                        MFDataType.MFDatatypeLookup,
                        vault,
                        true,
                        obj?.Parent?.Type?.Id ?? -1,
                        obj?.Parent?.Class?.Id ?? -1,
                        true,
                        60,
                        -1,
                        parentOfParentId ?? -1
                    );
            return parentValue?.GetLookupID();
        }
    }
}
