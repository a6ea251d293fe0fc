// Stand-in for the M-Files COM API class NamedACL, a structure element kind that Fenleno.ExtensionKit.Common ConfigHelpers names.
namespace MFilesAPI
{
    public partial class NamedACL
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public AccessControlList AccessControlList { get; set; } = new AccessControlList();
    }
}
