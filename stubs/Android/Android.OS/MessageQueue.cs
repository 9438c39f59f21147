// Stands in for Android: android.os.MessageQueue, the timed queue a Looper drains.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class MessageQueue : Java.Lang.Object
    {
        public interface IIdleHandler
        {
            bool QueueIdle();
        }

        internal sealed class Message
        {
            internal long When;
            internal Action Callback;
        }

        /// <summary>
        /// Uptime counts from this class's first use, not from boot as Android's uptimeMillis does,
        /// so delays hold but absolute times differ.
        /// </summary>
        static readonly Stopwatch clock = Stopwatch.StartNew();
        readonly List<Message> messages = new List<Message>();
        readonly List<IIdleHandler> idleHandlers = new List<IIdleHandler>();
        bool quitting;

        internal static long UptimeMillis => clock.ElapsedMilliseconds;

        public void AddIdleHandler(IIdleHandler handler) { lock (messages) idleHandlers.Add(handler); }
        public void RemoveIdleHandler(IIdleHandler handler) { lock (messages) idleHandlers.Remove(handler); }

        internal bool Enqueue(Action callback, long when)
        {
            lock (messages)
            {
                if (quitting) return false;
                int i = messages.FindIndex(m => m.When > when);
                messages.Insert(i < 0 ? messages.Count : i, new Message { When = when, Callback = callback });
                Monitor.PulseAll(messages);
                return true;
            }
        }

        internal void Quit()
        {
            lock (messages)
            {
                quitting = true;
                Monitor.PulseAll(messages);
            }
        }

        // Next due message, or null once quitting; runs the idle handlers each time the queue goes idle.
        internal Message Next()
        {
            bool idleRun = false;
            while (true)
            {
                IIdleHandler[] idle = null;
                lock (messages)
                {
                    while (true)
                    {
                        if (quitting) return null;
                        long now = UptimeMillis;
                        if (messages.Count > 0 && messages[0].When <= now)
                        {
                            Message m = messages[0];
                            messages.RemoveAt(0);
                            return m;
                        }
                        if (!idleRun && idleHandlers.Count > 0)
                        {
                            idle = idleHandlers.ToArray();
                            break;
                        }
                        int wait = messages.Count > 0 ? (int)Math.Min(int.MaxValue, messages[0].When - now) : Timeout.Infinite;
                        Monitor.Wait(messages, wait);
                    }
                }
                idleRun = true;
                foreach (IIdleHandler h in idle)
                    if (!h.QueueIdle()) RemoveIdleHandler(h);
            }
        }
    }
}
