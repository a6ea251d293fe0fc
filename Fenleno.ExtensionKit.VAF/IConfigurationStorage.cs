namespace Fenleno.ExtensionKit.VAF
{
    /// <summary>
    /// Provides operation for getting and receiving a stored value.
    /// </summary>
    public interface IConfigurationStorage
    {
        /// <summary>
        /// Gets a stored value from storage by key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        string GetValue(string key);

        /// <summary>
        /// Upserts value into storage.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        void SetValue(string key, string value);
    }
}
