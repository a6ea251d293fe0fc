// Stand-in for MFiles.VAF.Common.ObjVerEx (continued): LoadFullHistory and GetLookupsFromProperty (Fenleno.VAF.Helpers).
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public partial class ObjVerEx
    {
        /// <summary>All versions of the object, oldest first.</summary>
        public List<ObjVerEx> LoadFullHistory() => History.ToList();

        /// <summary>The lookups of a (multi-)lookup property; empty when the object has no such value.</summary>
        public Lookups GetLookupsFromProperty(int propertyDef) => GetLookups(propertyDef);
    }
}
