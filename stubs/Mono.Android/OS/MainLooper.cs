// Stand-in for Android's main (UI) thread and its Looper/Handler message queue.
//
// Design: one dedicated background thread named "main" is the app's UI thread. It is started on
// first use and runs for the life of the process, taking work items off a queue in order. It has
// a SynchronizationContext installed, so an `await` started on it continues on it (as view-model
// code expects on a phone). Hosts and tests never become the main thread: they stay "the user",
// hand work over with Post / Invoke, and wait with RunUntil / WaitIdle while the main thread keeps
// running timers, continuations and device callbacks on its own.
// - Post(action): queue, return at once (Handler.post).
// - Invoke(action) / Invoke<T>(func): run on the main thread and wait; exceptions are rethrown
//   to the caller. Called on the main thread itself, they run inline.
// - RunUntil(condition, timeout): true once condition (evaluated on the main thread) holds.
//   Called on the main thread, it pumps the queue itself (a nested loop) while it waits.
// - WaitIdle(quiet, timeout): until the queue has stayed empty for `quiet`.
// - An exception escaping a work item (e.g. from an async void) would crash a phone app; here it
//   is written to stderr, kept in Errors and raised as UnhandledException, and the loop goes on.
// - Idle is raised on the main thread whenever the queue runs empty (the headless platform uses
//   it to keep pages "rendered": IsPlatformEnabled, Appearing/Disappearing).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
    public static class MainLooper
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly object gate = new object();
        static readonly List<Exception> errors = new List<Exception>();
        static Thread thread;
        static int busy;
        static bool inIdle;

        public static SynchronizationContext SynchronizationContext { get; } = new LooperContext();

        /// <summary>The main thread (started on first use).</summary>
        public static Thread MainThread
        {
            get
            {
                if (thread != null) return thread;
                lock (gate)
                {
                    if (thread == null)
                    {
                        var t = new Thread(Loop) { IsBackground = true, Name = "main" };
                        t.Start();
                        thread = t;
                    }
                }
                return thread;
            }
        }

        public static bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>True when nothing is queued and nothing is running on the main thread.</summary>
        public static bool IsIdle => queue.Count == 0 && Volatile.Read(ref busy) == 0;

        public static event Action Idle;
        public static event Action<Exception> UnhandledException;

        public static IReadOnlyList<Exception> Errors { get { lock (errors) return errors.ToArray(); } }

        public static void Post(Action action)
        {
            _ = MainThread;
            queue.Add(action);
        }

        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                if (Invoke(condition)) return true;
                if (sw.Elapsed >= timeout) return false;
                Pause(TimeSpan.FromMilliseconds(20));
            }
        }

        public static bool WaitIdle(TimeSpan quiet, TimeSpan timeout)
        {
            var sw = Stopwatch.StartNew();
            var idleSince = TimeSpan.MinValue;
            while (sw.Elapsed < timeout)
            {
                if (IsMainThread ? queue.Count == 0 : IsIdle)
                {
                    if (idleSince == TimeSpan.MinValue) idleSince = sw.Elapsed;
                    if (sw.Elapsed - idleSince >= quiet) return true;
                }
                else idleSince = TimeSpan.MinValue;
                Pause(TimeSpan.FromMilliseconds(5));
            }
            return false;
        }

        /// <summary>Lets time pass: sleeps on other threads, pumps the queue on the main thread.</summary>
        public static void Pause(TimeSpan time)
        {
            if (!IsMainThread) { Thread.Sleep(time); return; }
            var sw = Stopwatch.StartNew();
            while (true)
            {
                var left = time - sw.Elapsed;
                if (left <= TimeSpan.Zero) return;
                if (queue.TryTake(out var action, left)) Execute(action);
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            foreach (var action in queue.GetConsumingEnumerable()) Execute(action);
        }

        static void Execute(Action action)
        {
            Interlocked.Increment(ref busy);
            try { action(); }
            catch (Exception e) { Report(e); }
            finally { Interlocked.Decrement(ref busy); }
            if (queue.Count == 0 && !inIdle && Idle != null)
            {
                inIdle = true;
                try { Idle(); }
                catch (Exception e) { Report(e); }
                finally { inIdle = false; }
            }
        }

        static void Report(Exception e)
        {
            lock (errors) errors.Add(e);
            Console.Error.WriteLine("[main] unhandled exception: " + e);
            try { UnhandledException?.Invoke(e); } catch { }
        }

        sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
