// Stands in for the Android platform: the Java runtime classes the Droid head calls
// (Java.Lang, Java.IO, Java.Net, Java.Util, Java.Security, Javax.Crypto, Java.Interop, Kotlin).
// Objects are plain .NET objects; no JVM is behind them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.Runtime;

namespace Java.Interop
{
    public interface IJavaPeerable { }

    /// <summary>Marks a static method whose result Java sees as a static field (e.g. a parcelable's CREATOR).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportFieldAttribute : Attribute
    {
        public ExportFieldAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public class Object : IJavaObject, IDisposable, Java.Interop.IJavaPeerable
    {
        static long _handles;
        /// <summary>
        /// Handle is a running count in this stub, not a JNI reference as in Xamarin.Android, so no
        /// two objects share one.
        /// </summary>
        readonly IntPtr _handle = new IntPtr(System.Threading.Interlocked.Increment(ref _handles));

        public IntPtr Handle => _handle;

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(bool value) => new Boolean(value);
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string _value;
        public String(string value) { _value = value; }
        public override string ToString() => _value;
    }

    public sealed class Integer : Object
    {
        public Integer(int value) { Value = value; }
        public int Value { get; }
        public override string ToString() => Value.ToString();
    }

    public sealed class Boolean : Object
    {
        public Boolean(bool value) { Value = value; }
        public bool Value { get; }
        public override string ToString() => Value ? "true" : "false";
    }

    public sealed class StringBuilder : Object, ICharSequence
    {
        readonly System.Text.StringBuilder _builder = new System.Text.StringBuilder();
        public StringBuilder Append(string value) { _builder.Append(value); return this; }
        public override string ToString() => _builder.ToString();
    }

    /// <summary>A class loader is the .NET assembly the class comes from.</summary>
    public sealed class ClassLoader : Object
    {
        internal ClassLoader(System.Reflection.Assembly assembly) { Assembly = assembly; }
        internal System.Reflection.Assembly Assembly { get; }
    }

    public sealed class Class : Object
    {
        Class(Type type) { Type = type; }
        internal Type Type { get; }
        public ClassLoader ClassLoader => new ClassLoader(Type.Assembly);
        public static Class FromType(Type type) => new Class(type);
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        /// <summary>
        /// Directory.CreateDirectory also makes missing parent folders, so this succeeds where
        /// Java's mkdir returns false because the parent does not exist.
        /// </summary>
        public bool Mkdir() { if (Exists()) return false; Directory.CreateDirectory(Path); return true; }

        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            if (Directory.Exists(Path) && !Directory.EnumerateFileSystemEntries(Path).Any()) { Directory.Delete(Path); return true; }
            return false;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Net
{
    public class MalformedURLException : Java.Lang.Exception
    {
        public MalformedURLException(string message) : base(message) { }
    }

    public class URL : Java.Lang.Object
    {
        readonly Uri _uri;

        public URL(string spec)
        {
            if (!Uri.TryCreate(spec, UriKind.Absolute, out _uri))
                throw new MalformedURLException("no protocol: " + spec);
        }

        public override string ToString() => _uri.AbsoluteUri;
    }
}

namespace Java.Util
{
    public interface IEnumeration
    {
        bool HasMoreElements { get; }
        Java.Lang.Object NextElement();
    }
}

namespace Java.Security
{
    public interface IKey
    {
        string Algorithm { get; }
        string Format { get; }
        byte[] GetEncoded();
    }

    /// <summary>
    /// An in-memory key store of secret-key entries. Store writes it to the stream given (the caller
    /// decides the file), Load reads it back; the password must match the one it was stored with.
    /// </summary>
    public class KeyStore : Java.Lang.Object
    {
        public static string DefaultType => "BKS";

        readonly Dictionary<string, SecretKeyEntry> _entries = new Dictionary<string, SecretKeyEntry>();

        KeyStore() { }

        /// <summary>
        /// Any type name gives a store in this stub; Java throws KeyStoreException for a type it
        /// does not know.
        /// </summary>
        public static KeyStore GetInstance(string type) => new KeyStore();

        public void Load(Stream stream, char[] password)
        {
            _entries.Clear();
            if (stream == null)
                return;

            using var reader = new BinaryReader(stream, Encoding.UTF8, true);
            if (reader.ReadString() != Digest(password))
                throw new IOException("Keystore was tampered with, or password was incorrect");

            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var alias = reader.ReadString();
                var algorithm = reader.ReadString();
                var data = reader.ReadBytes(reader.ReadInt32());
                _entries[alias] = new SecretKeyEntry(new Javax.Crypto.Spec.SecretKeySpec(data, algorithm));
            }
        }

        public void Store(Stream stream, char[] password)
        {
            // The stream is cut to zero length first, so it must be seekable; Java's store only
            // writes to it.
            stream.SetLength(0);
            using var writer = new BinaryWriter(stream, Encoding.UTF8, true);
            writer.Write(Digest(password));
            writer.Write(_entries.Count);
            foreach (var (alias, entry) in _entries)
            {
                var data = entry.SecretKey.GetEncoded();
                writer.Write(alias);
                writer.Write(entry.SecretKey.Algorithm ?? "RAW");
                writer.Write(data.Length);
                writer.Write(data);
            }
        }

        public bool ContainsAlias(string alias) => _entries.ContainsKey(alias);
        public void DeleteEntry(string alias) => _entries.Remove(alias);
        public IEntry GetEntry(string alias, IProtectionParameter protection) => _entries.TryGetValue(alias, out var entry) ? entry : null;
        /// <summary>
        /// Only SecretKeyEntry is accepted in this stub; any other entry throws
        /// InvalidCastException, where Java also stores private-key and certificate entries.
        /// </summary>
        public void SetEntry(string alias, IEntry entry, IProtectionParameter protection) => _entries[alias] = (SecretKeyEntry)entry;
        public Java.Util.IEnumeration Aliases() => new Enumeration(_entries.Keys.ToList());

        static string Digest(char[] password) =>
            Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(password ?? new char[0])));

        public interface IEntry { }
        public interface IProtectionParameter { }

        public class PasswordProtection : Java.Lang.Object, IProtectionParameter
        {
            readonly char[] _password;
            public PasswordProtection(char[] password) { _password = password; }
            public char[] GetPassword() => _password;
        }

        public sealed class SecretKeyEntry : Java.Lang.Object, IEntry
        {
            public SecretKeyEntry(Javax.Crypto.ISecretKey secretKey) { SecretKey = secretKey; }
            public Javax.Crypto.ISecretKey SecretKey { get; }
        }

        sealed class Enumeration : Java.Lang.Object, Java.Util.IEnumeration
        {
            readonly List<string> _items;
            int _next;
            public Enumeration(List<string> items) { _items = items; }
            public bool HasMoreElements => _next < _items.Count;
            public Java.Lang.Object NextElement() => _items[_next++];
        }
    }
}

namespace Java.Security.Spec
{
    public interface IKeySpec { }
}

namespace Javax.Crypto
{
    public interface ISecretKey : Java.Security.IKey { }
}

namespace Javax.Crypto.Spec
{
    public class SecretKeySpec : Java.Lang.Object, ISecretKey, Java.Security.Spec.IKeySpec
    {
        readonly byte[] _key;
        public SecretKeySpec(byte[] key, string algorithm) { _key = key; Algorithm = algorithm; }
        public string Algorithm { get; }
        public string Format => "RAW";
        public byte[] GetEncoded() => _key;
    }
}

namespace Kotlin
{
    public interface IFunction { }
}

namespace Kotlin.Jvm.Functions
{
    public interface IFunction1 : Kotlin.IFunction
    {
        Java.Lang.Object Invoke(Java.Lang.Object p0);
    }
}
