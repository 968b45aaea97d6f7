/*
 * Configures the global Serilog logger, with a daily rolling file sink and an App Center sink, and
 * lets the caller add more sinks through a callback. One LoggingLevelSwitch controls both the
 * logger minimum and the file sink, and the chosen level is saved to and restored from
 * Application.Properties. A private enricher adds a short "Class.Method()" caller name and a
 * timestamp-prefixed exception text, which the output template uses. On request, the newest log
 * files are zipped into memory under a size cap and sent to App Center as attachments on a tracked
 * UserLogs exception. The file sink, the zip and the current-file lookup all use _logPath, so
 * setup should run before the other methods.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using FFImageLoading.Svg.Forms;
using Microsoft.AppCenter.Crashes;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Xamarin.Forms;
using Xamarin.Essentials;
using IxvaNix.Bypass.Mobile.Core.Helpers;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers
{
    public static class LoggingHelper
    {

        #region Public Variables
        /// <summary>
        /// ShortCaller and EscapedException are created by CallerEnricher; without that enricher
        /// these slots would render empty.
        /// </summary>
        public static string DefaultOutputTemplate { get; } = "{Timestamp:yyyy-MM-dd-THH:mm:ss.fffzzz}\t{Level:u3}\t{ShortCaller}\t{Message:lj}{NewLine}{EscapedException}{Properties}";

        public static string DefaultAndroidOutputTemplate { get; } = "{ShortCaller} {Message:lj}{NewLine}{Exception}{Properties}";

        #endregion Public Variables

        #region Private Variables
        /// <summary>
        /// Starts at Off, so nothing is written until SetupDefaultLogConfiguration or a saved level
        /// raises it.
        /// </summary>
        private static LoggingLevelSwitch DefaultLoggingLevelSwitch { get; } = new LoggingLevelSwitch(LevelAlias.Off);

        private static string _logLevelSetting = "LoggingLevel";

        /// <summary>
        /// Default folder, replaced by any non-empty path given to SetupDefaultLogConfiguration;
        /// the zip and lookup methods search here.
        /// </summary>
        private static string _logPath = FileSystem.CacheDirectory;
        #endregion

        #region SetupConfiguration

        /// <summary>
        /// sets the default logging configuration on the log
        /// </summary>
        /// <param name="logPath">specifies the path to save the log files</param>
        /// <param name="nativeLogger"></param>
        public static void SetupDefaultLogConfiguration(string logPath, Action<LoggerConfiguration> nativeLogger)
        {
            // Resets the level to Information before the logger is built; UseSavedLogLevel can
            // then apply a stored level.
            SetDefaultLogLevel();

            if (!string.IsNullOrEmpty(logPath))
                _logPath = logPath;

            // Strings in destructured values are cut to 128 characters and nesting to depth 2. The
            // file sink rolls daily and also at 5,000,000 bytes, keeping at most 25 files, and it
            // shares the level switch so a level change affects it immediately.
            var config = new LoggerConfiguration()
                         .Destructure.ToMaximumStringLength(128)
                         .Destructure.ToMaximumDepth(2)
                         .Destructure.AsScalar<SvgImageSource>()
                         .MinimumLevel.ControlledBy(DefaultLoggingLevelSwitch)
                         .WriteTo.File(Path.Combine(_logPath, "IxvaNixlog.txt"),
                                       LogEventLevel.Verbose,
                                       DefaultOutputTemplate,
                                       fileSizeLimitBytes: 5000000,
                                       levelSwitch: DefaultLoggingLevelSwitch,
                                       rollingInterval: RollingInterval.Day,
                                       rollOnFileSizeLimit: true,
                                       retainedFileCountLimit: 25)
                         .WriteTo.AppCenterLogger(LogEventLevel.Information)
                         .Enrich.FromLogContext()
                         .Enrich.With<CallerEnricher>();

            // The callback runs before CreateLogger, so any sinks it adds are part of the logger
            // built below.
            nativeLogger?.Invoke(config);

            Log.Logger = config.CreateLogger();
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// Reduces a method to a readable name. Async and iterator bodies run in a MoveNext method
        /// of a nested type named like "&lt;LoadAsync&gt;d__12"; there, IndexOf('&gt;', 1) is 10
        /// and Substring(1, 9) gives "LoadAsync". Lambda names such as "&lt;Init&gt;b__3_0" are cut
        /// between '&lt;' and '&gt;' the same way, giving "Init".
        /// </summary>
        private static string GetCleanMethodName(MethodBase method)
        {
            if (method != null)
            {
                string name = method.Name;

                var type = method.DeclaringType;
                if (method.Name == "MoveNext")
                    if (type?.DeclaringType != null && type.Name.StartsWith("<"))
                    {
                        int endName = type.Name.IndexOf('>', 1);

                        if (endName > 1)
                            name = type.Name.Substring(1, endName - 1);
                    }

                if (name.Contains("__") && name.StartsWith("<") && name.Contains(">"))
                {
                    int start = name.IndexOf('<') + 1;
                    int end = name.IndexOf('>');
                    name = name.Substring(start, end - start);
                }

                return name;
            }

            return "<no method>";
        }

        /// <summary>
        /// Enriches the log with the current class and method name properties
        /// </summary>
        private class CallerEnricher : ILogEventEnricher
        {

            public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
            {
                if (logEvent.Exception != null)
                {
                    // Prefixes every line of the exception text with the event timestamp and three
                    // tabs so a multi-line stack trace lines up in the tab-separated file;
                    // trailing tabs are trimmed and a newline is added.
                    LogEventProperty property =
                        propertyFactory.CreateProperty("EscapedException",
                                                       $"{logEvent.Timestamp:yyyy-MM-dd-THH:mm:ss.fffzzz}\t\t\t{logEvent.Exception.ToString().Replace(System.Environment.NewLine, $"{System.Environment.NewLine}{logEvent.Timestamp:yyyy-MM-dd-THH:mm:ss.fffzzz}\t\t\t").TrimEnd('\t')}\n");
                    logEvent.AddPropertyIfAbsent(property);
                }

                // Skips the first frame and every frame from the Serilog assembly or a
                // SerilogLogger type, so the first remaining frame is the code that made the log
                // call.
                var frames = from frame in EnhancedStackTrace.Current()
                                 .Skip(1)
                             where frame.HasMethod()
                                   && frame.MethodInfo.DeclaringType?.Assembly != typeof(Log).Assembly
                                   && frame.MethodInfo.DeclaringType?.Name != "SerilogLogger"
                             select frame;

                var stackFrame = frames.FirstOrDefault();

                if (stackFrame != null)
                {
                    var method = stackFrame.MethodInfo;

                    string className = GetCleanClassName(method.MethodBase);
                    // A SourceContext set through ForContext wins over the stack-derived class;
                    // its rendered value carries quotes, hence the Trim.
                    if (logEvent.Properties.TryGetValue("SourceContext", out var sourceContext))
                        className = sourceContext.ToString().Trim('"');

                    // Keeps only the last segment, so a SourceContext of "A.B.LoggingHelper" gives
                    // "LoggingHelper".
                    var classContext = className.Split('.').Last();

                    // Pull the class and method name from the call stack frames above the logging
                    var caller = $"{classContext}.{GetCleanMethodName(method.MethodBase)}{method.GenericArguments}()";

                    // Add the property to the log
                    logEvent.AddPropertyIfAbsent(new LogEventProperty("ShortCaller",
                            new ScalarValue(caller)));
                    // AddPropertyIfAbsent leaves an existing SourceContext untouched and adds it
                    // only when the event had none.
                    logEvent.AddPropertyIfAbsent(new LogEventProperty("SourceContext",
                            new ScalarValue(className)));
                }
            }

            /// <summary>
            /// cleans the name of the class so the .<>c__DisplayClass is removed
            /// </summary>
            /// <param name="method"></param>
            /// <returns></returns>
            private static string GetCleanClassName(MethodBase method)
            {
                var classType = method?.DeclaringType;

                if (classType != null)
                {
                    // For a MoveNext in a nested type named like "<Name>d__N", the outer type is
                    // the class that holds the original method.
                    if (method.Name == "MoveNext" && classType.DeclaringType != null
                                                && classType.Name.StartsWith("<")
                                                && classType.Name.IndexOf('>', 1) > 1)
                        classType = classType.DeclaringType;

                    var name = classType.FullName;

                    // Cutting at "+<>" removes nested closure parts such as "+<>c__DisplayClass"
                    // from the full name.
                    int namespaceEnd = name.IndexOf("+<>", StringComparison.Ordinal);
                    if (namespaceEnd >= 0)
                        name = name.Substring(0, namespaceEnd);

                    return name;
                }

                return "<no type>";
            }
        }
        #endregion


        #region AppCenter

        /// <summary>
        /// sends the logs to app center
        /// </summary>
        /// <param name="notes">notes the user entered which are attached to the app center error</param>
        public static void SendLogsToAppCenter(string notes)
        {
            try
            {

                // Works on a copy, so adding LogLength and LogCount does not change the shared
                // AppCenterManager properties.
                var properties = new Dictionary<string, string>(AppCenterManager.Current.Properties);

                using (var stream = new MemoryStream())
                {
                    Log.Warning("Sending latest logs to App Center");
                    // Writes the zip into stream; the returned count may be lower than the files
                    // found if the size cap removed the last one.
                    int savedFileCount = GetLogFileZip(in stream);

                    var logZip = stream.ToArray();

                    properties["LogLength"] = string.Format("{0}", logZip.Length);
                    properties["LogCount"] = string.Format("{0}", savedFileCount);

                    // intentional error for app center to record
                    Crashes.TrackError(new UserLogs($"Sending User Logs to App Center"), properties, GetErrorLogAttachments(logZip, notes));
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Error sending logs to App Center");
                // Reports the failure itself to App Center with the shared properties but no
                // attachments.
                Crashes.TrackError(new System.Exception("Error sending logs to app center", ex), AppCenterManager.Current.Properties);
            }
        }

        /// <summary>
        /// Builds up to two attachments: the user notes when they are not null, then either the zip
        /// or, for an empty zip, a short text note explaining that.
        /// </summary>
        public static ErrorAttachmentLog[] GetErrorLogAttachments(byte[] logZip, string notes = null)
        {
            var logs = new System.Collections.Generic.List<ErrorAttachmentLog>();
            if (notes != null)
            {
                logs.Add(ErrorAttachmentLog.AttachmentWithText(notes, "notes.txt"));
            }
            // An empty array happens when GetLogFileZip failed before writing anything, for
            // example when it returned 0 after an exception.
            if (logZip.Length != 0)
            {
                logs.Add(ErrorAttachmentLog.AttachmentWithBinary(logZip, "IxvaNixLogs.zip", "application/zip"));
            }
            else
            {
                logs.Add(ErrorAttachmentLog.AttachmentWithText("Error while getting logs, result was empty", "log.txt"));
            }

            return logs.ToArray();
        }
        
        #endregion
        #region Log Logic
        /// <summary>
        /// Copies the zipped logs into the filestream
        /// </summary>
        /// <param name="fileStream">filestream the zipped logs are stored in</param>
        /// <param name="fileCount">max number of log files to include, set to a negative value for all files</param>
        /// <param name="maxSize">maximum combined filesize of logs before we stop adding files</param>
        /// <returns>number of log files that were zipped</returns>
        public static int GetLogFileZip(in MemoryStream fileStream, int fileCount = -1, int maxSize = 7000000)
        {
            // Adds the newest log files to a zip in fileStream one at a time, stopping once the
            // stream grows past maxSize, then removes the file that crossed the cap unless it is
            // the only one. For example, with maxSize 7,000,000, if the stream reaches 7.2 MB
            // after the third file, that file is removed and 2 is returned. leaveOpen is true on
            // both archives so fileStream stays usable afterwards. Any exception is logged and
            // tracked, and 0 is returned.
            try
            {
                string deletePath = null;
                int savedFileCount = 0;

                //// "IxvaNixlog.txt" and "IxvaNixlog20210601.txt" format
                using (var zip = new ZipArchive(fileStream, ZipArchiveMode.Create, true))
                {
                    // Ordinal descending order puts date-stamped names, stamped year, month, day,
                    // newest first; a negative fileCount takes every file.
                    var data = Directory.EnumerateFiles(_logPath, "IxvaNixlog*.txt").OrderByDescending(x => x,
                                                                                       StringComparer.OrdinalIgnoreCase)
                                                         .Take(fileCount < 0 ? int.MaxValue : fileCount)
                                                         .ToList();

                    Log.Debug("Found {fileCount} log files", data.Count);

                    foreach (var file in data)
                    {
                        var rawBytes = File.ReadAllBytes(file);
                        var filename = Path.GetFileName(file);

                        var entry = zip.CreateEntry(filename, CompressionLevel.Fastest);
                    
                        using (var s = entry.Open())
                            s.Write(rawBytes, 0, rawBytes.Length);

                        savedFileCount += 1;

                        Log.Debug("Current position after file {savedFileCount}: {fileLength} / {maxSize}",
                                  savedFileCount, fileStream.Length, maxSize);

                        // Checked after writing, so the file that pushes past the cap is already
                        // in the archive and has to be removed below.
                        if (fileStream.Length > maxSize)
                        {
                            deletePath = entry.FullName;
                            break;
                        }
                    }
                }

                // check again if we hit the filesize, because the type of check will change
                if (deletePath != null)
                {
                    // Entries cannot be deleted from an archive opened in Create mode, so the
                    // archive is reopened in Update mode for the removal.
                    using (var zip = new ZipArchive(fileStream, ZipArchiveMode.Update, true))
                    {
                        // Keeps at least one file even when that single file exceeds maxSize.
                        if (zip.Entries.Count > 1)
                        {
                            Log.Debug("Deleting file {deletePath} from zip", deletePath);
                            zip.GetEntry(deletePath)?.Delete();
                            savedFileCount -= 1;
                        }
                    }
                }
                
                return savedFileCount;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting log file zip");
                Crashes.TrackError(ex);
                return 0;
            }
        }

        /// <summary>
        /// Checks the path for the most recent filename, in case it doesn't have the date in
        /// </summary>
        /// <returns>the full system path of the current log file</returns>
        public static string GetCurrentLogFilePath()
        {
            // Returns null when the folder holds no log files; otherwise returns the name that
            // sorts highest under the same ordinal descending order GetLogFileZip uses.
            var names = Directory.GetFiles(_logPath, "IxvaNixlog*.txt");

            if (names.Length == 0)
                return null;

            var latestFile = names.OrderByDescending(x => x,
                                       StringComparer.OrdinalIgnoreCase).FirstOrDefault();
            Log.ForContext(typeof(LoggingHelper))
                   .Verbose("Latest log file: {latestFile}", latestFile ?? "null");
            return latestFile;
        }

        #endregion

        #region Change log level
        /// <summary>
        /// sets the level on the switch during app startup, to the level registered in the local settings
        /// </summary>
        public static void UseSavedLogLevel(Application app)
        {
            // Reads the stored level name into the shared switch; for example, a saved "Debug"
            // sets Debug at once. If nothing is stored or the value does not parse as a
            // LogEventLevel, the current level is written back and saved instead, so the key
            // exists from then on.
            if (app == null)
                return;

            bool success = app.Properties.TryGetValue(_logLevelSetting, out var level);

            if (success && level != null)
            {
                if (Enum.TryParse<LogEventLevel>(level?.ToString() ?? "NULL", out var logEvent))
                {
                    Log.Warning("Setting log level to {logEventLevel} from saved settings", logEvent);
                    DefaultLoggingLevelSwitch.MinimumLevel = logEvent;
                    return;
                }
            }

            Log.Warning("No local log level found. Creating entry with current level {logEventLevel}", DefaultLoggingLevelSwitch.MinimumLevel);
            app.Properties[_logLevelSetting] = DefaultLoggingLevelSwitch.MinimumLevel.ToString();
            AsyncHelper.RunSync(new System.Func<Task>(app.SavePropertiesAsync));
        }

        /// <summary>
        /// Changes the switch immediately for the logger and the file sink and, when an Application
        /// exists, saves the level name for UseSavedLogLevel on the next start. The confirming
        /// Warning is itself filtered out if the new level is Error or Fatal.
        /// </summary>
        public static void UpdateLogLevel(LogEventLevel level)
        {
            DefaultLoggingLevelSwitch.MinimumLevel = level;
            var app = Application.Current;
            if (app != null)
            {
                app.Properties[_logLevelSetting] = level.ToString();
                AsyncHelper.RunSync(new System.Func<Task>(app.SavePropertiesAsync));
                Log.Warning("Updated log level to {logEventLevel} in saved settings", level);
            }            
        }

        public static string GetCurrentLogLevel()
        {
            // Returns the enum name, for example "Information".
            return DefaultLoggingLevelSwitch.MinimumLevel.ToString();
        }

        private static void SetDefaultLogLevel()
        {
            DefaultLoggingLevelSwitch.MinimumLevel = LogEventLevel.Information;
        }
        #endregion
    }

    /// <summary>
    /// Exception that SendLogsToAppCenter tracks so App Center records the log upload as an error
    /// report carrying the attachments.
    /// </summary>
    public class UserLogs : Exception
    {
        public UserLogs(string message) : base(message) { }
    }
}
