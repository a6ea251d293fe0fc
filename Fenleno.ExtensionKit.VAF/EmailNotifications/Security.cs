/*
 * Mail connection security: automatic, SSL, TLS or none.
 */
namespace Fenleno.ExtensionKit.VAF.EmailNotifications
{
    public enum Security
    {
        Auto,
        SSL,
        TLS,
        None
    }
}
