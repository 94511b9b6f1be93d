// Stand-in for the phone itself: the hooks the console phone and the tests drive (user answers, shown things, network switch, UI thread).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn
{
    public interface IPhoneUser { string Ask(string kind, string prompt, string[] choices); }

    public static class Phone
    {
        public static IPhoneUser User;
        public static event Action<string, string> Shown;
        public const string PackageName = "it.fennera.normedor";
        static bool networkOn = true;
        static string dataDirectory;

        public static string Ask(string kind, string prompt, params string[] choices) => User?.Ask(kind, prompt, choices ?? new string[0]);
        public static void Show(string kind, string text) => Shown?.Invoke(kind, text);

        public static bool NetworkOn
        {
            get => networkOn;
            set => networkOn = value;
        }

        public static string DataDirectory
        {
            get => dataDirectory ??= System.IO.Path.Combine(System.IO.Path.GetTempPath(), "normedor-phone", PackageName);
            set => dataDirectory = value;
        }
    }

    public static class UiThread
    {
        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsCurrent) d(state); else InvokeAsync(() => d(state)).GetAwaiter().GetResult();
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static Thread thread;
        static bool running;
        static readonly UiContext context = new UiContext();

        public static bool IsCurrent => thread != null && Thread.CurrentThread == thread;

        static void Enqueue(Action a)
        {
            lock (gate)
            {
                if (thread == null)
                {
                    thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
                    thread.Start();
                }
                queue.Enqueue(a);
                Monitor.PulseAll(gate);
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            while (true)
            {
                Action a;
                lock (gate)
                {
                    while (queue.Count == 0) { running = false; Monitor.PulseAll(gate); Monitor.Wait(gate); }
                    a = queue.Dequeue();
                    running = true;
                }
                try { a(); }
                catch (Exception e) { Console.Error.WriteLine("UI thread: unhandled " + e); }
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        public static void Post(Action a) => Enqueue(a);

        public static Task InvokeAsync(Action a)
        {
            if (IsCurrent) { try { a(); return Task.CompletedTask; } catch (Exception e) { return Task.FromException(e); } }
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() => { try { a(); tcs.SetResult(true); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public static Task<T> InvokeAsync<T>(Func<T> f)
        {
            if (IsCurrent) { try { return Task.FromResult(f()); } catch (Exception e) { return Task.FromException<T>(e); } }
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() => { try { tcs.SetResult(f()); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public static Task InvokeAsync(Func<Task> f)
        {
            if (IsCurrent) { try { return f() ?? Task.CompletedTask; } catch (Exception e) { return Task.FromException(e); } }
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                Task t;
                try { t = f() ?? Task.CompletedTask; } catch (Exception e) { tcs.SetException(e); return; }
                t.ContinueWith(x =>
                {
                    if (x.IsFaulted) tcs.SetException(x.Exception.InnerExceptions);
                    else if (x.IsCanceled) tcs.SetCanceled();
                    else tcs.SetResult(true);
                }, TaskContinuationOptions.ExecuteSynchronously);
            });
            return tcs.Task;
        }

        public static void Idle(int timeoutMs = 10000)
        {
            if (IsCurrent) return;
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (gate)
            {
                while (thread != null && (queue.Count > 0 || running))
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) return;
                    Monitor.Wait(gate, left);
                }
            }
        }
    }
}
