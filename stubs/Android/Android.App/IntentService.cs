// Stands in for Android: android.app.IntentService, one worker thread handling one intent at a time.
using System.Collections.Generic;
using System.Threading;
using Android.Content;

namespace Android.App
{
    public abstract class IntentService : Service
    {
        readonly Queue<Intent> pending = new Queue<Intent>();
        Thread worker;

        protected abstract void OnHandleIntent(Intent intent);

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            lock (pending)
            {
                pending.Enqueue(intent);
                if (worker == null)
                {
                    worker = new Thread(Work) { IsBackground = true, Name = "IntentService[" + GetType().Name + "]" };
                    worker.Start();
                }
            }
            return StartCommandResult.NotSticky;
        }

        void Work()
        {
            while (true)
            {
                Intent intent;
                lock (pending)
                {
                    // Once the queue is empty, only the worker thread ends here; Android's
                    // IntentService stops itself, which leads to OnDestroy.
                    if (pending.Count == 0) { worker = null; return; }
                    intent = pending.Dequeue();
                }
                OnHandleIntent(intent);
            }
        }
    }
}
