/*
 * Declares three serializable enums whose named values classify lookups, mapping sources and value
 * kinds; the shown code holds no logic.
 */
using System;

namespace Fenleno.ExtensionKit.Modules.WordIntegration.Config.MFiles
{
    [Serializable]
    public enum WordLookupType
    {
        /// <summary>
        /// Cell is the first member, so it has value 0 and is the default for an unset field of
        /// this type.
        /// </summary>
        Cell,
        Textbox,
        Bookmark
    }

    [Serializable]
    public enum WordMappingSource
    {
        FromData,
        FromHeader,
        FromSourceName,
    }

    [Serializable]
    public enum WordValueType
    {
        SimpleValue,
        ValueListItem,
        Object
    }
}
