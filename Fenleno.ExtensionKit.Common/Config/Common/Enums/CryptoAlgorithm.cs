namespace Fenleno.ExtensionKit.Common.Config.Common.Enums
{
    /// <summary>
    /// Lists two AES choices with the explicit values 2 and 3.
    /// </summary>
    public enum CryptoAlgorithm
    {
        AESx128 = 2,
        AESx256 = 3
    }
}
