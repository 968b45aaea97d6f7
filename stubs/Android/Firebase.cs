// Stands in for the Android platform: Firebase Cloud Messaging and Firebase Performance. The token
// is made on the phone; a deleted token is followed by a new one, which (as with auto-init) reaches
// the app's messaging service ([Service] with the MESSAGING_EVENT intent filter) through OnNewToken.
// Push messages come from the phone stand-in (Android.Host.Phone.DeliverPush). HTTP metrics only keep
// what they are given.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Kotlin.Jvm.Functions;

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        readonly object _gate = new object();
        string _token;

        FirebaseMessaging() { }

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public Android.Gms.Tasks.Task GetToken()
        {
            lock (_gate)
                return Android.Gms.Tasks.Task.FromResult(_token ??= NewToken());
        }

        public Android.Gms.Tasks.Task DeleteToken()
        {
            string token;
            lock (_gate)
                token = _token = NewToken();
            Dispatch(service => service.OnNewToken(token));
            return Android.Gms.Tasks.Task.FromResult(null);
        }

        static string NewToken() => Guid.NewGuid().ToString("N") + ":APA91b" + Guid.NewGuid().ToString("N");

        /// <summary>Runs the call on a new instance of each messaging service of the app, on the main loop.</summary>
        internal static void Dispatch(Action<FirebaseMessagingService> call)
        {
            foreach (var type in Phone.ServicesFor(MessagingEvent).Where(t => typeof(FirebaseMessagingService).IsAssignableFrom(t)).ToList())
            {
                MainLoop.Post(() =>
                {
                    var service = (FirebaseMessagingService)Activator.CreateInstance(type, true);
                    service.OnCreate();
                    call(service);
                    service.OnDestroy();
                });
            }
        }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public override IBinder OnBind(Intent intent) => null;
    }

    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>()); }
        public IDictionary<string, string> Data { get; }
    }
}

namespace Firebase.Iid
{
    /// <summary>The legacy instance id service (replaced by the messaging token).</summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        FirebaseInstanceId() { }
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
    }
}

namespace Firebase.Perf
{
    public class FirebasePerformance : Java.Lang.Object
    {
        FirebasePerformance() { }
        public static FirebasePerformance Instance { get; } = new FirebasePerformance();
        public Firebase.Perf.Metrics.HttpMetric NewHttpMetric(Java.Net.URL url, string httpMethod) => new Firebase.Perf.Metrics.HttpMetric(url, httpMethod);
    }

    public static class PerformanceKt
    {
        /// <summary>Starts the metric, runs the block with it, and stops it even when the block throws.</summary>
        public static void Trace(Firebase.Perf.Metrics.HttpMetric metric, IFunction1 block)
        {
            if (metric == null)
                throw new Java.Lang.NullPointerException("Parameter specified as non-null is null: method trace, parameter <this>");
            metric.Start();
            try
            {
                block.Invoke(metric);
            }
            finally
            {
                metric.Stop();
            }
        }
    }
}

namespace Firebase.Perf.Metrics
{
    public class HttpMetric : Java.Lang.Object
    {
        internal HttpMetric(Java.Net.URL url, string httpMethod)
        {
            Url = url;
            HttpMethod = httpMethod;
        }

        public Java.Net.URL Url { get; }
        public string HttpMethod { get; }
        public long? RequestPayloadSize { get; private set; }
        public long? ResponsePayloadSize { get; private set; }
        public int? HttpResponseCode { get; private set; }
        public string ResponseContentType { get; private set; }
        public DateTimeOffset? Started { get; private set; }
        public DateTimeOffset? Stopped { get; private set; }

        public void Start() => Started = DateTimeOffset.UtcNow;
        public void Stop() => Stopped = DateTimeOffset.UtcNow;
        public void SetRequestPayloadSize(long bytes) => RequestPayloadSize = bytes;
        public void SetResponsePayloadSize(long bytes) => ResponsePayloadSize = bytes;
        public void SetHttpResponseCode(int responseCode) => HttpResponseCode = responseCode;
        public void SetResponseContentType(string contentType) => ResponseContentType = contentType;
    }
}
