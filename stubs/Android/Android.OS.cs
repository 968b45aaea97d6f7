// Stands in for the Android platform: Android.OS (Bundle, Parcel, Binder IPC, Build, Looper,
// Process, Environment). A Bundle crossing from another app (a content provider's answer) carries
// its parcelables as parcels with the Java class name; GetParcelable rebuilds them through the
// class's CREATOR, looked up in the class loader set by SetClassLoader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Host;
using Android.Runtime;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, Java.Lang.Object> _values = new Dictionary<string, Java.Lang.Object>();
        Java.Lang.ClassLoader _classLoader;

        public Bundle() { }

        public Bundle(Bundle bundle)
        {
            if (bundle != null)
                PutAll(bundle);
        }

        public ICollection<string> KeySet() => _values.Keys.ToList();
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public bool IsEmpty => _values.Count == 0;
        public Java.Lang.Object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void PutAll(Bundle bundle)
        {
            foreach (var (key, value) in bundle._values)
                _values[key] = value;
        }

        public void PutString(string key, string value) => _values[key] = value;
        public void PutInt(string key, int value) => _values[key] = value;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public void PutParcelable(string key, IParcelable value) => _values[key] = (Java.Lang.Object)value;

        public string GetString(string key) => Get(key)?.ToString();
        public int GetInt(string key, int defaultValue = 0) => Get(key) is Java.Lang.Integer i ? i.Value : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is Java.Lang.Boolean b ? b.Value : defaultValue;

        public void SetClassLoader(Java.Lang.ClassLoader loader) => _classLoader = loader;

        public Java.Lang.Object GetParcelable(string key)
        {
            var value = Get(key);
            if (value is Parcelled parcelled)
            {
                var assembly = _classLoader?.Assembly ?? typeof(Bundle).Assembly;
                var type = assembly.GetTypes().FirstOrDefault(t =>
                    t.GetCustomAttribute<RegisterAttribute>()?.Name == parcelled.ClassName || t.FullName == parcelled.ClassName);
                if (type == null)
                    throw new BadParcelableException("ClassNotFoundException when unmarshalling: " + parcelled.ClassName);

                parcelled.Parcel.SetDataPosition(0);
                value = Creator(type).CreateFromParcel(parcelled.Parcel);
                _values[key] = value;
            }
            return value;
        }

        /// <summary>A copy as it arrives in another process: parcelables become parcels.</summary>
        internal Bundle Marshalled()
        {
            var copy = new Bundle();
            foreach (var (key, value) in _values)
            {
                if (value is IParcelable parcelable && value is not Parcelled)
                {
                    var parcel = Parcel.Obtain();
                    parcelable.WriteToParcel(parcel, ParcelableWriteFlags.None);
                    var type = value.GetType();
                    copy._values[key] = new Parcelled(type.GetCustomAttribute<RegisterAttribute>()?.Name ?? type.FullName, parcel);
                }
                else
                {
                    copy._values[key] = value;
                }
            }
            return copy;
        }

        static IParcelableCreator Creator(Type type)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            var method = type.GetMethods(flags).FirstOrDefault(m => m.GetCustomAttribute<Java.Interop.ExportFieldAttribute>()?.Name == "CREATOR");
            var creator = method?.Invoke(null, null)
                ?? type.GetField("CREATOR", flags)?.GetValue(null)
                ?? type.GetProperty("CREATOR", flags)?.GetValue(null);
            return creator as IParcelableCreator
                ?? throw new BadParcelableException("Parcelable protocol requires a Parcelable.Creator object called CREATOR on class " + type.FullName);
        }

        public override string ToString() => "Bundle[{" + string.Join(", ", _values.Select(v => $"{v.Key}={v.Value}")) + "}]";

        sealed class Parcelled : Java.Lang.Object
        {
            public Parcelled(string className, Parcel parcel) { ClassName = className; Parcel = parcel; }
            public string ClassName { get; }
            public Parcel Parcel { get; }
            public override string ToString() => ClassName;
        }
    }

    public class BadParcelableException : Java.Lang.RuntimeException
    {
        public BadParcelableException(string message) : base(message) { }
    }

    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1,
    }

    public interface IParcelable : IJavaObject
    {
        int DescribeContents();
        void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags);
    }

    public interface IParcelableCreator : IJavaObject
    {
        Java.Lang.Object CreateFromParcel(Parcel source);
        Java.Lang.Object[] NewArray(int size);
    }

    /// <summary>A sequence of values written and read back in the same order.</summary>
    public sealed class Parcel : Java.Lang.Object
    {
        readonly List<object> _items = new List<object>();
        int _position;

        Parcel() { }

        public static Parcel Obtain() => new Parcel();

        /// <summary>
        /// Positions count written values here, not bytes as in Android, so a position is only
        /// meaningful against this stub's own parcels.
        /// </summary>
        public int DataPosition() => _position;
        public void SetDataPosition(int position) => _position = position;

        public void WriteString(string value) => _items.Add(value);
        public string ReadString() => (string)Read();
        public void WriteInterfaceToken(string descriptor) => _items.Add(descriptor);

        public void EnforceInterface(string descriptor)
        {
            if (Read() as string != descriptor)
                throw new Java.Lang.SecurityException("Binder invocation to an incorrect interface");
        }

        public void WriteNoException() => _items.Add(0);

        /// <summary>Writes the exception marker and message; the reader's ReadException throws it.</summary>
        public void WriteException(Java.Lang.Exception e)
        {
            _items.Add(-1);
            _items.Add(e.Message);
        }

        public void ReadException()
        {
            if (Read() is int code && code != 0)
                throw new Java.Lang.RuntimeException((string)Read());
        }

        public void Recycle()
        {
            _items.Clear();
            _position = 0;
        }

        object Read() => _position < _items.Count ? _items[_position++] : null;
    }

    public interface IInterface : IJavaObject
    {
        IBinder AsBinder();
    }

    public interface IBinder : IJavaObject
    {
        IInterface QueryLocalInterface(string descriptor);
        bool Transact(int code, Parcel data, Parcel reply, int flags);
    }

    public static class BinderConsts
    {
        public const int InterfaceTransaction = 1598968902;
    }

    /// <summary>
    /// A binder. Transact runs OnTransact on the caller's thread (the other side of an IPC call is
    /// in this process here), with the data rewound before and the reply rewound after.
    /// </summary>
    public class Binder : Java.Lang.Object, IBinder
    {
        IInterface _owner;
        string _descriptor;

        public void AttachInterface(IInterface owner, string descriptor)
        {
            _owner = owner;
            _descriptor = descriptor;
        }

        public IInterface QueryLocalInterface(string descriptor) => descriptor == _descriptor ? _owner : null;

        public bool Transact(int code, Parcel data, Parcel reply, int flags)
        {
            data?.SetDataPosition(0);
            var handled = OnTransact(code, data, reply, flags);
            reply?.SetDataPosition(0);
            return handled;
        }

        protected virtual bool OnTransact(int code, Parcel data, Parcel reply, int flags)
        {
            if (code != BinderConsts.InterfaceTransaction)
                return false;
            reply?.WriteString(_descriptor);
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always API 33 here, while Android reports the device's level, so branches for older
            /// levels never run against this stub.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>The main thread's looper is the phone stand-in's main loop.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        Looper() { }
        public static Looper MainLooper { get; } = new Looper();
        /// <summary>
        /// Only the main thread has a looper here; Android also returns the looper of any other
        /// thread that prepared one.
        /// </summary>
        public static Looper MyLooper() => MainLoop.IsMainThread ? MainLooper : null;
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        public static void KillProcess(int pid) => Phone.KillProcess(pid);
    }

    /// <summary>External storage is the folder "external" in the phone's data folder.</summary>
    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public static string DirectoryDocuments => "Documents";
        /// <summary>
        /// Always mounted here, while Android reports the storage's actual state.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
    }
}
