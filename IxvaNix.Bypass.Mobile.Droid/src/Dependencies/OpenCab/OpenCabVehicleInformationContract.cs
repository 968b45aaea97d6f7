/*
 * Holds the names used to call an OpenCab vehicle-information provider, a plain model of the
 * vehicle data, and a Java-registered parcelable that rebuilds that model from the provider's
 * bundle. Only the VIN passes through the parcel, and the other model properties keep their
 * defaults.
 */
using System;
using Android.OS;
using Android.Runtime;

namespace IxvaNix.Bypass.Mobile.Droid.Dependencies.OpenCab
{
    public class OpenCabVehicleInformationContract
    {
        public OpenCabVehicleInformationContract()
        {
            
        }

        public static string VERSION = "0.2";
        public static string AUTHORITY = "org.opencabstandard.vehicleinformation";
        public static string METHOD_GET_VEHICLE_INFORMATION = "getVehicleInformation";
        public static string KEY_VEHICLE_INFORMATION = "vehicle_info";
        public static string KEY_ERROR = "error";
    }

    public class OpenCabVehicleInformation
    {
        public string Vin { get; set; }
        public string VehicleId { get; set; }
        public bool InGear { get; set; }
    }

    /// <summary>
    /// The registered Java class name must match the name the providing app writes into the parcel,
    /// or the parcel cannot be resolved to this type.
    /// </summary>
    [Register("org.opencabstandard.provider.VehicleInformationContract$VehicleInformation")]
    public class OpenCabVehicleInfoParcelable : Java.Lang.Object, IParcelable
    {
        static readonly Generic.GenericParcelableCreator<OpenCabVehicleInfoParcelable> _creator
            = new Generic.GenericParcelableCreator<OpenCabVehicleInfoParcelable>(parcel => new OpenCabVehicleInfoParcelable(parcel));

        public OpenCabVehicleInfoParcelable()
        {
            
        }

        public OpenCabVehicleInformation Vehicle { get; set; }

        public int DescribeContents()
        {
            return 0;
        }

        /// <summary>
        /// Called through the creator. It reads a single string as the VIN, in the same order
        /// WriteToParcel writes it.
        /// </summary>
        OpenCabVehicleInfoParcelable(Parcel inParcel)
        {
            Vehicle = new OpenCabVehicleInformation
            {
                Vin = inParcel.ReadString()
            };
        }

        public void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
        {
            dest.WriteString(Vehicle.Vin);
        }

        #region IParcelableCreator implementation

        /// <summary>
        /// Android looks for a static CREATOR field on each parcelable, so this method is exported
        /// under that name.
        /// </summary>
        [Java.Interop.ExportField("CREATOR")]
        public static Generic.GenericParcelableCreator<OpenCabVehicleInfoParcelable> GetCreator()
        {
            return _creator;
        }

        #endregion
    }
}
