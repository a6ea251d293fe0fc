// Stand-in for MFilesAPI.PropertyValues (continued): RemoveProperty and TryGetProperty (Fenleno.VAF.Helpers).
namespace MFilesAPI
{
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
}
