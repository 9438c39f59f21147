// Stands in for Android: android.os.Handler, posting work to a Looper's queue.
using System;

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Throws InvalidOperationException here, where Android throws RuntimeException.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()")) { }
        public Handler(Looper looper) { Looper = looper; }

        public Looper Looper { get; }

        public bool Post(Action action) => PostDelayed(action, 0);
        public bool PostDelayed(Action action, long delayMillis) => Looper.Queue.Enqueue(action, MessageQueue.UptimeMillis + Math.Max(0, delayMillis));
    }
}
