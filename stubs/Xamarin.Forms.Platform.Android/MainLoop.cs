// Stand-in for Android's UI thread (its Looper): one thread runs posted work and timers in order, with a
// SynchronizationContext so that awaits on it come back to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Runs posted actions and timers on one thread, as Android's UI looper would. Posted actions
    /// always go before timers, and of the timers the one due earliest runs first. A timer whose
    /// callback returns true is due again one interval after that callback returns. Run waits on
    /// Gate and is woken by Post, StartTimer, Quit or cancellation, while RunUntilIdle stops as
    /// soon as nothing is due. Each action runs with LoopContext as the current
    /// SynchronizationContext, so awaits inside it post their continuations back to this loop.
    /// </summary>
    internal static class MainLoop
    {
        private static readonly object Gate = new object();
        private static readonly Queue<Action> Work = new Queue<Action>();
        private static readonly List<LoopTimer> Timers = new List<LoopTimer>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static readonly LoopContext Context = new LoopContext();
        private static bool _quit;

        /// <summary>The thread that counts as the main thread: the one running the loop.</summary>
        internal static Thread MainThread { get; set; }

        internal static Thread LoopThread { get; private set; }

        internal static bool IsMainThread => MainThread == null || Thread.CurrentThread == MainThread;

        internal static void Post(Action action)
        {
            lock (Gate)
            {
                Work.Enqueue(action);
                Monitor.PulseAll(Gate);
            }
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (Gate)
            {
                Timers.Add(new LoopTimer { Due = Clock.Elapsed + interval, Interval = interval, Callback = callback });
                Monitor.PulseAll(Gate);
            }
        }

        internal static void Quit()
        {
            lock (Gate)
            {
                _quit = true;
                Monitor.PulseAll(Gate);
            }
        }

        internal static void Run(CancellationToken cancellationToken)
        {
            lock (Gate)
                _quit = false;
            MainThread = Thread.CurrentThread;
            LoopThread = Thread.CurrentThread;
            try
            {
                using (cancellationToken.Register(() => { lock (Gate) Monitor.PulseAll(Gate); }))
                {
                    Action next;
                    while ((next = Take(true, cancellationToken)) != null)
                        Execute(next);
                }
            }
            finally
            {
                LoopThread = null;
            }
        }

        internal static void RunUntilIdle()
        {
            if (LoopThread != null && LoopThread != Thread.CurrentThread)
                throw new InvalidOperationException("The main loop runs on another thread");
            lock (Gate)
                _quit = false;
            MainThread = Thread.CurrentThread;
            Action next;
            while ((next = Take(false, CancellationToken.None)) != null)
                Execute(next);
        }

        internal static void Start()
        {
            lock (Gate)
            {
                if (LoopThread != null)
                    return;
                var thread = new Thread(() => Run(CancellationToken.None)) { IsBackground = true, Name = "main" };
                LoopThread = thread;
                MainThread = thread;
                thread.Start();
            }
        }

        // The next piece of work (posted actions first, then due timers); waits for one when asked to.
        private static Action Take(bool wait, CancellationToken cancellationToken)
        {
            lock (Gate)
            {
                while (true)
                {
                    if (_quit || cancellationToken.IsCancellationRequested)
                        return null;
                    if (Work.Count > 0)
                        return Work.Dequeue();

                    LoopTimer first = null;
                    foreach (var timer in Timers)
                        if (first == null || timer.Due < first.Due)
                            first = timer;
                    var now = Clock.Elapsed;
                    if (first != null && first.Due <= now)
                    {
                        Timers.Remove(first);
                        return () => Tick(first);
                    }

                    if (!wait)
                        return null;
                    if (first == null)
                        Monitor.Wait(Gate);
                    else
                        Monitor.Wait(Gate, first.Due - now);
                }
            }
        }

        private static void Tick(LoopTimer timer)
        {
            if (timer.Callback())
            {
                lock (Gate)
                {
                    timer.Due = Clock.Elapsed + timer.Interval;
                    Timers.Add(timer);
                }
            }
        }

        private static void Execute(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                action();
            }
            catch (Exception e)
            {
                // On a device an exception on the UI thread ends the app; here it is reported and kept for tests.
                HeadlessPlatform.ReportUnhandled(e);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private sealed class LoopTimer
        {
            public TimeSpan Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        private sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainLoop.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
