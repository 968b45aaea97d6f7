namespace IxvaNix.Bypass.Mobile.Droid.Constants
{
    /// <summary>
    /// Names and values of the in-cab fleet app's IPC exchange. A command and a response are each
    /// a JSON object of string values (see XRSCommand and XRSResponse).
    /// </summary>
    public static class XRSCommandConstants
    {
        // Command keys and names
        public const string COMMAND_KEY = "command";
        public const string REGISTER_APPLICATION_COMMAND = "registerApplication";
        public const string CONNECT_APPLICATION_COMMAND = "connectApplication";
        public const string TRUCK_NAME_API_CALL = "getTruckName";
        public const string HOS_STATUS_REQUEST = "getHosStatus";

        // Command parameters
        public const string VERSION_PARAM_NAME = "version";
        public const string CALLBACK_API_VERSION = "1";
        public const string CALLBACK_IPC_TYPE_PARAM_NAME = "callbackIpcType";
        public const string CALLBACK_IPC_TYPE_BROADCAST = "broadcast";
        public const string CALLBACK_ADDRESS_PARAM_NAME = "callbackAddress";
        public const string CALLBACK_IPC_ID_PARAM_NAME = "callbackIpcId";
        public const string CALLBACK_EVENT_TYPE_PARAM_NAME = "callbackEventType";
        public const string EVENT_NAME_VEHICLEASSOCIATIONEVENT = "VehicleAssociationEvent";

        // Response keys and values
        public const string RESULT_KEY = "result";
        public const string RESULT_SUCCESS = "success";
        public const string FAILED_REGISTRATION = "failedRegistration";
        public const string VEHICLE_NAME_KEY = "vehicleName";
        public const string VIN_KEY = "vin";

        // Event broadcast: its extra, key and codes
        public const string STRING_CALLBACK_INTENT_EXTRA_NAME = "callbackData";
        public const string VEHICLE_EVENT_ASSOCIATED_KEY = "vehicleAssociation";
        public const string VEHICLE_ASSOCIATED_CODE = "associated";
        public const string VEHICLE_UNASSOCIATED_CODE = "unassociated";
    }
}
