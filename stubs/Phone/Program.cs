// Stand-in for the Android phone on a console: launches NormeDor, shows each page as text, asks the person for what a sensor or an alert needs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace StandIn
{
    // One reader of stdin: a line answers the pending question if there is one, else it is the next command.
    // After an answer it reads on only once the page is shown again (or for the next question).
    sealed class ConsoleUser : IPhoneUser
    {
        readonly BlockingCollection<string> commands = new BlockingCollection<string>();
        readonly object gate = new object();
        BlockingCollection<string> answer;
        int unshown; // questions asked whose outcome the phone has not shown yet

        public void Start() => new Thread(() =>
        {
            string line;
            while (true)
            {
                lock (gate) while (unshown > 0 && answer == null) Monitor.Wait(gate);
                if ((line = Console.ReadLine()) == null) break;
                lock (gate)
                {
                    if (answer != null) { answer.Add(line); answer = null; continue; }
                }
                commands.Add(line);
            }
            lock (gate) { answer?.Add(null); answer = null; }
            commands.CompleteAdding();
        }) { IsBackground = true, Name = "stdin" }.Start();

        public string NextCommand() { try { return commands.Take(); } catch (InvalidOperationException) { return null; } }
        public void Wake(string signal) { try { commands.Add(signal); } catch (InvalidOperationException) { } }
        public void PageShown() { lock (gate) { if (unshown > 0) unshown--; Monitor.PulseAll(gate); } }

        static readonly Dictionary<string, string> hints = new Dictionary<string, string>
        {
            ["fingerprint"] = "yes / no", ["permission"] = "yes / no", ["position"] = "lat,lon  |  mock lat,lon  |  empty: no position",
            ["camera-photo"] = "path of a picture file, empty: cancel", ["camera-video"] = "path of a video file, empty: cancel",
            ["microphone"] = "path of an audio file, empty: cancel", ["pickfile"] = "path of a file, empty: cancel",
            ["speech"] = "the words spoken", ["prompt"] = "text",
        };

        public string Ask(string kind, string prompt, string[] choices)
        {
            var menu = choices != null && choices.Length > 0 && kind == "alert";
            lock (Console.Out)
            {
                Console.WriteLine();
                Console.WriteLine("--- " + kind + ": " + prompt);
                if (menu) for (var i = 0; i < choices.Length; i++) Console.WriteLine($"    {i + 1}) {choices[i]}");
                else if (hints.TryGetValue(kind, out var h)) Console.WriteLine("    (" + h + ")");
            }
            lock (gate) unshown++;
            try
            {
                while (true)
                {
                    var box = new BlockingCollection<string>();
                    lock (Console.Out) Console.Write("answer> ");
                    lock (gate) { answer = box; Monitor.PulseAll(gate); }
                    var line = box.Take()?.Trim();
                    if (line == null || !menu) return line;
                    if (line == "") return kind == "alert" ? choices[choices.Length - 1] : null;
                    if (int.TryParse(line, out var n) && n >= 1 && n <= choices.Length) return choices[n - 1];
                    var match = choices.FirstOrDefault(c => string.Equals(c, line, StringComparison.OrdinalIgnoreCase));
                    if (match != null) return match;
                    lock (Console.Out) Console.WriteLine("    (type the number or the text of a choice)");
                }
            }
            finally { Wake("\0refresh"); }
        }
    }

    static class Program
    {
        const string Help =
@"commands:  tap N | type N text | pick N item | set N value | back | flyout | flyout N | go <route>
           net on|off | sleep | resume | shown | notifications | help | quit      (empty line: show the page again)";

        static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            string route = null, data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".normedor-phone");
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = Path.GetFullPath(args[++i]);
                else route = args[i];
            }
            var user = new ConsoleUser();
            var closed = false;
            Phone.Shown += (kind, text) =>
            {
                lock (Console.Out) Console.WriteLine($"  >> [{kind}] {text}");
                if (kind == "closed") { closed = true; user.Wake("\0closed"); }
            };
            user.Start();
            Console.WriteLine($"Phone: starting {Phone.PackageName}{(route != null ? " at " + route : "")} (data in {data})");
            PhoneApi phone;
            try { phone = PhoneApi.Launch(route, user, data); }
            catch (Exception e) { Console.WriteLine("The app crashed at start: " + e); return 1; }
            phone.SettleMs = 300;
            Console.WriteLine(Help);
            IReadOnlyList<Element> elements = Array.Empty<Element>();
            void ShowPage()
            {
                if (closed) return;
                var snap = phone.Snapshot();
                elements = snap.Elements;
                lock (Console.Out) { Console.WriteLine(); Console.Write(snap.Text); }
            }
            Element At(string n) => int.TryParse(n, out var i) && i >= 1 && i <= elements.Count ? elements[i - 1] : throw new ArgumentException("no element " + n);

            ShowPage();
            while (!closed)
            {
                lock (Console.Out) Console.Write("> ");
                var line = user.NextCommand();
                if (line == null) break;
                if (line == "\0closed") break;
                if (line == "\0refresh")
                {
                    // the app goes on after the answer: the phone waits for it (and its busy indicator) before the next command
                    phone.Idle();
                    phone.WaitUntil(() => !Screen.Collect(PhoneApi.CurrentPageOnUi()).Any(x => x.Element is ActivityIndicator));
                    ShowPage();
                    user.PageShown();
                    continue;
                }
                var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                var cmd = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
                try
                {
                    switch (cmd)
                    {
                        case "": case "show": phone.Idle(); break;
                        case "tap": phone.Tap(At(parts[1])); break;
                        case "type": phone.Type(At(parts[1]), parts.Length > 2 ? parts[2] : ""); break;
                        case "pick": phone.Pick(At(parts[1]), parts[2]); break;
                        case "set": phone.Set(At(parts[1]), parts[2]); break;
                        case "back": if (!phone.Back()) Console.WriteLine("  (nothing to go back to)"); break;
                        case "go": phone.Go(parts[1]); break;
                        case "net": phone.Network(parts[1].ToLowerInvariant() == "on"); Console.WriteLine("  network " + (Phone.NetworkOn ? "on" : "off")); break;
                        case "sleep": phone.Sleep(); Console.WriteLine("  (app in background: 'resume' brings it back)"); continue;
                        case "resume": phone.Resume(); break;
                        case "shown": foreach (var (k, t) in phone.Shown) Console.WriteLine($"  [{k}] {t}"); continue;
                        case "notifications": foreach (var r in Plugin.LocalNotification.NotificationCenter.Pending) Console.WriteLine($"  [{r.NotifyTime:dd/MM/yyyy HH:mm}] {r.Title}: {r.Description}"); continue;
                        case "help": Console.WriteLine(Help); continue;
                        case "quit": case "exit": phone.Dispose(); return 0;
                        case "flyout":
                            if (parts.Length > 1) { phone.GoFlyout(int.Parse(parts[1])); break; }
                            phone.OpenFlyout();
                            var n = 0;
                            foreach (var (title, _) in phone.Flyout()) Console.WriteLine($"  F{++n,2} {title}");
                            Console.WriteLine("  ('flyout N' opens one)");
                            foreach (var (text, depth) in phone.FlyoutFooter()) Console.WriteLine($"      {new string(' ', depth * 2)}{text}");
                            continue;
                        default: Console.WriteLine("  unknown command. " + Help); continue;
                    }
                }
                catch (Exception e) { Console.WriteLine("  ! " + (e is AggregateException a ? a.InnerException : e).Message); }
                ShowPage();
            }
            if (closed) Console.WriteLine("The app was closed.");
            return 0;
        }
    }
}
