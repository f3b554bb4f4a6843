// Stand-in for AndroidX WorkManager: keeps the app's unique periodic work and runs it on a background thread when due.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Java.Util.Concurrent;

namespace AndroidX.Work
{
    public sealed class WorkerParameters : Java.Lang.Object
    {
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context appContext, WorkerParameters workerParams)
        {
        }

        internal abstract Result Run();

        public abstract class Result : Java.Lang.Object
        {
            public static Result InvokeSuccess() => new Success();

            sealed class Success : Result
            {
            }
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {
        }

        public abstract Result DoWork();

        internal override Result Run() => DoWork();
    }

    public sealed class NetworkType : Java.Lang.Object
    {
        NetworkType()
        {
        }

        public static NetworkType Connected { get; } = new NetworkType();
    }

    public sealed class Constraints : Java.Lang.Object
    {
        internal NetworkType RequiredNetworkType { get; private set; }

        /// <summary>Whether the phone meets the constraints now (PHONE_NETWORK=off: not connected).</summary>
        internal bool Atendidas => RequiredNetworkType != NetworkType.Connected
            || !string.Equals(System.Environment.GetEnvironmentVariable("PHONE_NETWORK"), "off", StringComparison.OrdinalIgnoreCase);

        public sealed class Builder : Java.Lang.Object
        {
            readonly Constraints constraints = new Constraints();

            public Builder SetRequiredNetworkType(NetworkType networkType)
            {
                constraints.RequiredNetworkType = networkType;
                return this;
            }

            public Constraints Build() => constraints;
        }
    }

    public sealed class PeriodicWorkRequest : Java.Lang.Object
    {
        internal Type WorkerType { get; private set; }
        internal long IntervalMillis { get; private set; }
        internal long FlexMillis { get; private set; }
        internal Constraints Constraints { get; private set; } = new Constraints();

        public sealed class Builder : Java.Lang.Object
        {
            readonly PeriodicWorkRequest request = new PeriodicWorkRequest();

            public static Builder From<TWorker>(long repeatInterval, TimeUnit repeatIntervalTimeUnit, long flexInterval, TimeUnit flexIntervalTimeUnit)
                where TWorker : ListenableWorker
            {
                var builder = new Builder();
                builder.request.WorkerType = typeof(TWorker);
                builder.request.IntervalMillis = repeatIntervalTimeUnit.ToMillis(repeatInterval);
                // Intervals are taken as given, unlike WorkManager, which raises a repeat interval
                // below 15 minutes and a flex below 5 minutes to those minimums.
                builder.request.FlexMillis = flexIntervalTimeUnit.ToMillis(flexInterval);
                return builder;
            }

            public Builder SetConstraints(Constraints constraints)
            {
                request.Constraints = constraints;
                return this;
            }

            public PeriodicWorkRequest Build() => request;
        }
    }

    public sealed class ExistingPeriodicWorkPolicy : Java.Lang.Object
    {
        ExistingPeriodicWorkPolicy()
        {
        }

        public static ExistingPeriodicWorkPolicy Keep { get; } = new ExistingPeriodicWorkPolicy();
    }

    public interface IOperation : Android.Runtime.IJavaObject
    {
    }

    /// <summary>
    /// Keeps each unique periodic work with its next due time. Its thread runs a work when it is due and its
    /// constraints are met (the first run falls in the flex window at the end of the first interval, the next ones an
    /// interval after the previous start); "standin.intent.action.RUN_WORK" makes every work due now, and a
    /// connectivity change wakes the thread to look again.
    /// </summary>
    public sealed class WorkManager : Java.Lang.Object
    {
        const string ActionRunWork = "standin.intent.action.RUN_WORK";
        const string ActionConnectivityChange = "android.net.conn.CONNECTIVITY_CHANGE";

        static readonly object gate = new object();
        static WorkManager instance;

        readonly Context context;
        /// <summary>
        /// Works live only in memory and are lost with the process, unlike WorkManager, which keeps
        /// them in its database across restarts.
        /// </summary>
        readonly Dictionary<string, (PeriodicWorkRequest request, long due)> works = new Dictionary<string, (PeriodicWorkRequest, long)>();

        WorkManager(Context context)
        {
            this.context = context;
            var receiver = new Receiver(this);
            context.RegisterReceiver(receiver, new IntentFilter(ActionRunWork));
            context.RegisterReceiver(receiver, new IntentFilter(ActionConnectivityChange));
            new Thread(Loop) { IsBackground = true, Name = "WorkManager" }.Start();
        }

        public static WorkManager GetInstance(Context context)
        {
            lock (gate)
            {
                return instance ??= new WorkManager(context);
            }
        }

        public IOperation EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy existingPeriodicWorkPolicy, PeriodicWorkRequest periodicWork)
        {
            lock (works)
            {
                if (existingPeriodicWorkPolicy != ExistingPeriodicWorkPolicy.Keep || !works.ContainsKey(uniqueWorkName))
                {
                    works[uniqueWorkName] = (periodicWork, Agora + periodicWork.IntervalMillis - periodicWork.FlexMillis);
                    Monitor.PulseAll(works);
                }
            }
            // Returns null, unlike WorkManager, which returns an Operation that reports when the
            // enqueue is done.
            return null;
        }

        static long Agora => System.Environment.TickCount64;

        void RunAllNow()
        {
            lock (works)
            {
                foreach (var name in new List<string>(works.Keys))
                {
                    works[name] = (works[name].request, Agora);
                }
                Monitor.PulseAll(works);
            }
        }

        void Loop()
        {
            while (true)
            {
                string name = null;
                PeriodicWorkRequest request = null;
                lock (works)
                {
                    long wait = Timeout.Infinite, now = Agora;
                    foreach (var work in works)
                    {
                        if (work.Value.due > now)
                        {
                            wait = wait == Timeout.Infinite ? work.Value.due - now : Math.Min(wait, work.Value.due - now);
                        }
                        else if (work.Value.request.Constraints.Atendidas)
                        {
                            (name, request) = (work.Key, work.Value.request);
                            works[name] = (request, now + request.IntervalMillis);
                            break;
                        }
                    }
                    if (request == null)
                    {
                        Monitor.Wait(works, (int)Math.Min(wait, int.MaxValue));
                        continue;
                    }
                }
                try
                {
                    var worker = (ListenableWorker)Activator.CreateInstance(request.WorkerType, context, new WorkerParameters());
                    // The worker's Result is ignored and a thrown exception is only printed, so
                    // the next run stays one interval after this start, unlike WorkManager, which
                    // backs off and retries on a Retry result.
                    worker.Run();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("!! Work " + name + " failed: " + ex);
                }
            }
        }

        sealed class Receiver : BroadcastReceiver
        {
            readonly WorkManager manager;

            public Receiver(WorkManager manager)
            {
                this.manager = manager;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == ActionRunWork)
                {
                    manager.RunAllNow();
                }
                else
                {
                    lock (manager.works)
                    {
                        Monitor.PulseAll(manager.works);
                    }
                }
            }
        }
    }
}
