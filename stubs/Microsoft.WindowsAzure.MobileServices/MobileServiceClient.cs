// Stands in for Microsoft.Azure.Mobile.Client: the client of an Azure Mobile Apps backend, with
// its offline sync context. Requests go through the HttpMessageHandler it is given.
using System;
using System.Net.Http;
using Microsoft.WindowsAzure.MobileServices.Sync;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceClient
    {
        public MobileServiceClient(string mobileAppUri, HttpMessageHandler handler)
        {
            MobileAppUri = new Uri(mobileAppUri.EndsWith("/") ? mobileAppUri : mobileAppUri + "/");
            HttpClient = new HttpClient(handler);
            SyncContext = new MobileServiceSyncContext();
        }

        internal Uri MobileAppUri { get; }

        internal HttpClient HttpClient { get; }

        public MobileServiceSyncContext SyncContext { get; }

        public IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            if (SyncContext.Store == null)
                throw new InvalidOperationException("SyncContext is not yet initialized.");
            return new MobileServiceSyncTable<T>(this, SyncContext.Store);
        }
    }

    /// <summary>Marks the property that holds the row version (the backend's "version" column).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class VersionAttribute : Attribute
    {
    }

    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message) : base(message)
        {
        }
    }

    /// <summary>A query over a whole table (the app asks for no filter).</summary>
    public interface IMobileServiceTableQuery<T>
    {
    }
}
