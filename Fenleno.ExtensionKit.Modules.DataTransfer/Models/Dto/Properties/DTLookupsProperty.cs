using MFiles.VAF.MultiserverMode;
using MFilesAPI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Mapping;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties
{
  /// <summary>
  /// Multi-select lookup property of a data transfer object.
  /// </summary>
  public class DTLookupsProperty : DTProperty
  {
    private List<DTObject> lookupsValue;

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="DTLookupsProperty"/> class.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <param name="name">The name.</param>
    /// <param name="alias">The alias.</param>
    /// <param name="guid">The guid.</param>
    /// <param name="value">The value.</param>
    public DTLookupsProperty(int id, string name, string alias, string guid, IEnumerable<DTObject> value)
      : base(id, name, alias, guid)
    {
      // A null input keeps LookupsValue null rather than empty; ToTypedValue treats both as an
      // empty value.
      this.LookupsValue = value != null ? value.ToList() : null;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DTLookupsProperty"/> class.
    /// </summary>
    /// <param name="def">The def.</param>
    public DTLookupsProperty(PropertyDefAdmin def)
      : base(def)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DTLookupsProperty"/> class.
    /// </summary>
    /// <param name="def">The def.</param>
    /// <param name="property">The property.</param>
    /// <param name="vault">The vault.</param>
    /// <param name="downloadFiles">The download files.</param>
    /// <param name="visited">The visited.</param>
    /// <param name="parents">The parents.</param>
    public DTLookupsProperty(PropertyDefAdmin def, PropertyValue property, Vault vault, bool downloadFiles, Dictionary<string, DTObject> visited, HashSet<string> parents)
      : base(def)
    {
      // A missing property or typed value yields an empty list, never null, so the exported
      // property always carries a list.
      var lookupArray = property?.TypedValue?.GetValueAsLookups() as IEnumerable;

      // If Lookups is null, create an empty list.
      if (lookupArray == null)
        lookupArray = new List<Lookup>();

      // Convert each lookup to a DTObject.
      var dtObjectList = new List<DTObject>();
      foreach (var item in lookupArray)
      {
        // Skip null lookups.
        Lookup lookup = item as Lookup;
        if (lookup == null)
          continue;

        // Each lookup gets its own copy of the parents set, so entries added while converting one
        // branch do not leak into its siblings.
        var dtObj = MFilesToDtoConverter.ToDTObject(lookup, vault, downloadFiles, visited, Clone(parents));

        // Skip null or blank.
        if (dtObj == null)
          continue;

        dtObjectList.Add(dtObj);
      }

      // Add a new list to the property.
      this.LookupsValue = dtObjectList;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DTLookupsProperty"/> class.
    /// </summary>
    /// <param name="def">The def.</param>
    /// <param name="sourceProperty">The source property.</param>
    /// <param name="valueType">Type of the value.</param>
    /// <param name="mapper">The mapper.</param>
    /// <param name="object">The object.</param>
    /// <exception cref="System.InvalidOperationException"></exception>
    public DTLookupsProperty(PropertyDefAdmin def, DTProperty sourceProperty, DTDataType valueType, ObjectMapper mapper, DTObject @object) : base(def)
    {
      var value = sourceProperty?.Value;
      if (value == null)
      {
        return;
      }

      switch (valueType)
      {
        case DTDataType.Lookup:
        case DTDataType.Lookups:
          // Lookup and Lookups sources share one path; a single DTObject is wrapped into a
          // one-item list.
          this.LookupsValue = MapDTLookupsProperty(sourceProperty, mapper, @object, value);
          break;
        default:
          throw new InvalidOperationException($"Mapping from {valueType} to Lookups values is not supported.");
      }
    }

    /// <summary>
    /// Returns null, not an empty list, when there is no mapper, the value is neither a DTObject
    /// nor a List of DTObject, or every item maps to null.
    /// </summary>
    private static List<DTObject> MapDTLookupsProperty(DTProperty sourceProperty, ObjectMapper mapper, DTObject @object, object value)
    {
      var valuesToIterate = value as List<DTObject>;
      if (!(value is List<DTObject>))
      {
        var dtObject = value as DTObject;
        valuesToIterate = dtObject != null ? new List<DTObject>() { dtObject } : null;
      }

      if (mapper == null || valuesToIterate == null)
      {
        return null;
      }

      List<DTObject> mappedObjects = null;

      foreach (var item in valuesToIterate)
      {
        if (item == null)
          continue;

        // Real objects map by identity; value list items map in the context of the source property
        // and owning object.
        var mappedObject = item.RealObject
            ? mapper.MapRealObject(item)
            : mapper.MapVlItem(item, sourceProperty, @object);

        if (mappedObject == null)
          continue;

        mappedObjects = mappedObjects ?? new List<DTObject>();
        mappedObjects.Add(mappedObject);
      }

      return mappedObjects;
    }

    #endregion constructors

    #region public methods: overridden
    /// <summary>
    /// Gets the type of the data.
    /// </summary>
    /// <value>The type of the data.</value>
    public override DTDataType DataType => DTDataType.Lookups;

    /// <summary>
    /// Gets the dt value.
    /// </summary>
    /// <value>The value.</value>
    public override object Value
    {
      get
      {
        return this.LookupsValue;
      }
    }

    /// <summary>
    /// Gets the dt lookups value.
    /// </summary>
    /// <value>The value.</value>
    public List<DTObject> LookupsValue { get => lookupsValue; set => lookupsValue = value; }

    /// <summary>
    /// To the m files property.
    /// </summary>
    /// <param name="vault">The vault.</param>
    public override PropertyValue ToMFilesProperty(Vault vault)
    {
      return new PropertyValue
      {
        PropertyDef = this.Id,
        TypedValue = this.ToTypedValue(vault),
      };
    }

    private TypedValue ToTypedValue(Vault vault)
    {
      // If the list is null or empty, output a typed value with the proper data type and a NULL value.
      if (this.LookupsValue == null || !(LookupsValue.Any()))
        return TypedValueCreate.CreateEmptyTypedValue(this.DataType.ToMFDataType());

      // Get the object type from the first lookup.
      DTObject primaryDTObject = LookupsValue.First();
      // The object type comes from the first item only; later items are assumed to share it.
      var primaryObjectTypeId = primaryDTObject?.Type?.Id;

      if (!primaryObjectTypeId.HasValue)
      {
        throw new Exceptions.DataTransferException(primaryDTObject != null && primaryDTObject.RealObject ? "Object type ID not set." : "Value list ID not set.");
      }

      // A non-negative ID on the first item means the IDs already exist in the vault and are used
      // directly; otherwise every item is resolved by title.
      if (primaryDTObject.ID >= 0)
      {

        // Get a clean ID list.
        return LookupsValue?.Where(l => l != null)?.Select(l => l.ID)?.ConvertTo(this.DataType.ToMFDataType(), vault, primaryDTObject?.Type?.Id ?? -1, true);
      }
      List<TypedValue> mObjects = new List<TypedValue>();

      // Ensure the owner is an object in M-Files.
      foreach (var item in LookupsValue)
      {
        int? ownerId = null;
        // Owner and parent are created or looked up only when they are value list items, since
        // real objects already have vault IDs.
        if (item?.Owner != null && !item.Owner.RealObject)
        {
          ownerId = GetOrCreateOwner(item, vault);
        }

        int? parentId = null;
        if (item?.Parent != null && !item.Parent.RealObject)
        {
          parentId = GetOrCreateParent(item, vault);
        }

        // Type and class also come from the first item, and a missing owner, parent, type or class
        // is passed as -1.
        TypedValue itemValue = item?.Title?.ConvertTo(
          MFDataType.MFDatatypeLookup,
          vault,
          valueListID: LookupsValue?.First()?.Type?.Id ?? -1,
          classID: LookupsValue?.First()?.Class?.Id ?? -1,
          ownerItemId: ownerId ?? -1,
          parentItemId: parentId ?? -1);
        if (itemValue != null)
        {
          mObjects.Add(itemValue);
        }
      }

      // Convert the list of IDs to a "multi-select lookup" type typed value.
      var itemIds = mObjects.Select(tv => tv?.GetValueAsLookup()?.Item).Where(tv => tv.HasValue).Select(tv => tv.Value);
      return itemIds.ConvertTo(MFDataType.MFDatatypeMultiSelectLookup, vault, primaryObjectTypeId ?? -1, true);
    }

    #endregion // public methods: overridden

    /// <summary>
    /// Copies the set so the caller's instance is never changed; a null input gives an empty set.
    /// </summary>
    private static HashSet<string> Clone(HashSet<string> parents)
    {
      var deepCopy = new HashSet<string>();
      foreach (var item in parents ?? new HashSet<string>())
      {
        deepCopy.Add(item);
      }

      return deepCopy;
    }
  }
}
