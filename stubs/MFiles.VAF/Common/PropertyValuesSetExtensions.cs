// Stands in for the VAF's PropertyValues.SetProperty helper, for its caller (DataTransfer FileImporterExtensions, setting file-attribute properties on the builder's values).
namespace MFiles.VAF.Common
{
    public static class PropertyValuesSetExtensions
    {
        /// <summary>Sets the value of the property definition: replaces the existing value or adds a new one.</summary>
        public static void SetProperty(this MFilesAPI.PropertyValues props, int propertyDef, MFilesAPI.TypedValue value)
        {
            var index = props.IndexOf(propertyDef);
            if (index != -1)
                props[index].TypedValue = value;
            else
                props.Add(-1, new MFilesAPI.PropertyValue { PropertyDef = propertyDef, TypedValue = value });
        }
    }
}
