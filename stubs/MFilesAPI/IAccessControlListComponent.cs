// Stand-in for the M-Files COM API interface IAccessControlListComponent, which AccessControlListComponent implements: only the members the parts use through it.
namespace MFilesAPI
{
    public interface IAccessControlListComponent { bool CanDeactivate { get; set; } bool IsActive { get; set; } }
    public partial class AccessControlListComponent : IAccessControlListComponent { }
}
