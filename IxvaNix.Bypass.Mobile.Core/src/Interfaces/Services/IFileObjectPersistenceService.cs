namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    /// <summary>
    /// Object persistence kept in files, one file per key.
    /// </summary>
    public interface IFileObjectPersistenceService : IObjectPersistenceService
    {
        /// <summary>
        /// Removes what is saved under the key.
        /// </summary>
        void Delete(string key);
    }
}
