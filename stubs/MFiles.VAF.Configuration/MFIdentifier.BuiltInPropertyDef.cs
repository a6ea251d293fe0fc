// Stand-in for MFIdentifier's conversion from a built-in property definition (callers cast
// `(MFIdentifier)MFBuiltInPropertyDef.X` in Fenleno.ExtensionKit.Modules.ExtendedAssignments/Fenleno.ExtensionKit.Common/Fenleno.ExtensionKit.Modules.Versioning, and pass it to MFIdentifier parameters in Fenleno.ExtensionKit.VAF/Fenleno.ExtensionKit.Common).
using MFilesAPI;

namespace MFiles.VAF.Configuration
{
    public partial class MFIdentifier
    {
        public static implicit operator MFIdentifier(MFBuiltInPropertyDef def) => new MFIdentifier((int)def);
    }
}
