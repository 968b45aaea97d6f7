using System;
using Android.OS;

namespace IxvaNix.Bypass.Mobile.Droid.Generic
{
    /// <summary>
    /// The CREATOR of a parcelable type: rebuilds an instance from a parcel with the given function.
    /// </summary>
    public class GenericParcelableCreator<T> : Java.Lang.Object, IParcelableCreator where T : Java.Lang.Object
    {
        private readonly Func<Parcel, T> _createFunc;

        public GenericParcelableCreator(Func<Parcel, T> createFromParcelFunc)
        {
            _createFunc = createFromParcelFunc;
        }

        public Java.Lang.Object CreateFromParcel(Parcel source)
        {
            return _createFunc(source);
        }

        public Java.Lang.Object[] NewArray(int size)
        {
            return new T[size];
        }
    }
}
