/*
 * Re-enqueues the periodic background worker once the device finishes booting. Intents that are
 * null or carry any other action are ignored, and the receiver is not exported.
 */
using System;

using Android.App;
using Android.Content;

namespace ixreNia.Droid
{
    [BroadcastReceiver(Name = "br.com.miterex.mobile.BootCompleteReceiver", Enabled = true, Exported = false)]
    [IntentFilter(new[] { Android.Content.Intent.ActionBootCompleted })]

    public class BootCompleteReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent == null)
            {
                return;
            }

            if (intent.Action == null || !intent.Action.Equals(Android.Content.Intent.ActionBootCompleted))
            {
                return;
            }

            // start background worker
            WatchDogWorker.enqueueSelf();
        }
     }
}
