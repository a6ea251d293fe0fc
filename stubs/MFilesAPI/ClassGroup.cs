// Stand-in for the M-Files COM API class ClassGroup, a structure element kind that Fenleno.ExtensionKit.Common ConfigHelpers names.
namespace MFilesAPI
{
    public partial class ClassGroup
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public IDs Members { get; set; } = new IDs();
    }
}
