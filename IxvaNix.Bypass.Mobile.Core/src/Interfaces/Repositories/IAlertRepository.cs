using IxvaNix.Bypass.Mobile.Core.Models;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    /// <summary>
    /// Reads alert data and the dynamic alert images.
    /// </summary>
    public interface IAlertRepository
    {
        /// <summary>
        /// Gets nearby alerts at a geolocation.
        /// </summary>
        /// <param name="geolocation">Geolocation object, contains latitude and longitude as decimal degrees. </param>
        /// <param name="radius">Radius, or distance, in which to get alerts from the Geolocation parameter. 
        /// This radius can be in one of three formats: km, mi or m.</param>
        /// <returns>A collection of Alert objects.</returns>
        Task<Alert[]> Get(Geolocation geolocation, int radius);

        /// <summary>
        /// Gets inrix alerts.
        /// </summary>
        /// <returns>A collection of Alert objects.</returns>
        /// <param name="geolocation">Geolocation.</param>
        /// <param name="heading">Heading.</param>
        /// <param name="radius">Distance.</param>
        Task<Alert[]> GetInrixAlerts(Geolocation geolocation, double heading, int radius);

        /// <summary>
        /// Gets inrix parking alerts.
        /// </summary>
        /// <returns>A collection of Alert objects.</returns>
        /// <param name="geolocation">Geolocation.</param>
        /// <param name="radius">Distance.</param>
        Task<Alert[]> GetInrixParkingAlerts(Geolocation geolocation, int radius);

        /// <summary>
        /// Pass forceUpdate as true to download the images even when the local copy seems current.
        /// </summary>
        Task SyncDynamicImages(bool forceUpdate = false);
        /// <summary>
        /// Gives the time of the last image update, used to decide whether a sync is needed.
        /// </summary>
        Task<System.DateTime> GetLastUpdatedAlertImageTime();
        /// <summary>
        /// Gets one stored image by its id.
        /// </summary>
        Task<AlertImage> GetAlertImageById(string id);
        Task<AlertImage[]> GetDynamicImages();
    }
}
