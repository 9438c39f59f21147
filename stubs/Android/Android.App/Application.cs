// Stands in for Android: android.app.Application, the app's process-wide context.
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static readonly Application app = new Application();

        // The application context, there from the process start as on Android.
        public static Context Context => app;

        // Posts to the main looper: continuations awaited there come back to the main thread.
        public static SynchronizationContext SynchronizationContext { get; } = new LooperSynchronizationContext();

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => new Handler(Looper.MainLooper).Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Looper.MainLooper.IsCurrentThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
