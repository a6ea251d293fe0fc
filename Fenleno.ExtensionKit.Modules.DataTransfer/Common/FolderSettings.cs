/*
 * Empty abstract base for the folder settings types; it holds no state.
 */
namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
    public abstract class FolderSettings
    {
        protected FolderSettings()
        {
        }
    }
}
