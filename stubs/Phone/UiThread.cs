// Part of the stand-in for the phone (Android + Xamarin.Forms' Android platform): the UI thread
// and its SynchronizationContext, which knows when the app's async handlers have finished.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace PhoneStandIn
{
    /// <summary>
    /// The one UI thread of the process: it runs posted work items in order. After each item the
    /// current phone brings the screen up to date (Appearing, Disappearing).
    /// </summary>
    static class UiThread
    {
        static readonly object gate = new object();
        static readonly Queue<(PhoneContext context, SendOrPostCallback work, object state)> queue =
            new Queue<(PhoneContext, SendOrPostCallback, object)>();
        static Thread thread;
        static bool running;
        static long changes;

        internal static bool IsCurrent => Thread.CurrentThread == thread;

        internal static void Start()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        internal static void Post(PhoneContext context, SendOrPostCallback work, object state)
        {
            lock (gate)
            {
                queue.Enqueue((context, work, state));
                changes++;
                Monitor.PulseAll(gate);
            }
        }

        internal static void Changed()
        {
            lock (gate)
            {
                changes++;
                Monitor.PulseAll(gate);
            }
        }

        static void Loop()
        {
            while (true)
            {
                (PhoneContext context, SendOrPostCallback work, object state) item;
                lock (gate)
                {
                    while (queue.Count == 0)
                        Monitor.Wait(gate);
                    item = queue.Dequeue();
                    running = true;
                }
                SynchronizationContext.SetSynchronizationContext(item.context);
                try
                {
                    item.work(item.state);
                    Phone current = Phone.Current;
                    SynchronizationContext.SetSynchronizationContext(current.Context);
                    current.SyncPages();
                }
                catch (Exception e)
                {
                    // An exception no handler caught (async void handlers rethrow here): on
                    // Android the app would crash; the stand-in reports it and goes on.
                    item.context.Owner.Crashed(e);
                }
                finally
                {
                    lock (gate)
                    {
                        running = false;
                        changes++;
                        Monitor.PulseAll(gate);
                    }
                }
            }
        }

        /// <summary>Runs func on the UI thread and returns its result or rethrows its exception.</summary>
        internal static T Invoke<T>(PhoneContext context, Func<T> func, TimeSpan timeout)
        {
            if (IsCurrent)
                return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            var done = new ManualResetEventSlim();
            Post(context, _ =>
            {
                try
                {
                    result = func();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
                finally
                {
                    done.Set();
                }
            }, null);
            if (!done.Wait(timeout))
                throw new TimeoutException("the UI thread is still busy after " + timeout.TotalSeconds + " s");
            error?.Throw();
            return result;
        }

        /// <summary>
        /// Waits until the queue is empty, nothing runs and the context's async operations have
        /// finished (or an alert waits for an answer), and stays so for 30 ms.
        /// </summary>
        internal static void WaitIdle(PhoneContext context, TimeSpan timeout)
        {
            if (IsCurrent)
                return;   // called from work on the UI thread (e.g. inside Phone.Run): nothing to wait for
            DateTime end = DateTime.UtcNow + timeout;
            lock (gate)
            {
                while (true)
                {
                    bool idle = queue.Count == 0 && !running && (context.Operations == 0 || context.Waiting);
                    long seen = changes;
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException("the app is still busy after " + timeout.TotalSeconds + " s: "
                            + (running ? "the UI thread is running a work item, " : "")
                            + queue.Count + " work item(s) queued, "
                            + context.Operations + " async handler(s) unfinished");
                    }
                    Monitor.Wait(gate, idle ? TimeSpan.FromMilliseconds(30) : TimeSpan.FromMilliseconds(Math.Min(100, left.TotalMilliseconds)));
                    if (idle && seen == changes)
                        return;
                }
            }
        }
    }

    /// <summary>
    /// The SynchronizationContext of one phone (one App): posts to the UI thread and counts the
    /// async operations (async void handlers call OperationStarted/OperationCompleted).
    /// </summary>
    sealed class PhoneContext : SynchronizationContext
    {
        int operations;

        internal PhoneContext(Phone owner)
        {
            Owner = owner;
        }

        internal Phone Owner { get; }

        internal int Operations => Volatile.Read(ref operations);

        /// <summary>True while a two-button alert waits for an answer: the phone is then idle.</summary>
        internal volatile bool Waiting;

        public override void Post(SendOrPostCallback d, object state) => UiThread.Post(this, d, state);

        public override void Send(SendOrPostCallback d, object state) =>
            UiThread.Invoke(this, () => { d(state); return 0; }, Timeout.InfiniteTimeSpan);

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            UiThread.Changed();
        }
    }
}
