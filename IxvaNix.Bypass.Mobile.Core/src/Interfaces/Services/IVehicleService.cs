/*
 * Contract for listing vehicles, reading and uploading vehicle images, assigning or unassigning
 * the current vehicle, and querying a VIN's device type.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces.Services
{
    /// <summary>
    /// Callback shape for a significant trip point, handed the current trip.
    /// </summary>
    public delegate void SignificantPointDelegate(CurrentTrip currentTrip);
    public interface IVehicleService
    {
        Task<List<Vehicle>> Get();
        Task<byte[]> GetVehicleImage(string vehicleImageId);
        Task<object> UploadVehicleImage(Stream bytes, string imageName);
        Task<Vehicle> GetAssigned();
        Task Assign(Vehicle vehicle);
        Task Unassign();
        Task<VehicleDeviceType> GetDeviceType(string vin);
    }
}
