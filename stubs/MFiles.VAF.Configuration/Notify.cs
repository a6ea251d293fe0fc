// Stand-in for MFIdentifier's conversion from a built-in property definition (callers cast
// `(MFIdentifier)MFBuiltInPropertyDef.X` in 021/026/032); added by helper "notify".
using MFilesAPI;

namespace MFiles.VAF.Configuration
{
    public partial class MFIdentifier
    {
        public static explicit operator MFIdentifier(MFBuiltInPropertyDef def) => new MFIdentifier((int)def);
    }
}
