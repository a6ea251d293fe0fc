/*
 * Holds the settings that tie one header of the Word data to a target property: the header index,
 * the property, the result type, and lookup, creation and search options. All settings are fixed
 * by the constructor except ItemFormat and Culture. GetValues fulfils IDataMapping by handing the
 * stored header index to the WordData it is given and returning whatever that data yields.
 */
namespace Fenleno.WordIntegration.MFiles.Configuration
{
    using System.Collections.Generic;
    using global::MFiles.VAF.Configuration;
    using Fenleno.WordIntegration.Core.Common;
    using Fenleno.WordIntegration.Core;

    public class HeaderMapping : IDataMapping
    {
        /// <summary>
        /// Passed unchanged to WordData.GetValuesOfHeader by GetValues; no range check is made
        /// here.
        /// </summary>
        public int HeaderIndex { get; }

        public MFIdentifier TargetProperty { get; }

        /// <summary>
        /// Defaults to -1 in the constructor when no class is supplied.
        /// </summary>
        public int ClassId { get; }

        public bool CreateIfDoesNotExist { get; }

        /// <summary>
        /// Defaults to a semicolon when not supplied.
        /// </summary>
        public string ItemsSeparator { get; }

        public bool SimpleConfiguration { get; }

        /// <summary>
        /// Unlike most other settings, this and Culture have public setters, so they can change
        /// after construction; both default to empty strings.
        /// </summary>
        public string ItemFormat { get; set; }

        public string Culture { get; set; }

        public WordValueType ResultType { get; }

        public ValueListLookupResultType VlResultType { get; }

        public ObjectLookupResultTypeExt OlResultType { get; }

        public MFIdentifier ResultObjectType { get; }

        public MFIdentifier ResultObjClass { get; }

        public MFIdentifier ResultObjProperty { get; }

        /// <summary>
        /// Defaults to 60 when not supplied.
        /// </summary>
        public int SearchTimeout { get; }

        /// <summary>
        /// Only headerIndex, targetProperty and resultType are required. Every argument, defaults
        /// included, is stored as given, with no validation or normalisation.
        /// </summary>
        public HeaderMapping(
            int headerIndex,
            MFIdentifier targetProperty,
            WordValueType resultType,
            int classId = -1,
            bool createIfDoesNotExist = false,
            string itemsSeparator = ";",
            bool simpleConfiguration = true,
            string itemFormat = "",
            string culture = "",
            ValueListLookupResultType vlResultType = ValueListLookupResultType.Title,
            ObjectLookupResultTypeExt olResultType = ObjectLookupResultTypeExt.Title,
            MFIdentifier resultObjectType = default,
            MFIdentifier resultObjClass = default,
            MFIdentifier resultObjProperty = default,
            int searchTimeout = 60)
        {
            this.HeaderIndex = headerIndex;
            this.TargetProperty = targetProperty;
            this.ResultType = resultType;
            this.ClassId = classId;
            this.CreateIfDoesNotExist = createIfDoesNotExist;
            this.ItemsSeparator = itemsSeparator;
            this.SimpleConfiguration = simpleConfiguration;
            this.ItemFormat = itemFormat;
            this.Culture = culture;
            this.VlResultType = vlResultType;
            this.OlResultType = olResultType;
            this.ResultObjectType = resultObjectType;
            this.ResultObjClass = resultObjClass;
            this.ResultObjProperty = resultObjProperty;
            this.SearchTimeout = searchTimeout;
        }

        /// <summary>
        /// Reads the values from the supplied data on every call; the mapping caches nothing
        /// between calls.
        /// </summary>
        public IEnumerable<object> GetValues(WordData data)
        {
            return data.GetValuesOfHeader(this.HeaderIndex);
        }
    }
}
