// Stand-in for Vault.TestConnectionToVault of the M-Files COM API (MFilesAPI), called by 007 AdminModule to
// check that a vault connection still works.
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
