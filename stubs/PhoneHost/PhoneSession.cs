// Stands in for the Android device and its user: starts the app as Android does (MainApplication,
// then MainActivity with the launcher intent or a VIEW intent for a deep link) on the phone's main
// loop (stubs/Android), and carries out one command at a time - a touch, a typed text, a GPS fix, a
// link, a broadcast, a push message, a swipe to the end of a web page, the back/home keys - then
// waits until the main loop is idle and returns the screen (ScreenReader). Static state (the phone,
// Forms, the app's container) means one session, and one app start, per process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.Content;
using Android.Host;
using Android.Runtime;
using IxvaNix.Bypass.Mobile.Droid;
using Xamarin.Forms;
using Essentials = Xamarin.Essentials;

namespace PhoneHost
{
    public sealed class PhoneSession
    {
        public const string Commands =
            "screen | tap <text|AutomationId> | type <AutomationId|Placeholder> <text> | select <item text> | toggle <AutomationId> [on|off] | scroll <web view AutomationId|uri> | " +
            "answer <button|text> | gps <lat> <lon> <km/h> <heading> | link <uri> | broadcast <action> [key=value ...] | push key=value ... | " +
            "tapnotification <id> | network on|off | permission <android permission> granted|denied | remoteconfig <key> <value> | install <package> [label] | " +
            "opencab <package> <VIN> [label] | omnitracs install <VIN> [truck name] | omnitracs associate|unassociate | back | sleep | resume | wait <ms> | timer <class> | quit";

        static readonly string[] SetupCommands = { "install", "opencab", "permission", "network", "remoteconfig" };
        static readonly string[] TouchCommands = { "tap", "type", "select", "toggle", "scroll", "answer" };

        readonly ScreenReader _screen = new ScreenReader();
        readonly List<string> _events = new List<string>();

        public PhoneSession()
        {
            Phone.Output += line =>
            {
                lock (_events)
                    _events.Add(line);
            };
        }

        /// <summary>Lines the phone printed (notifications, toasts, activities, links, dialogs, exceptions) go into the result too; off when they already went to the console.</summary>
        public bool IncludeEvents { get; set; } = true;

        /// <summary>How long a command waits for the main loop to become idle.</summary>
        public int IdleTimeoutMs { get; set; } = 20000;

        /// <summary>How long a touch waits for its view to show.</summary>
        public int ViewWaitMs { get; set; } = 10000;

        public bool Started { get; private set; }
        public bool Exited { get; private set; }
        public MainApplication Application { get; private set; }
        public MainActivity Activity { get; private set; }

        /// <summary>Commands that set up the phone (other apps, permissions, network): they may come before Start.</summary>
        public static bool IsSetupCommand(string line)
        {
            var words = Split(line?.Trim() ?? "");
            return words.Count > 0 && (SetupCommands.Contains(words[0]) || (words[0] == "omnitracs" && words.Count > 1 && words[1] == "install"));
        }

        /// <summary>Starts the app: args[0], when given, is a deep link (a VIEW intent) instead of the launcher intent. Returns the screen.</summary>
        public string Start(params string[] args)
        {
            if (Started)
                throw new InvalidOperationException("The app is started once a process.");
            Started = true;
            Phone.ProcessKiller = pid => Exited = true;

            var link = args?.FirstOrDefault(a => !string.IsNullOrWhiteSpace(a));
            string message = null;
            try
            {
                Application = MainLoop.Invoke(() => new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
                Phone.Start(Application);
                var intent = link == null
                    ? Phone.LauncherIntent()
                    : new Intent(Intent.ActionView, Android.Net.Uri.Parse(link)).AddCategory(Intent.CategoryBrowsable);
                Activity = MainLoop.Invoke(() => new MainActivity());
                Phone.Launch(Activity, intent);
            }
            catch (Exception e)
            {
                message = "error: " + e;
            }
            return Result(message, true);
        }

        /// <summary>Carries out one command line (# starts a comment) and returns what it printed and the screen.</summary>
        public string Execute(string line)
        {
            line = line?.Trim() ?? "";
            if (line.Length == 0 || line.StartsWith("#"))
                return "";

            var space = line.IndexOf(' ');
            var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();

            if (!Started && !IsSetupCommand(line))
                return "app not started: " + line;
            if (Exited && !IsSetupCommand(line))
                return "app closed: " + line;

            string message;
            try
            {
                message = Run(command, rest);
                // As a user does, a touch waits for its view (or dialog) to show, up to ViewWaitMs: the screen may be on its way.
                for (var waited = System.Diagnostics.Stopwatch.StartNew(); TouchCommands.Contains(command) && message != null && message.StartsWith("not found: ")
                     && !message.Contains("a dialog is open") && waited.ElapsedMilliseconds < ViewWaitMs && !Exited;)
                {
                    MainLoop.RunFor(100, IdleTimeoutMs);
                    message = Run(command, rest);
                }
            }
            catch (Exception e)
            {
                message = "error: " + e;
            }
            return Result(message, Started);
        }

        /// <summary>The screen as it is now (read on the main loop).</summary>
        public string Screen() => MainLoop.Invoke(() =>
        {
            _screen.Read();
            return _screen.ToString();
        });

        string Result(string message, bool withScreen)
        {
            var idle = !withScreen || Exited || MainLoop.WaitUntilIdle(IdleTimeoutMs);
            var text = new StringBuilder();
            lock (_events)
            {
                if (IncludeEvents)
                    foreach (var line in _events)
                        text.AppendLine(line);
                _events.Clear();
            }
            if (!string.IsNullOrEmpty(message))
                text.AppendLine(message);
            if (!idle)
                text.AppendLine($"(main loop still busy after {IdleTimeoutMs} ms)");
            if (withScreen)
                text.AppendLine(Screen());
            return text.ToString();
        }

        string Run(string command, string rest)
        {
            var args = Split(rest);
            switch (command)
            {
                case "screen":
                    return null;
                case "tap":
                    return OnScreen(Unquote(rest), v => true, Tap);
                case "type":
                    return Type(rest);
                case "select":
                    return Select(Unquote(rest));
                case "toggle":
                    return Toggle(args);
                case "answer":
                    return Answer(Unquote(rest));
                case "scroll":
                    return OnScreen(Unquote(rest), v => v.Target is WebView, ScrollToEnd);
                case "gps":
                    if (args.Count != 4)
                        return "usage: gps <lat> <lon> <km/h> <heading>";
                    var n = args.Select(a => double.Parse(a, CultureInfo.InvariantCulture)).ToArray();
                    Phone.GiveLocation(n[0], n[1], (float)(n[2] / 3.6), (float)n[3]);
                    return null;
                case "link":
                    // As Android does for the single-instance MainActivity: the running one gets it (OnNewIntent).
                    Phone.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(Unquote(rest))).AddCategory(Intent.CategoryBrowsable));
                    return null;
                case "broadcast":
                    if (args.Count == 0)
                        return "usage: broadcast <action|package/class> [key=value ...]";
                    // package/class: an explicit intent to that receiver, as an alarm's is.
                    var component = args[0].Split('/', 2);
                    var intent = component.Length == 2 ? new Intent().SetComponent(new ComponentName(component[0], component[1])) : new Intent(args[0]);
                    foreach (var (key, value) in Pairs(args.Skip(1)))
                    {
                        if (value.Quoted)
                            intent.PutExtra(key, value.Text);
                        else if (bool.TryParse(value.Text, out var flag))
                            intent.PutExtra(key, flag);
                        else if (int.TryParse(value.Text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var number))
                            intent.PutExtra(key, number);
                        else
                            intent.PutExtra(key, value.Text);
                    }
                    Phone.SendBroadcast(intent);
                    return null;
                case "push":
                    Phone.DeliverPush(Pairs(args).ToDictionary(p => p.Key, p => p.Value.Text));
                    return null;
                case "tapnotification":
                    if (args.Count != 1 || !int.TryParse(args[0], out var id))
                        return "usage: tapnotification <id>";
                    if (!MainLoop.Invoke(() => Phone.ActiveNotifications.Any(x => x.Id == id)))
                        return "not found: notification " + id;
                    Phone.TapNotification(id);
                    return null;
                case "network":
                    if (args.Count != 1 || (args[0] != "on" && args[0] != "off"))
                        return "usage: network on|off";
                    var access = args[0] == "on" ? Essentials.NetworkAccess.Internet : Essentials.NetworkAccess.None;
                    if (Started)
                        MainLoop.Invoke(() => Essentials.Connectivity.SetNetworkAccess(access));
                    else
                        Essentials.Connectivity.SetNetworkAccess(access);
                    return "network " + args[0];
                case "permission":
                    if (args.Count != 2 || (args[1] != "granted" && args[1] != "denied"))
                        return "usage: permission <android permission> granted|denied";
                    var permission = args[0].Contains('.') ? args[0] : "android.permission." + args[0];
                    Essentials.Permissions.SetStatus(permission, args[1] == "granted" ? Essentials.PermissionStatus.Granted : Essentials.PermissionStatus.Denied);
                    return $"permission {permission} {args[1]}";
                case "remoteconfig":
                    // The Firebase Remote Config console: the app sees the value after its next fetch.
                    if (args.Count != 2)
                        return "usage: remoteconfig <key> <value>";
                    Firebase.RemoteConfig.FirebaseRemoteConfig.SetServerValue(args[0], args[1]);
                    return $"remote config {args[0]} = {args[1]}";
                case "timer":
                    return args.Count == 1 ? FireTimers(args[0]) : "usage: timer <class>";
                case "install":
                    if (args.Count < 1)
                        return "usage: install <package> [label]";
                    Phone.InstallPackage(args[0], args.Count > 1 ? string.Join(" ", args.Skip(1)) : null, args[0] + ".MainActivity");
                    return "installed " + args[0];
                case "opencab":
                    if (args.Count < 2)
                        return "usage: opencab <package> <VIN> [label]";
                    OpenCabProviderApp.Install(args[0], args[1], args.Count > 2 ? string.Join(" ", args.Skip(2)) : null);
                    return $"installed OpenCab provider {args[0]} (VIN {args[1]})";
                case "omnitracs":
                    return Omnitracs(args);
                case "back":
                    Phone.Back();
                    return null;
                case "sleep":
                    Phone.Sleep();
                    return null;
                case "resume":
                    Phone.Resume();
                    return null;
                case "wait":
                    if (args.Count != 1 || !int.TryParse(args[0], out var ms))
                        return "usage: wait <ms>";
                    MainLoop.RunFor(ms, IdleTimeoutMs);
                    return null;
                case "quit":
                    Phone.Quit();
                    return "app closed";
                default:
                    return "unknown command: " + command + Environment.NewLine + "commands: " + Commands;
            }
        }

        /// <summary>
        /// Instead of waiting for them: calls now, once, the callbacks of the timers that the app's own
        /// instance of the class (as its container gives it out) holds, and waits until they finish.
        /// </summary>
        static string FireTimers(string className)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName.StartsWith("IxvaNix"))
                .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == className);
            if (type == null)
                return "not found: class " + className;
            var service = FreshMvvm.FreshIOC.Container.Resolve(type);
            var timers = service?.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(IxvaNix.Bypass.Mobile.Core.Generic.Timer))
                .Select(f => (IxvaNix.Bypass.Mobile.Core.Generic.Timer)f.GetValue(service))
                .Where(t => t != null && !t.IsCancellationRequested).ToList() ?? new List<IxvaNix.Bypass.Mobile.Core.Generic.Timer>();
            if (timers.Count == 0)
                return "not found: a running timer in " + className;
            foreach (var timer in timers)
            {
                var field = typeof(IxvaNix.Bypass.Mobile.Core.Generic.Timer).GetField("_callback", BindingFlags.Instance | BindingFlags.NonPublic);
                var state = typeof(IxvaNix.Bypass.Mobile.Core.Generic.Timer).GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(timer);
                ((IxvaNix.Bypass.Mobile.Core.Generic.TimerCallback)field.GetValue(timer))(state).Wait();
            }
            return $"timer {className}: {timers.Count} fired";
        }

        string Omnitracs(List<string> args)
        {
            if (args.Count >= 2 && args[0] == "install")
            {
                OmnitracsApp.Install(args[1], args.Count > 2 ? string.Join(" ", args.Skip(2)) : null);
                return $"installed Omnitracs (VIN {args[1]})";
            }
            if (args.Count == 1 && (args[0] == "associate" || args[0] == "unassociate"))
            {
                if (OmnitracsApp.Current == null)
                    return "not found: Omnitracs is not installed";
                return MainLoop.Invoke(() => OmnitracsApp.Current.SendAssociation(args[0] == "associate"))
                    ? null
                    : "omnitracs: no app connected for vehicle association events";
            }
            return "usage: omnitracs install <VIN> [truck name] | omnitracs associate|unassociate";
        }

        // ---- touches on the screen (each read and done in one main-loop step) ----

        /// <summary>Reads the screen, finds the named view and acts on it; "not found" changes nothing.</summary>
        string OnScreen(string name, Func<ShownView, bool> filter, Func<ShownView, string> act) => MainLoop.Invoke(() =>
        {
            _screen.Read();
            if (Phone.Dialogs.Count > 0)
                return $"not found: {name} (a dialog is open: answer it)";
            var view = Find(_screen.Views.Where(filter).ToList(), name);
            return view == null ? "not found: " + name : act(view);
        });

        static ShownView Find(List<ShownView> views, string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            {
                var view = views.FirstOrDefault(v => string.Equals(v.AutomationId, name, comparison))
                    ?? views.FirstOrDefault(v => string.Equals(v.Text?.Trim(), name, comparison))
                    ?? views.FirstOrDefault(v => string.Equals(v.Placeholder, name, comparison));
                if (view != null)
                    return view;
            }
            return null;
        }

        /// <summary>The user scrolls a web view to its end: the renderer registered for it gets its native view's scroll.</summary>
        static string ScrollToEnd(ShownView view)
        {
            var type = Xamarin.Forms.Internals.Registrar.Registered.GetHandlerType(view.Target.GetType());
            if (type == null || !typeof(Xamarin.Forms.Platform.Android.WebViewRenderer).IsAssignableFrom(type))
                return null;
            var renderer = (Xamarin.Forms.Platform.Android.WebViewRenderer)Activator.CreateInstance(type, Phone.CurrentActivity);
            renderer.SetElement((WebView)view.Target);
            renderer.Control.ScrollTo(0, Math.Max(1, (int)(renderer.Control.ContentHeight * renderer.Control.Scale) - renderer.Control.Height));
            return null;
        }

        string Tap(ShownView view)
        {
            var name = view.AutomationId ?? view.Text;
            switch (view.Target)
            {
                case Button button:
                    if (!button.IsEnabled)
                        return "disabled: " + name;
                    button.SendClicked();
                    return null;
                case ImageButton imageButton:
                    if (!imageButton.IsEnabled)
                        return "disabled: " + name;
                    imageButton.SendClicked();
                    return null;
                case ToolbarItem toolbarItem:
                    if (!toolbarItem.IsEnabled)
                        return "disabled: " + name;
                    ((IMenuItemController)toolbarItem).Activate();
                    return null;
                case Switch toggle:
                    return SetToggle(toggle, !toggle.IsToggled);
                case CheckBox check:
                    if (!check.IsEnabled)
                        return "disabled: " + name;
                    check.IsChecked = !check.IsChecked;
                    return null;
            }
            if (view.Kind == "item")
                return SelectItem(view.Item);

            // A touch goes to the nearest view with a tap gesture, up to the list item or the page.
            for (var element = view.Target as Element; element != null && element != _screen.TopPage && !(element is Cell) && element != view.Item?.List; element = element.Parent)
            {
                if (element is View tappable && ScreenReader.Tappable(tappable))
                {
                    if (!tappable.IsEnabled)
                        return "disabled: " + name;
                    foreach (var gesture in tappable.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        gesture.SendTapped(tappable);
                    return null;
                }
            }
            return view.Item != null ? SelectItem(view.Item) : "not tappable: " + name;
        }

        string Type(string rest)
        {
            var inputs = new Func<ShownView, bool>(v => v.Kind == "entry" || v.Kind == "editor" || v.Kind == "search");
            return MainLoop.Invoke(() =>
            {
                _screen.Read();
                var views = _screen.Views.Where(inputs).ToList();
                ShownView view = null;
                string text = null;
                if (rest.StartsWith("\""))
                {
                    var end = rest.IndexOf('"', 1);
                    if (end > 0)
                    {
                        view = Find(views, rest.Substring(1, end - 1));
                        text = rest.Substring(end + 1).TrimStart();
                    }
                }
                else
                {
                    // The longest name (AutomationId or placeholder, which may have spaces) the line starts with.
                    foreach (var candidate in views.SelectMany(v => new[] { v.AutomationId, v.Placeholder }).Where(c => !string.IsNullOrEmpty(c)).OrderByDescending(c => c.Length))
                    {
                        if (rest == candidate || rest.StartsWith(candidate + " "))
                        {
                            view = Find(views, candidate);
                            text = rest.Substring(candidate.Length).TrimStart();
                            break;
                        }
                    }
                }

                var name = rest.Split(' ')[0];
                if (Phone.Dialogs.Count > 0)
                    return $"not found: {name} (a dialog is open: answer it)";
                if (view == null)
                    return "not found: " + name;
                var input = (InputView)view.Target;
                if (!input.IsEnabled || input.IsReadOnly)
                    return "disabled: " + (view.AutomationId ?? view.Placeholder);
                input.Text = Unquote(text);
                return null;
            });
        }

        string Select(string name) => MainLoop.Invoke(() =>
        {
            _screen.Read();
            if (Phone.Dialogs.Count > 0)
                return $"not found: {name} (a dialog is open: answer it)";
            var items = _screen.Views.Where(v => v.Item != null).ToList();
            var view = Find(items.Where(v => v.Kind == "item").ToList(), name)
                ?? Find(items, name)
                ?? items.FirstOrDefault(v => v.Kind == "item" && (v.Text?.IndexOf(name, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0);
            return view == null ? "not found: " + name : SelectItem(view.Item);
        });

        static string SelectItem(ListItem item)
        {
            switch (item.List)
            {
                case ListView list:
                    if (!list.IsEnabled)
                        return "disabled: list";
                    // As the list's renderer reports a tap: SelectedItem (ItemSelected), then ItemTapped.
                    list.NotifyRowTapped(item.Group, item.Index, item.Cell);
                    return null;
                case SelectableItemsView items:
                    if (items.SelectionMode == SelectionMode.None)
                        return "not selectable: list";
                    if (items.SelectionMode == SelectionMode.Multiple)
                        items.SelectedItems.Add(item.Item);
                    else
                        items.SelectedItem = item.Item;
                    return null;
                default:
                    return "not selectable: list";
            }
        }

        string Toggle(List<string> args)
        {
            if (args.Count < 1 || args.Count > 2 || (args.Count == 2 && args[1] != "on" && args[1] != "off"))
                return "usage: toggle <AutomationId> [on|off]";
            return OnScreen(args[0], v => v.Kind == "switch" || v.Kind == "checkbox", view =>
            {
                if (view.Target is CheckBox check)
                {
                    check.IsChecked = args.Count == 2 ? args[1] == "on" : !check.IsChecked;
                    return null;
                }
                var toggle = (Switch)view.Target;
                return SetToggle(toggle, args.Count == 2 ? args[1] == "on" : !toggle.IsToggled);
            });
        }

        static string SetToggle(Switch toggle, bool on)
        {
            if (!toggle.IsEnabled)
                return "disabled: " + toggle.AutomationId;
            toggle.IsToggled = on;
            return null;
        }

        static string Answer(string button)
        {
            var dialog = MainLoop.Invoke(() => Phone.Dialogs.LastOrDefault());
            if (dialog == null)
                return "not found: no dialog is open";
            var match = dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.Ordinal))
                ?? dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (match == null && dialog.Kind != "prompt")
                return $"not found: {button} (buttons: {string.Join(" | ", dialog.Buttons)})";
            dialog.Answer(match ?? button);
            return null;
        }

        // ---- command line words ----

        /// <summary>Words split at spaces outside double quotes; quotes are kept (Unquote removes them).</summary>
        static List<string> Split(string text)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            var quoted = false;
            foreach (var c in text)
            {
                if (c == '"')
                    quoted = !quoted;
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word.Length > 0)
                        words.Add(word.ToString());
                    word.Clear();
                }
                else
                {
                    word.Append(c);
                }
            }
            if (word.Length > 0)
                words.Add(word.ToString());
            return words;
        }

        static string Unquote(string text)
        {
            text = text?.Trim() ?? "";
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }

        /// <summary>key=value words; a quoted value stays a string.</summary>
        static IEnumerable<(string Key, (string Text, bool Quoted) Value)> Pairs(IEnumerable<string> words)
        {
            foreach (var word in words)
            {
                var equals = word.IndexOf('=');
                if (equals <= 0)
                    throw new FormatException("expected key=value: " + word);
                var value = word.Substring(equals + 1);
                var quoted = value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"';
                yield return (word.Substring(0, equals), (quoted ? Unquote(value) : value, quoted));
            }
        }
    }
}
