// Stands in for the Android device (the start): `PhoneHost [deep link]` starts the app and then
// reads one command a line from standard input (a script can be piped in; # starts a comment),
// printing each command and then the screen. Setup lines at the top of a piped script (install,
// opencab, omnitracs install, permission, network, remoteconfig) act on the phone before the app starts. What the
// phone shows as it happens (notifications, toasts, activities, links, dialogs) the Android
// stand-in prints itself.
using System;
using PhoneHost;

var session = new PhoneSession { IncludeEvents = false };

// The command is printed first: what the phone prints while it runs comes after it.
void Run(string line, Func<string> command)
{
    Console.WriteLine("> " + line);
    Console.Write(command());
    Console.WriteLine();
}

string pending = null;
if (Console.IsInputRedirected)
{
    while ((pending = Console.ReadLine()) != null)
    {
        var trimmed = pending.Trim();
        if (trimmed.Length == 0 || trimmed.StartsWith("#"))
            continue;
        if (!PhoneSession.IsSetupCommand(trimmed))
            break;
        Run(trimmed, () => session.Execute(trimmed));
    }
}

Run("start" + (args.Length > 0 ? " " + args[0] : ""), () => session.Start(args));

var line = pending;
while (line != null || (!session.Exited && (line = Console.ReadLine()) != null))
{
    var trimmed = line.Trim();
    line = null;
    if (trimmed.Length == 0 || trimmed.StartsWith("#"))
        continue;
    Run(trimmed, () => session.Execute(trimmed));
    if (session.Exited)
        break;
}

// The process ends with the script (or quit): as a phone switched off, the app gets no more calls.
Environment.Exit(0);
