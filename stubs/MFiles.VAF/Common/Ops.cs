// Stand-in for the VAF's object-version form of SearchConditionsJA.IsMatch (MFiles.VAF.Common): whether an
// ObjVerEx meets the conditions, checked by the configuration stand-in's IsMatch(vault, objVer) against the vault.
// Also the VAF's PropertyValues helpers (Exists, GetProperty by property ID) that 005/018 call (RemoveProperty: MFilesAPI/h58.cs).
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
    }
}
