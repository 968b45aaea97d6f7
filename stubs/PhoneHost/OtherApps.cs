// Stands in for other apps on the phone that the app talks to: an OpenCab provider app (its content
// provider answers "getVehicleInformation" with the VIN it was given) and the Omnitracs app
// com.xata.ignition (its IPC communicator service answers register / connect / truck name / HOS
// status, and it broadcasts the vehicle association events to the app that connected for them) with
// the driver app that the app's provider list names for Omnitracs (cloud.milesahead.drive).
// They speak the contracts as the Droid head names them (OpenCabVehicleInformationContract, XRSCommandConstants).
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Runtime;
using IxvaNix.Bypass.Mobile.Droid.Constants;
using IxvaNix.Bypass.Mobile.Droid.Dependencies.OpenCab;
using Newtonsoft.Json;

namespace PhoneHost
{
    public static class OpenCabProviderApp
    {
        /// <summary>Installs the provider app; its authority ends with the contract's authority, as providers name theirs.</summary>
        public static void Install(string packageName, string vin, string label = null)
        {
            var authority = packageName + "." + OpenCabVehicleInformationContract.AUTHORITY;
            Phone.InstallPackage(packageName, label ?? packageName, packageName + ".MainActivity", authority);
            Phone.ContentProviders[authority] = (method, arg, extras) =>
            {
                if (method != OpenCabVehicleInformationContract.METHOD_GET_VEHICLE_INFORMATION)
                    return null;
                var result = new Bundle();
                result.PutParcelable(OpenCabVehicleInformationContract.KEY_VEHICLE_INFORMATION, new VehicleInformation { Vin = vin });
                return result;
            };
        }

        /// <summary>The provider's own parcelable (its Java class name is what the reader maps).</summary>
        [Register("org.opencabstandard.provider.VehicleInformationContract$VehicleInformation")]
        sealed class VehicleInformation : Java.Lang.Object, IParcelable
        {
            public string Vin { get; set; }

            public int DescribeContents() => 0;

            public void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags) => dest.WriteString(Vin);
        }
    }

    public sealed class OmnitracsApp : Binder
    {
        public const string PackageName = "com.xata.ignition";
        public const string ServiceClass = "com.xata.ignition.communicator.IPCCommunicator";
        public const string DriverAppPackage = "cloud.milesahead.drive";
        const string Descriptor = "com.xata.ignition.communicator.IIPCCommunicator";
        const int TransactionSendCommandToServer = 1;
        const string EventAction = "com.xata.ignition.common.ipcevent.action.API_CALLBACK_EVENT_TRIGGERED";

        readonly Dictionary<string, string> _clients = new Dictionary<string, string>(); // callback id -> callback address
        readonly HashSet<string> _subscribed = new HashSet<string>();
        int _nextClient;

        OmnitracsApp() { }

        public static OmnitracsApp Current { get; private set; }

        public string Vin { get; set; }
        public string TruckName { get; set; }

        public static OmnitracsApp Install(string vin, string truckName = null)
        {
            Current ??= new OmnitracsApp();
            Current.Vin = vin;
            Current.TruckName = truckName ?? "Truck";
            Phone.InstallPackage(PackageName, "Omnitracs", PackageName + ".MainActivity");
            Phone.InstallPackage(DriverAppPackage, "Omnitracs Drive", DriverAppPackage + ".MainActivity");
            Phone.ServiceBinders[PackageName + "/" + ServiceClass] = Current;
            return Current;
        }

        protected override bool OnTransact(int code, Parcel data, Parcel reply, int flags)
        {
            if (code != TransactionSendCommandToServer)
                return base.OnTransact(code, data, reply, flags);
            data.EnforceInterface(Descriptor);
            var answer = Answer(data.ReadString());
            reply.WriteNoException();
            reply.WriteString(answer);
            return true;
        }

        string Answer(string command)
        {
            Dictionary<string, string> values;
            try
            {
                values = JsonConvert.DeserializeObject<Dictionary<string, string>>(command ?? "") ?? new Dictionary<string, string>();
            }
            catch (JsonException)
            {
                values = new Dictionary<string, string>();
            }
            string Value(string key) => values.TryGetValue(key, out var value) ? value : null;
            var answer = new Dictionary<string, string> { [XRSCommandConstants.RESULT_KEY] = XRSCommandConstants.RESULT_SUCCESS };

            switch (Value(XRSCommandConstants.COMMAND_KEY))
            {
                case XRSCommandConstants.REGISTER_APPLICATION_COMMAND when Value(XRSCommandConstants.CALLBACK_ADDRESS_PARAM_NAME) != null:
                    var id = "client-" + ++_nextClient;
                    _clients[id] = Value(XRSCommandConstants.CALLBACK_ADDRESS_PARAM_NAME);
                    answer[XRSCommandConstants.CALLBACK_IPC_ID_PARAM_NAME] = id;
                    break;
                case XRSCommandConstants.CONNECT_APPLICATION_COMMAND when _clients.ContainsKey(Value(XRSCommandConstants.CALLBACK_IPC_ID_PARAM_NAME) ?? ""):
                    if (Value(XRSCommandConstants.CALLBACK_EVENT_TYPE_PARAM_NAME) == XRSCommandConstants.EVENT_NAME_VEHICLEASSOCIATIONEVENT)
                        _subscribed.Add(Value(XRSCommandConstants.CALLBACK_IPC_ID_PARAM_NAME));
                    break;
                case XRSCommandConstants.TRUCK_NAME_API_CALL:
                    answer[XRSCommandConstants.VEHICLE_NAME_KEY] = $"{TruckName} ({Vin})";
                    break;
                case XRSCommandConstants.HOS_STATUS_REQUEST:
                    answer[XRSCommandConstants.VIN_KEY] = Vin;
                    break;
                default:
                    answer[XRSCommandConstants.RESULT_KEY] = "failure";
                    break;
            }
            return JsonConvert.SerializeObject(answer);
        }

        /// <summary>Broadcasts a vehicle association event to each app connected for it; false when none is.</summary>
        public bool SendAssociation(bool associated)
        {
            if (_subscribed.Count == 0)
                return false;
            foreach (var id in _subscribed)
            {
                var data = new Dictionary<string, string>
                {
                    [XRSCommandConstants.VEHICLE_EVENT_ASSOCIATED_KEY] = associated ? XRSCommandConstants.VEHICLE_ASSOCIATED_CODE : XRSCommandConstants.VEHICLE_UNASSOCIATED_CODE,
                    [XRSCommandConstants.CALLBACK_IPC_ID_PARAM_NAME] = id,
                };
                Phone.SendBroadcast(new Intent(EventAction).PutExtra(XRSCommandConstants.STRING_CALLBACK_INTENT_EXTRA_NAME, JsonConvert.SerializeObject(data)));
            }
            return true;
        }
    }
}
