using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
	/// <summary>
	/// Saves and loads typed objects by key.
	/// </summary>
	public interface IObjectPersistenceService
	{
	    /// <summary>
	    /// Fetches a generic object from persistent memory.
	    /// </summary>
	    /// <returns>A generic promise of T, where T is the object to return.</returns>
	    /// <param name="key">Key.</param>
	    Task<T> Fetch<T>(string key);

	    /// <summary>
	    /// Saves a generic object to persistent memory.
	    /// </summary>
	    /// <param name="key">Key.</param>
	    /// <param name="obj">Object.</param>
	    Task Save<T>(string key, T obj);
	}
}
