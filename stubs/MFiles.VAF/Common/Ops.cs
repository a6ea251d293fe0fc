// Stand-in for the VAF's object-version form of SearchConditionsJA.IsMatch (MFiles.VAF.Common): whether an
// ObjVerEx meets the conditions, checked by the configuration stand-in's IsMatch(vault, objVer) against the vault.
// Also the VAF's PropertyValues helpers (Exists, GetProperty, RemoveProperty by property ID) that 005/018 call.
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public static class SearchConditionsJAObjVerExExtensions
    {
        public static bool IsMatch(this SearchConditionsJA conditions, ObjVerEx obj)
            => obj != null && conditions.IsMatch(obj.Vault, obj.ObjVer);
    }

    public static class PropertyValuesExtensions
    {
        /// <summary>Whether the collection holds a value of the property definition.</summary>
        public static bool Exists(this PropertyValues props, int propertyDef)
            => props != null && props.IndexOf(propertyDef) != -1;

        /// <summary>The value of the property definition, or null when the collection has none.</summary>
        public static PropertyValue GetProperty(this PropertyValues props, int propertyDef)
            => props?.SearchForPropertyEx(propertyDef, true);

        /// <summary>Removes every value of the property definition; true when one was removed.</summary>
        public static bool RemoveProperty(this PropertyValues props, int propertyDef)
        {
            var removed = false;
            for (var i = props?.IndexOf(propertyDef) ?? -1; i != -1; i = props.IndexOf(propertyDef))
            {
                props.Remove(i);
                removed = true;
            }
            return removed;
        }
    }
}
