/*
 * Sets up process-wide services when the Android application starts: App Center analytics and
 * crash reporting, activity lifecycle tracking and Serilog output. The lifecycle callbacks keep
 * the current-activity plugin pointed at the most recently created, started or resumed activity.
 * The static Instance gives activities access to LogIntent, which logs an intent's extras and its
 * source as structured properties.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using IxvaNix.Bypass.Mobile.Core.Implementation.Helpers;
using IxvaNix.Bypass.Mobile.Droid.Extensions;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.Xamarin;

namespace IxvaNix.Bypass.Mobile.Droid;

[Application(Label = "IxvaNix for TSPs")]
[MetaData("firebase_performance_logcat_enabled", Value = "false")]
public class MainApplication : Application, Application.IActivityLifecycleCallbacks
{
    public static MainApplication Instance { get; private set; }

    /// <summary>
    /// The runtime calls this constructor when it creates the application, so Instance is set
    /// before OnCreate runs and before any activity can use it.
    /// </summary>
    public MainApplication(IntPtr handle, JniHandleOwnership transer)
        : base(handle, transer) =>
        Instance = this;

    public override void OnCreate()
    {
        base.OnCreate();

        AppCenter.Start("ios=<your-ios-app-secret>;android=<your-android-app-secret>;uwp={Your App Secret}",
            typeof(Analytics), typeof(Crashes));
        
        RegisterActivityLifecycleCallbacks(this);
        
        // GetLogPath returns null when external storage is unavailable, and the helper then
        // receives null as the path; Android log output is added at Information level and above.
        LoggingHelper.SetupDefaultLogConfiguration(GetLogPath(), configuration =>
        {
            configuration.WriteTo.AndroidLog(LogEventLevel.Information, LoggingHelper.DefaultAndroidOutputTemplate);
        });
    }

    public override void OnTerminate()
    {
        base.OnTerminate();
            
        UnregisterActivityLifecycleCallbacks(this);
    }

    public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
    {
        Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
    }

    public void OnActivityDestroyed(Activity activity)
    {
            
    }

    public void OnActivityPaused(Activity activity)
    {
            
    }

    public void OnActivityResumed(Activity activity)
    {
        Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
    }

    public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
    {
            
    }

    public void OnActivityStarted(Activity activity)
    {
        Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
    }

    public void OnActivityStopped(Activity activity)
    {
            
    }

    public string GetLogPath()
    {
        // External storage must be in the mounted state; any other state returns null.
        var isExternalStorageAvailable = Android.OS.Environment.ExternalStorageState
                                             .Equals(Android.OS.Environment.MediaMounted);
        if (!isExternalStorageAvailable)
            return null;

        var path = Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments);

        // Returns null when the documents directory is null, or when it is missing and Mkdir
        // fails; an existing directory is returned as it is.
        if ((path == null || !path.Exists()) && (path is not { }  || !path.Mkdir()))
            return null;

        return path?.Path;
    }

    public void LogIntent(Android.Content.Intent intent, string source, Dictionary<string, string> extraProperties = null)
    {
        if (intent == null)
            return;

        var props = intent.ExtrasToDictionary();

        if (extraProperties != null)
            foreach (var (key, value) in extraProperties)
                props[key] = value;

        // Each dictionary entry becomes its own log property, logged alongside IntentSource.
        Log.ForContext(PropertyEnricher.Create(props))
            .ForContext("IntentSource", source)
            .Information("Handle Intent");
    }
}
