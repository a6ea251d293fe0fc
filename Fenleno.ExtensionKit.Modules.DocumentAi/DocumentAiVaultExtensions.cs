// DocumentAiModule's vault look-up of a class name by ID (Vault.TryGetObjectClassName).
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DocumentAi
{
    internal static class DocumentAiVaultExtensions
    {
        /// <summary>The name of the class with the given ID; null when the vault has no such class.</summary>
        public static string TryGetObjectClassName(this Vault vault, int classId)
        {
            try
            {
                return classId < 0 ? null : vault?.ClassOperations.GetObjectClass(classId)?.Name;
            }
            catch
            {
                return null;
            }
        }
    }
}
