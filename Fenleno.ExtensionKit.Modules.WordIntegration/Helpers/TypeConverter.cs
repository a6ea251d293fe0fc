/*
 * Translates enum values from the extension-kit configuration model into the matching enums of the
 * Word integration core, with one overload per enum. Each switch maps the listed members to their
 * counterparts and sends every other value to a fallback.
 */
using Fenleno.WordIntegration.Core.Common;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Helpers
{
    public static class TypeConverter
    {
        /// <summary>
        /// Object becomes ObjectLookup and ValueListItem becomes ValueListLookup; any other
        /// configured type, including a member added to the config enum later, is treated as plain
        /// Text.
        /// </summary>
        public static WordValueType Convert(ExtensionKit.Common.Config.Common.Word.WordValueType type)
        {
            switch (type)
            {
                case ExtensionKit.Common.Config.Common.Word.WordValueType.ValueListItem: return WordValueType.ValueListLookup;
                case ExtensionKit.Common.Config.Common.Word.WordValueType.Object: return WordValueType.ObjectLookup;
                default: return WordValueType.Text;
            }
        }

        /// <summary>
        /// The three listed result types map by meaning, for example ValueListItemID to ItemID; any
        /// other value falls back to Id.
        /// </summary>
        public static ValueListLookupResultType Convert(
            ExtensionKit.Common.Config.Integrations.ValueListLookupResultType type)
        {
            switch (type)
            {
                case ExtensionKit.Common.Config.Integrations.ValueListLookupResultType.ValueListItemName: return ValueListLookupResultType.ItemName;
                case ExtensionKit.Common.Config.Integrations.ValueListLookupResultType.ValueListItemID: return ValueListLookupResultType.ItemID;
                case ExtensionKit.Common.Config.Integrations.ValueListLookupResultType.ExternalValueListItemID: return ValueListLookupResultType.ExternalItemID;
                default: return ValueListLookupResultType.Id;
            }
        }

        /// <summary>
        /// ObjectName maps to Title and ObjectProperty to ByProperty; any value not listed, such as
        /// one without a core counterpart, yields Id.
        /// </summary>
        public static ObjectLookupResultTypeExt Convert(
            ExtensionKit.Common.Config.Integrations.ObjectLookupResultTypeExt type)
        {
            switch (type)
            {
                case ExtensionKit.Common.Config.Integrations.ObjectLookupResultTypeExt.ObjectName: return ObjectLookupResultTypeExt.Title;
                case ExtensionKit.Common.Config.Integrations.ObjectLookupResultTypeExt.ExternalObjectID: return ObjectLookupResultTypeExt.ExternalID;
                case ExtensionKit.Common.Config.Integrations.ObjectLookupResultTypeExt.ObjectProperty: return ObjectLookupResultTypeExt.ByProperty;
                default: return ObjectLookupResultTypeExt.Id;
            }
        }
    }
}
