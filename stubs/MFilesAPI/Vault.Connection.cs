// Stand-in for MFilesAPI.Vault (continued): TestConnectionToVault (Fenleno.ExtensionKit.VAF AdminModule).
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
