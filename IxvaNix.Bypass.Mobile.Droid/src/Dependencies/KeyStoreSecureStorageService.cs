/*
 * Keeps secure objects in a password-protected Java key store that is saved to the application's
 * isolated storage. Each object's encoded bytes are wrapped as a raw secret key and stored under
 * an alias made of its key plus a scope suffix. The constructor loads the saved file if there is
 * one, or else starts an empty store. Store, Delete and Initialize each change the in-memory store
 * and then rewrite the whole file. Retrieve rebuilds an object of the requested type by decoding
 * the stored bytes.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

using Java.Security;
using Java.Security.Spec;
using Javax.Crypto;
using Javax.Crypto.Spec;

using IxvaNix.Bypass.Mobile.Core.Interfaces;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Droid.Generic;

using DotNetEncoding = System.Text.Encoding;

namespace IxvaNix.Bypass.Mobile.Droid.Dependencies
{
    using Exception = System.Exception;

    public class KeyStoreSecureStorageService : ISecureStorageService
    {
        /// <summary>
        /// The in-memory store that every method reads and changes; Save writes it back to the
        /// file.
        /// </summary>
        private readonly KeyStore _keyStore;
        /// <summary>
        /// The password is used both for each entry and for the saved file.
        /// </summary>
        private readonly KeyStore.PasswordProtection _protection;

        /// <summary>
        /// Static, so writes from every instance of this class are serialized on the one shared
        /// file name.
        /// </summary>
        private static readonly object SaveLock = new object();

        private const string ApplicationScope = "IxvaNix.BypassMobile";
        private const string StorageFilename = "IxvaNix.Bypass.Mobile.Droid.KeyStore";

        public KeyStoreSecureStorageService() : this(AndroidConstants.DefaultKeyStorePassword.ToCharArray()) { }

        public KeyStoreSecureStorageService(char[] password)
        {
            _keyStore = KeyStore.GetInstance(KeyStore.DefaultType);
            _protection = new KeyStore.PasswordProtection(password);

            if (StorageFile.FileExists(StorageFilename))
            {
                using (var isolatedFile = new IsolatedStorageFileStream(StorageFilename, FileMode.Open, FileAccess.Read, StorageFile))
                {
                    _keyStore.Load(isolatedFile, password);
                }
            }
            else
            {
                // A key store must be loaded before use; loading from a null stream starts an
                // empty store.
                _keyStore.Load(null, password);
            }
        }

        public bool Contains(string key)
        {
            // Aliases are the key plus the scope suffix, e.g. "token" becomes
            // "token-IxvaNix.BypassMobile". Initialize depends on this suffix.
            var alias = key + '-' + ApplicationScope;
            return _keyStore.ContainsAlias(alias);
        }

        public void Delete(string key)
        {
            var alias = key + '-' + ApplicationScope;
            _keyStore.DeleteEntry(alias);

            Save();
        }

        public T Retrieve<T>(string key) where T : class, ISecureObject, new()
        {
            var alias = key + '-' + ApplicationScope;
            // GetEntry gives null for an unknown alias, and the as cast gives null for any entry
            // that is not a secret key entry, so both cases return null.
            var entry = _keyStore.GetEntry(alias, _protection) as KeyStore.SecretKeyEntry;

            if (entry != null)
            {
                var bytes = entry.SecretKey.GetEncoded();
                var secureObject = new T();
                secureObject.Decode(bytes);
                return secureObject;
            }
            else
            {
                return null;
            }
        }

        public void Store<T>(T secureObject) where T : class, ISecureObject, new()
        {
            var alias = secureObject.Key + '-' + ApplicationScope;
            var entry = new KeyStore.SecretKeyEntry(new SecretObject(secureObject.Encode()));

            // SetEntry replaces any entry already held under the same alias.
            _keyStore.SetEntry(alias, entry, _protection);
            Save();
        }

        public void Initialize()
        {
            const string filterKey = "-" + ApplicationScope;
            var aliases = _keyStore.Aliases();

            while (aliases.HasMoreElements)
            {
                var alias = aliases.NextElement().ToString();

                // Only aliases that carry this scope suffix are removed; other entries in the
                // store are kept.
                if (alias.EndsWith(filterKey))
                {
                    _keyStore.DeleteEntry(alias);
                }
            }

            Save();
        }

        private void Save()
        {
            lock (SaveLock)
            {
                // FileMode.Create truncates an existing file, so the file holds the full current
                // store after each save.
                using (var isolatedFile = new IsolatedStorageFileStream(StorageFilename, FileMode.Create, FileAccess.Write, StorageFile))
                {
                    _keyStore.Store(isolatedFile, _protection.GetPassword());
                }
            }
        }

        private static IsolatedStorageFile StorageFile => IsolatedStorageFile.GetUserStoreForApplication();

        /// <summary>
        /// Wraps an object's encoded bytes as a secret key so that they fit into a SecretKeyEntry.
        /// </summary>
        private class SecretObject : Java.Lang.Object, ISecretKey
        {
            /// <summary>
            /// Algorithm and Format both report RAW, marking the key as plain bytes.
            /// </summary>
            public string Algorithm => Raw;
            public string Format => Raw;

            private const string Raw = "RAW";

            private readonly byte[] _data;

            public SecretObject(byte[] data)
            {
                _data = data;
            }

            public byte[] GetEncoded()
            {
                return _data;
            }
        }
    }
}
