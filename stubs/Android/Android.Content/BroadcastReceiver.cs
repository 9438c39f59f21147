// Stands in for Android: android.content.BroadcastReceiver and IntentFilter.
namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        /// <summary>
        /// Holds a single action; Android's IntentFilter can also take more actions through
        /// addAction.
        /// </summary>
        readonly string action;

        public IntentFilter(string action) { this.action = action; }

        public bool HasAction(string action) => this.action == action;
    }
}
