// Stands in for Android: android.os.Looper, a thread's message loop.
using System;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic] static Looper current;
        static Looper main;

        Looper()
        {
            Queue = new MessageQueue();
            Thread = System.Threading.Thread.CurrentThread;
        }

        public static Looper MainLooper => main;
        public MessageQueue Queue { get; }
        public System.Threading.Thread Thread { get; }
        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == Thread;

        public static Looper MyLooper() => current;

        public static void Prepare()
        {
            // Throws InvalidOperationException, where Android throws RuntimeException, as it also
            // does for Loop without a looper.
            if (current != null) throw new InvalidOperationException("Only one Looper may be created per thread");
            current = new Looper();
        }

        // As on Android's main thread, await continuations there come back to this looper.
        public static void PrepareMainLooper()
        {
            Prepare();
            // Android throws IllegalStateException here.
            if (main != null) throw new InvalidOperationException("The main Looper has already been prepared.");
            main = current;
            SynchronizationContext.SetSynchronizationContext(Android.App.Application.SynchronizationContext);
        }

        public static void Loop()
        {
            Looper me = current ?? throw new InvalidOperationException("No Looper; Looper.prepare() wasn't called on this thread.");
            for (MessageQueue.Message m; (m = me.Queue.Next()) != null;) m.Callback();
        }

        public void Quit() => Queue.Quit();
    }
}
