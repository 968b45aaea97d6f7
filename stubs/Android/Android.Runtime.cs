// Stands in for the Android platform: Android.Runtime (the Java interop glue of Xamarin.Android).
// There is no JNI here: handles are plain numbers and field writes through JNIEnv do nothing.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>The Java name of a class; a parcel names the class it was written from by it.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public static class JNIEnv
    {
        public static IntPtr FindClass(Type type) => IntPtr.Zero;
        public static IntPtr GetFieldID(IntPtr type, string name, string signature) => IntPtr.Zero;
        public static void SetField(IntPtr handle, IntPtr fieldId, int value) { }
    }

    /// <summary>Resource ids are the numbers in the app's own Resource class; nothing to update.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
