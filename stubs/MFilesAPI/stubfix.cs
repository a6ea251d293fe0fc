// Stand-in for members of the M-Files COM API (MFilesAPI) that the parts call: Vault.TestConnectionToVault
// (007 AdminModule), the COM interfaces the parts cast to (IVault, IObjectVersionPermissions, ...), ClassGroup and
// NamedACL (026 ConfigHelpers), VaultViewOperations.GetViews(category, recursive, parent) (026 VaultViewsProvider).
using System.Linq;

namespace MFilesAPI
{
    public partial class Vault
    {
        /// <summary>Throws when the vault is not usable (the in-memory vault is, as long as it is logged in).</summary>
        public void TestConnectionToVault()
        {
            if (LoggedIn == false) throw Err.Fail("The connection to the vault has been lost.");
        }
    }
}

namespace MFilesAPI
{
    // Stand-ins for COM interfaces of the M-Files API that the parts cast to (024 ACL helpers, 007/016/026/030):
    // each plain class implements its interface, with only the members the callers use through it.
    public interface IObjectVersionPermissions { AccessControlList AccessControlList { get; set; } }
    public partial class ObjectVersionPermissions : IObjectVersionPermissions { }

    public interface IAccessControlListComponent { bool CanDeactivate { get; set; } bool IsActive { get; set; } }
    public partial class AccessControlListComponent : IAccessControlListComponent { }

    public interface IPropertyValue { int PropertyDef { get; set; } TypedValue TypedValue { get; set; } }
    public partial class PropertyValue : IPropertyValue { }

    public interface ITypedValue { MFDataType DataType { get; } int CompareTo(TypedValue other); }
    public partial class TypedValue : ITypedValue { }

    public interface IPropertyDef { int ID { get; set; } MFDataType DataType { get; set; } int ValueList { get; set; } }
    public partial class PropertyDef : IPropertyDef { }

    public interface IVaultObjectFileOperations
    {
        ObjectFiles GetFiles(ObjVer objVer);
        ObjectFiles GetFilesForModificationInEventHandler(ObjVer objVer);
    }
    public partial class VaultObjectFileOperations : IVaultObjectFileOperations { }

    public interface IVault
    {
        VaultObjectFileOperations ObjectFileOperations { get; }
        VaultPropertyDefOperations PropertyDefOperations { get; }
        VaultObjectOperations ObjectOperations { get; }
    }
    public partial class Vault : IVault { }
}

namespace MFilesAPI
{
    // Structure element classes that 026 ConfigHelpers names as the kinds an identifier can refer to.
    public partial class ClassGroup
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public IDs Members { get; set; } = new IDs();
    }

    public partial class NamedACL
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public AccessControlList AccessControlList { get; set; } = new AccessControlList();
    }
}

namespace MFilesAPI
{
    public partial class VaultViewOperations
    {
        /// <summary>The views under <paramref name="parentView"/> (-1: the top level), all levels below when
        /// <paramref name="recursive"/>; the in-memory vault has one view category, so every category gives the same views
        /// (026 VaultViewsProvider).</summary>
        public Views GetViews(MFViewCategory category, bool recursive, int parentView)
        {
            var all = GetViews().Cast<View>().ToList();
            var result = new Views();
            var level = all.Where(v => parentView < 0 ? v.Parent <= 0 : v.Parent == parentView).ToList();
            var seen = new System.Collections.Generic.HashSet<int>();
            while (level.Count > 0)
            {
                foreach (var v in level) if (seen.Add(v.ID)) result.Add(-1, v);
                if (!recursive) break;
                var ids = level.Select(v => v.ID).ToList();
                level = all.Where(v => ids.Contains(v.Parent) && !seen.Contains(v.ID)).ToList();
            }
            return result;
        }
    }
}
