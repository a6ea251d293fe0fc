/*
 * Translates enum values from the configuration types into the matching core types, one overload
 * per enum pair, chosen by the argument type. Each overload maps members case by case and has a
 * default branch for anything not listed. The default returns the same value as one of the listed
 * cases, so after conversion an unlisted input cannot be told apart from that case.
 */
using ConfigTypes = Fenleno.ExtensionKit.Common.Config.Integrations;
using CoreTypes = Fenleno.ExcelIntegration.Core.Common;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration.Config.MFiles.Helpers
{
    public static class TypeConverter
    {
        /// <summary>
        /// Any value without its own case falls back to ObjectLookup rather than throwing. A new
        /// configuration member therefore converts silently until it gets a case here.
        /// </summary>
        public static CoreTypes.MFilesPropertyType Convert(ConfigTypes.MFilesPropertyType type)
        {
            // ObjectLookup is both an explicit case and the default result, so an unknown type and
            // a real ObjectLookup convert the same way.
            switch (type)
            {
                case ConfigTypes.MFilesPropertyType.ObjectLookup:
                    return CoreTypes.MFilesPropertyType.ObjectLookup;
                case ConfigTypes.MFilesPropertyType.SimpleValue:
                    // The only pairing in this overload whose names differ: a simple value becomes
                    // a Text property in the core type.
                    return CoreTypes.MFilesPropertyType.Text;
                
                // The config's ValueListLookup maps to the core's ValueList, dropping the "Lookup"
                // part of the name.
                case ConfigTypes.MFilesPropertyType.ValueListLookup:
                    return CoreTypes.MFilesPropertyType.ValueList;
                
                // None keeps its own case, so it stays None and does not fall into the
                // ObjectLookup default.
                case ConfigTypes.MFilesPropertyType.None:
                    return CoreTypes.MFilesPropertyType.None;
                
                default:
                    return CoreTypes.MFilesPropertyType.ObjectLookup;
            }
        }
        
        /// <summary>
        /// Unlisted values fall back to ValueListItemGUID.
        /// </summary>
        public static CoreTypes.ValueListLookupResultType Convert(ConfigTypes.ValueListLookupResultType type)
        {
            // The four listed members map one to one by name; ValueListItemGUID also serves as the
            // default for any other value.
            switch (type)
            {
                case ConfigTypes.ValueListLookupResultType.ValueListItemGUID:
                    return CoreTypes.ValueListLookupResultType.ValueListItemGUID;
                
                case ConfigTypes.ValueListLookupResultType.ValueListItemID:
                    return CoreTypes.ValueListLookupResultType.ValueListItemID;
                
                case ConfigTypes.ValueListLookupResultType.ExternalValueListItemID:
                    return CoreTypes.ValueListLookupResultType.ExternalValueListItemID;

                case ConfigTypes.ValueListLookupResultType.ValueListItemName:
                    return CoreTypes.ValueListLookupResultType.ValueListItemName;
              
                default:
                    return CoreTypes.ValueListLookupResultType.ValueListItemGUID;
            }
        }
        
        /// <summary>
        /// Unlisted values fall back to ObjectProperty.
        /// </summary>
        public static CoreTypes.ObjectLookupResultTypeExt Convert(ConfigTypes.ObjectLookupResultTypeExt type)
        {
            // ObjectProperty is both a listed case and the default, so any unlisted value reaches
            // the core as ObjectProperty.
            switch (type)
            {
                case ConfigTypes.ObjectLookupResultTypeExt.ObjectProperty:
                    return CoreTypes.ObjectLookupResultTypeExt.ObjectProperty;
                
                case ConfigTypes.ObjectLookupResultTypeExt.ObjectID:
                    return CoreTypes.ObjectLookupResultTypeExt.ObjectID;
                
                case ConfigTypes.ObjectLookupResultTypeExt.ExternalObjectID:
                    return CoreTypes.ObjectLookupResultTypeExt.ExternalObjectID;

                case ConfigTypes.ObjectLookupResultTypeExt.ObjectName:
                    return CoreTypes.ObjectLookupResultTypeExt.ObjectName;
              
                default:
                    return CoreTypes.ObjectLookupResultTypeExt.ObjectProperty;
            }
        }
    }
}
