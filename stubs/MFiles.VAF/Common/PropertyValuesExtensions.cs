// Stand-in for the VAF's PropertyValues helpers Exists and GetProperty by property ID (Fenleno.ExtensionKit.Modules.ExcelIntegration/Fenleno.ExtensionKit.Modules.ObjectCreator; RemoveProperty: MFilesAPI/PropertyValues.cs).
using MFilesAPI;

namespace MFiles.VAF.Common
{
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
