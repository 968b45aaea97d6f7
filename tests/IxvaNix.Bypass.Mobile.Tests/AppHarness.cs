using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace IxvaNix.Bypass.Mobile.Tests
{
    /// <summary>
    /// Starts the programs as a user would: the backend stand-in on free loopback ports, and the app
    /// through the phone stand-in (stubs/PhoneHost) with a command script on its standard input.
    /// </summary>
    public static class AppHarness
    {
        /// <summary>
        /// Found once, when the type is first used, by walking up from the test output folder.
        /// </summary>
        static readonly string Root = FindRoot();
        /// <summary>
        /// The stubs must be built in the same configuration as the tests, or StubDll points at
        /// missing files.
        /// </summary>
        static readonly string Configuration = AppContext.BaseDirectory.Contains($"{Path.DirectorySeparatorChar}Release{Path.DirectorySeparatorChar}") ? "Release" : "Debug";

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // If no parent folder holds the solution, dir becomes null and this throws
            // NullReferenceException.
            while (!File.Exists(Path.Combine(dir.FullName, "IxvaNix.Bypass.Mobile.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static string StubDll(string name) => Path.Combine(Root, "stubs", name, "bin", Configuration, "net10.0", name + ".dll");

        public static string SeedPath => Path.Combine(Root, "stubs", "Backend", "seed.json");

        public static string NewDataFolder()
        {
            // A fresh folder per call keeps runs from sharing app data. Nothing here deletes it.
            var dir = Path.Combine(Path.GetTempPath(), "ixvanix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>What the phone printed for the last run of that command, up to the next command.</summary>
        public static string ScreenAfter(string output, string command)
        {
            // LastIndexOf picks the last run of the command. If the command is absent, start is -1
            // and Substring throws.
            var start = output.LastIndexOf("> " + command);
            // The printout ends where the next echoed command ("\n> ") begins, or at the end of
            // the output.
            var end = output.IndexOf("\n> ", start + 1);
            return output.Substring(start, (end < 0 ? output.Length : end) - start);
        }

        /// <summary>Runs the app with the script (one command a line) and returns what the phone printed.</summary>
        public static string RunPhone(BackendProcess backend, string script, string dataFolder = null, string link = null, int timeoutMs = 240000)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(StubDll("PhoneHost"));
            if (link != null)
                start.ArgumentList.Add(link);
            start.Environment["IXVANIX_BACKEND"] = backend.Url;
            start.Environment["IXVANIX_NTP"] = $"127.0.0.1:{backend.NtpPort}";
            start.Environment["IXVANIX_DATA"] = dataFolder ?? NewDataFolder();
            using var process = Process.Start(start);
            // Both streams are read before the script is written, so a full output pipe cannot
            // stall the child while stdin is being written.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            // Carriage returns are stripped so each command is one "\n"-ended line on every
            // platform.
            process.StandardInput.Write(script.Replace("\r", ""));
            // Closing stdin tells the phone the script has ended.
            process.StandardInput.Close();
            // After the timeout (240000 ms = 4 min by default), the whole process tree is killed.
            // Whatever was printed so far is still returned.
            if (!process.WaitForExit(timeoutMs))
                process.Kill(true);
            return output.Result + "\n--- log ---\n" + error.Result;
        }
    }

    /// <summary>The backend stand-in, started on free loopback ports for one test class.</summary>
    public sealed class BackendProcess : IDisposable
    {
        readonly Process _process;
        readonly StringBuilder _log = new StringBuilder();

        public BackendProcess() : this(null) { }

        /// <summary>A backend with another seed (a test's own changes to the shipped one).</summary>
        public static BackendProcess WithSeed(string seedPath) => new BackendProcess(seedPath);

        BackendProcess(string seedPath)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // Port 0 lets the OS pick free HTTP and NTP ports. The ports actually used are read
            // back from the log lines below.
            foreach (var arg in new[] { AppHarness.StubDll("Backend"), "--urls", "http://127.0.0.1:0", "--Ntp:Port", "0" })
                start.ArgumentList.Add(arg);
            if (seedPath != null)
            {
                start.ArgumentList.Add("--Seed");
                start.ArgumentList.Add(seedPath);
            }
            _process = Process.Start(start);
            var ready = new ManualResetEventSlim();
            // The handler is attached before BeginOutputReadLine so no early line is missed.
            _process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                // Handlers run on other threads while Log may be read, so every access to _log
                // takes the lock.
                lock (_log) _log.AppendLine(e.Data);
                var ntp = Regex.Match(e.Data, @"NTP listening on: 127\.0\.0\.1:(\d+)");
                // ready waits only for the HTTP line. NtpPort is therefore set on return only if
                // the NTP line is printed first.
                if (ntp.Success) NtpPort = int.Parse(ntp.Groups[1].Value);
                var http = Regex.Match(e.Data, @"Backend listening on: (http://127\.0\.0\.1:\d+)");
                if (http.Success) { Url = http.Groups[1].Value; ready.Set(); }
            };
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_log) _log.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Gives the process 60 s to report its URL, then throws with the log so far.
            if (!ready.Wait(60000))
                throw new InvalidOperationException("The backend stand-in did not start:\n" + Log);
        }

        public string Url { get; private set; }

        public int NtpPort { get; private set; }

        public string Log { get { lock (_log) return _log.ToString(); } }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill(true);
            _process.Dispose();
        }
    }
}
