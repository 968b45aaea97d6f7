/*
 * Talks to an external IPC communicator service over an Android service connection. Once bound, it
 * holds the IIPCCommunicator proxy and at once registers the app and subscribes to vehicle
 * association events. Each request is built as an XRSCommand of key and value parameters, sent
 * through SendCommandToServer on the static singleton's Service, and parsed as an XRSResponse.
 * Register runs lazily before every command and caches the client id that the subscription sends
 * back. Because the commands use _currentXRSConnection, the singleton must be the connection that
 * was bound.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;

using Com.Xata.Ignition.Communicator;

using IxvaNix.Bypass.Mobile.Droid.Constants;
using IxvaNix.Bypass.Mobile.Droid.Models;
using IxvaNix.Bypass.Mobile.Droid.Services.Interfaces;

using Serilog;

using Xamarin.Forms;

namespace IxvaNix.Bypass.Mobile.Droid.Services
{
    public class OmnitracsServiceConnection : Java.Lang.Object, IServiceConnection, IOmnitracsService
    {
        private const string Tag = "XRSAPIServiceConnection";

        /// <summary>
        /// This becomes true only after a successful response that carries a real client id; until
        /// then, every command retries registration.
        /// </summary>
        private bool _isRegistered = false;
        private string _clientId;

        static OmnitracsServiceConnection _currentXRSConnection;

        public bool IsBound { get; private set; }

        public IIPCCommunicator Service { get; private set; }

        /// <summary>
        /// Created on first access, so later users share the same connection and registration
        /// state.
        /// </summary>
        public static OmnitracsServiceConnection CurrentXRSConnection
        {
            get
            {
                if (_currentXRSConnection == null)
                {
                    _currentXRSConnection = new OmnitracsServiceConnection();
                }
                return _currentXRSConnection;
            }
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            Log.ForContext("ServiceStatus", "Connected")
                .Information("Service Status Changes for name: {name}", name);

            // Converts the binder to the communicator proxy; IsBound is true only when that proxy
            // is non-null.
            Service = IIPCCommunicatorStub.AsInterface(service);
            IsBound = Service != null;

            Log.Debug("OnServiceConnected Activity IsBound: {IsBound}", IsBound);

            // Subscribing calls Register first, so a new connection both registers and subscribes.
            SubscribeToVehicleEvent();
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            Log.ForContext("ServiceStatus", "Disconnected")
                .Information("Service Status Changes for name: {name}", name);

            // Clearing Service makes any later command fail until the service connects again.
            IsBound = false;
            Service = null;

        }

        public string GetVehicleName()
        {
            try
            {
                Register();

                XRSCommand xrsCommand = new XRSCommand();
                xrsCommand.AddParam(XRSCommandConstants.COMMAND_KEY, XRSCommandConstants.TRUCK_NAME_API_CALL);
                xrsCommand.BuildCommand();

                var result = _currentXRSConnection.Service.SendCommandToServer(xrsCommand.Command);

                var response = new XRSResponse(result);
                Log.Debug("GetVehicleName(): {result}", result);

                if (response.IsSuccessful())
                {
                    // The name is cut at its first "(" and trimmed; for example, "Truck 12
                    // (North)" returns "Truck 12".
                    var vehicleName = response.ResponseValues?[XRSCommandConstants.VEHICLE_NAME_KEY];
                    String[] parts = vehicleName.Split("(");
                    return parts[0].Trim();
                }
            }
            catch (System.Exception e)
            {
                Log.Error("An error occurred: {e}", e);
            }

            // Any exception, or a response that is not successful, yields null.
            return null;
        }

        public string GetVin()
        {
            Register();

            XRSCommand xrsCommand = new XRSCommand();
            xrsCommand.AddParam(XRSCommandConstants.COMMAND_KEY, XRSCommandConstants.HOS_STATUS_REQUEST);
            xrsCommand.BuildCommand();

            var result = _currentXRSConnection.Service.SendCommandToServer(xrsCommand.Command);
            Log.Debug("GetVin(): {result}", result);

            var response = new XRSResponse(result);
            if (response.IsSuccessful())
            {
                var vin = response.ResponseValues?[XRSCommandConstants.VIN_KEY];
                // Only the last 17 characters are kept; for a 20-character value, the first 3 are
                // dropped.
                if (vin.Length > 17)
                {

                    return vin?.Substring(vin.Length - 17);
                }
                return vin;
            }

            return null;
        }

        public bool SubscribeToVehicleEvent()
        {
            Register();

            XRSCommand xrsCommand = new XRSCommand();
            xrsCommand.AddParam(XRSCommandConstants.COMMAND_KEY, XRSCommandConstants.CONNECT_APPLICATION_COMMAND);
            xrsCommand.AddParam(XRSCommandConstants.CALLBACK_EVENT_TYPE_PARAM_NAME, XRSCommandConstants.EVENT_NAME_VEHICLEASSOCIATIONEVENT);
            // Sends the id cached by Register, which is the failure sentinel or null when
            // registration did not succeed.
            xrsCommand.AddParam(XRSCommandConstants.CALLBACK_IPC_ID_PARAM_NAME, _clientId);
            xrsCommand.AddParam(XRSCommandConstants.VERSION_PARAM_NAME, XRSCommandConstants.CALLBACK_API_VERSION);
            xrsCommand.BuildCommand();
            var result = _currentXRSConnection.Service.SendCommandToServer(xrsCommand.Command);
            Log.Debug("SubscribeToVehicleEvent(): {result}", result);

            var response = new XRSResponse(result);
            return response.IsSuccessful();
        }

        /// <summary>
        /// Returns the cached id once registered; a failed response returns the sentinel and leaves
        /// the flag false, so the next command retries.
        /// </summary>
        private String Register()
        {
            if (!_isRegistered)
            {
                XRSCommand xrsCommand = new XRSCommand();
                xrsCommand.AddParam(XRSCommandConstants.COMMAND_KEY, XRSCommandConstants.REGISTER_APPLICATION_COMMAND);
                xrsCommand.AddParam(XRSCommandConstants.VERSION_PARAM_NAME, XRSCommandConstants.CALLBACK_API_VERSION);
                xrsCommand.AddParam(XRSCommandConstants.CALLBACK_IPC_TYPE_PARAM_NAME, XRSCommandConstants.CALLBACK_IPC_TYPE_BROADCAST);
                xrsCommand.AddParam(XRSCommandConstants.CALLBACK_ADDRESS_PARAM_NAME, Android.App.Application.Context.PackageName);
                xrsCommand.BuildCommand();

                var result = _currentXRSConnection.Service.SendCommandToServer(xrsCommand.Command);
                Log.Debug("Register(): {result}", result);

                var response = new XRSResponse(result);
                if (response.IsSuccessful())
                {
                    var cliendId = response.ResponseValues?[XRSCommandConstants.CALLBACK_IPC_ID_PARAM_NAME];
                    // A missing id is treated as a failed registration.
                    _clientId = cliendId != null ? cliendId : XRSCommandConstants.FAILED_REGISTRATION;
                    _isRegistered = !_clientId.Equals(XRSCommandConstants.FAILED_REGISTRATION);

                    Log.Information("Registration with Omnitracs XRS api successful with client {clientId}", _clientId);

                    return _clientId;
                }

                return XRSCommandConstants.FAILED_REGISTRATION;
            }

            return _clientId;
        }
    }
}
