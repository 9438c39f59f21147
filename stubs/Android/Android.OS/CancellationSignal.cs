// Stands in for Android: android.os.CancellationSignal.
namespace Android.OS
{
    public sealed class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Only sets the flag; Android also notifies listeners.
        /// </summary>
        public void Cancel() => IsCanceled = true;

        public void ThrowIfCanceled()
        {
            if (IsCanceled) throw new OperationCanceledException();
        }
    }

    public class OperationCanceledException : Java.Lang.RuntimeException
    {
        public OperationCanceledException() : base("The operation has been canceled.") { }
    }
}
