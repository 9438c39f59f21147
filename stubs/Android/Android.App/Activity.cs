// Stands in for Android: android.app.Activity (lifecycle driven by ActivityThread, window, content views).
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextThemeWrapper
    {
        internal enum LifeState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

        public Activity() { Window = new Window(this); }

        internal LifeState State { get; private set; }
        public Intent Intent { get; set; }
        public Window Window { get; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => State == LifeState.Destroyed;
        public Application Application => (Application)Application.Context;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        internal void PerformCreate(Bundle state) { OnCreate(state); State = LifeState.Created; }
        internal void PerformStart() { OnStart(); State = LifeState.Started; }
        internal void PerformResume() { OnResume(); State = LifeState.Resumed; }
        internal void PerformPause() { OnPause(); State = LifeState.Paused; }
        internal void PerformStop() { OnStop(); State = LifeState.Stopped; }
        internal void PerformSaveInstanceState() => OnSaveInstanceState(new Bundle());
        internal void PerformDestroy() { OnDestroy(); State = LifeState.Destroyed; }

        public void Finish() => ActivityThread.Finish(this);

        /// <summary>
        /// Unlike Android, this stub ignores the request code and never calls back with a result;
        /// it only starts the activity.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else new Handler(Looper.MainLooper).Post(action);
        }

        public bool RequestWindowFeature(WindowFeatures featureId) => Window.RequestFeature(featureId);

        public void SetContentView(int layoutResId) => SetContentView(LayoutInflater.Inflate(this, layoutResId));
        public virtual void SetContentView(View view) => Window.SetContentView(view);

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        /// <summary>
        /// This stub always returns false; Android's Activity first passes the key to its window
        /// and views.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e) => false;
    }
}
