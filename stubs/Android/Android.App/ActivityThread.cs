// Stands in for Android: the system's activity manager and the app's main thread (android.app.ActivityThread).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public static class ActivityThread
    {
        static readonly List<Activity> activities = new List<Activity>();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static int startId;

        // The app's live activities, oldest first; the last one is in front.
        public static IReadOnlyList<Activity> Activities { get { lock (activities) return activities.ToArray(); } }

        static void OnMain(Action action) => new Handler(Looper.MainLooper ?? throw new InvalidOperationException("The main Looper has not been prepared.")).Post(action);

        internal static void StartActivity(Intent intent)
        {
            Type type = intent.Component?.Type;
            // Without a component the intent is for the system (e.g. a settings screen), which this device does not have.
            Console.WriteLine("ActivityManager: START " + (type != null ? type.FullName : intent.ToString()));
            if (type == null) return;
            OnMain(() =>
            {
                Activity previous = Activities.LastOrDefault(a => !a.IsFinishing);
                previous?.PerformPause();
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                lock (activities) activities.Add(activity);
                // Every activity is created here with a null Bundle, so saved state is never
                // restored, whereas Android hands a recreated activity its saved Bundle.
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
                if (previous != null)
                {
                    // As from API 28: a covered activity is stopped, then its state saved.
                    previous.PerformStop();
                    previous.PerformSaveInstanceState();
                }
            });
        }

        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            OnMain(() =>
            {
                bool wasInFront = activity.State == Activity.LifeState.Resumed;
                if (wasInFront) activity.PerformPause();
                lock (activities) activities.Remove(activity);
                if (wasInFront)
                {
                    Activity next = Activities.LastOrDefault(a => !a.IsFinishing);
                    if (next != null && next.State == Activity.LifeState.Stopped) next.PerformStart();
                    if (next != null && next.State != Activity.LifeState.Resumed) next.PerformResume();
                }
                if (activity.State != Activity.LifeState.Stopped) activity.PerformStop();
                activity.PerformDestroy();
            });
        }

        internal static ComponentName StartService(Intent intent)
        {
            Type type = intent.Component?.Type;
            if (type == null) return null;
            Service service;
            lock (services)
            {
                if (!services.TryGetValue(type, out service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    services[type] = service;
                    service.OnCreate();
                }
            }
            // In this stub, OnCreate and OnStartCommand run on the calling thread; Android calls
            // them on the main thread.
            service.OnStartCommand(intent, 0, Interlocked.Increment(ref startId));
            return intent.Component;
        }
    }
}
