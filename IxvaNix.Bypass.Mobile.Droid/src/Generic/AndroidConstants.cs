namespace IxvaNix.Bypass.Mobile.Droid.Generic
{
    public static class AndroidConstants
    {
        /// <summary>
        /// Protects the app's own key store file (KeyStoreSecureStorageService) when no other
        /// password is given.
        /// </summary>
        public const string DefaultKeyStorePassword = "IxvaNix.Bypass.Mobile.KeyStore";
    }
}
