// Stand-in for MFiles.VAF.Configuration.MFIdentifier's conversion to its text (the alias, id or GUID as written).
// Fenleno.ExtensionKit.Modules.ObjectCreator's ObjectCreatorModule switches on MFIdentifier values with type patterns (`case MFIdentifier p when ...`);
// with int as the only implicit conversion to a switch type, C# would switch on the int instead.
namespace MFiles.VAF.Configuration
{
    public partial class MFIdentifier
    {
        public static implicit operator string(MFIdentifier identifier) => identifier?.ToString();
    }
}
