// Stand-in for MFilesAPI.VaultValueListItemOperations (continued): GetValueListItemIDByGUID with its refresh flag (Fenleno.VAF.Helpers).
namespace MFilesAPI
{
    public partial class VaultValueListItemOperations
    {
        /// <summary>The refresh flag has no meaning for the in-memory vault.</summary>
        public int GetValueListItemIDByGUID(int valueList, string guid, bool updateFromServer) => GetValueListItemIDByGUID(valueList, guid);
    }
}
