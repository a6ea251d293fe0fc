// Stands in for MFiles.VAF.Common.UrlHelper (building an M-Files link to an object), for its caller
// (DataTransfer FileImporter.GetObjectUrl, used for the shortcut files it writes next to imported files).
namespace MFiles.VAF.Common
{
    public static partial class UrlHelper
    {
        /// <summary>
        /// Desktop: m-files://{action}/{vault guid}/{type}-{id}[-{version}]; Web and Mobile: the same object path under
        /// /vault/ on the web client. The version is added only when <paramref name="includeVersion"/> is set.
        /// </summary>
        public static string GetObjectUrl(ObjVerEx obj, UrlTargetPlatform platform, bool includeVersion, MFilesURLType urlType)
        {
            var vaultGuid = (obj.Vault?.GetGUID() ?? string.Empty).Trim('{', '}');
            var objectPart = $"{obj.Type}-{obj.ID}" + (includeVersion ? $"-{obj.Version}" : string.Empty);
            var action = urlType == MFilesURLType.MFilesURLTypeEdit ? "edit" : urlType == MFilesURLType.MFilesURLTypeView ? "view" : "show";
            return platform == UrlTargetPlatform.Desktop
                ? $"m-files://{action}/{vaultGuid}/{objectPart}"
                : $"https://localhost/vault/#{vaultGuid}/object/{objectPart}?action={action}";
        }
    }
}
