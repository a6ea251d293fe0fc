using ConfigTypes = Fenleno.ExtensionKit.Common.Config.Integrations;
using CoreTypes = Fenleno.ExcelIntegration.Core.Common;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles.Helpers
{
    /// <summary>
    /// Maps configuration enums to the matching core enums, so the configuration layer and the core
    /// layer can change their enums separately.
    /// </summary>
    public static class TypeConverter
    {
        /// <summary>
        /// Any value without its own case falls back to Object rather than throwing. A new
        /// configuration member therefore converts silently until it gets a case here.
        /// </summary>
        public static CoreTypes.MFilesPropertyType Convert(ConfigTypes.MFilesPropertyType type)
        {
            switch (type)
            {
                case ConfigTypes.MFilesPropertyType.Object:
                    return CoreTypes.MFilesPropertyType.Object;
                case ConfigTypes.MFilesPropertyType.Text:
                    return CoreTypes.MFilesPropertyType.Text;
                
                case ConfigTypes.MFilesPropertyType.ValueList:
                    return CoreTypes.MFilesPropertyType.ValueList;
                
                case ConfigTypes.MFilesPropertyType.Workflow:
                    return CoreTypes.MFilesPropertyType.Workflow;
                
                default:
                    return CoreTypes.MFilesPropertyType.Object;
            }
        }
        
        /// <summary>
        /// Unlisted values fall back to Item.
        /// </summary>
        public static CoreTypes.ValueListLookupResultType Convert(ConfigTypes.ValueListLookupResultType type)
        {
            switch (type)
            {
                case ConfigTypes.ValueListLookupResultType.Item:
                    return CoreTypes.ValueListLookupResultType.Item;
                
                case ConfigTypes.ValueListLookupResultType.ID:
                    return CoreTypes.ValueListLookupResultType.ID;
                
                case ConfigTypes.ValueListLookupResultType.ExternalID:
                    return CoreTypes.ValueListLookupResultType.ExternalID;

                case ConfigTypes.ValueListLookupResultType.Name:
                    return CoreTypes.ValueListLookupResultType.Name;
              
                default:
                    return CoreTypes.ValueListLookupResultType.Item;
            }
        }
        
        /// <summary>
        /// Unlisted values fall back to AliasOrName.
        /// </summary>
        public static CoreTypes.ObjectLookupResultTypeExt Convert(ConfigTypes.ObjectLookupResultTypeExt type)
        {
            switch (type)
            {
                case ConfigTypes.ObjectLookupResultTypeExt.AliasOrName:
                    return CoreTypes.ObjectLookupResultTypeExt.AliasOrName;
                
                case ConfigTypes.ObjectLookupResultTypeExt.ID:
                    return CoreTypes.ObjectLookupResultTypeExt.ID;
                
                case ConfigTypes.ObjectLookupResultTypeExt.ExternalID:
                    return CoreTypes.ObjectLookupResultTypeExt.ExternalID;

                case ConfigTypes.ObjectLookupResultTypeExt.Name:
                    return CoreTypes.ObjectLookupResultTypeExt.Name;
              
                default:
                    return CoreTypes.ObjectLookupResultTypeExt.AliasOrName;
            }
        }
    }
}
