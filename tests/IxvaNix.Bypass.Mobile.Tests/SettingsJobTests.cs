using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Implementation.Repositories;
using IxvaNix.Bypass.Mobile.Core.Implementation.Services;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Models;
using SQLite;
using Xunit;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>Settings, nighttime mode, System info and Last decision, from the Landing screen of a signed-in driver.</summary>
    public class SettingsJobTests : IClassFixture<BackendProcess>
    {
        /// <summary>
        /// Accepts the EULA and picks the vehicle by plate and base state, ending on Landing.
        /// </summary>
        const string SignIn =
            "permission android.permission.SYSTEM_ALERT_WINDOW granted\nremoteconfig MaxTollsFeature true\nwait 2000\n" +
            "type UsernameEntry driver1\ntype PasswordEntry Passw0rd!\ntap LoginButton\nwait 3000\n" +
            "tap ViewAgreementButton\nscroll https://cdn.example/eula/mobile-app-eula.html\ntap AgreeButton\nwait 2000\n" +
            "select IXV1002 | IA\nwait 2000\n";

        // The System info screen from Login (5 taps on the version label), with its diagnostics (5 taps on its footer).
        const string DiagnosticsFromLogin =
            "wait 2000\ntap CancelDrawOverButton\nwait 2000\n" + "tap AppVersionLabel\n" + "tap AppVersionLabel\n" + "tap AppVersionLabel\n" +
            "tap AppVersionLabel\n" + "tap AppVersionLabel\n" + "tap ShowDiagnosticsLabel\n" + "tap ShowDiagnosticsLabel\n" +
            "tap ShowDiagnosticsLabel\n" + "tap ShowDiagnosticsLabel\n" + "tap ShowDiagnosticsLabel\n";

        readonly BackendProcess _backend;

        public SettingsJobTests(BackendProcess backend) => _backend = backend;

        /// <summary>What the phone printed after the nth time (from 0; -1 the last) it was given the command, up to the next command.</summary>
        static string Screen(string output, string command, int nth = -1)
        {
            // Anchored to whole lines with Multiline, so "tap Settings" does not match a longer
            // command; Escape covers characters such as '|'.
            var starts = Regex.Matches(output, "^> " + Regex.Escape(command) + "$", RegexOptions.Multiline).Select(m => m.Index).ToList();
            // A negative nth counts from the end; an nth past the runs found throws.
            var start = starts[nth < 0 ? starts.Count + nth : nth];
            // Unlike TripJob.After, waits are not skipped, so a following wait ends the screen.
            var end = output.IndexOf("\n> ", start + 1, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        [Fact]
        public void SettingsChangesAreSavedAndReadBackWhenTheScreenOpensAgain()
        {
            var output = AppHarness.RunPhone(_backend, SignIn +
                "tap Settings\ntoggle ShowTransponderDecisionsSwitch off\ntoggle LocationDataCollectionSwitch off\n" +
                "toggle ForegroundSiteNotificationsSwitch off\nback\ntap Settings\nquit\n");

            // Defaults: transponder decisions saved on (global) at start, unsaved foreground notifications on.
            var first = Screen(output, "tap Settings", 0);
            Assert.Contains("switch[ShowTransponderDecisionsSwitch]: on", first);
            Assert.Contains("switch[ForegroundSiteNotificationsSwitch]: on", first);
            Assert.Contains("switch[ForegroundAlertNotificationsSwitch]: on", first);

            var again = Screen(output, "tap Settings");
            Assert.Contains("== SettingsPage", again);
            Assert.Contains("switch[ShowTransponderDecisionsSwitch]: off", again);
            Assert.Contains("switch[LocationDataCollectionSwitch]: off", again);
            Assert.Contains("switch[ForegroundSiteNotificationsSwitch]: off", again);
            Assert.Contains("switch[ForegroundAlertNotificationsSwitch]: on", again);
        }

        [Fact]
        public void NighttimeModeSwitchesTheThemeOfTheLastDecisionScreen()
        {
            var data = AppHarness.NewDataFolder();
            // The first run only signs in, leaving a signed-in user in this data folder.
            Assert.Contains("== LandingPage", AppHarness.RunPhone(_backend, SignIn + "quit\n", data));
            // Written into the database the second run opens, for the user signed in above.
            SaveLastDecision(data, "driver1", WeighStationStatus.Bypass, "BYPASS", "CONTINUE ON ROUTE", "COMPLIANT", "Ankeny NB");

            // No sign-in here: the second run starts signed in from the first run's data.
            var output = AppHarness.RunPhone(_backend,
                "permission android.permission.SYSTEM_ALERT_WINDOW granted\nwait 2000\ntap Last Decision\n" +
                "tap Settings\ntoggle AutomaticNighttimeModeSwitch off\ntoggle NighttimeModeSwitch on\nback\nwait 11000\nscreen\n" +
                "tap Settings\ntoggle NighttimeModeSwitch off\nback\nwait 11000\nquit\n", data);

            var decision = Screen(output, "tap Last Decision");
            Assert.Contains("label[LastDecisionSiteName]: Ankeny NB", decision);
            // SaveLastDecision stores DateTime.Now, shown in MM/dd/yyyy.
            Assert.Contains("label[LastDecisionDate]: " + DateTime.Now.ToString("MM/dd/yyyy"), decision);
            Assert.Contains("label[LastDecisionDescription]: BYPASS", decision);
            Assert.Contains("label[LastDecisionReason]: COMPLIANT", decision);
            Assert.Contains("label[LastDecisionInstruction]: CONTINUE ON ROUTE", decision);

            // The Nighttime and Daytime sets of App.xaml: DecisionScreenBackground #1F252C and #FFFFFF.
            var night = Screen(output, "screen");
            Assert.Contains("== LastDecisionPage", night);
            // The colors are printed with an FF alpha prefix.
            Assert.Contains("background: #FF1F252C", night);
            // The last wait 11000 comes after Nighttime mode is switched off again.
            var day = Screen(output, "wait 11000");
            Assert.Contains("== LastDecisionPage", day);
            Assert.Contains("background: #FFFFFFFF", day);
        }

        [Fact]
        public void ChangingTheLogLevelInSystemInfoChangesWhatIsLoggedAndIsKept()
        {
            var data = AppHarness.NewDataFolder();
            var output = AppHarness.RunPhone(_backend, DiagnosticsFromLogin +
                "select Debug\ntap RefreshSiteListButton\nwait 1000\ntap ShareLogsButton\n" +
                "tap MailLogsButton\nanswer Cancel\nwait 1000\ntap MailLogsButton\nanswer Send\nquit\n", data);

            // The last of the five footer taps opens diagnostics, at the default Information
            // level.
            Assert.Contains("label[CurrentLogLevel]: Log Level: Information", Screen(output, "tap ShowDiagnosticsLabel"));
            Assert.Contains("label[CurrentLogLevel]: Log Level: Debug", Screen(output, "select Debug"));
            var shared = Regex.Match(output, @"\[share\] file (\S+IxvaNixlog\S*\.txt)");
            Assert.True(shared.Success, output);
            var log = File.ReadAllText(shared.Groups[1].Value);
            // Index 0 would mean the change line opens the log, leaving nothing before it to
            // check.
            var changed = log.IndexOf("Updated log level to \"Debug\"", StringComparison.Ordinal);
            Assert.True(changed > 0, log);
            // The level is a tab-delimited field, so DBG elsewhere in a line does not count.
            Assert.DoesNotContain("\tDBG\t", log.Substring(0, changed));
            Assert.Matches(@"\tDBG\t.*tables/SiteSync", log.Substring(changed));

            // Cancel on the notes prompt sends nothing; Send sends the logs.
            Assert.DoesNotContain("Logs Sent", Screen(output, "answer Cancel") + Screen(output, "tap MailLogsButton"));
            Assert.Contains("[alert] Logs Sent", Screen(output, "answer Send"));

            // Same data folder, so the chosen level must be read back after a restart.
            var restarted = AppHarness.RunPhone(_backend, DiagnosticsFromLogin + "quit\n", data);
            Assert.Contains("label[CurrentLogLevel]: Log Level: Debug", restarted);
        }

        [Fact]
        public void SunriseAndSunsetAreTheLocalTimesAtThePosition()
        {
            // Ankeny, Iowa on 13 December 2026: sunrise 07:33 and sunset 16:43 Central time (13:33 and 22:43 UTC).
            var date = new DateTime(2026, 12, 13);
            var sunrise = SunriseSunsetHelper.GetSunrise(41.82, -93.57, date).Value;
            var sunset = SunriseSunsetHelper.GetSunset(41.82, -93.57, date).Value;

            // The helper's times are compared in the machine's local time, so the offset at noon
            // that day is taken off to compare with UTC.
            var offset = TimeZoneInfo.Local.GetUtcOffset(date.AddHours(12));
            // Allows up to 5 minutes either way.
            Assert.InRange((sunrise - offset - new TimeSpan(13, 33, 0)).Duration().TotalMinutes, 0, 5);
            Assert.InRange((sunset - offset - new TimeSpan(22, 43, 0)).Duration().TotalMinutes, 0, 5);
            // At 78.2°N in December the sun does not rise, so there is no sunrise.
            Assert.Null(SunriseSunsetHelper.GetSunrise(78.2, 15.6, date));
        }

        /// <summary>Saves a decision in the phone's settings store the way SiteListenerService.SaveLastDecision does.</summary>
        static void SaveLastDecision(string dataFolder, string username, WeighStationStatus status, string description, string instruction, string reason, string siteName)
        {
            // The same file under Documents that the phone opens from this data folder.
            var settings = new AppSettingsService(new AppSettingsRepository(new PhoneDatabase(Path.Combine(dataFolder, "Documents", "IxvaNix.BypassMobile.db3"))));
            // Each write is awaited so all are stored before the pool reset and the next run.
            settings.SaveUserSetting("LastDecisionDate", DateTime.Now.ToString(), username).Wait();
            settings.SaveUserSetting("LastWeighStationStatus", ((int)status).ToString(), username).Wait();
            settings.SaveUserSetting("LastDecisionDescription", description, username).Wait();
            settings.SaveUserSetting("LastDecisionInstruction", instruction, username).Wait();
            settings.SaveUserSetting("LastDecisionReason", reason, username).Wait();
            settings.SaveUserSetting("LastSiteName", siteName, username).Wait();
            // Closes the pooled connections so the phone run opens the file afresh.
            SQLiteAsyncConnection.ResetPool();
        }

        /// <summary>The phone's database file, as the Droid SQLiteConnectionService opens it.</summary>
        sealed class PhoneDatabase : ISQLiteConnectionService
        {
            readonly string _path;

            public PhoneDatabase(string path) => _path = path;

            /// <summary>
            /// The second argument is storeDateTimeAsTicks.
            /// </summary>
            public SQLiteAsyncConnection GetAsyncConnection() => new SQLiteAsyncConnection(_path, true);

            /// <summary>
            /// Only reading and writing settings is needed here.
            /// </summary>
            public void DeleteSQLiteTable(string tableName) => throw new NotSupportedException();
        }
    }
}
