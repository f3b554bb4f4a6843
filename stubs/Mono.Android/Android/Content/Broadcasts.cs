// Stand-in for Android's broadcasts: receivers registered at run time or declared by the app's attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Content
{
    /// <summary>Receives the broadcasts its filter names.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>The actions a receiver listens to.</summary>
    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        /// <summary>
        /// Only the action is compared here. An Android IntentFilter also matches categories and
        /// data when they are set.
        /// </summary>
        internal bool Matches(string action) => actions.Contains(action);
    }

    public abstract partial class Context
    {
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> registered = new List<(BroadcastReceiver, IntentFilter)>();

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (registered)
            {
                registered.Add((receiver, filter));
            }
            // This always returns null, even for a sticky broadcast. Android returns the last
            // sticky intent that matches the filter, when one exists.
            return null;
        }

        /// <summary>
        /// Delivers the intent on the main thread to the receivers registered for its action and to
        /// the receivers the app declares for it ([BroadcastReceiver] with a matching [IntentFilter]).
        /// </summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> receivers;
            lock (registered)
            {
                receivers = registered.Where(r => r.filter.Matches(intent.Action)).Select(r => r.receiver).ToList();
            }
            foreach (var type in DeclaredReceivers(intent.Action))
            {
                receivers.Add((BroadcastReceiver)Activator.CreateInstance(type));
            }
            var handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
            foreach (var receiver in receivers)
            {
                handler.Post(() => receiver.OnReceive(Android.App.Application.Context, intent));
            }
        }

        static IEnumerable<Type> DeclaredReceivers(string action)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types)
                {
                    if (type.IsAbstract || !typeof(BroadcastReceiver).IsAssignableFrom(type)
                        || type.GetCustomAttribute<Android.App.BroadcastReceiverAttribute>() is not { Enabled: true })
                    {
                        continue;
                    }
                    if (type.GetCustomAttributes<Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains(action)))
                    {
                        yield return type;
                    }
                }
            }
        }
    }
}

namespace Android.App
{
    /// <summary>Declares a receiver in the app's manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }

    /// <summary>The actions a manifest receiver or activity answers.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }
}
