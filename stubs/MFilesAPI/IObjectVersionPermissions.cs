// Stand-in for the M-Files COM API interface IObjectVersionPermissions, which ObjectVersionPermissions implements: only the members the parts use through it.
namespace MFilesAPI
{
    public interface IObjectVersionPermissions { AccessControlList AccessControlList { get; set; } }
    public partial class ObjectVersionPermissions : IObjectVersionPermissions { }
}
