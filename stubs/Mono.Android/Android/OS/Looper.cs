// Stand-in for Android.OS's message loop: the app's main (UI) thread and the handlers that post to it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// A thread's message loop. The main looper is the app's one UI thread: every posted action,
    /// timer, Forms BeginInvokeOnMainThread and await continuation of the UI runs on it, one at a
    /// time, in order.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic] static Looper current;
        static Looper main;

        readonly System.Threading.Thread thread;
        readonly object gate = new object();
        readonly SortedDictionary<(long due, long seq), Action> pending = new SortedDictionary<(long, long), Action>();
        long sequence;
        bool quitting;

        Looper(System.Threading.Thread thread)
        {
            this.thread = thread;
            Queue = new MessageQueue();
        }

        public static Looper MainLooper => main;

        public MessageQueue Queue { get; }

        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == thread;

        public static Looper MyLooper() => current;

        public static void Prepare()
        {
            // Calling Prepare again on a thread that already has a looper does nothing here,
            // whereas Android throws.
            if (current == null)
            {
                current = new Looper(System.Threading.Thread.CurrentThread);
            }
        }

        /// <summary>Makes the calling thread the app's main thread.</summary>
        public static void PrepareMainLooper()
        {
            Prepare();
            // A second call silently replaces the main looper here, whereas Android throws
            // IllegalStateException.
            main = current;
        }

        /// <summary>Runs the calling thread's loop until Quit.</summary>
        public static void Loop()
        {
            // Android throws a RuntimeException with this message; this stub throws
            // InvalidOperationException instead.
            var looper = current ?? throw new InvalidOperationException("No Looper; Looper.Prepare() wasn't called on this thread.");
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
            try
            {
                looper.Run();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        public void Quit()
        {
            lock (gate)
            {
                // The main looper may quit here, which Android refuses with IllegalStateException.
                quitting = true;
                Monitor.PulseAll(gate);
            }
        }

        internal void Enqueue(Action action, long delayMillis)
        {
            lock (gate)
            {
                long due = System.Environment.TickCount64 + Math.Max(0, delayMillis);
                pending.Add((due, sequence++), action);
                Monitor.PulseAll(gate);
            }
        }

        void Run()
        {
            bool idleNotified = false;
            while (true)
            {
                Action next = null;
                lock (gate)
                {
                    while (next == null && !quitting)
                    {
                        long now = System.Environment.TickCount64;
                        if (pending.Count > 0)
                        {
                            var first = FirstKey();
                            if (first.due <= now)
                            {
                                next = pending[first];
                                pending.Remove(first);
                                break;
                            }
                        }
                        if (!idleNotified)
                        {
                            break;
                        }
                        int wait = pending.Count > 0 ? (int)Math.Min(int.MaxValue, FirstKey().due - now) : Timeout.Infinite;
                        Monitor.Wait(gate, wait);
                    }
                    if (quitting)
                    {
                        return;
                    }
                }
                if (next == null)
                {
                    idleNotified = true;
                    Queue.NotifyIdle();
                    continue;
                }
                idleNotified = false;
                try
                {
                    next();
                }
                catch (Exception ex)
                {
                    // The exception is only logged and the loop goes on to the next action,
                    // whereas on Android an uncaught exception on the main thread ends the app.
                    Console.Error.WriteLine("!! Unhandled exception on the main thread: " + ex);
                }
            }
        }

        (long due, long seq) FirstKey()
        {
            using var e = pending.Keys.GetEnumerator();
            e.MoveNext();
            return e.Current;
        }
    }

    /// <summary>The looper's queue; idle handlers run each time it has nothing due.</summary>
    public sealed class MessageQueue : Java.Lang.Object
    {
        readonly List<IIdleHandler> idleHandlers = new List<IIdleHandler>();

        public interface IIdleHandler
        {
            /// <summary>Return true to keep the handler, false to remove it.</summary>
            bool QueueIdle();
        }

        public void AddIdleHandler(IIdleHandler handler)
        {
            lock (idleHandlers)
            {
                idleHandlers.Add(handler);
            }
        }

        public void RemoveIdleHandler(IIdleHandler handler)
        {
            lock (idleHandlers)
            {
                idleHandlers.Remove(handler);
            }
        }

        internal void NotifyIdle()
        {
            IIdleHandler[] handlers;
            lock (idleHandlers)
            {
                handlers = idleHandlers.ToArray();
            }
            foreach (var handler in handlers)
            {
                bool keep = false;
                try
                {
                    keep = handler.QueueIdle();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("!! Idle handler failed: " + ex);
                }
                if (!keep)
                {
                    RemoveIdleHandler(handler);
                }
            }
        }
    }

    /// <summary>Posts actions to a looper's thread.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
            Looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            Looper.Enqueue(action, 0);
            // This gives true even after Quit, whereas Android's Handler gives false once its
            // looper is exiting.
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Enqueue(action, delayMillis);
            return true;
        }
    }

    /// <summary>Sends the await continuations of a looper's thread back to it.</summary>
    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper looper;

        public LooperSynchronizationContext(Looper looper)
        {
            this.looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state), 0);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (looper.IsCurrentThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            looper.Enqueue(() =>
            {
                try { d(state); }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            }, 0);
            done.Wait();
            if (error != null)
            {
                throw error;
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
