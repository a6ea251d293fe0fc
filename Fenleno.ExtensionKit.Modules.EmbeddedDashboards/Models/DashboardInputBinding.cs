/*
 * Plain data holder for three integer identifiers: an object type, an object and an object
 * version.
 */
using MFiles.VAF.MetadataStructure;

namespace Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Models
{
    public class DashboardInputBinding
    {
        public int ObjTypeID { get; set; }
        public int ObjID { get; set; }
        public int ObjVerID { get; set; }
    }
}
