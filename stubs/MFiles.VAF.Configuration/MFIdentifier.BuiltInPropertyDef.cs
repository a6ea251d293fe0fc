// Stand-in for MFIdentifier's conversion from a built-in property definition (callers cast
// `(MFIdentifier)MFBuiltInPropertyDef.X` in 021/026/032, and pass it to MFIdentifier parameters in 007/026).
using MFilesAPI;

namespace MFiles.VAF.Configuration
{
    public partial class MFIdentifier
    {
        public static implicit operator MFIdentifier(MFBuiltInPropertyDef def) => new MFIdentifier((int)def);
    }
}
