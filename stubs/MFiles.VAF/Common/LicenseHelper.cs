// Stand-in for MFiles.Crypto.LicenseHelper (the licence helper beside LicenseDecoder): it ALWAYS refuses,
// like the other licence stand-ins; nothing is decoded and no key is checked.
namespace MFiles.Crypto
{
    public static class LicenseHelper
    {
        /// <summary>Always refuses: result stays null and false is returned.</summary>
        public static bool ReadLicenseTwoKeys(string licence, string altKey, string mainKey, out string result)
        {
            result = null;
            return false;
        }
    }
}
