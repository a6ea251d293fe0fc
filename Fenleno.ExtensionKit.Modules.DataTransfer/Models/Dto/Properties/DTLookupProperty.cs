/*
 * A lookup property holds one DTObject as its value and converts it in both directions. It can be
 * set directly, read from an M-Files PropertyValue through MFilesToDtoConverter (the visited and
 * parents collections are passed through to that converter), or mapped from another DTProperty
 * with an ObjectMapper. When written back, ToMFilesProperty builds a typed value that refers to
 * the item by ID when the ID is non-negative, and otherwise by title together with its class,
 * owner and parent.
 */
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Logging;
using Fenleno.ExtensionKit.Modules.DataTransfer.Attributes;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Mapping;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties
{
    public class DTLookupProperty : DTProperty
    {
        public DTLookupProperty(Int32 id, string name, string alias, string guid, DTObject value) : base(id, name, alias, guid)
        {
            LookupValue = value;
        }

        public DTLookupProperty(PropertyDefAdmin def) : base(def)
        {
        }

        public DTLookupProperty(PropertyDefAdmin def, PropertyValue property, Vault vault, bool downloadFiles, Dictionary<string,DTObject> visited, HashSet<string> parents) :
            base(def)
        {
            // A missing property or typed value leaves lookup null, so LookupValue becomes null
            // instead of throwing.
            Lookup lookup = property?.TypedValue?.GetValueAsLookup() ;
            LookupValue = lookup != null? MFilesToDtoConverter.ToDTObject(lookup, vault, downloadFiles, visited, parents) : null;
        }

        public DTLookupProperty(PropertyDefAdmin def, DTProperty sourceProperty, DTDataType valueType, ObjectMapper mapper, DTObject @object) : base(def)
        {
            var value = sourceProperty?.Value;
            switch (valueType)
            {
                case DTDataType.Lookup:
                case DTDataType.Lookups:
                    // A multi-select source keeps only its first item, so [A, B] becomes A, and an
                    // empty list gives null.
                    var dtObject = (value as DTObject) ?? (value as List<DTObject>)?.FirstOrDefault();
                    if (mapper != null && dtObject != null)
                    {
                        // Real objects and value-list items use different mapper methods. Only
                        // value-list mapping also receives the source property and the target
                        // object. Without a mapper, the source object is kept unchanged.
                        dtObject = dtObject.RealObject ? mapper.MapRealObject(dtObject) : mapper.MapVlItem(dtObject, sourceProperty, @object);
                    }
                    LookupValue = dtObject;
                    return;
                default:
                    throw new InvalidOperationException($"Mapping from {valueType} to Lookup values is not supported.");
            }
        }

        public override DTDataType DataType => DTDataType.Lookup;

        public override object Value => LookupValue;
        public DTObject LookupValue { get; set; }

        public override PropertyValue ToMFilesProperty(Vault vault)
        {
            return new PropertyValue
            {
                PropertyDef = Id,
                TypedValue = ToTypedValue(vault)
            };
        }

        TypedValue ToTypedValue(Vault vault)
        {
            if (LookupValue == null)
                return TypedValueCreate.CreateEmptyTypedValue(DTDataTypeConvert.ToMFDataType(DataType));
            var dtObjectType = LookupValue.Type;
            int? lookupTypeId;
            if (dtObjectType == null)
            {
                lookupTypeId = new int?();
            }
            else
            {
                lookupTypeId = dtObjectType.Id;
            }
            // The type ID must be set. The error message depends on whether the item is a real
            // object or a value-list item.
            if (lookupTypeId == null)
                throw new DataTransferException(!this.LookupValue.RealObject ? "Value list ID not set." : "Object type ID not set.");
            // A non-negative ID refers to an existing item, so it is converted directly by ID.
            if (LookupValue.ID >= 0)
                return ConvertFromNetType.ConvertTo(LookupValue.ID, DTDataTypeConvert.ToMFDataType(DataType), vault, LookupValue.Type.Id ?? -1);
            int? ownerId = new int?();
            // Owner and parent IDs are resolved only when the owner or parent is not a real
            // object. Otherwise they stay null and are passed on as -1.
            if (this.LookupValue?.Owner != null && !LookupValue.Owner.RealObject)
                ownerId = GetOrCreateOwner(LookupValue, vault);
            int? parentId = new int?();
            if (this.LookupValue?.Parent != null)
            {
                if (!LookupValue.Parent.RealObject)
                    parentId = GetOrCreateParent(LookupValue, vault);
            }
            return LookupValue == null? null : ConvertFromNetType.ConvertTo(LookupValue.Title, DTDataTypeConvert.ToMFDataType(DataType), vault, true, LookupValue.Type.Id ?? -1, LookupValue.Class?.Id ?? -1, true, 60, ownerId ?? -1, parentId ?? -1);
        }

    }
}
