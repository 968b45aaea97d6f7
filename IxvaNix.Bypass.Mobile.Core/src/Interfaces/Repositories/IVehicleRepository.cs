using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories
{
    /// <summary>
    /// Gets vehicles and their images.
    /// </summary>
    public interface IVehicleRepository
    {
        Task<List<Vehicle>> GetVehicles();

        /// <summary>
        /// Gets a vehicle image as bytes.
        /// </summary>
        /// <returns>The vehicle image.</returns>
        /// <param name="imageName">Image name.</param>
        Task<byte[]> GetVehicleImage(string imageName);

        /// <summary>
        /// Gets the device type of the vehicle.
        /// </summary>
        /// <returns>The device type.</returns>
        /// <param name="vin">The VIN to search with.</param>
        Task<VehicleDeviceType> GetDeviceType(string vin);

        /// <summary>
        /// Uploads a vehicle image.
        /// </summary>
        /// <returns>The vehicle image.</returns>
        /// <param name="bytes">Bytes.</param>
        /// <param name="imageName">Image name.</param>
        Task<object> UploadVehicleImage(Stream bytes, string imageName);

        /// <summary>
        /// Sends the telematics provider details for the vehicle.
        /// </summary>
        Task PostTSP(TSPInfo evt);
    }
}
