// Stands in for Android: androidx.localbroadcastmanager.content.LocalBroadcastManager (in-process broadcasts, delivered on the main looper).
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace AndroidX.LocalBroadcastManager.Content
{
    public sealed class LocalBroadcastManager : Java.Lang.Object
    {
        static LocalBroadcastManager instance;
        readonly Context appContext;
        readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        LocalBroadcastManager(Context context) { appContext = context; }

        public static LocalBroadcastManager GetInstance(Context context)
        {
            lock (typeof(LocalBroadcastManager)) return instance ??= new LocalBroadcastManager(context.ApplicationContext);
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { lock (receivers) receivers.Add((receiver, filter)); }

        public bool SendBroadcast(Intent intent)
        {
            BroadcastReceiver[] targets;
            // Only the action is matched here; the AndroidX class matches the whole IntentFilter,
            // including data type, scheme and categories.
            lock (receivers) targets = receivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToArray();
            if (targets.Length == 0) return false;
            new Handler(Looper.MainLooper).Post(() =>
            {
                foreach (BroadcastReceiver r in targets) r.OnReceive(appContext, intent);
            });
            return true;
        }
    }
}
