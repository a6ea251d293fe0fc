/*
 * Contract for one mapping from Word data to a target property: GetValues pulls the values out of
 * a WordData instance. The other read-only properties carry the settings a consumer needs to
 * split, format, type and look up those values.
 */
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using Fenleno.WordIntegration.Core.Common;
using Fenleno.WordIntegration.Core;

namespace Fenleno.WordIntegration.MFiles.Configuration
{
    public interface IDataMapping
    {
        MFIdentifier TargetProperty { get; }

        int ClassId { get; }

        bool CreateIfDoesNotExist { get; }

        string ItemsSeparator { get; }
        bool SimpleConfiguration { get; }
        string ItemFormat { get; }
        string Culture { get; }

        WordValueType ResultType { get; }
        ValueListLookupResultType VlResultType { get; }
        ObjectLookupResultTypeExt OlResultType { get; }

        MFIdentifier ResultObjectType { get; }
        MFIdentifier ResultObjClass { get; }
        MFIdentifier ResultObjProperty { get; }

        int SearchTimeout { get; }


        IEnumerable<object> GetValues(WordData data);
    }
}
