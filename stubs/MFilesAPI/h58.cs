// Stand-in for members of the M-Files COM API (MFilesAPI) that 058_FenlenoVAFHelpers calls:
// TypedValue.IsEmpty, PropertyValues.RemoveProperty/TryGetProperty, PropertyValue.GetValue<T>,
// VaultValueListItemOperations.GetValueListItemIDByGUID with its refresh flag, and the interface
// IVaultObjectOperations that VaultObjectOperations implements (CreateNewObjectExQuick).
using System;
using System.Globalization;

namespace MFilesAPI
{
    public partial class TypedValue
    {
        /// <summary>True for an uninitialized value and for a NULL (no text, no lookup, no value).</summary>
        public bool IsEmpty() => IsUninitialized() || IsNULL();
    }

    public partial class PropertyValues
    {
        /// <summary>Removes the value of the property definition if present.</summary>
        public void RemoveProperty(int propertyDef)
        {
            var i = IndexOf(propertyDef);
            if (i > 0) list.RemoveAt(i - 1);
        }

        /// <summary>Finds the value of the property definition; false when it is not among the values.</summary>
        public bool TryGetProperty(int propertyDef, out PropertyValue propertyValue)
        {
            propertyValue = SearchForPropertyEx(propertyDef, true);
            return propertyValue != null;
        }
    }

    public partial class PropertyValue
    {
        /// <summary>The value converted to T (Nullable targets allowed); a NULL value gives default(T).</summary>
        public T GetValue<T>()
        {
            object v = TypedValue?.Value;
            if (v == null || v is DBNull) return default(T);
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsInstanceOfType(v)) return (T)v;
            return (T)System.Convert.ChangeType(v, target, CultureInfo.InvariantCulture);
        }
    }

    public partial class VaultValueListItemOperations
    {
        /// <summary>The refresh flag has no meaning for the in-memory vault.</summary>
        public int GetValueListItemIDByGUID(int valueList, string guid, bool updateFromServer) => GetValueListItemIDByGUID(valueList, guid);
    }

    public interface IVaultObjectOperations
    {
        int CreateNewObjectExQuick(int objectType, PropertyValues properties, SourceObjectFiles sourceObjectFiles = null,
            bool sfd = false, bool checkIn = true, AccessControlList accessControlList = null);
    }

    /// <summary>CreateNewObjectExQuick is declared in ObjectOperations.cs.</summary>
    public partial class VaultObjectOperations : IVaultObjectOperations { }
}
