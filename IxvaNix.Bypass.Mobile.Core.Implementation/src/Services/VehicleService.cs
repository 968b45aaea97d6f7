/*
 * Keeps the currently assigned vehicle in memory and mirrors it into global app settings so it can
 * be rebuilt later. Assign writes seven settings concurrently, while Unassign only clears the
 * VehicleSelected flag. When the flag is set and nothing is cached, GetAssigned rebuilds the
 * vehicle from the stored values. Vehicle lists and images come from the vehicle repository. The
 * list is skipped while offline, and the image is held in a four-hour in-memory cache keyed by
 * image id. Assign and Unassign both finish by re-initialising the App Center manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Repositories;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Models;
using Serilog;
using Plugin.Connectivity;
using IxvaNix.Bypass.Mobile.Core.Models.Enums;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class VehicleService : IVehicleService
    {

        private Vehicle _vehicle;
        private byte[] _vehicleImage;
        private string _lastVehicleImageId;
        private DateTime _lastRetrievedDateTime = DateTime.UtcNow;
        private IVehicleRepository _vehicleRepository;
        private IAppSettingsService _appSettings;

        public VehicleService(IVehicleRepository vehicleRepository,
                              IAppSettingsService appSettings)
        {
            _vehicleRepository = vehicleRepository;
            _appSettings = appSettings;
        }


        public async Task<Vehicle> GetAssigned()
        {
            if (_vehicle == null)
            {
                var veh = new Vehicle();
                var result = await _appSettings.GetGlobalSetting("VehicleSelected");

                // true.ToString() is "True", which matches what Assign saves; a missing setting or
                // "False" leaves _vehicle null.
                if (result?.Value == true.ToString())
                {
                    Log.Verbose("Getting assigned vehicle from settings");
                    var plate = AssignSavedPlate(veh);
                    var state = AssignSavedState(veh);
                    var vin = AssignSavedVin(veh);
                    var deviceType = AssignSavedDeviceType(veh);
                    var accountNumber = AssignSavedAccountNumber(veh);
                    var deviceId = AssignSavedDeviceId(veh);

                    try
                    {
                        // The six reads run concurrently, each filling one property of the same
                        // Vehicle. The vehicle is cached only if all succeed, so a failure returns
                        // null and the next call tries again.
                        await Task.WhenAll(plate, state, vin, deviceType, accountNumber, deviceId);
                        _vehicle = veh;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error getting assigned vehicle information");
                    }
                }
            }
            Log.Verbose("Returning assigned vehicle {@vehicle}", _vehicle);
            return _vehicle;
        }

        public async Task Assign(Vehicle vehicle)
        {
            Log.Verbose("Assigning vehicle {@vehicle}", vehicle);
            _vehicle = vehicle;
            if (_vehicle != null)
            {
                // All seven saves start before any is awaited. An error is logged and not
                // rethrown, so the in-memory vehicle stays assigned even if some settings were not
                // written.
                var selectedTask = _appSettings.SaveGlobalSetting("VehicleSelected", true.ToString());
                var plateTask = _appSettings.SaveGlobalSetting("LicensePlate", _vehicle.LicensePlate);
                var stateTask = _appSettings.SaveGlobalSetting("BaseState", _vehicle.BaseState);
                var vinTask = _appSettings.SaveGlobalSetting(AppConstants.Settings.Vin, _vehicle.Vin);
                var deviceTypeTask = _appSettings.SaveGlobalSetting(AppConstants.Settings.DeviceType, ((int)_vehicle.DeviceType).ToString());
                var accountTask = _appSettings.SaveGlobalSetting("VehicleAccountSelected", _vehicle.AccountNumber.ToString());
                var deviceIdTask = _appSettings.SaveGlobalSetting(AppConstants.Settings.DeviceId, _vehicle.DeviceId.ToString());

                try
                {
                    await Task.WhenAll(selectedTask, plateTask, stateTask, vinTask, deviceTypeTask, accountTask, deviceIdTask);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error saving assigned vehicle settings");
                }
            }

            // Runs even when vehicle is null. Assigning null clears the cache without touching
            // settings, so GetAssigned reloads the saved vehicle while the flag is still True.
            await AppCenterManager.Current.Init(false, false, true);
        }

        public async Task Unassign()
        {
            Log.Verbose("Unassigning vehicle");
            _vehicle = null;

            try
            {
                // Only the flag is reset. Plate, VIN and the other values stay in settings, but
                // GetAssigned ignores them while the flag is False.
                await _appSettings.SaveGlobalSetting("VehicleSelected", false.ToString());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving unassigned vehicle settings");
            }

            await AppCenterManager.Current.Init(false, false, true);
        }

        public async Task<List<Vehicle>> Get()
        {
            List<Vehicle> vehicles = null;

            // While offline this returns null rather than an empty list, so callers must check for
            // null.
            if (!CrossConnectivity.Current.IsConnected)
            {
                return vehicles;
            }

            vehicles = await _vehicleRepository.GetVehicles();
            return vehicles;
        }

        public Task<VehicleDeviceType> GetDeviceType(string vin)
        {
            return _vehicleRepository.GetDeviceType(vin);
        }

        public async Task<byte[]> GetVehicleImage(string vehicleImageId)
        {
            //get 4 hr cached version if it exists
            if (_vehicleImage == null || DateTime.UtcNow > _lastRetrievedDateTime.AddHours(4) || _lastVehicleImageId != vehicleImageId)
            {
                // Offline, the cache is returned as it is, which may be null or an image for a
                // different id.
                if (!CrossConnectivity.Current.IsConnected) { return _vehicleImage; }

                // Example: bytes fetched at hour 0 are reused by a call at 3h59m with the same id,
                // and refetched by a call at 4h01m; a different id refetches at once.
                _vehicleImage = await _vehicleRepository.GetVehicleImage(vehicleImageId);
                _lastRetrievedDateTime = DateTime.UtcNow;
                _lastVehicleImageId = vehicleImageId;
            }

            return _vehicleImage;
        }

        public async Task<object> UploadVehicleImage(Stream bytes, string imageName)
        {
            // Clears the cached bytes first, so the next GetVehicleImage fetches from the
            // repository even within four hours for the same id.
            _vehicleImage = null;
            return await _vehicleRepository.UploadVehicleImage(bytes, imageName);
        }

        private async Task AssignSavedPlate(Vehicle vehicle)
        {
            var result = await _appSettings.GetGlobalSetting("LicensePlate");
            vehicle.LicensePlate = result?.Value;
        }

        private async Task AssignSavedState(Vehicle vehicle)
        {
            var result = await _appSettings.GetGlobalSetting("BaseState");
            vehicle.BaseState = result?.Value;
        }

        private async Task AssignSavedVin(Vehicle vehicle)
        {
            var result = await _appSettings.GetGlobalSetting(AppConstants.Settings.Vin);
            vehicle.Vin = result?.Value;
        }

        private async Task AssignSavedDeviceType(Vehicle vehicle)
        {
            var result = await _appSettings.GetGlobalSetting(AppConstants.Settings.DeviceType);
            int deviceTypeResult = 0;
            // The stored value is the numeric enum value written by Assign. Text that does not
            // parse leaves 0, so DeviceType becomes (DeviceType)0.
            int.TryParse(result.Value, out deviceTypeResult);
            vehicle.DeviceType = (DeviceType)deviceTypeResult;
        }

        private async Task AssignSavedAccountNumber(Vehicle vehicle)
        {
            var result = await _appSettings.GetGlobalSetting("VehicleAccountSelected");

            if (result != null)
            {
                // int.Parse throws on non-numeric text. The exception reaches the Task.WhenAll in
                // GetAssigned, which logs it and leaves the vehicle unassigned.
                vehicle.AccountNumber = int.Parse(result.Value);
            }
        }

        private async Task AssignSavedDeviceId(Vehicle vehicle)
        {
            var result = await _appSettings.GetGlobalSetting(AppConstants.Settings.DeviceId);
            if (result != null)
            {
                // Works like the account number: a missing row leaves DeviceId unchanged, and a
                // non-numeric value throws into GetAssigned.
                vehicle.DeviceId = long.Parse(result.Value);
            }
        }
    }
}
