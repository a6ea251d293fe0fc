/*
 * Extension methods over the VAF search builder. They add a property condition shaped by the
 * property's data type, run a search against all versions or only the latest ones, and merge the
 * hits of several configured searches into a HashSet, so results that compare equal are kept once.
 * A history helper picks the versions on either side of a last-modified date.
 */
namespace Fenleno.ExtensionKit.Common.Helpers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using MFiles.VAF.Common;
  using MFiles.VAF.Configuration;
  using MFilesAPI;
  using Fenleno.ExtensionKit.Common.Config.Common;
  using Fenleno.ExtensionKit.Common.Config.Common.Search;

  public static class SearchHelpers
  {
    /// <summary>
    /// Returns the builder untouched when the value is missing or empty, so optional criteria can
    /// be chained. Returns null for a null builder or an unknown property definition. The
    /// definition's data type picks the condition: one lookup ID, all IDs of a multi-select lookup,
    /// or otherwise the typed value itself.
    /// </summary>
    public static MFSearchBuilder PropertyExt(this MFSearchBuilder sb, MFIdentifier property, TypedValue tv)
    {
      if (sb == null)
      {
        return null;
      }

      if (tv == null || tv.IsUninitialized() || tv.IsNULL() || tv.IsEmpty())
      {
        return sb;
      }

      var resolvedPropertyDefId = sb.Vault.ResolveID(typeof(PropertyDef), property);

      var propertyDef = ((sb.Vault?.PropertyDefOperations) as
          VaultPropertyDefOperations)?.GetPropertyDef(resolvedPropertyDefId);

      if (propertyDef == null)
      {
        return null;
      }

      if (propertyDef.DataType == MFDataType.MFDatatypeLookup)
      {
        LookupProperty(sb, property, tv.GetLookupID());
      }
      else if (propertyDef.DataType == MFDataType.MFDatatypeMultiSelectLookup)
      {
        MultiSelectLookupProperty(sb, property, MFilesHelpers.GetLookupIds(tv)?.ToArray());
      }
      else
      {
        sb.Property(property, propertyDef.DataType, tv);
      }

      return sb;
    }

    public static MFSearchBuilder MultiSelectLookupProperty(this MFSearchBuilder sb, MFIdentifier property, params int[] lookupIds)
    {
      if (sb == null)
      {
        return null;
      }

      sb.Property(property, MFDataType.MFDatatypeMultiSelectLookup, lookupIds);

      return sb;
    }

    public static MFSearchBuilder LookupProperty(this MFSearchBuilder sb, MFIdentifier property, int lookupId)
    {
      if (sb == null)
      {
        return null;
      }

      sb.Property(property, MFDataType.MFDatatypeLookup, lookupId);

      return sb;
    }

    /// <summary>
    /// A null builder gives an empty list. Any lookIn other than AllObjVersions searches only the
    /// latest visible version of each object.
    /// </summary>
    public static List<ObjVerEx> ExecuteSearch(this MFSearchBuilder search, LookIn lookIn, int searchTimeoutInSeconds)
    {
      if (search == null)
      {
        return new List<ObjVerEx>();
      }

      return search.FindEx(
        lookIn == LookIn.AllObjVersions ? MFSearchFlags.MFSearchFlagLookInAllVersions : MFSearchFlags.MFSearchFlagReturnLatestVisibleVersion
        , false
        , 0
        , searchTimeoutInSeconds
      );
    }

    /// <summary>
    /// Returns one object or null, and also returns null for a null builder, unlike ExecuteSearch,
    /// which returns an empty list.
    /// </summary>
    public static ObjVerEx ExecuteSearchOne(this MFSearchBuilder search, LookIn lookIn, int searchTimeoutInSeconds)
    {
      if (search == null)
      {
        return null;
      }

      return search
        .FindOneEx(
          lookIn == LookIn.AllObjVersions ?
            MFSearchFlags.MFSearchFlagLookInAllVersions :
            (MFSearchFlags)16
      , searchTimeoutInSeconds
        );
    }

    /// <summary>
    /// Runs each search against the source object and pools the hits, skipping null entries and
    /// null results. A null collection gives null here but an empty set in the SearchExt overload.
    /// </summary>
    public static HashSet<ObjVerEx> Find(this IEnumerable<Search> searches, ObjVerEx source, int searchTimeout, bool excludeSource)
    {
      if (searches == null)
      {
        return null;
      }

      var results = new HashSet<ObjVerEx>();

      foreach (var search in searches)
      {
        var searchResult = search?.Find(
          source: source
          , sort: null
          , searchTimeout: searchTimeout
          , excludeSource: excludeSource
        );

        if (searchResult != null)
        {
          foreach (var resultObject in searchResult)
          {
            results.Add(resultObject);
          }
        }
      }

      return results;
    }

    /// <summary>
    /// Same merge as above, except that each search's Find also receives the vault search and
    /// parent objects.
    /// </summary>
    public static HashSet<ObjVerEx> Find(this IEnumerable<SearchExt> searches, ObjVerEx source, ObjVerEx vaultSearch, ObjVerEx parent, int searchTimeout, bool excludeSource)
    {
      if (searches == null)
      {
        return new HashSet<ObjVerEx>();
      }

      var results = new HashSet<ObjVerEx>();

      foreach (var search in searches)
      {
        var searchResult = search?.Find(
          source: source
          , vaultSearch: vaultSearch
          , parent: parent
          , sort: null
          , searchTimeoutInSeconds: searchTimeout
          , excludeSource: excludeSource
        );

        if (searchResult != null)
        {
          foreach (var resultObject in searchResult)
          {
            results.Add(resultObject);
          }
        }
      }

      return results;
    }

    /// <summary>
    /// Same merge, run across the vault without a source object.
    /// </summary>
    public static HashSet<ObjVerEx> Find(this IEnumerable<Search> searches, Vault vault, int searchTimeout)
    {
      if (searches == null)
      {
        return null;
      }

      var results = new HashSet<ObjVerEx>();

      foreach (var search in searches)
      {
        var searchResult = search?.Find(
          vault: vault
          , sort: null
          , searchTimeout: searchTimeout
        );

        if (searchResult != null)
        {
          foreach (var resultObject in searchResult)
          {
            results.Add(resultObject);
          }
        }
      }

      return results;
    }

    /// <summary>
    /// Tries the conditions in order and returns the object from the first one that reports a
    /// match, so earlier entries win. Gives null when none match.
    /// </summary>
    public static ObjVerEx Find(this IEnumerable<VaultSearch> searchConditions, VaultSearchSort sort, int searchTimeoutInSeconds, ObjVerEx obj)
    {
      if (searchConditions == null)
      {
        return null;
      }

      foreach (var search in searchConditions)
      {
        if (search != null)
        {
          if (search.IsVaultSearchResultMatched(obj, sort, searchTimeoutInSeconds, out var objVerResult) == true)
          {
            return objVerResult;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Sets last to the newest version and first to the version before the earliest one modified at
    /// or after the date, or to the oldest version when no date is given. Example: versions 1, 2
    /// and 3 are modified on the 1st, 5th and 9th, and the date is the 4th. Version 2 is the first
    /// hit, so first is its PreviousVersion and last is version 3. If no version qualifies, first
    /// stays null.
    /// </summary>
    public static void GetVersionsAfterDate(this
      ObjVerEx obj, DateTime? dateTime, out ObjVerEx first, out ObjVerEx last)
    {
      DateTime date;
      // Null entries are dropped and the list is sorted ascending, so the scan below meets the
      // oldest qualifying version first and LastOrDefault is the newest.
      var history = obj?.History?.Where(v => v != null).OrderBy(v => v.Version).ToList();

      first = null;

      last = history?.LastOrDefault();

      if (dateTime == null)
      {
        first = history?.FirstOrDefault();

        return;
      }

      foreach (var check in history ?? new List<ObjVerEx>())
      {
        date = check.GetProperty((MFIdentifier)MFBuiltInPropertyDef.MFBuiltInPropertyDefLastModified).GetValue<DateTime>();

        if (date >= dateTime)
        {
          first = check.PreviousVersion;
          return;
        }
      }
    }
  }
}
