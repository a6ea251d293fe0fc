/*
 * Maps the source name carried by a WordData instance onto a target property. The constructor
 * fixes every setting once, with defaults for all but the target property and result type; only
 * ItemFormat and Culture keep public setters and can change afterwards. GetValues takes no part in
 * those settings and hands back what WordData.GetSourceName returns.
 */
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using Fenleno.WordIntegration.Core.Common;
using Fenleno.WordIntegration.Core;

namespace Fenleno.WordIntegration.MFiles.Configuration
{
    public class SourceNameMapping : IDataMapping
    {
        public MFIdentifier TargetProperty { get; }

        public int ClassId { get; }

        public bool CreateIfDoesNotExist { get; }

        public string ItemsSeparator { get; }

        public bool SimpleConfiguration { get; }

        public string ItemFormat { get; set; }
        public string Culture { get; set; }

        public WordValueType ResultType { get; }
        public ValueListLookupResultType VlResultType { get; }
        public ObjectLookupResultTypeExt OlResultType { get; }

        public MFIdentifier ResultObjectType { get; }
        public MFIdentifier ResultObjClass { get; }
        public MFIdentifier ResultObjProperty { get; }

        public int SearchTimeout { get; }

        /// <summary>
        /// Defaults: class id -1, ";" as the item separator, simple configuration on, empty item
        /// format and culture, Title for both lookup result types, no result object type, class or
        /// property, and a search timeout of 60.
        /// </summary>
        public SourceNameMapping(MFIdentifier targetProperty, WordValueType resultType, int classId = -1,
            bool createIfDoesNotExist = false, string itemsSeparator = ";", bool simpleConfiguration = true,
            string itemFormat = "", string culture = "", ValueListLookupResultType vlResultType = ValueListLookupResultType.Title,
            ObjectLookupResultTypeExt olResultType = ObjectLookupResultTypeExt.Title, MFIdentifier resultObjectType = null,
            MFIdentifier resultObjClass = null, MFIdentifier resultObjProperty = null, int searchTimeout = 60)
        {
            TargetProperty = targetProperty;

            ResultType = resultType;

            ClassId = classId;
            CreateIfDoesNotExist = createIfDoesNotExist;
            ItemsSeparator = itemsSeparator;
            SimpleConfiguration = simpleConfiguration;
            ItemFormat = itemFormat;
            Culture = culture;

            VlResultType = vlResultType;
            OlResultType = olResultType;
            ResultObjectType = resultObjectType;
            ResultObjClass = resultObjClass;
            ResultObjProperty = resultObjProperty;

            SearchTimeout = searchTimeout;
        }


        /// <summary>
        /// None of this mapping's own settings affect which values come back; applying them is left
        /// to whoever reads the mapping.
        /// </summary>
        public IEnumerable<object> GetValues(WordData data)
        {
            return data.GetSourceName();
        }
    }
}
