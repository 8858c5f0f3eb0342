// Stand-in for the phone's screen and finger: `dotnet run --project stubs/Launcher [-- -app NAME|PATH.dll]`
// starts the app (default RalvitraDroid), prints the screen after each action and whenever it
// changes, and reads one action a line from stdin:
//   tap <visible text>            (`tap <row> > <action>` for a list row's context action)
//   type <field> <text>           (field: placeholder or label, or `<card heading> > <label>`; the longest one that prefixes the rest)
//   pick <picker> <item>          toggle <label>        answer <alert button>
//   back    drop <peak force>    wait <seconds>    quit
// EOF on stdin quits. A command that cannot be done prints one line starting with "error:".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Launcher
{
    public static class Program
    {
        static string lastScreen;

        public static int Main(string[] args)
        {
            var app = Host.DefaultApp;
            for (int i = 0; i < args.Length; i++)
                if ((args[i] == "-app" || args[i] == "--app") && i + 1 < args.Length) app = args[++i];

            Host host;
            try
            {
                host = new Host(app);
                host.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: cannot start " + app + ": " + (e is HostException ? e.Message : e.GetType().Name + ": " + e.Message));
                return 1;
            }
            Print(host, force: true);

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true, Name = "stdin" }.Start();

            while (true)
            {
                if (host.IsClosed) { Print(host); return 0; }
                if (!lines.TryTake(out var line, 250))
                {
                    if (lines.IsCompleted) break;
                    Print(host);
                    continue;
                }
                line = line.Trim();
                if (string.IsNullOrEmpty(line) || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                if (line == "quit" || line == "exit") break;
                try
                {
                    if (Run(host, line)) Print(host, force: true);
                }
                catch (HostException e) { Console.WriteLine("error: " + e.Message); }
                catch (Exception e) { Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message); }
            }
            host.Dispose();
            return 0;
        }

        static void Print(Host host, bool force = false)
        {
            var screen = host.Screen();
            if (!force && screen == lastScreen) return;
            lastScreen = screen;
            Console.WriteLine();
            Console.Write(screen);
            Console.Out.Flush();
        }

        /// <summary>Runs one command; false when it was `wait` (which prints changes as they come).</summary>
        static bool Run(Host host, string line)
        {
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap": Need(rest, "tap <visible text>"); host.Tap(rest); return true;
                case "type":
                {
                    var (field, text) = Split(rest, host.FieldNames(), "type <placeholder or label> <text>");
                    host.Type(field, text);
                    return true;
                }
                case "pick":
                {
                    var (picker, item) = Split(rest, host.PickerNames(), "pick <picker> <item>");
                    host.Pick(picker, item);
                    return true;
                }
                case "toggle": Need(rest, "toggle <label>"); host.Toggle(rest); return true;
                case "answer": Need(rest, "answer <alert button>"); host.Answer(rest); return true;
                case "back": host.Back(); return true;
                case "drop": host.Drop(Number(rest, "drop <peak force>")); return true;
                case "wait":
                {
                    var until = Stopwatch.StartNew();
                    var seconds = Number(rest, "wait <seconds>");
                    while (until.Elapsed.TotalSeconds < seconds && !host.IsClosed)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(Math.Min(0.25, Math.Max(0, seconds - until.Elapsed.TotalSeconds))));
                        Print(host);
                    }
                    return false;
                }
                default: throw new HostException("unknown command \"" + verb + "\" (tap, type, pick, toggle, answer, back, drop, wait, quit)");
            }
        }

        static void Need(string arg, string usage)
        {
            if (string.IsNullOrEmpty(arg)) throw new HostException("usage: " + usage);
        }

        static double Number(string arg, string usage) =>
            double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : throw new HostException("usage: " + usage);

        /// <summary>Splits "target value": the target is the longest known name that prefixes the line.</summary>
        static (string, string) Split(string rest, IReadOnlyList<string> names, string usage)
        {
            Need(rest, usage);
            var name = names.Where(n => rest.StartsWith(n, StringComparison.OrdinalIgnoreCase) &&
                    (rest.Length == n.Length || rest[n.Length] == ' '))
                .OrderByDescending(n => n.Length).FirstOrDefault();
            if (name != null) return (name, rest.Substring(name.Length).Trim());
            var space = rest.IndexOf(' ');
            return space < 0 ? (rest, "") : (rest.Substring(0, space), rest.Substring(space + 1).Trim());
        }
    }
}
