/*
 * Holds two RSA key strings in the XML key-value format used by .NET's RSA XML import and export,
 * exposed as public static fields.
 */
namespace Fenleno.ExtensionKit.Common
{
    public class LicenseKeys
    {
        public static string Main = @"<RSAKeyValue><Modulus>zt4ThltqpsWJzjXKnamA4WuUSSONjG7DH59R08oVYpOpk+XjOYoyvoiBRzgTx1HsXmCAxicwqU73xo/VOOksV4TKL2qmkDfWohMjvD1sDU256ZLRoUXvql2o5cO3flI2i9x7TbaVgRf1fnClSOkwqpZA5+/TqvQXgACsqSp229U=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public static string Alt = @"<RSAKeyValue>PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
    }
}
