using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Extensions
{
    /// <summary>
    /// Extensions the HTTP bodies use (HttpBodies/HttpBody.cs: obj.ToLookup()).
    /// </summary>
    public static class ObjVerExExtensions
    {
        /// <summary>A lookup to the object (latest version), as array items of a body reference it.</summary>
        public static Lookup ToLookup(this ObjVerEx obj) => obj?.ToLookup(false);
    }
}
