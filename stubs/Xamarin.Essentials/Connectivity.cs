// Stand-in for Xamarin.Essentials.Connectivity: the phone's network, from the run's PHONE_NETWORK setting.
using System;
using Android.Content;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static EventHandler<ConnectivityChangedEventArgs> changed;
        static Receiver receiver;

        public static NetworkAccess NetworkAccess =>
            string.Equals(Environment.GetEnvironmentVariable("PHONE_NETWORK"), "off", StringComparison.OrdinalIgnoreCase) ? NetworkAccess.None : NetworkAccess.Internet;

        /// <summary>Raised on the main thread when the system broadcasts a connectivity change.</summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                changed += value;
                // Unlike Xamarin.Essentials, which raises this only when the access or profiles
                // differ, this stub raises it on every broadcast, and removing the last handler
                // leaves the receiver registered.
                Receiver.Listen(ref receiver, "android.net.conn.CONNECTIVITY_CHANGE", () => changed?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess)));
            }
            remove => changed -= value;
        }
    }

    /// <summary>Registers, once, a receiver that runs an action for each broadcast of one action.</summary>
    sealed class Receiver : BroadcastReceiver
    {
        readonly Action action;

        Receiver(Action action)
        {
            this.action = action;
        }

        public override void OnReceive(Context context, Intent intent) => action();

        internal static void Listen(ref Receiver receiver, string intentAction, Action action)
        {
            if (receiver == null)
            {
                receiver = new Receiver(action);
                Android.App.Application.Context.RegisterReceiver(receiver, new IntentFilter(intentAction));
            }
        }
    }
}
