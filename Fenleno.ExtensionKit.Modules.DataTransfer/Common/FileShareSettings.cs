/*
 * Builds runtime file-share credentials by copying the domain, username and password from the
 * configuration object. A null config leaves all three values null.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
    public class FileShareSettings
    {
        public string Domain { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public FileShareSettings(DataTransfer.Config.FileShareSettings config)
        {
            this.Domain = config?.Domain;
            this.Username = config?.Username;
            this.Password = config?.Password;
        }
    }
}
